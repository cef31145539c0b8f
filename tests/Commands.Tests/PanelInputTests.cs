/*
 * Drives panels, option pages and windows through typed answers. PanelValue takes a target,
 * optionally a row to pick, and field=value lines, and an empty string closes the group.
 * PanelButton takes a target and a button caption. Press builds the button tokens, so whole
 * sequences can be concatenated into one Session.Run call. After each run the checks read the
 * document tables, plug-in settings or installed files directly. Global state changed along the
 * way is switched back at the end: the modified-only filter, plug-in load protection and the
 * package sources.
 */
using System;
using System.IO;
using System.Linq;
using Rhino.PlugIns;
using Xunit;

namespace Commands.Tests
{
  /// <summary>Panels, option pages and windows driven by typed PanelValue and PanelButton answers.</summary>
  public class PanelInputTests
  {
    /// <summary>
    /// Produces the three tokens that press a button on a panel. For example, Press("LayoutsPanel",
    /// "Set Current") gives PanelButton, LayoutsPanel, Set Current.
    /// </summary>
    static string[] Press(string target, string button) => new[] { "PanelButton", target, button };

    [Fact]
    public void AdvancedOptionsEditAFilteredSettingAndShowModifiedOnly()
    {
      Session.Run("Options");
      // the page loads the extensions' settings in the background; its search box shows when they are in
      for (var i = 0; i < 50 && !Session.Run("PanelValue", "EditOptionsPanel", "").Contains("Search="); i++)
        System.Threading.Thread.Sleep(100);
      // Sets the search text, answers the filter dialog with Updates, presses Edit... and then
      // toggles modified items only. Both values are then read back from the view model's own
      // settings section.
      Session.Run("PanelValue", "EditOptionsPanel", "Search=Filter", "Commands.Commands.ViewModels.EditOptionsViewModel.FilterString", "",
        "DialogAnswers", "FilterString=Updates", "", "PanelButton", "EditOptionsPanel", "Edit...", "PanelButton", "EditOptionsPanel", "Show modified items only");
      var settings = CommandsPlugIn.Instance.Settings.GetChild("Commands.ViewModels.EditOptionsViewModel");
      Assert.Equal("Updates", settings.GetString("FilterString"));
      Assert.True(settings.GetBool("DisplayModifiedItemsOnly"));
      // Clears the search and presses the toggle again so later runs start from the full,
      // unfiltered list.
      Session.Run("PanelValue", "EditOptionsPanel", "Search=", "", "PanelButton", "EditOptionsPanel", "Show modified items only");
    }

    [Fact]
    public void PlugInsPageUntickKeepsThePlugInFromLoading()
    {
      Session.Run("Options", "PanelValue", "PluginManagerPage", "Commands", "Enabled=No", "");
      // Unticking must turn on load protection, and the protection must not be silent; both parts
      // of the condition have to hold. The second run switches the plug-in back on, and its output
      // must still show the Enabled=No left by the first run.
      Assert.True(PlugIn.GetLoadProtection(CommandsPlugIn.Instance.Id, out var silently) && !silently);
      Assert.Contains("Enabled=No", Session.Run("Options", "PanelValue", "PluginManagerPage", "Commands", "Enabled=Yes", ""));
    }

    [Fact]
    public void LocationPageSetsTheEarthAnchorPoint()
    {
      var doc = Session.NewDocument();
      Session.Run(new[] { "DocumentProperties", "PanelValue", "EarthLocationOptionsDialogPage", "Latitude=47.5", "Longitude=8.25", "Elevation=400", "" }
        .Concat(Press("EarthLocationOptionsDialogPage", "OK")).ToArray());
      // The typed values must be stored exactly as entered once OK is pressed.
      Assert.Equal(47.5, doc.EarthAnchorPoint.EarthBasepointLatitude);
      Assert.Equal(8.25, doc.EarthAnchorPoint.EarthBasepointLongitude);
      Assert.Equal(400, doc.EarthAnchorPoint.EarthBasepointElevation);
      // A latitude past the pole, typed as 95, must be stored clamped to 90.
      Session.Run(new[] { "PanelValue", "EarthLocationOptionsDialogPage", "Latitude=95", "" }.Concat(Press("EarthLocationOptionsDialogPage", "OK")).ToArray());
      Assert.Equal(90, doc.EarthAnchorPoint.EarthBasepointLatitude);
    }

    // Two rows added and given a key and a value, then the second deleted.
    static string[] AddTwoDeleteOne(string page) =>
      Press(page, "Add").Concat(new[] { "PanelValue", page, "Key1", "Key=Color", "Value=Red", "" })
        .Concat(Press(page, "Add")).Concat(new[] { "PanelValue", page, "Key1", "Key=Size", "Value=10", "" })
        .Concat(Press(page, "Delete")).ToArray();

    [Fact]
    public void UserTextPagesAddEditAndDeleteRows()
    {
      var doc = Session.NewDocument();
      // The document page and the object page run the same add, add, delete sequence. Only
      // Color=Red may remain afterwards, and on the object page it must be set on both selected
      // boxes.
      Session.Run(new[] { "DocumentProperties" }.Concat(AddTwoDeleteOne("UserStringsPanelControl")).ToArray());
      Assert.Equal("Red", doc.Strings.GetValue("Color"));
      Assert.Null(doc.Strings.GetValue("Size"));
      Session.Run(new[] { "Box", "0,0,0", "1,1,1", "Box", "5,0,0", "6,1,1", "SelAll", "Properties" }.Concat(AddTwoDeleteOne("UserStringsControl")).ToArray());
      Assert.Equal(new[] { "Red", "Red" }, doc.Objects.Select(o => o.Attributes.GetUserString("Color")));
      Assert.All(doc.Objects, o => Assert.Null(o.Attributes.GetUserString("Size")));
    }

    [Fact]
    public void NamedSelectionsPanelSelectsAndDeletesAPickedRow()
    {
      var doc = Session.NewDocument();
      // Both boxes are saved as the named selection Pair before the panel is opened.
      Session.Run("Box", "0,0,0", "1,1,1", "Box", "5,0,0", "6,1,1", "SelAll", "-NamedSelections", "Save", "Pair", "NamedSelections");
      // The row is picked and the selection cleared, then Select must reselect both boxes. After
      // Delete, the List output must no longer name Pair.
      Session.Run(new[] { "PanelValue", "NamedSelectionsPanel", "Pair", "", "SelNone" }.Concat(Press("NamedSelectionsPanel", "Select")).ToArray());
      Assert.Equal(2, doc.Objects.GetSelectedObjects(false, false).Count());
      Assert.DoesNotContain("Pair", Session.Run(Press("NamedSelectionsPanel", "Delete").Concat(new[] { "-NamedSelections", "List" }).ToArray()));
    }

    [Fact]
    public void LayerStatesPanelRestoresAndDeletesAPickedState()
    {
      var doc = Session.NewDocument();
      var walls = doc.Layers[doc.Layers.Add("Walls", System.Drawing.Color.Red)];
      // A state is saved while Walls is red, then the layer is changed to blue directly. Restore
      // must bring back red, and Delete must leave no named states.
      Session.Run(new[] { "LayerStateManager" }.Concat(Press("LayerStatePanel", "Save")).ToArray());
      var changed = walls.Duplicate();
      changed.Color = System.Drawing.Color.Blue;
      doc.Layers.Modify(changed, walls.Index, true);
      var output = Session.Run(new[] { "PanelValue", "LayerStatePanel", "Layer State 01", "" }
        .Concat(Press("LayerStatePanel", "Restore")).Concat(Press("LayerStatePanel", "Delete")).ToArray());
      Assert.Contains("Layer state \"Layer State 01\" restored.", output);
      // Colors are compared as ARGB integers because Color equality also compares whether a color
      // is named. A named Red and an equal unnamed color would otherwise differ.
      Assert.Equal(System.Drawing.Color.Red.ToArgb(), doc.Layers.FindName("Walls").Color.ToArgb());
      Assert.Equal(0, doc.NamedLayerStates.Count);
    }

    [Fact]
    public void LayoutsPanelActivatesAndRenamesAPickedLayout()
    {
      var doc = Session.NewDocument();
      // Two layouts are created and Page 1 is made current, then renamed to Cover through its
      // Layout field. Page 2 must keep both its name and its place in the order.
      var output = Session.Run(new[] { "Layout", "Layout", "Layouts", "PanelValue", "LayoutsPanel", "Page 1", "" }
        .Concat(Press("LayoutsPanel", "Set Current")).Concat(new[] { "PanelValue", "LayoutsPanel", "Layout=Cover", "" }).ToArray());
      Assert.Contains("Layout \"Page 1\" is active.", output);
      Assert.Equal(new[] { "Cover", "Page 2" }, doc.Views.GetPageViews().Select(p => p.PageName));
    }

    [Fact]
    public void LinetypesPanelAddsRenamesCopiesDeletesAndScales()
    {
      var doc = Session.NewDocument();
      // Creates Rail with the pattern "2 -1", which is two segments, and copies it; the copy is
      // expected as "Rail 01". It then deletes Dots and sets the model space scale to 2.
      // Afterwards, TabVisible=No is typed to -Linetypes.
      Session.Run(new[] { "Linetypes" }.Concat(Press("LinetypesCommandPanel", "New"))
        .Concat(new[] { "PanelValue", "LinetypesCommandPanel", "Linetype 01", "Name=Rail", "Segments=2 -1", "" })
        .Concat(Press("LinetypesCommandPanel", "Copy")).Concat(new[] { "PanelValue", "LinetypesCommandPanel", "Dots", "" })
        .Concat(Press("LinetypesCommandPanel", "Delete")).Concat(new[] { "PanelValue", "LinetypesCommandPanel", "Model space scale=2", "" })
        .Concat(new[] { "-Linetypes", "TabVisible=No" }).ToArray());
      var names = doc.Linetypes.Select(l => l.Name).ToList();
      Assert.Contains("Rail 01", names);
      Assert.DoesNotContain("Dots", names);
      Assert.Equal(2, doc.Linetypes.FindName("Rail").SegmentCount);
      Assert.Equal(2.0, doc.Linetypes.LinetypeScale);
    }

    [Fact]
    public void AnnotationStylesPageSetsCurrentAndDeletesPickedStyles()
    {
      var doc = Session.NewDocument();
      // Creates Default 01, makes it current and confirms. It then picks Default, answers Yes to
      // the delete prompt and confirms again. Only the new style may remain, and it must be
      // current.
      Session.Run(new[] { "DocumentProperties" }.Concat(Press("MacMainPanel", "New...")).Concat(new[] { "PanelValue", "MacMainPanel", "Default 01", "" })
        .Concat(Press("MacMainPanel", "Set Current")).Concat(Press("MacMainPanel", "OK"))
        .Concat(new[] { "PanelValue", "MacMainPanel", "Default", "", "DialogAnswers", "Yes", "" })
        .Concat(Press("MacMainPanel", "Delete")).Concat(Press("MacMainPanel", "OK")).ToArray());
      Assert.Equal(new[] { "Default 01" }, doc.DimStyles.Select(s => s.Name));
      Assert.Equal("Default 01", doc.DimStyles.Current.Name);
    }

    [Fact]
    public void NewAnnotationStyleTakesTypedNameAndPickedSourceAndRefusesBadNames()
    {
      var doc = Session.NewDocument();
      // Makes three New... attempts: the first with a built-in source and the name Arch, the
      // second with a blank name, the third with the duplicate Arch. Only the first may add a
      // style, and that style's text height must equal the source style's.
      var output = Session.Run(new[] { "DocumentProperties", "DialogAnswers", "(built in) Millimeter Small", "Name=Arch", "" }.Concat(Press("MacMainPanel", "New..."))
        .Concat(new[] { "DialogAnswers", "Name=", "" }).Concat(Press("MacMainPanel", "New..."))
        .Concat(new[] { "DialogAnswers", "Name=Arch", "" }).Concat(Press("MacMainPanel", "New...")).Concat(Press("MacMainPanel", "OK")).ToArray());
      Assert.Contains("Annotation style name can not be blank.", output);
      Assert.Contains("Annotation style name is already in use.", output);
      Assert.Equal(new[] { "Default", "Arch" }, doc.DimStyles.Select(s => s.Name));
      var source = doc.DimStyles.BuiltInStyles.Single(s => s.Name == "Millimeter Small");
      Assert.Equal(source.TextHeight, doc.DimStyles.FindName("Arch").TextHeight);
    }

    [Fact]
    public void MatchCopiesThePickedStyleIntoTheSelectedOne()
    {
      var doc = Session.NewDocument();
      Session.Run("-DocumentProperties", "AnnotationStyles", "New", "Big", "Edit", "Big", "TextHeight=2.5", "", "");
      // Default is picked on the page and Big is answered in the Match dialog. Big's 2.5 text
      // height must then be copied into Default.
      Session.Run(new[] { "DocumentProperties", "PanelValue", "MacMainPanel", "Default", "", "DialogAnswers", "Big", "" }
        .Concat(Press("MacMainPanel", "Match...")).Concat(Press("MacMainPanel", "OK")).ToArray());
      Assert.Equal(2.5, doc.DimStyles.FindName("Default").TextHeight);
    }

    [Fact]
    public void PackageManagerWindowInstallsAPickedVersionThenUpdatesAndUninstalls()
    {
      var repo = Path.Combine(Path.GetTempPath(), "panel-input-repo-" + Guid.NewGuid().ToString("N"));
      foreach (var version in new[] { "1.0.0", "1.1.0" })
      {
        Directory.CreateDirectory(Path.Combine(repo, "pi14window", version));
        File.WriteAllText(Path.Combine(repo, "pi14window", version, "manifest.json"), $"{{\"name\":\"pi14window\",\"version\":\"{version}\",\"description\":\"test package\"}}");
      }
      // The current sources are kept so the finally block can restore them exactly.
      var sources = Rhino.ApplicationSettings.PackageManagerSettings.Sources;
      Rhino.ApplicationSettings.PackageManagerSettings.Sources = sources + ";" + repo; // the installed packages stay found
      // Opens the window, switches to Installed, picks the package and presses the given button.
      string[] Installed(string button) => new[] { "PackageManager", "PanelButton", "PackageManager", "Installed", "PanelValue", "PackageManager", "pi14window", "" }.Concat(Press("PackageManager", button)).ToArray();
      var manifest = Path.Combine(Rhino.Runtime.HostUtils.AutoInstallPlugInFolder(true), "pi14window", "manifest.txt");
      try
      {
        // Installs the picked 1.0.0, then opens the window again. Since 1.1.0 is in the repo, that
        // reopening must report updates for the package. Trim lets manifest.txt carry surrounding
        // whitespace.
        var output = Session.Run(new[] { "PackageManager", "PanelValue", "PackageManager", "pi14window", "Version=1.0.0", "" }.Concat(Press("PackageManager", "Install")).Concat(new[] { "PackageManager" }).ToArray());
        Assert.Equal("1.0.0", File.ReadAllText(manifest).Trim());
        Assert.Matches("updates for .*pi14window", output);
        Session.Run(Installed("Update"));
        Assert.Equal("1.1.0", File.ReadAllText(manifest).Trim());
        // Uninstalling must print a confirmation and remove the manifest file.
        Assert.Contains("pi14window uninstalled", Session.Run(Installed("Uninstall")));
        Assert.False(File.Exists(manifest));
      }
      finally { Rhino.ApplicationSettings.PackageManagerSettings.Sources = sources; }
    }
  }
}
