// Stand-in for the host application's SDK: dialog, panel and control classes that the developer
// test commands use. Plain Eto controls that keep their values; nothing is drawn.
using System;
using System.Drawing;
using System.Linq;
using Eto.Forms;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Rhino.UI
{
  public abstract partial class ViewModel
  {
    /// <summary>Asked before a dialog over this view model closes with OK.</summary>
    public virtual bool OkToClose(object parent) => true;
  }

  /// <summary>The host's dialog base.</summary>
  public partial class Dialog : Eto.Forms.Dialog { }
}

namespace Rhino.UI.Forms
{
  public partial class CommandDialog
  {
    [Flags]
    public enum ShowButtons { None = 0, OK = 1, Cancel = 2, OKCancel = 3, OkCancel = 3, Ok = 1, Help = 4, OKCancelHelp = 7 }
    public static ShowButtons DefaultShowButtons => ShowButtons.OKCancelHelp;
    public ShowButtons Buttons { get; set; } = DefaultShowButtons;
  }
}

namespace Rhino.UI.Controls
{
  /// <summary>A named colour, as the host's colour lists hold them.</summary>
  public partial class NamedColor
  {
    public NamedColor(string name, Color color) { Name = name; Color = color; }
    public string Name { get; }
    public Color Color { get; }
  }

  /// <summary>The host's dialog body panel.</summary>
  public partial class RhinoDialogPanel : Panel { }

  /// <summary>A label whose text stays aligned with the controls beside it.</summary>
  public partial class StaticAlignedLabel : Label { }

  /// <summary>A panel drawn with a border.</summary>
  public partial class PanelWithBorder : Panel { }
}

namespace Rhino.UI.ObjectProperties
{
  /// <summary>The host's object properties panel for a set of objects: lists them.</summary>
  public partial class ObjectPropertiesPanel : Panel
  {
    readonly ListBox m_list = new ListBox();
    public ObjectPropertiesPanel(uint documentSerialNumber, RhinoObject[] selectedObjects)
    {
      Content = m_list;
      UpdateSelectedObjects(documentSerialNumber, selectedObjects);
    }
    public void UpdateSelectedObjects(uint documentSerialNumber, RhinoObject[] selectedObjects)
    {
      m_list.Items.Clear();
      foreach (var o in selectedObjects ?? new RhinoObject[0])
        m_list.Items.Add($"{o.ShortDescription(false)} {o.Id}");
    }
  }
}

namespace Rhino.UI.Runtime
{
  /// <summary>Turns the host's native window handles into Eto controls: here an empty panel.</summary>
  public partial class PlatformServiceProvider
  {
    public Control ToEtoControl(IntPtr nativeControl) => new Panel();
  }
}

namespace Rhino.UI
{
  public abstract partial class StackedDialogPage
  {
    /// <summary>Makes another page of the dialog the active one; the stand-in's dialog only says which.</summary>
    public bool SetActivePageTo(string pageName, bool documentPropertiesPage)
    {
      RhinoApp.WriteLine($"Active page: {pageName}");
      return true;
    }
  }

  /// <summary>The host's images: every id stands for a blank placeholder.</summary>
  public static partial class ImageResources
  {
    public static System.Collections.Generic.Dictionary<Guid, Tuple<string, string>> ImageIdMap { get; } = new System.Collections.Generic.Dictionary<Guid, Tuple<string, string>>
    {
      { new Guid("0A7E5C43-81B2-4D5F-9E60-3C1B2A4D5E6F"), Tuple.Create("placeholder.svg", "Placeholder") },
    };
    public static string SvgFromResourceId(Guid id, bool darkMode) => "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\"/>";
    public static Bitmap CreateBitmap(Guid id, int width, int height, bool darkMode) => new Bitmap(width, height);
  }
}

namespace Rhino.Display
{
  public partial class DisplayPipelineAttributes
  {
    public enum BackfaceStyle { UseFrontFaceSettings = 0, Cull = 1, UseObjectColor = 2, UseCustomColor = 3, UseObjectBackFaceColor = 4 }
    public BackfaceStyle BackfaceDisplayStyle { get; set; }
  }

  public partial class DisplayModeDescription
  {
    DisplayPipelineAttributes m_attributes;
    /// <summary>The mode's attributes; changes to them take effect with UpdateDisplayMode.</summary>
    public DisplayPipelineAttributes DisplayAttributes => m_attributes ??= new DisplayPipelineAttributes { EnglishName = EnglishName };
    public static bool UpdateDisplayMode(DisplayModeDescription displayMode) => displayMode != null;
  }
}

namespace Rhino.UI.DialogPanels
{
  /// <summary>The host's display properties panel.</summary>
  public partial class DisplayPropertiesPanel
  {
    public static Guid PanelId => new Guid("B68E9E9F-C79C-473C-A4D0-9E6D8D0F2A11");
  }

  /// <summary>The host's mesh properties dialog: counts of the document's meshes.</summary>
  public partial class DetailedMeshPropertiesDialog : Eto.Forms.Dialog
  {
    public DetailedMeshPropertiesDialog(RhinoDoc doc)
    {
      Title = "Mesh properties";
      var meshes = doc.Objects.Select(o => o.Geometry).OfType<Rhino.Geometry.Mesh>().ToList();
      Content = new Label { Text = $"{meshes.Count} meshes, {meshes.Sum(m => m.Vertices.Count)} vertices, {meshes.Sum(m => m.Faces.Count)} faces" };
    }
    public void ShowSemiModal(RhinoDoc doc, Window owner)
    {
      RhinoApp.WriteLine(((Label)Content).Text);
      ShowModal(owner);
    }
  }
}

namespace Rhino.Geometry
{
  public partial class NurbsSurface
  {
    public int CVCount(int direction) => direction == 0 ? Points.CountU : Points.CountV;
  }
}

namespace Rhino.Resources
{
  public static partial class ResourceIds
  {
    public const string TestResolutionIco = "TestResolution.ico";
  }
}
