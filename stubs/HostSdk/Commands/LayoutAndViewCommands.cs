// Stand-in for the host application's SDK: view events (create, rename, activate, destroy), page
// view events, details, custom undo and the host's layout, viewport and selection commands.
using System;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Rhino.Display
{
  public class ViewEventArgs : EventArgs
  {
    internal ViewEventArgs(RhinoView view) { View = view; }
    public RhinoView View { get; }
  }

  public class PageViewSpaceChangeEventArgs : EventArgs
  {
    internal PageViewSpaceChangeEventArgs(RhinoPageView pageView, Guid newActiveViewportId, Guid oldActiveViewportId) { PageView = pageView; NewActiveDetailId = newActiveViewportId; OldActiveDetailId = oldActiveViewportId; }
    public RhinoPageView PageView { get; }
    public Guid NewActiveDetailId { get; }
    public Guid OldActiveDetailId { get; }
  }

  public class PageViewPropertiesChangeEventArgs : EventArgs
  {
    internal PageViewPropertiesChangeEventArgs(RhinoPageView pageView) { PageView = pageView; }
    public RhinoPageView PageView { get; }
    public RhinoDoc Document => PageView?.Document;
  }

  public partial class RhinoView
  {
    public static event EventHandler<ViewEventArgs> Create;
    public static event EventHandler<ViewEventArgs> Rename;
    public static event EventHandler<ViewEventArgs> SetActive;
    public static event EventHandler<ViewEventArgs> Destroy;
    internal static void RaiseCreate(RhinoView view) => Create?.Invoke(null, new ViewEventArgs(view));
    internal static void RaiseRename(RhinoView view) => Rename?.Invoke(null, new ViewEventArgs(view));
    internal static void RaiseSetActive(RhinoView view) => SetActive?.Invoke(null, new ViewEventArgs(view));
    internal static void RaiseDestroy(RhinoView view) => Destroy?.Invoke(null, new ViewEventArgs(view));
    public static RhinoView FromRuntimeSerialNumber(uint serialNumber) => RhinoDoc.OpenDocuments().SelectMany(d => d.Views).FirstOrDefault(v => v.RuntimeSerialNumber == serialNumber);
    /// <summary>Closes the view: it leaves the document's view table.</summary>
    public bool Close() => Document.Views.Remove(this);
  }

  public partial class RhinoPageView
  {
    public static event EventHandler<PageViewSpaceChangeEventArgs> PageViewSpaceChange;
    public static event EventHandler<PageViewPropertiesChangeEventArgs> PageViewPropertiesChange;
    internal static void RaisePropertiesChange(RhinoPageView page) => PageViewPropertiesChange?.Invoke(null, new PageViewPropertiesChangeEventArgs(page));
    /// <summary>A copy of the page with the given name, placed after the pages.</summary>
    public RhinoPageView Duplicate(bool duplicatePageGeometry)
    {
      // The argument is ignored, and only an empty page of the same size is added; the host's
      // Duplicate also copies the layout's details, and its page geometry when the argument is
      // true.
      var copy = Document.Views.AddPageView(PageName + " (copy)", PageWidth, PageHeight);
      return copy;
    }
  }
}

namespace Rhino.DocObjects
{
  public partial class DetailViewObject : RhinoObject
  {
    public override ObjectType ObjectType => ObjectType.Detail;
    public Display.RhinoViewport Viewport { get; internal set; }
  }

  public partial class ModelComponent
  {
    /// <summary>A name is valid when it is not empty, has no leading or trailing blanks and no control characters.</summary>
    public static bool IsValidComponentName(string name) => !string.IsNullOrEmpty(name) && name.Trim() == name && !name.Any(char.IsControl) && !name.Contains("::");
  }
}

namespace Rhino.Commands
{
  public class CustomUndoEventArgs : EventArgs
  {
    internal CustomUndoEventArgs(RhinoDoc doc, string description, bool createdByRedo) { Document = doc; ActionDescription = description; CreatedByRedo = createdByRedo; }
    public RhinoDoc Document { get; }
    public string ActionDescription { get; }
    public bool CreatedByRedo { get; }
    public object Tag { get; internal set; }
  }
}

namespace Rhino
{
  public partial class RhinoDoc
  {
    readonly System.Collections.Generic.List<(string, EventHandler<CustomUndoEventArgs>)> m_custom_undo = new System.Collections.Generic.List<(string, EventHandler<CustomUndoEventArgs>)>();
    readonly System.Collections.Generic.List<(string, EventHandler<CustomUndoEventArgs>)> m_custom_redo = new System.Collections.Generic.List<(string, EventHandler<CustomUndoEventArgs>)>();
    /// <summary>Keeps the handler as the newest undo step; the host's Undo command calls it.</summary>
    public bool AddCustomUndoEvent(string description, EventHandler<CustomUndoEventArgs> handler)
    {
      // Each handler here is its own step on a list of this document, and only
      // UndoRecordingEnabled is checked; in the host the step joins the undo record of the command
      // that adds it, and a new step drops the redo steps, which stay on their list here.
      if (handler == null || !UndoRecordingEnabled) return false;
      m_custom_undo.Add((description, handler));
      return true;
    }
    internal bool UndoOrRedo(bool redo)
    {
      var list = redo ? m_custom_redo : m_custom_undo;
      if (list.Count == 0) return false;
      var (description, handler) = list[list.Count - 1];
      list.RemoveAt(list.Count - 1);
      var steps = m_custom_undo.Count;
      handler(this, new CustomUndoEventArgs(this, description, redo));
      // What the handler recorded while undoing is the redo step (and the other way round).
      if (!redo && m_custom_undo.Count > steps) { m_custom_redo.Add(m_custom_undo[m_custom_undo.Count - 1]); m_custom_undo.RemoveAt(m_custom_undo.Count - 1); }
      return true;
    }
  }
}

namespace HostSdk
{
  using Rhino;
  using Display = Rhino.Display;
  using Input = Rhino.Input;
  using Runtime = Rhino.Runtime;
  using UI = Rhino.UI;

  /// <summary>The host's own commands for layouts, viewports, panels, selection and undo.</summary>
  static class LayoutAndViewCommands
  {
    internal static void Register()
    {
      StandInHost.AddHostCommand("Layout", mode => NewLayout(false));
      StandInHost.AddHostCommand("LayoutProperties", mode => NewLayout(true));
      StandInHost.AddHostCommand("CopyLayout", mode => CopyLayout());
      StandInHost.AddHostCommand("CloseViewport", mode => CloseViewport());
      StandInHost.AddHostCommand("Layouts", mode => OpenPanel("562BDA2A-184F-4B22-9607-79D992F28557", "Layouts"));
      StandInHost.AddHostCommand("LayerStateManager", mode => OpenPanel("6DF55E69-E102-4A72-B181-11664046C93F", "Layer States"));
      StandInHost.AddHostCommand("SelNone", mode => { RhinoDoc.ActiveDoc.Objects.UnselectAll(); return Result.Success; });
      StandInHost.AddHostCommand("Point", mode => AddPoint());
      StandInHost.AddHostCommand("SetUserText", mode => SetUserText());
      // Undo and Redo here replay only the newest custom step; the host's commands undo or redo a
      // whole command's changes, custom steps included.
      StandInHost.AddHostCommand("Undo", mode => RhinoDoc.ActiveDoc.UndoOrRedo(false) ? Result.Success : Result.Nothing);
      StandInHost.AddHostCommand("Redo", mode => RhinoDoc.ActiveDoc.UndoOrRedo(true) ? Result.Success : Result.Nothing);
    }

    /// <summary>The layout dialog is the plug-in's, reached through its named callback.</summary>
    static Result NewLayout(bool edit)
    {
      var doc = RhinoDoc.ActiveDoc;
      var page = doc.Views.ActiveView as Display.RhinoPageView;
      if (edit && page == null)
      {
        RhinoApp.WriteLine("The active view is not a layout.");
        return Result.Nothing;
      }
      var args = new Runtime.NamedParametersEventArgs();
      args.Set("doc", (int)doc.RuntimeSerialNumber);
      args.Set("editMode", edit);
      if (edit)
      {
        args.Set("name", page.PageName);
        args.Set("pageWidthMM", page.PageWidth * RhinoMath.UnitScale(doc.PageUnitSystem, UnitSystem.Millimeters));
        args.Set("pageHeightMM", page.PageHeight * RhinoMath.UnitScale(doc.PageUnitSystem, UnitSystem.Millimeters));
      }
      if (!Runtime.HostUtils.ExecuteNamedCallback("ShowLayoutDialog", args))
      {
        RhinoApp.WriteLine("No layout dialog is registered.");
        return Result.Failure;
      }
      if (!args.TryGetInt("result", out var rc) || rc != (int)Result.Success)
        return Result.Cancel;
      args.TryGetString("name", out var name);
      args.TryGetDouble("pageWidthMM", out var width);
      args.TryGetDouble("pageHeightMM", out var height);
      var scale = RhinoMath.UnitScale(UnitSystem.Millimeters, doc.PageUnitSystem);
      if (edit)
      {
        page.PageWidth = width * scale;
        page.PageHeight = height * scale;
        page.PageName = name;
        Display.RhinoPageView.RaisePropertiesChange(page);
      }
      else
      {
        page = doc.Views.AddPageView(name, width * scale, height * scale);
        doc.Views.ActiveView = page;
      }
      RhinoApp.WriteLine($"Layout \"{page.PageName}\" {page.PageWidth:0.##} x {page.PageHeight:0.##}.");
      return Result.Success;
    }

    static Result AddPoint()
    {
      var gp = new Input.Custom.GetPoint();
      gp.SetCommandPrompt("Location of point object");
      if (gp.Get() != Input.GetResult.Point) return Result.Cancel;
      var id = RhinoDoc.ActiveDoc.Objects.AddPoint(gp.Point());
      RhinoApp.WriteLine($"Added point {id}");
      return Result.Success;
    }

    static Result SetUserText()
    {
      var go = new Input.Custom.GetObject();
      go.SetCommandPrompt("Select objects to set user text on");
      if (go.GetMultiple(1, 0) != Input.GetResult.Object) return Result.Cancel;
      var gs = new Input.Custom.GetString();
      gs.SetCommandPrompt("Key");
      if (gs.Get() != Input.GetResult.String) return Result.Cancel;
      var key = gs.StringResult();
      gs.SetCommandPrompt("Value");
      if (gs.Get() != Input.GetResult.String) return Result.Cancel;
      foreach (var r in go.Objects())
      {
        var obj = r.Object();
        var attributes = obj.Attributes.Duplicate();
        attributes.SetUserString(key, gs.StringResult());
        obj.Document.Objects.ModifyAttributes(obj, attributes, true);
      }
      return Result.Success;
    }

    static Result CopyLayout()
    {
      var doc = RhinoDoc.ActiveDoc;
      if (!(doc.Views.ActiveView is Display.RhinoPageView page))
        return Result.Nothing;
      var copy = page.Duplicate(true);
      doc.Views.ActiveView = copy;
      RhinoApp.WriteLine($"Layout \"{copy.PageName}\" added.");
      return Result.Success;
    }

    static Result CloseViewport()
    {
      var doc = RhinoDoc.ActiveDoc;
      var gs = new Input.Custom.GetString();
      gs.SetCommandPrompt("Close the active view?");
      gs.SetDefaultString("Yes");
      if (gs.Get() != Input.GetResult.String || !gs.StringResult().TrimStart('_').Equals("Yes", StringComparison.OrdinalIgnoreCase))
        return Result.Cancel;
      var view = doc.Views.ActiveView;
      return view != null && view.Close() ? Result.Success : Result.Failure;
    }

    /// <summary>The host knows these panels of the plug-in by id; it registers them on first use.</summary>
    static Result OpenPanel(string id, string caption)
    {
      var guid = new Guid(id);
      var plugin = StandInHost.PlugIn;
      var type = plugin?.Assembly.GetTypes().FirstOrDefault(t => t.GUID == guid);
      if (type == null)
        return Result.Failure;
      if (!UI.Panels.Registered.ContainsKey(guid))
        UI.Panels.RegisterPanel(plugin, type, caption, (System.Drawing.Icon)null);
      UI.Panels.OpenPanel(guid);
      RhinoApp.WriteLine($"{caption} panel: {UI.Panels.GetPanel(guid)?.GetType().Name ?? "not created"}");
      return Result.Success;
    }
  }
}
