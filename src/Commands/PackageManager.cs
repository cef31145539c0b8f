/*
 * Provides the Package Manager command and static helpers that list, check, install and clean up
 * Yak packages in the auto-install plug-in folder. RunCommand either opens the package manager
 * window or, in scripted mode, installs a .yak file directly through InstallPackageFromFile. The
 * update path feeds GetUpdateablePackages into one of two flows. CheckForPackageUpdatesAsync only
 * reports the result as notifications, while UpdatePackagesAndNotify installs through
 * InstallPackageUpdates; both start after a delay and only when the CheckForUpdates option is on.
 * Each helper builds its own YakClient from the semicolon-separated sources setting, and all of
 * them share the StrictVersion flag for compatibility checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Rhino;
using Rhino.Commands;
using Command = Rhino.Commands.Command;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Yak;
using Yak.Helpers;
using Rhino.Runtime;
using Eto.Forms;
using System.Threading.Tasks;
using Rhino.UI;
using Rhino.Geometry;
using Rhino.FileIO;
using Rhino.Display;
using Rhino.ApplicationSettings;
using Version = Yak.Version;

namespace Commands.Commands
{
  /// <summary>
  /// Transparent lets the command run while another command is active; NotUndoable keeps it off the
  /// undo stack.
  /// </summary>
  [CommandStyle(Style.Transparent | Style.NotUndoable)]
  public class PackageManager : Command
  {
    public override string EnglishName => LOC.COMMANDNAME(nameof(PackageManager));

    /// <summary>
    /// Passed to every distribution IsCompatible check and to Download. It is false by default, so
    /// compatibility is judged in the non-strict mode unless something sets it.
    /// </summary>
    internal static bool StrictVersion = false;

    /// <summary>
    /// A scripted run offers two options. Search only collects a term for the window. Install
    /// finishes here without opening the window. Any other run mode goes straight to the window
    /// with a null search term.
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      string search_term = null;

      if (mode == RunMode.Scripted)
      {
        var go = new GetOption();
        go.SetCommandPrompt(Localization.LocalizeString("Choose option", 1947));

        var idx_search = go.AddOption(Localization.LocalizeCommandOptionName("Search", 1962));
        var idx_install = go.AddOption(Localization.LocalizeCommandOptionValue("Install", 1963));

        go.Get();
        if (go.CommandResult() != Result.Success)
          return go.CommandResult();

        // Option() is null when no option was picked, so the null-conditional comparison is false,
        // neither branch runs, and the window opens with search_term still null.
        if (idx_search == go.Option()?.Index)
        {
          var res = RhinoGet.GetString(Localization.LocalizeString("Search term", 1949), true, ref search_term);
          // Nothing (an empty Enter) is accepted and still opens the window, just without a search
          // term.
          if (res != Result.Success && res != Result.Nothing)
            return res;
        }
        else if (idx_install == go.Option()?.Index)
        {
          var gs = new GetString();
          gs.SetCommandPrompt(Localization.LocalizeString("Package file", 2489));
          gs.AcceptNothing(false);
          gs.AddOption(Localization.LocalizeCommandOptionValue("Browse", 1964));

          gs.Get();
          // Only a typed path or the Browse option continue; a cancel or any other result ends the
          // command with the getter's command result.
          if (gs.Result() != GetResult.String && gs.Result() != GetResult.Option)
            return gs.CommandResult();

          string path = "";

          if (gs.Result() == GetResult.String)
          {
            path = gs.StringResult();
          }
          else if (gs.Result() == GetResult.Option)
          {
            // The dialog offers only .yak files, but a typed path bypasses this filter, which is
            // why the path and extension are checked again below.
            var filter = new FileFilter(Localization.LocalizeString("Package", 2491), ".yak");
            var ofd = new Eto.Forms.OpenFileDialog { Title = Localization.LocalizeString("Install Package", 2492), Filters = { filter }, CurrentFilter = filter };
            if (ofd.ShowDialog(RhinoEtoApp.MainWindow) != DialogResult.Ok)
              return Result.Cancel;

            path = ofd.FileName;
          }
          else return go.CommandResult();

          // An empty or nonexistent path fails the command without printing a message.
          if (string.IsNullOrEmpty(path) || !File.Exists(path))
            return Result.Failure;

          var ext = Path.GetExtension(path);
          // The extension test ignores case; for example, a file named tool.zip returns Failure
          // here.
          if (string.IsNullOrWhiteSpace(ext) || !ext.Equals(".yak", StringComparison.OrdinalIgnoreCase))
            return Result.Failure;

          if (!InstallPackageFromFile(path))
            return Result.Failure;

          return Result.Success;
        }
      }

      try
      {
        // Constructing the window object is the only step taken. Any exception from it goes to the
        // debug output, and the command still reports Success.
        var ui = new UI.PackageManager(Settings, search_term);
      }
      catch (Exception ex)
      {
        HostUtils.DebugString(ex.ToString());
      }
      return Result.Success;
    }

    /// <summary>
    /// Will clean up any package folders that contain a yak package that has been uninstalled (or does not have a manifest.txt file)
    /// </summary>
    private static void CleanUpUninstalledPackagesPrivate()
    {
      // Each direct subfolder of the auto-install folder that lacks a manifest.txt is collected by
      // folder name, and that name is later passed to Remove.
      List<string> package_paths = new List<string>();
      var auto_dir = new DirectoryInfo(HostUtils.AutoInstallPlugInFolder(true));

      // Returns quietly when the auto-install folder does not exist.
      if (!auto_dir.Exists) return;

      foreach (var d in auto_dir.GetDirectories())
      {
        var manifest = Path.Combine(d.FullName, "manifest.txt");
        if (!File.Exists(manifest))
        {
          package_paths.Add(d.Name);
        }
      }

      // Returning before creating the client keeps the no-leftovers case silent and free of
      // network setup.
      if (package_paths.Count < 1) return;

      // Output is marshalled to the UI thread through Invoke, so this method can run on a
      // background thread.
      Application.Instance.Invoke(() => Rhino.RhinoApp.WriteLine("[PackageManager] Cleaning up uninstalled packages..."));

      var yak = new YakClient(new ProductHeaderValue("yak_cleanup"));
      foreach (var name in package_paths)
      {
        Application.Instance.Invoke(() => Rhino.RhinoApp.WriteLine("[PackageManager] Removing " + name));
        // Each removal is tried on its own, so a failing folder is reported on the command line
        // and the remaining folders are still processed.
        try
        {
          yak.Remove(name);
        }
        catch (Exception ex)
        {
          Application.Instance.Invoke(() => Rhino.RhinoApp.WriteLine("[PackageManager] Something went wrong cleaning up " + name + ": " + ex.Message));
        }
      }
    }

    /// <summary>
    /// Will clean up any package folders that contain a yak package that has been uninstalled (or does not have a manifest.txt file)
    /// This method swallows any exceptions that is encountered.
    /// </summary>
    internal static void CleanUpUninstalledPackages()
    {
      try
      {
        // Exceptions from the directory scan or client creation reach only the debug output, never
        // the caller.
        CleanUpUninstalledPackagesPrivate();
      }
      catch (Exception ex)
      {
        HostUtils.DebugString(string.Format("{0} threw an exception: {1}", nameof(CleanUpUninstalledPackages), ex));
      }
    }

    /// <summary>
    /// Returns a (name, newest compatible version) pair for each installed package whose local
    /// version is lower. Repository errors other than not-found propagate to the caller.
    /// </summary>
    static async Task<List<Tuple<string, string>>> GetUpdateablePackages(bool pre)
    {
      var updates = new List<Tuple<string, string>>();

      var product = new ProductHeaderValue("rhino_update");
      // One repository is created per entry; for example, two sources joined by a semicolon give
      // two repositories, and the client uses them together.
      var sources = Rhino.ApplicationSettings.PackageManagerSettings.Sources.Split(';');
      var repos = new List<IPackageRepository>();
      foreach (var source in sources)
      {
        repos.Add(PackageRepositoryFactory.Create(source, product));
      }
      var yak = new YakClient(repos.ToArray()) { PackageFolder = HostUtils.AutoInstallPlugInFolder(true) };
      var packages = yak.List();
      foreach (var package in packages)
      {
        Version[] versions;
        try
        {
          // A package the sources do not know is skipped. This covers a 404 or a missing file,
          // whether thrown directly or wrapped in an AggregateException. Any other error stops the
          // whole listing.
          versions = await yak.Version.GetAll(package.Name);
        }
        catch (ApiException ex) when (ex.StatusCode == 404) { continue; } // a 404 is likely due to the package being uninstalled
        catch (System.IO.FileNotFoundException) { continue; }
        catch (AggregateException ex)
        when (ex.InnerException is ApiException apiException && apiException.StatusCode == 404
          || ex.InnerException is System.IO.FileNotFoundException)
        { continue; }

        // Keeps only versions that have at least one distribution compatible under StrictVersion;
        // a package left with none is skipped.
        versions = versions.Where(v => v.Distributions.Where(d => d.IsCompatible(StrictVersion)).Any()).ToArray();
        if (versions.Length < 1) continue;

        Version latest;
        // With pre-releases shown, the first entry from GetAll wins even if it is a pre-release.
        // Otherwise the first stable entry is preferred, and the first entry is used only when
        // every compatible version is a pre-release.
        if (pre)
          latest = versions.FirstOrDefault();
        else
          latest = versions.FirstOrDefault(v => !v.Prerelease) ?? versions.FirstOrDefault();

        VersionNumber remote;
        VersionNumber local;
        // Both numbers must parse, otherwise the package is left out. For example, local 1.2.0
        // against remote 1.3.0 compares below zero, so (name, "1.3.0") is added; an equal or newer
        // local version adds nothing.
        if (VersionNumber.TryParse(package.Version, out local) && VersionNumber.TryParse(latest.Number, out remote))
        {
          if (local.CompareTo(remote) < 0)
            updates.Add(new Tuple<string, string>(package.Name, latest.Number));
        }
      }
      return updates;
    }

    static readonly Guid _rpcGuid = new Guid("1f908ff5-4984-45a6-95f0-a81ce979a4d7");


    /// <summary>
    /// Reports one update check as a notification and does not rethrow lookup errors. A failure
    /// gives a Critical notice, no updates an Informational one, and available updates a modal
    /// Warning listing them with an Install button.
    /// </summary>
    private static async Task CheckForPackageUpdatesAsync()
    {
      var settings = CommandsPlugIn.Instance.CommandSettings("PackageManager");
      // Missing command settings count as pre-releases hidden.
      var show_pre = settings?.GetBool("ShowPreReleases", false) ?? false;

      var updates = new List<Tuple<string, string>>();
      try
      {
        updates = await GetUpdateablePackages(show_pre);
      }
      catch (Exception ex)
      {
        await Application.Instance.InvokeAsync(() => 
        {
          var notification = new Rhino.Runtime.Notifications.Notification()
          {
            SeverityLevel = Rhino.Runtime.Notifications.Notification.Severity.Critical,
            Description = "Encountered an error while checking for package updates.",
            Message = "Encountered an error while checking for package updates.\n\n" + ex.Message,
            Title = "Package Manager",
          };
          Rhino.Runtime.Notifications.NotificationCenter.Notifications.Add(notification);
        });
        return;
      }

      if (updates.Count < 1)
      {
        await Application.Instance.InvokeAsync(() => {
          var notification = new Rhino.Runtime.Notifications.Notification()
          {
            SeverityLevel = Rhino.Runtime.Notifications.Notification.Severity.Informational,
            Description = "All packages are up to date!",
            Message = "All packages are up to date!",
            Title = "Package Manager",
          };
          Rhino.Runtime.Notifications.NotificationCenter.Notifications.Add(notification);
        });
        return;
      }

      var msg = "Package updates are available to install";
      // The message is the header, a colon, then one line per update in the form "name (version)".
      var sb = new StringBuilder(msg + ":\n");

      foreach (var v in updates)
      {
        sb.Append("\n" + v.Item1 + " (" + v.Item2 + ")");
      }

      // The notification is built, added and shown on the UI thread.
      await Application.Instance.InvokeAsync(() =>
      {
        var notification = new Rhino.Runtime.Notifications.Notification()
        {
          Title = "Package Manager",
          Message = sb.ToString(),
          Description = msg,
          SeverityLevel = Rhino.Runtime.Notifications.Notification.Severity.Warning,
          ConfirmButtonTitle = "Install",
        };
        // Only the confirm button acts: it closes the modal and opens the package manager window
        // with no search term and its third argument set to true.
        notification.ButtonClicked = btnType =>
        {
          if(btnType == Rhino.Runtime.Notifications.ButtonType.Confirm)
          {
            notification.HideModal();
            var ui = new UI.PackageManager(settings, null, true);
          }
        };

        Rhino.Runtime.Notifications.NotificationCenter.Notifications.Add(notification);
        notification.ShowModal();
      });
    }

    /// <summary>
    /// Returns a completed task when Options/PackageManager/CheckForUpdates is false (the default
    /// is true); otherwise it waits delay milliseconds before checking. The returned task is the
    /// continuation, which can end before the check itself finishes.
    /// </summary>
    internal static Task CheckForPackageUpdatesAsync(int delay)
    {
      var show_update = PersistentSettings.RhinoAppSettings.GetChild("Options")
        .GetChild("PackageManager")
        .GetBool("CheckForUpdates", true);

      if(!show_update)
      {
        return Task.CompletedTask;
      }

      return Task.Delay(delay)
        .ContinueWith(async (ct) => await CheckForPackageUpdatesAsync());
    }

    /// <summary>
    /// Downloads and installs each (name, version) pair in turn, posting one notification per
    /// package, so one failed package does not stop the rest. Errors while building repositories
    /// escape to the caller.
    /// </summary>
    private static async Task InstallPackageUpdates(List<Tuple<string,string>> updates)
    {
      Exception ex = null;

      var product = new ProductHeaderValue("rhino_update");
      var sources = Rhino.ApplicationSettings.PackageManagerSettings.Sources.Split(';');
      var repos = new List<IPackageRepository>();
      foreach (var source in sources)
      {
        repos.Add(PackageRepositoryFactory.Create(source, product));
      }
      var yak = new YakClient(repos.ToArray()) { PackageFolder = HostUtils.AutoInstallPlugInFolder(true) };

      foreach (var u in updates)
      {
        var name = u.Item1;
        var number = u.Item2;

        try
        {
          // The exact version number from the pair is downloaded, with StrictVersion passed along.
          var download = await yak.Version.Download(name, number, StrictVersion);
          yak.Install(download);
        }
        catch (Exception e)
        {
          ex = e;
        }

        // ex is set to null after each report, so one package's failure is not carried into the
        // next iteration.
        if (ex != null)
        {
          HostUtils.DebugString("Exception caught while installing package update: " + name + " (" + number + ")");
          HostUtils.DebugString(string.Format("{0}", ex));
          // The notification lambda reads this local rather than ex, which is cleared right after
          // the report.
          var error = ex;
          await Application.Instance.InvokeAsync(() =>
          {
            var notification = new Rhino.Runtime.Notifications.Notification()
            {
              SeverityLevel = Rhino.Runtime.Notifications.Notification.Severity.Critical,
              Description = "Encountered an error while installing " + name + " (" + number + ").",
              Message = "Encountered an error while installing " + name + " (" + number + ").\n\n" + error.Message,
              Title = "Package Manager",
            };
            Rhino.Runtime.Notifications.NotificationCenter.Notifications.Add(notification);
          });

          ex = null;
        }
        else
        {
          await Application.Instance.InvokeAsync(() =>
          {
            var notification = new Rhino.Runtime.Notifications.Notification()
            {
              SeverityLevel = Rhino.Runtime.Notifications.Notification.Severity.Informational,
              Description = "Successfully updated package: " + name + " (" + number + ").",
              Message = "Successfully updated package: " + name + " (" + number + ").\n\nPlease restart Rhino.",
              Title = "Package Manager",
            };
            Rhino.Runtime.Notifications.NotificationCenter.Notifications.Add(notification);
          });
        }
      }
    }

    /// <summary>
    /// Runs the same lookup as CheckForPackageUpdatesAsync, but installs every update found instead
    /// of offering them. A failure at either stage becomes a Critical notification and ends the
    /// run.
    /// </summary>
    private static async Task UpdatePackagesAndNotify()
    {
      var settings = CommandsPlugIn.Instance.CommandSettings("PackageManager");
      var show_pre = settings?.GetBool("ShowPreReleases", false) ?? false;
      var updates = new List<Tuple<string, string>>();
      try
      {
        updates = await GetUpdateablePackages(show_pre);
      }
      catch (Exception ex)
      {
        HostUtils.DebugString("Exception caught while getting updateable packages");
        HostUtils.DebugString(string.Format("{0}", ex));
        await Application.Instance.InvokeAsync(() =>
        {
          var notification = new Rhino.Runtime.Notifications.Notification()
          {
            SeverityLevel = Rhino.Runtime.Notifications.Notification.Severity.Critical,
            Description = "Encountered an error while checking for package updates.",
            Message = "Encountered an error while checking for package updates.\n\n" + ex.Message,
            Title = "Package Manager",
          };
          Rhino.Runtime.Notifications.NotificationCenter.Notifications.Add(notification);
        });
        return;
      }

      if (updates.Count < 1)
      {
        await Application.Instance.InvokeAsync(() => {
          var notification = new Rhino.Runtime.Notifications.Notification()
          {
            SeverityLevel = Rhino.Runtime.Notifications.Notification.Severity.Informational,
            Description = "All packages are up to date!",
            Message = "All packages are up to date!",
            Title = "Package Manager",
          };
          Rhino.Runtime.Notifications.NotificationCenter.Notifications.Add(notification);
        });
        return;
      }

      try
      {
        // Per-package errors are handled inside InstallPackageUpdates, so this catch only sees
        // errors outside its loop, such as repository creation.
        await InstallPackageUpdates(updates);
      }
      catch (Exception ex)
      {
        HostUtils.DebugString("Exception caught while installing package updates");
        HostUtils.DebugString(string.Format("{0}", ex));
        await Application.Instance.InvokeAsync(() =>
        {
            var notification = new Rhino.Runtime.Notifications.Notification()
            {
              SeverityLevel = Rhino.Runtime.Notifications.Notification.Severity.Critical,
              Description = "Encountered an error while installing package updates.",
              Message = "Encountered an error while checking for package updates.\n\n" + ex.Message,
              Title = "Package Manager",
            };
            Rhino.Runtime.Notifications.NotificationCenter.Notifications.Add(notification);
        });
        return;
      }
    }

    /// <summary>
    /// Uses the same gate and delay as CheckForPackageUpdatesAsync(int), but the delayed work
    /// installs updates without asking the user.
    /// </summary>
    internal static Task UpdatePackagesAsync(int delay)
    {
      var show_update = PersistentSettings.RhinoAppSettings.GetChild("Options")
        .GetChild("PackageManager")
        .GetBool("CheckForUpdates", true);

      if(!show_update)
      {
        return Task.CompletedTask;
      }

      return Task.Delay(delay).ContinueWith(async (ct) => await UpdatePackagesAndNotify());
    }

    internal static void RegisterUnknownPlugInDataEventHandler()
    {
      // Handles user data from a plug-in that is not known. It looks up a package by the plug-in
      // id and offers to open the window on it. Documents still being created and ids on the block
      // list are skipped.
      PlugIn.UnknownUserData += async (sender, args) =>
      {
        if (args.Document?.IsCreating ?? false)
          return;

        var settings = CommandsPlugIn.Instance.CommandSettings("PackageManager");
        var blocklist_key = "UnknownUserDataBlockList";
        // The block list stores plug-in ids as strings in the command settings; declining below
        // appends the id, so that id is not offered again.
        var blocklist = settings.GetStringList(blocklist_key, new string[0]);
        if (blocklist.Contains(args.PlugInId.ToString()))
        {
          return;
        }

        string package;
        try
        {
          package = await SearchForPackageByGuid(args.PlugInId);
          // Null means no single matching package with a suitable version, and nothing is shown.
          if(package == null)
          {
            return;
          }
        }
        catch (Exception ex)
        {
          HostUtils.DebugString($"UnknownUserData event handler encountered an unexpected error: {ex}");
          return;
        }

        StringBuilder sb = new StringBuilder();
        sb.Append($"{Localization.LocalizeString("This file contains userdata written by a plug-in that can be installed with the Package Manager.", 2259)}");
        sb.AppendLine(Environment.NewLine);
        sb.AppendFormat($"{Localization.LocalizeString("Plug-in ID: {0}", 2260)}", args.PlugInId);
        sb.AppendLine();
        sb.AppendFormat($"{Localization.LocalizeString("Package name: {0}", 2261)}", package);
        sb.AppendLine(Environment.NewLine);
        sb.AppendFormat($"{Localization.LocalizeString("Open the Package Manager to install the '{0}' package?", 2262)}", package);

        // The message box runs on the UI thread, and Invoke waits until the user answers.
        Application.Instance.Invoke(() =>
        {
          var result = Rhino.UI.Dialogs.ShowMessage(sb.ToString(), $"{Localization.LocalizeString("Package Manager", 2263)}", ShowMessageButton.YesNo, ShowMessageIcon.Question);
          if (result == ShowMessageResult.Yes)
          {
            // The window receives the same "guid:" query form that SearchForPackageByGuid sent to
            // the repositories.
            var ui = new UI.PackageManager(settings, "guid:" + args.PlugInId);
          }
          else
          {
            // The list is read again before appending, so ids added by other handlers since this
            // one started are kept.
            blocklist = settings.GetStringList(blocklist_key, new string[0]);
            blocklist = blocklist.Append(args.PlugInId.ToString()).ToArray();
            settings.SetStringList(blocklist_key, blocklist);
          }
        });
      };
    }

    /// <summary>
    /// Builds a client over every configured source, each with its own proxy-aware HTTP client, and
    /// installs into the auto-install plug-in folder. name becomes the product header, for example
    /// "rhino_userdata" for user data lookups.
    /// </summary>
    internal static YakClient CreateYakClient(string name = "rhino")
    {
      var productHeader = new ProductHeaderValue(name);

      var sources = Rhino.ApplicationSettings.PackageManagerSettings.Sources.Split(';');
      var repos = new List<IPackageRepository>();
      foreach (var source in sources)
      {
        repos.Add(PackageRepositoryFactory.Create(source, McNeel.Network.Proxy.CreateHttpClient(), productHeader));
      }
      var client = new YakClient(repos.ToArray()) { PackageFolder = HostUtils.AutoInstallPlugInFolder(true) };
      return client;
    }

    static async Task<string> SearchForPackageByGuid(Guid plugInId)
    {
      // An empty id never matches, so no search is sent.
      if (plugInId == Guid.Empty) return null;

      var yak = CreateYakClient("rhino_userdata");
      Package[] packages;

      try
      {
        // Not-found errors from the search give null, but errors from GetAll below are not caught
        // here and reach the caller.
        packages = await yak.Search(string.Format("guid:{0}", plugInId));
      }
      catch (ApiException ex) when (ex.StatusCode == 404) { return null; } // a 404 is likely due to the package being uninstalled
      catch (System.IO.FileNotFoundException) { return null; }
      catch (AggregateException ex)
      when (ex.InnerException is ApiException apiException && apiException.StatusCode == 404
        || ex.InnerException is System.IO.FileNotFoundException)
      { return null; }

      // Zero hits and several hits both count as no match, since the id cannot choose between
      // packages.
      if (packages?.Length != 1) return null;
      var versions = await yak.Version.GetAll(packages[0].Name);
      versions = versions.Where(v => v.Distributions.Where(d => d.IsCompatible(StrictVersion)).Any()).ToArray();
      if (versions.Length < 1) return null;

      bool show_pre = (CommandsPlugIn.Instance.CommandSettings("PackageManager")?.GetBool("ShowPreReleases", false)) ?? false;

      // Unlike GetUpdateablePackages there is no fallback here. With pre-releases hidden, a
      // package whose compatible versions are all pre-releases yields null.
      var latest = show_pre
        ? versions.FirstOrDefault()
        : versions.FirstOrDefault(v => !v.Prerelease);
      if (latest == null) return null;

      return packages[0].Name;
    }

    /// <summary>
    /// Installs a local .yak file and returns true once Install returns. A null, empty, non-.yak or
    /// missing path gives false, and the suffix test here is case-sensitive.
    /// </summary>
    private static bool InstallPackageFromFile(string path)
    {
      if (string.IsNullOrEmpty(path))
        return false;

      if (!path.EndsWith(".yak"))
        return false;

      if (!File.Exists(path))
        return false;

      var yak = CreateYakClient("rhino");

      // The handler is attached before Install so it sees this install. For a new package (not an
      // update) it loads each top-level .rhp in the package folder, or, if there are none, those
      // in its runtime-specific subfolder.
      yak.PackageInstalled += (sender, e) =>
      {
        if (e == null)
          return;

        RhinoApp.WriteLine($"Successfully installed {e.Name} ({e.Version})");
        if (e.IsUpdate)
          return;

        var rhps = new List<string>(Directory.EnumerateFiles(e.Path, "*.rhp", SearchOption.TopDirectoryOnly));
        if (rhps.Count == 0)
        {
          var rtfolder = HostUtils.GetRuntimeSpecificFolder(new DirectoryInfo(e.Path), true);
          foreach (var fileinfo in rtfolder.EnumerateFiles("*.rhp", SearchOption.TopDirectoryOnly))
          {
            rhps.Add(fileinfo.FullName);
          }
        }
        foreach (var rhp in rhps)
        {
          var id = PlugIn.IdFromPath(rhp);
          if (id != Guid.Empty)
          {
            var info = PlugIn.GetPlugInInfo(id);
            // Plug-ins already loaded are skipped so they are not loaded twice. An id of
            // Guid.Empty skips this check, and the file is loaded anyway.
            if (info?.IsLoaded == true)
            {
              Rhino.Runtime.HostUtils.DebugString($"Package manager: plug-in already loaded: {rhp} ({id})");
              continue;
            }
          }

          PlugIn.LoadPlugIn(rhp, out id);
        }
      };
      yak.Install(path);
      return true;
    }
  }
}
