// Stand-in for the host application's SDK: view model base, command dialogs, page layouts, unit
// controls, resource ids, render-content and factory registration, and the licence options page.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Eto.Forms;
using Rhino.Commands;
using Rhino.PlugIns;

namespace Rhino.UI
{
  public abstract partial class ViewModel
  {
    /// <summary>The length units that unit-parsing controls bound to this view model use.</summary>
    public UnitSystem Units { get; set; } = UnitSystem.Millimeters;
    public void UnitsDistanceDisplayAndPrecisionFromDoc(RhinoDoc doc) { if (doc != null) Units = doc.ModelUnitSystem; }
  }

  public static partial class EtoExtensions
  {
    /// <summary>Picking in a view needs no hidden dialog here: the action runs at once.</summary>
    public static void PushPickButton(this Control control, EventHandler<EventArgs> action) => action?.Invoke(control, EventArgs.Empty);
  }
}

namespace Rhino.UI.Controls
{
  public partial class NumericUpDownWithUnitParsing : NumericStepper
  {
    public ViewModel UnitsViewModel { get; private set; }
    public void UseViewModelUnits(ViewModel viewModel) => UnitsViewModel = viewModel;
  }

  public partial class RhinoPropertiesPageTableLayout : TableLayout { }

  public partial class RhinoDialogTableLayout : TableLayout
  {
    public RhinoDialogTableLayout() { }
    public RhinoDialogTableLayout(bool hasButtons) { }
  }

  public partial class ImageButton : Button { }
}

namespace Rhino.UI.ViewModels
{
  /// <summary>The host's licence page. The stand-in grants no licence: the page says so.</summary>
  public partial class LicenseOptionsViewModel : ViewModel
  {
    public string Status => "No licence: this host grants none.";
    public static void OptionsDialogPages(List<OptionsDialogPage> pages) => pages.Add(new LicensePage());

    class LicensePage : OptionsDialogPage
    {
      Control m_control;
      public LicensePage() : base("Licenses") { }
      public override object PageControl
      {
        get
        {
          if (m_control != null) return m_control;
          var label = new Label { DataContext = new LicenseOptionsViewModel() };
          label.TextBinding.BindDataContext((LicenseOptionsViewModel m) => m.Status);
          return m_control = label;
        }
      }
    }
  }
}

namespace Rhino.Resources
{
  public static partial class ResourceIds
  {
    public const string Tabs_TabMacroEditorSvg = "Tabs_TabMacroEditor.svg";
    public const string Svg_textFunctionSvg = "textFunction.svg";
  }

  public static partial class Assets
  {
    public static partial class Rhino
    {
      public static partial class Eto
      {
        /// <summary>The host's images are not here: a blank placeholder.</summary>
        public static partial class Bitmaps
        {
          public static global::Eto.Drawing.Bitmap TryGet(string resourceId, global::Eto.Drawing.Size size) => new global::Eto.Drawing.Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), global::Eto.Drawing.PixelFormat.Format32bppRgba);
        }
      }
    }
  }
}

namespace Rhino.Render
{
  /// <summary>The host's render content factories; a plug-in registers those its assembly holds.</summary>
  public abstract partial class FactoryBase
  {
    static readonly List<FactoryBase> g_factories = new List<FactoryBase>();
    public static IReadOnlyList<FactoryBase> Factories => g_factories;
    public static void Register(PlugIn plugIn)
    {
      foreach (var t in plugIn.Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(FactoryBase).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
        if (g_factories.All(f => f.GetType() != t)) g_factories.Add((FactoryBase)Activator.CreateInstance(t));
    }
  }

  public partial class RenderContent
  {
    static readonly List<Type> g_registered = new List<Type>();
    public static IReadOnlyList<Type> RegisteredContentTypes => g_registered;
    /// <summary>Registers every public, non-abstract render content class of the plug-in.</summary>
    public static Type[] RegisterContent(PlugIn plugin)
    {
      var types = plugin.Assembly.GetExportedTypes().Where(t => !t.IsAbstract && typeof(RenderContent).IsAssignableFrom(t)).ToArray();
      g_registered.AddRange(types.Except(g_registered));
      return types;
    }
  }
}

namespace Rhino.UI
{
  public static partial class Localization
  {
    public static string LocalizeString(string english, object assemblyOrObject, int contextId) => english;
  }
}

namespace Rhino.Runtime
{
  /// <summary>The host's Python engine is not here: Create returns null.</summary>
  public abstract partial class PythonScript
  {
    public static PythonScript Create() => null;
    public abstract bool ExecuteScript(string script);
  }
}
