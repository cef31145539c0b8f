// Stand-in for the host application's SDK: the host's panel controls (button grids, image
// buttons, check box separators), help ids, fonts, icons, unit names, file name prompts, the
// print options' selected layouts and the settings members the panels use.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Eto.Forms;

namespace Rhino.UI
{
  /// <summary>A panel that has a help topic.</summary>
  public partial interface IHelp
  {
    string HelpUrl { get; }
  }

  public static partial class Localization
  {
    public static string UnitSystemName(UnitSystem units, bool capitalize, bool singular, bool abbreviate)
    {
      if (abbreviate)
        switch (units)
        {
          case UnitSystem.Millimeters: return "mm";
          case UnitSystem.Centimeters: return "cm";
          case UnitSystem.Meters: return "m";
          case UnitSystem.Inches: return "in";
          case UnitSystem.Feet: return "ft";
        }
      var name = units.ToString().ToLowerInvariant();
      if (singular && name.EndsWith("s")) name = name.Substring(0, name.Length - 1);
      return capitalize ? char.ToUpperInvariant(name[0]) + name.Substring(1) : name;
    }
  }
}

namespace Rhino.UI.Controls
{
  /// <summary>Lays its items out in a row.</summary>
  public partial class ControlGridLayout : Panel
  {
    public ControlGridLayout()
    {
      Items.CollectionChanged += (s, e) =>
      {
        var row = new StackLayout { Orientation = Orientation.Horizontal, Spacing = 2 };
        foreach (var item in Items) row.Items.Add(item);
        Content = row;
      };
    }
    public ObservableCollection<Control> Items { get; } = new ObservableCollection<Control>();
    public Eto.Drawing.Size ItemSize { get; set; }
    public Eto.Drawing.Padding ItemPadding { get; set; }
    public bool CenterAlign { get; set; }
  }

  /// <summary>A button showing one of the host's images (none here) with a tool tip.</summary>
  public partial class ImageToolTipButton : Button
  {
    public ImageToolTipButton(string imageResourceId, string disabledImageResourceId = null, string tool_tip = null)
    {
      ToolTip = tool_tip;
      Text = tool_tip;
    }
    public bool UseOverlayIcon { get; set; }
  }

  /// <summary>A separator line with a check box and a caption.</summary>
  public partial class CheckBoxSeparator : Panel
  {
    public CheckBoxSeparator() { Content = CheckBox; }
    public CheckBox CheckBox { get; } = new CheckBox();
    public string Text { get => CheckBox.Text; set => CheckBox.Text = value; }
  }

  /// <summary>A check box that knows its sibling check boxes.</summary>
  public partial class FancyCheckBox : CheckBox
  {
    public FancyCheckBox[] Siblings { get; private set; } = new FancyCheckBox[0];
    public void SetSiblings(params FancyCheckBox[] siblings) => Siblings = siblings ?? new FancyCheckBox[0];
  }

  /// <summary>The table layout of a dockable panel.</summary>
  public partial class RhinoPanelTableLayout : TableLayout
  {
  }
}

namespace Rhino.Resources
{
  public static partial class ResourceIds
  {
    public const string LayerStateSvg = "LayerState.svg";
    public const string LayoutPng = "Layout.png";
    public const string DeleteSvg = "Delete.svg";
    public const string DeleteGraySvg = "DeleteGray.svg";
    public const string OpenSvg = "Open.svg";
    public const string HelpSvg = "Help.svg";
    public const string GearWhiteSvg = "GearWhite.svg";
    public const string GearGraySvg = "GearGray.svg";
    public const string Svg_PrintSvg = "Print.svg";
    public const string Svg_namedItemRestoreHotSvg = "namedItemRestoreHot.svg";
    public const string Svg_namedItemRestoreGraySvg = "namedItemRestoreGray.svg";
    public const string Svg_namedItemCopyHotSvg = "namedItemCopyHot.svg";
    public const string Svg_namedItemCopyGraySvg = "namedItemCopyGray.svg";
    public const string Svg_namedItemDeleteHotSvg = "namedItemDeleteHot.svg";
    public const string Svg_namedItemDeleteGraySvg = "namedItemDeleteGray.svg";
    public const string Svg_namedItemUpHotSvg = "namedItemUpHot.svg";
    public const string Svg_namedItemUpGraySvg = "namedItemUpGray.svg";
    public const string Svg_namedItemDownHotSvg = "namedItemDownHot.svg";
    public const string Svg_namedItemDownGraySvg = "namedItemDownGray.svg";
    public const string Svg_namedItemImportFrom3dmFileHotSvg = "namedItemImportFrom3dmFileHot.svg";
    public const string Svg_namedItemHelpSvg = "namedItemHelp.svg";
  }

  public static partial class Assets
  {
    public static partial class Rhino
    {
      public static partial class Eto
      {
        /// <summary>The host's icons are not here: a blank placeholder of the asked size.</summary>
        public static partial class Icons
        {
          public static global::Eto.Drawing.Icon TryGet(string resourceId, global::Eto.Drawing.Size size) =>
            new global::Eto.Drawing.Icon(1, new global::Eto.Drawing.Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), global::Eto.Drawing.PixelFormat.Format32bppRgba));
        }
      }
    }
  }

  public static partial class EtoFonts
  {
    static global::Eto.Drawing.Font Make(float size, bool bold) => new global::Eto.Drawing.Font(global::Eto.Drawing.FontFamilies.Sans, size, bold ? global::Eto.Drawing.FontStyle.Bold : global::Eto.Drawing.FontStyle.None);
    public static global::Eto.Drawing.Font NormalFont => Make(9, false);
    public static global::Eto.Drawing.Font NormalBoldFont => Make(9, true);
    public static global::Eto.Drawing.Font SmallFont => Make(8, false);
    public static global::Eto.Drawing.Font SmallBoldFont => Make(8, true);
  }
}

namespace Rhino
{
  public partial class PersistentSettings
  {
    public bool HiddenFromUserInterface { get; set; }
    public uint GetUnsignedInteger(string key, uint defaultValue) => Get(key, defaultValue);
    public void SetUnsignedInteger(string key, uint value) => Set(key, value);
    public bool TryGetStringList(string key, out string[] value) => TryGet(key, out value);
  }
}

namespace Rhino.Input
{
  public enum GetFileNameMode { Open = 0, OpenTemplate = 1, OpenImport = 2, OpenReference = 3, OpenWorksession = 4, Save = 5, SaveSmall = 6, SaveTemplate = 7, SaveWorksession = 8, Import = 9, Export = 10, ScriptFile = 11 }

  public static partial class RhinoGet
  {
    /// <summary>The file dialog is a prompt here: the typed line is the file name; Enter or Escape cancels.</summary>
    public static string GetFileName(GetFileNameMode mode, string defaultName, string title, object parent)
    {
      var gs = new Custom.GetString();
      gs.SetCommandPrompt(string.IsNullOrEmpty(title) ? "File name" : title);
      var name = gs.GetLiteralString() == GetResult.String ? gs.StringResult().Trim().Trim('"') : null;
      return string.Equals(name, "Escape", System.StringComparison.OrdinalIgnoreCase) ? null : name;
    }
  }
}

namespace Rhino.UI.Forms.ViewModels
{
  public partial class PrintOptionsViewModel
  {
    /// <summary>The layouts picked in the layouts panel, for the print dialog.</summary>
    public static System.Collections.Generic.List<uint> LayoutsPanelSelectedPages { get; set; } = new System.Collections.Generic.List<uint>();
  }
}

// Namespaces that the files import; their types are others' (declared empty here).
namespace Rhino.Render
{
  public partial class TextureMapping { }
}

namespace Rhino.Collections
{
  public partial class Point3dList : System.Collections.Generic.List<Geometry.Point3d> { }
}

namespace Rhino.UI.ObjectProperties
{
  public partial class ObjectPropertiesPageHost { }
}
