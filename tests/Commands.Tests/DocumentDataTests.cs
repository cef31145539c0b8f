/*
 * Tests commands that keep data with the document: selection by user-text key or value, named
 * selections typed on the command line or driven through their panel, the document user-text
 * panel, layouts and layer states. Each test starts from a new document, types commands through
 * Session.Run and checks the printed text, the document tables or a panel's view model. Panel
 * tests find controls with Find and click them in the order a user would. When a click prints
 * rather than returning text, RhinoApp.Out is redirected to a StringWriter so the output can be
 * read.
 */
using System;
using System.Linq;
using Commands.Commands;
using Commands.Commands.LayerStateManager;
using Commands.Commands.Layouts;
using Commands.Commands.TestCommands;
using Commands.Commands.UI;
using Commands.ViewModels;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.UI.Controls;
using RhinoUserText;
using Xunit;

namespace Commands.Tests
{
  /// <summary>Layer states, layouts, named selections, selection by user text and document text.</summary>
  public class DocumentDataTests
  {
    /// <summary>
    /// Adds count points along X at x = 0, 1, and so on. Only the first point gets the key and
    /// value, so with a count of 2 one point matches and one does not.
    /// </summary>
    static RhinoDoc DocWithPoints(int count, string key = null, string value = null)
    {
      var doc = Session.NewDocument();
      for (var i = 0; i < count; i++)
      {
        var attributes = new ObjectAttributes();
        if (key != null && i == 0) attributes.SetUserString(key, value);
        doc.Objects.AddPoint(new Point3d(i, 0, 0), attributes);
      }
      return doc;
    }

    /// <summary>
    /// Searches the visual controls and then the children for the first T that passes match, or the
    /// first T when match is null. The casts throw if the panel is not a Container, and First
    /// throws when nothing is found.
    /// </summary>
    static T Find<T>(object panel, Func<T, bool> match = null) where T : Control =>
      ((Control)panel).VisualControls.Concat(((Container)panel).Children).OfType<T>().First(c => match == null || match(c));

    [Fact]
    public void SelKey_selects_objects_with_a_matching_key()
    {
      var doc = DocWithPoints(2, "Material", "Steel");
      // mat* must match the key Material, so the key match ignores case.
      var output = Session.Run("SelKey", "mat*");
      Assert.Contains("1 object added to selection.", output);
      Assert.Single(doc.Objects.GetSelectedObjects(false, false));
      // A pattern with an unmatched parenthesis must report no selection rather than fail.
      Assert.Contains("No objects added to selection.", Session.Run("SelNone", "SelKey", "mat(*"));
    }

    [Fact]
    public void SelKeyValue_selects_objects_with_a_matching_value()
    {
      var doc = DocWithPoints(2, "Material", "Steel");
      Assert.Contains("No objects added to selection.", Session.Run("SelKeyValue", "Material", "Wood"));
      // ? stands for one character, so St??l matches Steel.
      Assert.Contains("1 object added to selection.", Session.Run("SelKeyValue", "Material", "St??l"));
      Assert.Contains("No objects added to selection.", Session.Run("SelNone", "SelKeyValue", "Material", "St(*"));
    }

    [Fact]
    public void NamedSelections_scripted_saves_lists_selects_renames_and_deletes()
    {
      var doc = DocWithPoints(2);
      // Saving with nothing selected is refused.
      Assert.Contains("No selected objects found", Session.Run("-NamedSelections", "Save"));
      Session.Run("SelAll", "-NamedSelections", "Save", "Pair", "SelNone");
      Assert.Contains("Pair", Session.Run("-NamedSelections", "List"));
      // The lowercase name must still find Pair, and both points become selected.
      Assert.Contains("(1) named selections were selected", Session.Run("-NamedSelections", "Select", "pair"));
      Assert.Equal(2, doc.Objects.GetSelectedObjects(false, false).Count());
      Assert.Contains("(1) named selections were renamed", Session.Run("-NamedSelections", "Rename", "Pair", "Both"));
      Assert.Contains("(1) selections were removed", Session.Run("-NamedSelections", "Delete", "Both"));
      Assert.DoesNotContain("Both", Session.Run("-NamedSelections", "List"));
    }

    [Fact]
    public void NamedSelections_saved_right_after_host_commands_list_only_themselves()
    {
      Session.NewDocument();
      // NamedSelections runs first, then host commands add objects before the save. The listing
      // must not show a copy of the new set.
      var output = Session.Run("NamedSelections", "Circle", "0,0,0", "5", "Box", "0,0,0", "1,1,1", "SelAll",
        "-NamedSelections", "Save", "Everything", "-NamedSelections", "List");
      Assert.DoesNotContain("Everything - Copy", output);
    }

    [Fact]
    public void NamedSelections_are_saved_with_the_document()
    {
      DocWithPoints(1);
      var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".3dm");
      // The set is saved to a temporary .3dm file that is then reopened, so the listing reflects
      // what was loaded.
      Session.Run("NamedSelections", "SelAll", "-NamedSelections", "Save", "Kept", "Save", path, "Open", path);
      Assert.Contains("Kept", Session.Run("-NamedSelections", "List"));
    }

    [Fact]
    public void NamedSelections_interactive_opens_the_panel_filled_from_the_document()
    {
      var doc = DocWithPoints(2);
      Session.Run("SelAll", "-NamedSelections", "Save", "Two", "NamedSelections");
      var panel = Assert.IsType<NamedSelectionsPanel>(Panels.GetPanel(NamedSelectionsPanel.PanelId));
      Assert.True(Panels.IsPanelVisible(NamedSelectionsPanel.PanelId));
      // The set just saved is the last grid item and holds both points.
      var item = Assert.IsType<NsGridItem>(panel.ViewModel.TreeGridCollection.Last());
      Assert.Equal("Two", item.Name);
      Assert.Equal(2, item.NamedSelection.ItemCount);
      Session.Run("SelAll");
      // With everything selected, the panel's Save button must add a set named Selection 01.
      Find<Button>(panel, b => b.Text == "Save").PerformClick();
      Assert.Contains(panel.ViewModel.TreeGridCollection.OfType<NsGridItem>(), i => i.Name == "Selection 01");
    }

    [Fact]
    public void SelNamedSelection_selects_the_objects_of_the_set()
    {
      var doc = DocWithPoints(2);
      var set = new NamedSelection();
      var objects = new NsStandardObject();
      objects.Objects.Add(new NsGridChildObject(doc.Objects.First().Id));
      set.StandardObjectTypes.Add(objects);
      // The command reads the set from this property when it runs.
      SelNamedSelection.Instance.SelectionSetItem = set;
      Assert.Contains("1 object added to selection.", Session.Run("SelNamedSelection"));
    }

    [Fact]
    public void TestSelectNamedSelectionSet_selects_the_grips_of_the_set()
    {
      var doc = DocWithPoints(1);
      var point = doc.Objects.First();
      var set = new NamedSelection();
      // One grip entry: index 0 of the point object.
      set.Grips.GripList.Add(new NsGridChildObject(point.Id, 0, GripType.Custom, Guid.Empty));
      TestSelectNamedSelectionSet.Instance.SelectionSetItem = set;
      Session.Run("TestSelectNamedSelectionSet");
      // The point's only grip must end up selected.
      Assert.Equal(1, point.GetGrips().Single().IsSelected(false));
    }

    [Fact]
    public void DocumentText_shows_the_document_user_text()
    {
      var doc = Session.NewDocument();
      doc.Strings.SetString("Client", "ACME");
      Session.Run("-DocumentText", "Show");
      var panel = Assert.IsType<UserStringsPanelControl>(Panels.GetPanel(UserStringsPanelControl.PanelId));
      Assert.Contains(panel.Items, i => i.Key == "Client" && i.Value == "ACME");
      // Toggle must hide the panel that Show opened.
      Session.Run("-DocumentText", "Toggle");
      Assert.False(Panels.IsPanelVisible(UserStringsPanelControl.PanelId));
    }

    [Fact]
    public void Layout_runs_the_new_layout_dialog_and_adds_a_page()
    {
      var doc = Session.NewDocument();
      Assert.Contains("Layout \"Page 1\" 215.9 x 279.4.", Session.Run("Layout"));
      Assert.Equal("Page 1", doc.Views.GetPageViews().Single().PageName);
      var dialogs = new System.Collections.Generic.List<Window>();
      EventHandler<Eto.WidgetCreatedEventArgs> made = (s, e) => { if (e.Instance is Window w) dialogs.Add(w); };
      Eto.Platform.Instance.WidgetCreated += made;
      // The handler stays attached only for this run. The New Layout dialog must offer Page 2,
      // because Page 1 already exists.
      Session.Run("TestLayout");
      Eto.Platform.Instance.WidgetCreated -= made;
      Assert.Equal("Page 2", Find<TextBox>(dialogs.Single(d => d.Title == "New Layout")).Text);
    }

    [Fact]
    public void Layouts_panel_creates_activates_copies_deletes_and_renames_layouts()
    {
      var doc = Session.NewDocument();
      Session.Run("Layouts");
      var panel = Panels.GetPanel(LayoutsPanel.PanelId);
      // Clicked twice, for two layouts.
      Find<ImageToolTipButton>(panel, b => b.ToolTip == "New Layout...").PerformClick();
      Find<ImageToolTipButton>(panel, b => b.ToolTip == "New Layout...").PerformClick();
      Assert.Equal(2, doc.Views.GetPageViews().Length);
      var grid = Find<GridView>(panel);
      Assert.Equal(2, grid.DataStore.Count());
      // The first model view from GetViewList(true, false) is made active before the context menu
      // activates row 0.
      doc.Views.ActiveView = doc.Views.GetViewList(true, false)[0];
      grid.SelectedRows = new[] { 0 };
      var output = new System.IO.StringWriter();
      // The context menu click prints through RhinoApp.Out, so the output is captured here.
      RhinoApp.Out = output;
      ((ButtonMenuItem)grid.ContextMenu.Items[0]).PerformClick();
      Assert.Contains("Layout \"Page 1\" is active.", output.ToString());
      Find<ImageToolTipButton>(panel, b => b.ToolTip == "Duplicate Layout").PerformClick();
      // The duplicate takes its source's name with " (copy)" and is listed right after it.
      Assert.Equal(new[] { "Page 1", "Page 1 (copy)", "Page 2" }, doc.Views.GetPageViews().Select(p => p.PageName));
      Find<ImageToolTipButton>(panel, b => b.ToolTip == "Delete").PerformClick();
      Assert.Equal(new[] { "Page 1", "Page 2" }, doc.Views.GetPageViews().Select(p => p.PageName));
      var row = grid.DataStore.OfType<Commands.Layouts.Layout>().First();
      row.Text = "Cover";
      // The rename is applied through the grid's non-public OnCellEdited, called by reflection
      // with column 1 and row 0, as a cell edit would raise it.
      typeof(Grid).GetMethod("OnCellEdited", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
        .Invoke(grid, new object[] { new GridViewCellEventArgs(grid.Columns[1], 0, 1, row) });
      Assert.Equal("Cover", doc.Views.GetPageViews()[0].PageName);
    }

    [Fact]
    public void LayerStateManager_saves_restores_deletes_and_imports_states()
    {
      var doc = Session.NewDocument();
      // Walls starts red, the color that the saved state must bring back.
      var walls = doc.Layers[doc.Layers.Add("Walls", System.Drawing.Color.Red)];
      // With no saved states, nothing can be restored.
      Assert.DoesNotContain("restored", Session.Run("RestoreLayerState"));
      Session.Run("LayerStateManager");
      var panel = Panels.GetPanel(LayerStatePanel.PanelId);
      Find<ImageToolTipButton>(panel, b => b.ToolTip == "Save").PerformClick();
      Assert.Equal(new[] { "Layer State 01" }, doc.NamedLayerStates.Names);
      var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".3dm");
      // The document, with its state, is saved to a temporary file for the import step.
      Session.Run("Save", path);

      var changed = walls.Duplicate();
      changed.Color = System.Drawing.Color.Blue;
      // Walls is changed to blue after the save, so Restore has something to undo.
      doc.Layers.Modify(changed, walls.Index, true);
      Find<GridView>(panel).SelectedRows = new[] { 0 };
      var output = new System.IO.StringWriter();
      RhinoApp.Out = output;
      Find<ImageToolTipButton>(panel, b => b.ToolTip == "Restore").PerformClick();
      Assert.Contains("Layer state \"Layer State 01\" restored.", output.ToString());
      Assert.Equal(System.Drawing.Color.Red.ToArgb(), doc.Layers.FindName("Walls").Color.ToArgb());

      Find<ImageToolTipButton>(panel, b => b.ToolTip == "Delete").PerformClick();
      Assert.Equal(0, doc.NamedLayerStates.Count);
      // The import button reads its file path from HostSdk.StandInHost.Input, which is given the
      // saved path and a newline.
      HostSdk.StandInHost.Input = new System.IO.StringReader(path + "\n");
      Find<ImageToolTipButton>(panel, b => b.ToolTip == "Import...").PerformClick();
      // Importing the saved file brings back the one deleted state.
      Assert.Equal(new[] { "Layer State 01" }, doc.NamedLayerStates.Names);
    }
  }
}
