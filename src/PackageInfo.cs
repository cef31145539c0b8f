/*
 * Holds one package's details, its list of versions and an install command for a package list
 * view. A drop-down index picks an entry from Versions, and SetCommand installs that version
 * through YakClient. Install progress and any error message both land in ProgressText. After a
 * successful install, RestartRequired is set and announced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rhino.Commands;
using Command = Rhino.Commands.Command;
using Rhino.FileIO;
using Yak;
using Eto.Forms;
using Eto.Drawing;
using System.Net.WebSockets;
using System.Security.Policy;
using Rhino.UI;

class PackageInfo : ViewModel
{
  private readonly IProgress<string> m_progress_handler;
  private int m_idx = 0;
  private string m_progress_text;
  private int m_selected_grid_view_index = 0;

  public string Name { set; get; } = string.Empty;
  public string Url { set; get; } = string.Empty;
  public string Category { set; get; } = string.Empty;
  public string Version { set; get; } = string.Empty;
  public Yak.Version[] YakVersion { set; get; }
  public string Description { set; get; } = string.Empty;
  private Eto.Drawing.Color m_versionupdatecolor = Eto.Drawing.Color.FromArgb(0, 0, 0, 255);
  private string m_selected_version = string.Empty;

  public PackageInfo()
  {
    // Any exception from the awaited install is caught here and its message shown in ProgressText.
    SetCommand = new RelayCommand<object>(
      async (obj) =>
      {
        try
        {
          await SetButtonEvent();
        }
        catch (Exception ex)
        {
          ProgressText = ex.Message;
        }
      });

    // Progress reports are marshalled onto the UI thread through Application.Instance.Invoke
    // before ProgressText is set.
    m_progress_handler = new Progress<string>(
      (value) => {
        Application.Instance.Invoke(
          () => ProgressText = value
          );
      });
  }

  public int SelectedGridViewIndex
  {
    get
    {
      return m_selected_grid_view_index;
    }
    set
    {
      m_selected_grid_view_index = value;
    }
  }

  public string Authors
  {
    get
    {
      var r = YakVersion.FirstOrDefault()?.Authors ?? String.Empty;
      return r;
    }

  }

  public bool RestartRequired
  {
    set; get;
  } = false;

  public bool UpdateAvailable
  {
    get
    {
      // Versions must be set before this is read. The first entry of Versions is compared with the
      // installed version.
      return IsInstalled && InstalledVersion != Versions.FirstOrDefault();
    }
  }

  public bool IsInstalled
  {
    get
    {
      return !String.IsNullOrEmpty(InstalledVersion);
    }
  }

  public Eto.Drawing.Icon Icon { set; get; }

  public string SelectedVersion 
  { 
    get 
    {
      // The getter always reads Versions at DropDownIndex, so the drop-down decides the result.
      // The index must fall within Versions.
      m_selected_version = Versions[DropDownIndex];
      return m_selected_version;
    }
    set => SetProperty(value, ref m_selected_version);
  }
  public string InstalledVersion
  {
    set; get;
  } = null;
  public List<string> Versions
  {
    set; get;
  }
  public Eto.Drawing.Color VersionUpdateColor
  {
    get
    {
      // Alpha is 230 when the installed version differs from the first entry, including when
      // nothing is installed (null); otherwise it is 0, fully transparent.
      m_versionupdatecolor = Eto.Drawing.Color.FromArgb( InstalledVersion != Versions.FirstOrDefault() ? 230 : 0 , 0, 0, 255);
      return m_versionupdatecolor;
    }
  }

  public int DropDownIndex
  {
      get
      {
        // A negative stored index, such as -1, is reset to 0 on read.
        if( m_idx < 0 )
        {
          m_idx = 0;
        }
        return m_idx;
      }
      
      set => SetProperty(value, ref m_idx);

  }
  public string TruncatedDescription
  {
    get
    {
      var truncated_description = Description;
      // A 100-character description becomes its first 75 characters plus "...", 78 in all.
      if (truncated_description.Length > 75)
      {
        truncated_description = $"{Description.Substring(0, 75)}...";
      }

      return truncated_description;
    }
  }

  public string ProgressText
  {
    get
    {
      return m_progress_text;
    }
    set => SetProperty(value, ref m_progress_text);
  }

  public ICommand SetCommand { get; }


  private async Task SetButtonEvent()
  {
    var client = new YakClient();
    await client.Install(Name, SelectedVersion, m_progress_handler);
    // RestartRequired is a plain auto-property, so its change notice is raised explicitly.
    RestartRequired = true;
    RaisePropertyChanged(nameof(RestartRequired));
  }

 
}
