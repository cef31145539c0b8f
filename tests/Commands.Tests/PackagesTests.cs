/*
 * Drives the package manager, plug-in update commands, toolbars, window layouts and several test
 * commands. A static constructor points the package sources at one private temp folder for the
 * whole class, and Package writes versioned manifests into it. Installs land in the host's
 * auto-install folder, where the checks read back manifest.txt. Non-public PackageManager methods
 * are called by reflection through CallPackageManager. WaitFor keeps running the command line so
 * that output posted by background work can appear.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Rhino;
using Rhino.Runtime;
using Xunit;

namespace Commands.Tests
{
  /// <summary>Package manager, update commands, toolbars, window layouts, browser and test commands.</summary>
  public class PackagesTests
  {
    /// <summary>
    /// One folder per run, kept apart from other runs by the GUID. Each check uses its own package
    /// name, so checks sharing the folder never see each other's versions.
    /// </summary>
    static readonly string Repo = Path.Combine(Path.GetTempPath(), "a9-repo-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Runs once, before any member of the class is used, so every package lookup here resolves
    /// against Repo.
    /// </summary>
    static PackagesTests() => Rhino.ApplicationSettings.PackageManagerSettings.Sources = Repo;

    static string Package(string name, string version, string guid = null)
    {
      // The layout is Repo/name/version/manifest.json. For example, ("a9window", "1.0.0") writes
      // to Repo/a9window/1.0.0. Doubled braces in the interpolated string produce literal braces,
      // and a null guid becomes an empty string value.
      var dir = Path.Combine(Repo, name, version);
      Directory.CreateDirectory(dir);
      File.WriteAllText(Path.Combine(dir, "manifest.json"), $"{{\"name\":\"{name}\",\"version\":\"{version}\",\"description\":\"test package\",\"guid\":\"{guid}\"}}");
      return dir;
    }

    static string Installed(string name) => Path.Combine(HostUtils.AutoInstallPlugInFolder(true), name);

    /// <summary>
    /// Matches a static non-public method by the runtime types of the arguments. The literal 0
    /// therefore selects an int overload, and no arguments selects a parameterless one. If nothing
    /// matches, GetMethod returns null and the Invoke call fails.
    /// </summary>
    static object CallPackageManager(string method, params object[] args) =>
      typeof(Commands.PackageManager).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(null, args);

    /// <summary>What background work posts back runs while the command line waits for a line.</summary>
    static string WaitFor(string output, string text)
    {
      // Makes up to 100 rounds 100 ms apart, about ten seconds in total. Each round runs the
      // command line with no input and appends what it prints, and the loop stops as soon as the
      // text appears. If the text never appears, the result lacks it and the caller's assertion
      // fails.
      for (var i = 0; i < 100 && !output.Contains(text); i++, Thread.Sleep(100)) output += Session.Run();
      return output;
    }

    [Fact]
    public void PackageManagerWindowSearchesInstallsUpdatesAndUninstalls()
    {
      Package("a9window", "1.0.0");
      Package("a9window", "1.1.0");
      Assert.Contains("1 package(s) listed", Session.Run("-PackageManager", "Search", "a9window"));
      var ui = Commands.UI.PackageManager.Current;
      ui.Install("a9window", "1.0.0");
      Assert.Contains("a9window 1.0.0", ui.Installed);
      // Because 1.1.0 is also in the repo, the installed 1.0.0 must be listed as updatable before
      // Update moves it to 1.1.0.
      Assert.Contains("a9window", ui.Updatable);
      ui.Update("a9window");
      Assert.Contains("a9window 1.1.0", ui.Installed);
      ui.Uninstall("a9window");
      Assert.False(File.Exists(Path.Combine(Installed("a9window"), "manifest.txt")));
    }

    [Fact]
    public void ScriptedPackageManagerInstallsPackageFile()
    {
      var yak = Path.Combine(Path.GetTempPath(), "a9file-" + Guid.NewGuid().ToString("N") + ".yak");
      // The package folder is zipped into a .yak file. After installing, manifest.txt must hold
      // the package version.
      ZipFile.CreateFromDirectory(Package("a9file", "2.0.0"), yak);
      Assert.Contains("Successfully installed a9file (2.0.0)", Session.Run("-PackageManager", "Install", yak));
      Assert.Equal("2.0.0", File.ReadAllText(Path.Combine(Installed("a9file"), "manifest.txt")));
    }

    [Fact]
    public void TestPackageManagerOpensWindow() => Assert.Contains("Package Manager:", Session.Run("TestPackageManager"));

    [Fact]
    public async Task UpdateAtLoadInstallsNewerVersion()
    {
      Session.Run();
      Package("a9update", "3.0.0");
      // Fakes an installed 2.0.0 whose manifest.txt records that version, while the repo offers
      // the newer 3.0.0.
      Directory.CreateDirectory(Path.Combine(Installed("a9update"), "2.0.0"));
      File.WriteAllText(Path.Combine(Installed("a9update"), "manifest.txt"), "2.0.0");
      // The reflected call returns a Task<Task>. Unwrap also awaits the inner task, so the
      // manifest is read only after the update has finished.
      await ((Task<Task>)CallPackageManager("UpdatePackagesAsync", 0)).Unwrap();
      Assert.Equal("3.0.0", File.ReadAllText(Path.Combine(Installed("a9update"), "manifest.txt")));
    }

    [Fact]
    public void CleanUpRemovesUninstalledPackages()
    {
      Directory.CreateDirectory(Path.Combine(Installed("a9gone"), "1.0.0"));
      Session.Run();
      CallPackageManager("CleanUpUninstalledPackages");
      Assert.False(Directory.Exists(Installed("a9gone")));
    }

    [Fact]
    public void UnknownUserDataOffersPackage()
    {
      var id = Guid.NewGuid();
      Package("a9userdata", "1.0.0", id.ToString());
      var file = Path.Combine(Path.GetTempPath(), "a9doc-" + Guid.NewGuid().ToString("N") + ".doc");
      // BinaryWriter writes the header string length-prefixed, followed by 32-bit integers and the
      // 16 GUID bytes. The GUID is the one placed in the package manifest above.
      using (var w = new BinaryWriter(File.Create(file)))
      {
        w.Write("HOSTSDK-DOCUMENT-1");
        w.Write(0);
        w.Write(1);
        w.Write(id.ToByteArray());
        w.Write(0);
      }
      // The offer is printed by background work, so WaitFor keeps polling until "guid:" shows up.
      Assert.Contains("(search \"guid:" + id, WaitFor(Session.Run("Open", file), "guid:"));
    }

    /// <summary>
    /// Each row runs one command with no further input and checks for a fragment of its printed
    /// output.
    /// </summary>
    [Theory]
    [InlineData("-UpdatePlugins", "All plug-ins are up-to-date.")]
    [InlineData("-MigratePlugIns", "No plug-ins found to migrate")]
    [InlineData("TestEtoInspector", "must be restarted")]
    [InlineData("Macros", "Macros in default: ")]
    [InlineData("Menus", "Menu editor: default")]
    [InlineData("Toolbar", "Options: Toolbars")]
    [InlineData("ShowToolBar", "Select ToolBar To Show: default.Standard")]
    [InlineData("ToggleLeftSidebar", "Left sidebar")]
    [InlineData("ToggleRightSidebar", "Right sidebar")]
    [InlineData("TestToggleTopSidebar", "Top sidebar")]
    [InlineData("TestToggleBottomSidebar", "Bottom sidebar")]
    [InlineData("Options", "Alerter: TableLayout")]
    public void CommandPrints(string command, string expected) => Assert.Contains(expected, Session.Run(command));

    /// <summary>
    /// The command runs twice. The second prompt must show the Enable value chosen in the first
    /// run, and the empty answer ends it.
    /// </summary>
    [Fact]
    public void TestPluginManagerKeepsSetting() => Assert.Contains("Enable=Yes", Session.Run("TestPluginManager", "Enable", "TestPluginManager", ""));

    [Fact]
    public void ScriptedShowToolBarShowsNamedToolbar()
    {
      Assert.Contains("Toolbar 'default.Main' shown in container 'Main'", Session.Run("-ShowToolBar", "Main"));
      Assert.Contains("Toolbar \"NoSuch\" not found", Session.Run("-ShowToolBar", "NoSuch"));
    }

    [Fact]
    public void PopupToolbarOpensToolbar() => Assert.Contains("\"default.Transform\" popped up", Session.Run("PopupToolbar", "Transform"));

    [Fact]
    public void DocumentToolBarButtonsWritesPagesIntoTypedFolder()
    {
      var folder = Path.Combine(Path.GetTempPath(), "a15-pages-" + Guid.NewGuid().ToString("N"));
      Session.Run("DocumentToolBarButtons", "default", folder);
      // One generated page must carry the right-button tooltip image next to the Polyline label. A
      // second page set must be written to a sibling folder named with _dark appended.
      Assert.Contains("tooltipmouseright.png\" alt=\"\" style=\"border: none;\" width=\"13\" height=\"11\" border=\"0\" />Polyline", File.ReadAllText(Path.Combine(folder, "HTML", "Line.html")));
      Assert.True(File.Exists(Path.Combine(folder + "_dark", "HTML", "Line.html")));
    }

    [Fact]
    public void ExportRuiFileWritesTypedPathWithExtension()
    {
      var path = Path.Combine(Path.GetTempPath(), "a15-export-" + Guid.NewGuid().ToString("N"));
      // Cancelling the dialog must write nothing. On the second run the command appends .rui to
      // the typed path.
      Session.Run("DialogAnswers", "Cancel", "", "ExportRuiFile", path);
      Assert.False(File.Exists(path + ".rui"));
      Session.Run("ExportRuiFile", path);
      Assert.Contains("<script>! _Line</script>", File.ReadAllText(path + ".rui"));
    }

    [Fact]
    public void WindowLayoutsSaveListAndRestore()
    {
      Assert.Contains("Window layout \"A9 Layout\" saved", Session.Run("-SaveWindowLayout", "A9 Layout"));
      // Saving under the name of a default layout is refused.
      Assert.Contains("is a default layout", Session.Run("-SaveWindowLayout", "Default"));
      Assert.Contains("\tA9 Layout", Session.Run("-WindowLayout", "List", ""));
      Assert.Contains("Window layout \"A9 Layout\" restored", Session.Run("-WindowLayout", "A9 Layout"));
      Assert.Contains("A9 Layout", Session.Run("WindowLayout"));
    }

    [Fact]
    public void TestWebBrowserKeepsAddress()
    {
      Assert.Contains("Web browser: example.org/a9", Session.Run("-TestWebBrowser", "Navigate", "example.org/a9", ""));
      Assert.True(Rhino.UI.Panels.IsPanelVisible(Rhino.UI.DialogPanels.WebBrowserPanel.PanelId));
    }

    [Fact]
    public void CloseRenderWindowHasNothingToClose() => Assert.DoesNotContain("failed", Session.Run("CloseRenderWindow"));

    [Fact]
    public void TestModelessEditStartsOnce()
    {
      var output = Session.Run("TestModelessEditCommand", "TestModelessEditCommand");
      Assert.Contains("TestModelessEditCommand mode started", output);
      Assert.Contains("Already in TestModelessEditCommand mode", output);
    }

    [Fact]
    public void TestCustomViewKeepsWindowWithDocument()
    {
      Session.Run("TestCustomCRhinoView");
      // The custom view's form type is looked up by name and must be a key in the active
      // document's runtime data.
      Assert.True(RhinoDoc.ActiveDoc.RuntimeData.ContainsKey(typeof(CommandsPlugIn).Assembly.GetType("Commands.Commands.TestCommands.TestCustomCRhinoViewForm")));
    }

    [Fact]
    public void AnalyticsRecordsHits()
    {
      global::Analytics.Send("a9", "tested");
      // The recorded hit must end with the category and action path followed by =1.
      Assert.Contains(Rhino.Runtime.Analytics.Recorded, h => h.EndsWith("a9/tested/=1"));
    }

    [Fact]
    public void AlerterTellsWhenCommandEnds()
    {
      Session.Run("Options");
      var settings = CommandsPlugIn.Instance.Settings.AddChild("Alerter");
      settings.SetBool("Enabled", true);
      // Seconds is set to 0 so the Macros command, which ends at once, is still announced. The
      // finally block disables the alerter again so other checks' output is unaffected.
      settings.SetInteger("Seconds", 0);
      try { Assert.Contains("Macros finished after 0 seconds", Session.Run("Macros")); }
      finally { settings.SetBool("Enabled", false); }
    }
  }
}
