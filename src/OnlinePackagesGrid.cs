/*
 * Builds the Eto views and view models for browsing server packages and installed packages, with
 * CS0618 obsolete-member warnings suppressed for the rest of the file. Each view model's
 * constructor blocks on YakClient network calls and fills a FilterCollection of PackageInfo
 * entries with names, version lists, descriptions and installed versions. The side panels bind
 * every control to a PackageInfo data context, so they show whichever package is assigned.
 * Installs go through YakClient.Install with a Progress<string> whose reports are marshalled onto
 * the UI thread. The grid expects an InstalledPackagesViewModel as its data context.
 */
#pragma warning disable 0618

using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Rhino;
using Yak;
using System.Linq;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using Rhino.UI.Controls;

/// <summary>
/// Details panel for one server package; every binding expects the DataContext to be a PackageInfo
/// and resolves when that context is assigned.
/// </summary>
internal class OnlinePackagesInfoSidePanel : Panel
{
    /// <summary>
    /// Kept as a property so the DataContextChanged handler can reach it after the constructor
    /// returns.
    /// </summary>
    Label Progresslabel { get; set; }

    public OnlinePackagesInfoSidePanel()
    {
        // Subscribed first so the progress text is cleared whenever a different package is shown,
        // and a message from the previous package does not linger.
        DataContextChanged += PackagesInfoSidePanel_DataContextChanged;

        var name_text = new Label();
        name_text.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.Name);

        var authors_text = new Label();
        authors_text.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.Authors);

        var url_text = new Label();
        url_text.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.Url);

        var version_text = new Label();
        version_text.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.Version);

        var version_dropdown = new DropDown();
        // The dropdown lists the package's version numbers, and its selected index is bound to
        // DropDownIndex, so picking a version writes back to the PackageInfo.
        version_dropdown.BindDataContext((DropDown c) => c.DataStore, (PackageInfo m) => m.Versions);
        version_dropdown.SelectedIndexBinding.BindDataContext((PackageInfo m) => m.DropDownIndex);

        var description_text = new TextArea { Wrap = true, ReadOnly = true };
        description_text.BindDataContext((TextArea c) => c.Text, (PackageInfo m) => m.Description);

        var installed_version_text = new Label();
        installed_version_text.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.InstalledVersion);
        // Colour comes from the PackageInfo, letting the installed version stand out when it
        // differs from what the package reports.
        installed_version_text.BindDataContext((Label c) => c.TextColor, (PackageInfo m) => m.VersionUpdateColor);

        Progresslabel = new Label();
        Progresslabel.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.ProgressText);

        var application_restart_label = new Label
        {
            Text = "Application Restart Required".Localize(),
            TextColor = Color.FromArgb(200, 0, 0, 255),
            TextAlignment = TextAlignment.Right,
        };
        application_restart_label.BindDataContext((Label c) => c.Visible, (PackageInfo m) => m.RestartRequired);

        // Same text and binding as application_restart_label; this one sits in the top row, the
        // other in the bottom stack, so both appear or hide together with RestartRequired.
        var restart_required = new Label
        {
            Text = "Application Restart Required".Localize(),
            TextColor = Color.FromArgb(200, 0, 0, 255),
            TextAlignment = TextAlignment.Right,
        };
        restart_required.BindDataContext((Label c) => c.Visible, (PackageInfo m) => m.RestartRequired);

        var install_button = new Button { Text = "Install".Localize() };

        // The install action is whatever SetCommand the current PackageInfo exposes, so this panel
        // holds no install logic of its own.
        install_button.BindDataContext((Button c) => c.Command, (PackageInfo m) => m.SetCommand);

        // Rows from top to bottom: restart notice, name/author/version/installed grid, divider, a
        // description row that takes the spare height, and a bottom stack with progress, restart
        // notice and the install button.
        var layout = new TableLayout
        {
            Rows = {
                new TableRow(
                        new TableCell(restart_required){ ScaleWidth = true }
                        ),
                new TableRow
                {
                    Cells =
                    {
                        new TableLayout
                        {
                            Padding = 4,
                            Spacing = new Size(6, 6),
                            Rows = {
                                new TableRow( new TableCell { Control = new Label { Text = "Name:".Localize() }, ScaleWidth = false}, new TableCell { Control = name_text, ScaleWidth = true} ),
                                new TableRow( new TableCell { Control = new Label { Text = "Author:".Localize() }, ScaleWidth = false}, new TableCell { Control = authors_text, ScaleWidth = true} ),
                                new TableRow( new TableCell { Control = new Label { Text = "Version:".Localize() }, ScaleWidth = false}, new TableCell { Control = version_dropdown, ScaleWidth = false}, new TableCell { ScaleWidth = true}),
                                new TableRow( new TableCell { Control = new Label { Text = "Installed: ".Localize()}, ScaleWidth = false}, new TableCell { Control = installed_version_text, ScaleWidth = true})
                         }
                        }
                    },
                },
                new TableRow(new TableCell(new Divider(), true)),
                new TableRow
                {
                    Cells =
                    {
                        new TableLayout
                        {
                            Rows = {
                                new Panel
                                {
                                    Padding = 5,
                                    Content = new TableLayout
                                    {
                                        Rows =
                                        {
                                            new TableRow( new TableCell { Control = description_text} ) { ScaleHeight = true }
                                        }
                                    }
                                }
                             }
                        }
                    },
                    ScaleHeight = true
                },
                new TableRow(new TableCell(
                    new StackLayout
                        {
                            Orientation = Orientation.Vertical,
                            Padding = 5,
                            HorizontalContentAlignment = HorizontalAlignment.Right,
                            Items =
                            {
                                new StackLayoutItem(Progresslabel, HorizontalAlignment.Left, false),
                                new StackLayoutItem(application_restart_label, HorizontalAlignment.Left, false),
                                new StackLayoutItem(install_button, VerticalAlignment.Bottom, true),
                            },
                        })
                    )
            }
        };

        Content = layout;
    }

    void PackagesInfoSidePanel_DataContextChanged(object sender, System.EventArgs e)
    {
        // Sets the label directly; the ProgressText binding can overwrite it on the next change
        // notification.
        Progresslabel.Text = string.Empty;
    }
}

/// <summary>
/// Loads every server package at construction and exposes an install command that reports progress
/// through ProgressText.
/// </summary>
internal class OnlinePackagesViewModel : ViewModel
{
    string m_progress_text = null;
    /// <summary>
    /// Readonly but assigned in the constructor; passed to every Install call so progress lands in
    /// ProgressText.
    /// </summary>
    readonly Progress<string> m_progress_handler = null;
    public string ProgressText 
    {
        get
        {
            return m_progress_text;
        }
        set
        {
            // SetProperty stores the value and raises the change notification under the name the
            // bindings listen for.
            SetProperty(value, ref m_progress_text, "ProgressText");
        }
    }

    /// <summary>
    /// Must be set before InstallCommand runs; InstallButtonEvent dereferences it without a null
    /// check, and a null here surfaces as the progress message.
    /// </summary>
    public PackageInfo SelectedPackageInfo { get; set; }

    public ICommand InstallCommand { get; }

    /// <summary>
    /// Installs the selected version; RestartRequired is only set after the await completes, so a
    /// failed install leaves the flag false and the exception reaches the command's catch.
    /// </summary>
    async Task InstallButtonEvent()
    {
        var yak_client = new YakClient();

        await yak_client.Install(SelectedPackageInfo.Name, SelectedPackageInfo.SelectedVersion, m_progress_handler);
        RestartRequired = true;

        // RestartRequired is an auto-property that does not notify, so the change is raised by
        // hand.
        RaisePropertyChanged(nameof(RestartRequired));
    }

    public bool RestartRequired { get; set;}

    /// <summary>
    /// Every server call is awaited with .Result, so constructing this view model blocks the
    /// calling thread until all lists arrive, and a failed request throws out of the constructor
    /// wrapped in an AggregateException.
    /// </summary>
    public OnlinePackagesViewModel()
    {
        // The async lambda is fire-and-forget from the command's point of view; an exception from
        // the install is shown as the progress text instead of being returned to the caller.
        InstallCommand = new RelayCommand<object>(async (obj) => 
        {
            try
            {
                await InstallButtonEvent();
            }
            catch (Exception ex)
            {
                ProgressText = ex.Message;
            }
        });

        m_progress_handler = new Progress<string>(value => 
        {
            // Invoke runs the property set on the UI thread, because the bound label must be
            // updated there.
            Application.Instance.Invoke( ()=> { return ProgressText = value; });
        });

        // A single icon instance is shared by every entry in the list.
        var icon = Icon.FromResource("Commands.Resources.rhp_file@2x.png", GetType().Assembly);

        Packages = new FilterCollection<PackageInfo>();

        var yak_client = new YakClient();

        var yak_packages_t = yak_client.Package.GetAll();

        // One extra blocking request per package: with 50 packages this makes 51 requests in
        // total.
        foreach (var p in yak_packages_t.Result)
        {
            var yak_package = yak_client.Version.GetAll(p.Name);

            // Packages whose version lookup returns null are left out of the list entirely.
            if (yak_package.Result == null)
                continue;

            Packages.Add(new PackageInfo()
            {
                Name = p.Name,
                Version = p.Version = yak_package.Result.FirstOrDefault()?.Number,
                Description = yak_package.Result.FirstOrDefault()?.Description,
                Url = p.Url,
                Icon = icon,
                Versions = yak_package.Result.Select(v => v.Number).ToList(),
                YakVersion = yak_package.Result
            });
        }

        // Local installed list, used only to mark which server entries are already installed.
        var ps = yak_client.List();

        // Matches by name; an installed package absent from the server list is ignored, and each
        // match sets InstalledVersion on every entry with that name.
        foreach (var p in ps)
        {
            foreach(var package in Packages)
            {
                if (p.Name != package.Name)
                    continue;

                package.InstalledVersion = p.Version;
            }
        }
    }

    public FilterCollection<PackageInfo> Packages { get; }
}

/// <summary>
/// Single-column list of installed packages drawn by a custom cell, with no header and single
/// selection.
/// </summary>
internal sealed class InstalledPackagesGrid : GridView
{
    public InstalledPackagesGrid()
    {
        Width = 400;
        ShowHeader = false;
        AllowMultipleSelection = false;

        var col = new GridColumn
        {
            DataCell = CustomCell.Create<CustomGridCellPackageStack>(),
            Width = 395
        };
        Columns.Add(col);
        // The DataStore binding only resolves when the grid's DataContext is an
        // InstalledPackagesViewModel.
        this.BindDataContext(c => c.DataStore, (InstalledPackagesViewModel m) => m.Packages);
    }
}

/// <summary>
/// Details panel for one installed package, with an update button that installs the selected
/// version in place.
/// </summary>
internal class InstalledPackagesInfoSidePanel : Panel
{
    Label Progresslabel { get; set; }

    public InstalledPackagesInfoSidePanel()
    {
        DataContextChanged += InstalledPackagesInfoSidePanel_DataContextChanged;

        var name_text = new Label();
        name_text.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.Name);

        var authors_text = new Label();
        // Shows the package Url and sits in the "Url:" row, while info_text carries the authors.
        authors_text.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.Url);

        var version_text = new Label();
        version_text.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.Version);
        version_text.BindDataContext((Label c) => c.TextColor, (PackageInfo m) => m.VersionUpdateColor);

        var info_text = new Label();
        info_text.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.Authors);

        var description_text = new TextArea();
        description_text.BindDataContext((TextArea c) => c.Text, (PackageInfo m) => m.Description);
        description_text.Wrap = true;
        description_text.ReadOnly = true;

        var installed_version_text = new Label();
        installed_version_text.BindDataContext((Label c) => c.Text, (PackageInfo m) => m.Version);
        installed_version_text.BindDataContext((Label c) => c.TextColor, (PackageInfo m) => m.VersionUpdateColor);

        var restart_required = new Label
        {
            Text = "Application Restart Required".Localize(),
            TextColor = Color.FromArgb(200, 0, 0, 255),
        };
        restart_required.BindDataContext((Label c) => c.Visible, (PackageInfo m) => m.RestartRequired);

        // Not bound; its text comes only from the progress handler, the update button's catch
        // block, and the clear on context change.
        Progresslabel = new Label();

        // Created per panel instance; each report is invoked onto the UI thread before touching
        // the label.
        var progress_handler = new Progress<string>(value =>
        {
            Application.Instance.Invoke(()=> { return Progresslabel.Text = value; });
        });

        var update_button = new Button { Text = "Update".Localize() };
        // The button is hidden unless the current PackageInfo reports an available update.
        update_button.BindDataContext((Button c) => c.Visible, (PackageInfo m) => m.UpdateAvailable);

        update_button.Click += async (object sender, EventArgs e) =>
        {
            // The button inherits the panel's DataContext, so this is the package currently shown;
            // any other context makes the click do nothing.
            var pi = (sender as Button)?.DataContext as PackageInfo;

            if (pi == null)
            {
                return;
            }
            try
            {
                var yak = new YakClient();
                await yak.Install(pi.Name, pi.SelectedVersion, progress_handler);
                pi.RestartRequired = true;
                // Set directly as well as through the bound property, so the notice shows even if
                // RestartRequired raises no change notification.
                restart_required.Visible = true;

                // Re-reads the local list after installing and matches by Url rather than name to
                // refresh both version fields on the shown package.
                var ps = yak.List();
                foreach (var p in ps)
                {
                    if (p.Url != pi.Url)
                        continue;

                    pi.Version = p.Version;
                    pi.InstalledVersion = p.Version;
                }
            }
            catch (Exception ex)
            {
                // Install failures stop before RestartRequired is set, so only the message is
                // shown.
                Progresslabel.Text = ex.Message;
            }
        };

        var layout = new TableLayout
        {
            Rows = {
                new TableRow
                {
                    Cells =
                    {
                        new TableLayout
                        {
                            Padding = 4,
                            Spacing = new Size(6, 6),
                            Rows = {
                                new TableRow( new TableCell { Control = new Label { Text = "Name:".Localize() }, ScaleWidth = false}, new TableCell { Control = name_text, ScaleWidth = false} ),
                                new TableRow( new TableCell { Control = new Label { Text = "Author:".Localize() }, ScaleWidth = false}, new TableCell { Control = info_text, ScaleWidth = false} ),
                                new TableRow( new TableCell { Control = new Label { Text = "Installed: ".Localize() }, ScaleWidth = false}, new TableCell { Control = installed_version_text, ScaleWidth = false} ),
                                new TableRow( new TableCell { Control = new Label { Text = "Url:".Localize() }, ScaleWidth = false}, new TableCell { Control = authors_text, ScaleWidth = false} )
                         }
                        }
                    },
                },
                new TableRow
                {
                    Cells =
                    {
                        new TableLayout
                        {
                            Rows =
                            {
                                new TableRow( new TableCell { Control = description_text } ) { ScaleHeight = true}
                            }
                        }
                    },
                    ScaleHeight = true
                },
                new TableRow(new TableCell(
                    new StackLayout
                        {
                            Orientation = Orientation.Vertical,
                            Padding = 5,
                            HorizontalContentAlignment = HorizontalAlignment.Right,
                            Items =
                            {
                                new StackLayoutItem(Progresslabel, HorizontalAlignment.Left, false),
                                new StackLayoutItem(restart_required, HorizontalAlignment.Left, false),
                                new StackLayoutItem(update_button, VerticalAlignment.Bottom, true),
                            },
                        })
                    )
            }
        };

        Content = layout;
    }

    void InstalledPackagesInfoSidePanel_DataContextChanged(object sender, System.EventArgs e)
    {
        Progresslabel.Text = string.Empty;
    }
}

/// <summary>
/// Builds the installed-package list by looking up each local package on the server.
/// </summary>
internal class InstalledPackagesViewModel : ViewModel
{
    public FilterCollection<PackageInfo> Packages { get; }

    public InstalledPackagesViewModel()
    {
        var yak_client = new YakClient();

        // Local list first; only packages found here get a server lookup.
        var installed = yak_client.List();

        var icon = Icon.FromResource("Commands.Resources.rhp_file@2x.png", GetType().Assembly);

        Packages = new FilterCollection<PackageInfo>();

        foreach (var p in installed)
        {
            var yak_package = yak_client.Version.GetAll(p.Name);
            // Blocks on the network per installed package; a null result is skipped, as in the
            // online view model.
            var yak_package_result = yak_package.Result;
            if (yak_package_result == null)
                continue;

            // Stays empty when the installed version number is missing from the server list; if
            // several entries match, the last one wins.
            var description = string.Empty;

            foreach (var d in yak_package_result)
            {
                if (p.Version == d.Number)
                {
                    description = d.Description;
                }
            }

            // Version and InstalledVersion both start as the locally installed number; Versions
            // holds every number the server returned for this package.
            Packages.Add(new PackageInfo()
            {
                Name = p.Name,
                Versions = yak_package_result.Select(v => v.Number).ToList(),
                Url = p.Url,
                Version = p.Version,
                InstalledVersion = p.Version,
                Icon = icon,
                YakVersion = yak_package_result,
                Description = description
            });
        }
    }
}
