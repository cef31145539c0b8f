using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Yak;
using Commands.UI;

namespace Commands.Commands.UI
{
  /// <summary>
  /// The package manager window: browse and search the package sources, install a version, and
  /// list, update or uninstall the installed packages. Opening it shows the window at once.
  /// </summary>
  public class PackageManager
  {
    readonly PersistentSettings m_settings;
    readonly TextBox m_search = new TextBox { PlaceholderText = "Search" };
    readonly GridView m_online_grid;
    readonly InstalledPackagesGrid m_installed_grid = new InstalledPackagesGrid();
    readonly OnlinePackagesInfoSidePanel m_online_side = new OnlinePackagesInfoSidePanel();
    readonly InstalledPackagesInfoSidePanel m_installed_side = new InstalledPackagesInfoSidePanel();
    readonly TabControl m_tabs = new TabControl();
    OnlinePackagesViewModel m_online;
    InstalledPackagesViewModel m_installed;
    SidePanelType m_side = SidePanelType.Online;

    public static PackageManager Current { get; private set; }
    public Form Window { get; }
    public bool UpdateMode { get; }

    public PackageManager(PersistentSettings settings, string searchTerm = null, bool updateMode = false)
    {
      m_settings = settings;
      UpdateMode = updateMode;

      m_online_grid = new GridView { ShowHeader = false, AllowMultipleSelection = false, Width = 400 };
      m_online_grid.Columns.Add(new GridColumn { DataCell = CustomCell.Create<CustomGridCellPackageStack>(), Width = 395 });
      m_online_grid.SelectedItemsChanged += (s, e) => m_online_side.DataContext = m_online_grid.SelectedItem;
      m_installed_grid.SelectedItemsChanged += (s, e) => m_installed_side.DataContext = m_installed_grid.SelectedItem;

      var uninstall = new Button { Text = "Uninstall" };
      uninstall.Click += (s, e) => { if (m_installed_grid.SelectedItem is PackageInfo p) Uninstall(p.Name); };

      m_search.Text = searchTerm ?? string.Empty;
      m_search.TextChanged += (s, e) => Search(m_search.Text);

      m_tabs.Pages.Add(new TabPage(new TableLayout(new TableRow(m_search), new TableRow(new TableLayout(new TableRow(m_online_grid, new TableCell(m_online_side, true)))) { ScaleHeight = true })) { Text = "Browse" });
      m_tabs.Pages.Add(new TabPage(new TableLayout(new TableRow(new TableLayout(new TableRow(m_installed_grid, new TableCell(m_installed_side, true)))) { ScaleHeight = true }, new TableRow(uninstall))) { Text = "Installed" });
      m_tabs.SelectedIndexChanged += (s, e) => m_side = m_tabs.SelectedIndex == 1 ? SidePanelType.Installed : SidePanelType.Online;

      Window = new Form { Title = "Package Manager", ClientSize = new Size(800, 600), Content = m_tabs };
      Window.Closed += (s, e) => { if (Current == this) Current = null; };

      Refresh();
      Search(m_search.Text);
      if (updateMode)
        m_tabs.SelectedIndex = 1;

      Current = this;
      Window.Show();
      RhinoApp.WriteLine($"Package Manager: {Listed.Length} package(s) listed, {Installed.Length} installed" + (string.IsNullOrEmpty(searchTerm) ? "" : $" (search \"{searchTerm}\")") + (Updatable.Length > 0 ? $", updates for {string.Join(", ", Updatable)}" : ""));
    }

    /// <summary>The panel beside the grid of the open tab.</summary>
    internal SidePanelType SidePanel => m_side;

    /// <summary>Names in the browse grid after the search.</summary>
    public string[] Listed => m_online.Packages.Select(p => p.Name).ToArray();

    /// <summary>Installed packages as "name version".</summary>
    public string[] Installed => m_installed.Packages.Select(p => p.Name + " " + p.InstalledVersion).ToArray();

    public string[] Updatable => m_installed.Packages.Where(p => p.UpdateAvailable).Select(p => p.Name).ToArray();

    bool ShowPreReleases => m_settings?.GetBool("ShowPreReleases", false) ?? false;

    /// <summary>Reads the sources and the installed packages again.</summary>
    public void Refresh()
    {
      m_online = new OnlinePackagesViewModel();
      m_installed = new InstalledPackagesViewModel();
      if (!ShowPreReleases)
        foreach (var p in m_online.Packages.Concat(m_installed.Packages))
          HidePreReleases(p);
      m_online_grid.DataStore = m_online.Packages;
      m_installed_grid.DataContext = m_installed;
      if (UpdateMode)
        m_installed.Packages.Filter = p => p.UpdateAvailable;
      Search(m_search.Text);
    }

    static void HidePreReleases(PackageInfo p)
    {
      var released = p.YakVersion?.Where(v => !v.Prerelease).ToArray();
      if (released == null || released.Length == 0)
        return;
      p.YakVersion = released;
      p.Versions = released.Select(v => v.Number).ToList();
    }

    /// <summary>
    /// Filters the browse grid to the packages the sources find for the term ("guid:" finds by
    /// plug-in id); an empty term lists every package.
    /// </summary>
    public void Search(string term)
    {
      if (m_online == null)
        return;
      if (string.IsNullOrWhiteSpace(term))
      {
        m_online.Packages.Filter = null;
        return;
      }
      var found = new HashSet<string>(Commands.PackageManager.CreateYakClient().Search(term.Trim()).Result.Select(p => p.Name), StringComparer.OrdinalIgnoreCase);
      m_online.Packages.Filter = p => found.Contains(p.Name);
    }

    PackageInfo Find(IEnumerable<PackageInfo> packages, string name) =>
      packages.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
      ?? throw new ArgumentException($"No package named \"{name}\"");

    /// <summary>Selects a package in the browse grid and runs its install command for the version (the newest when null).</summary>
    public void Install(string name, string version = null)
    {
      var p = Find(m_online.Packages, name);
      m_online_grid.SelectedRow = m_online.Packages.IndexOf(p);
      p.DropDownIndex = version == null ? 0 : Math.Max(0, p.Versions.IndexOf(version));
      RunInstall(p);
    }

    /// <summary>Installs the newest version of an installed package.</summary>
    public void Update(string name)
    {
      var p = Find(m_installed.Packages, name);
      p.DropDownIndex = 0;
      RunInstall(p);
    }

    /// <summary>Runs the package's install command (as its button does) and waits for it to finish.</summary>
    void RunInstall(PackageInfo p)
    {
      var version = p.SelectedVersion;
      using (var done = new System.Threading.ManualResetEventSlim())
      {
        System.ComponentModel.PropertyChangedEventHandler finished = (s, e) => { if (e.PropertyName == nameof(PackageInfo.RestartRequired)) done.Set(); };
        p.PropertyChanged += finished;
        p.SetCommand.Execute(null);
        var ok = done.Wait(TimeSpan.FromSeconds(60));
        p.PropertyChanged -= finished;
        RhinoApp.WriteLine(ok ? $"Package Manager: {p.Name} {version} installed, restart to load it" : $"Package Manager: installing {p.Name} {version} did not finish");
      }
      Refresh();
    }

    /// <summary>Uninstalls a package; its files go at the next start's clean-up.</summary>
    public void Uninstall(string name)
    {
      Find(m_installed.Packages, name);
      Commands.PackageManager.CreateYakClient().Uninstall(name);
      CommandsPlugIn.PackageManagerApplicationRestartRequired = true;
      RhinoApp.WriteLine($"Package Manager: {name} uninstalled, restart to finish");
      Refresh();
    }
  }
}
