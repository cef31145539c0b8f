// Stand-in for the host application's SDK: panels, option and property pages, localization and
// the main window. Registrations are kept; opening a panel creates its control. Nothing is shown.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.PlugIns;

namespace Rhino.UI
{
  /// <summary>
  /// Keeps panel registrations and creates a panel's control when it is first opened, using a
  /// constructor that takes a document serial number, else one that takes the document, else the
  /// parameterless one. A per-document panel keeps one control for each active document. Option
  /// pages, property pages, message boxes, icons and help only print text or give fixed values, and
  /// localization returns the English text.
  /// </summary>
  public struct LocalizeStringPair
  {
    public LocalizeStringPair(string english, string local) { English = english; Local = local; }
    public string English { get; }
    public string Local { get; }
    public static implicit operator string(LocalizeStringPair pair) => pair.English;
    public override string ToString() => English;
  }

  /// <summary>The stand-in runs in English: every localized string is the English one.</summary>
  public static partial class Localization
  {
    public static string LocalizeString(string english, int contextId) => english;
    public static string LocalizeString(string english, string assemblyOrId, int contextId) => english;
    public static LocalizeStringPair LocalizeCommandOptionName(string english, int contextId) => new LocalizeStringPair(english, english);
    public static LocalizeStringPair LocalizeCommandOptionValue(string english, int contextId) => new LocalizeStringPair(english, english);
    public static string LocalizeCommandName(string english) => english;
    public static string LocalizeCommandName(string english, int contextId) => english;
  }

  public static partial class LOC
  {
    public static string STR(string english) => english;
    public static string STR(string english, string englishContext) => english;
    public static string COMMANDNAME(string english) => english;
  }

  public enum PanelType { PerDoc = 0, System = 1 }
  public enum CursorStyle { Default = 0, Hand = 2, Magnify = 3, ArrowCopy = 4, Cross = 5, Rotate = 6, Wait = 7, PointOnObject = 8 }
  public enum ShowMessageButton { OK = 0, OKCancel = 1, AbortRetryIgnore = 2, YesNoCancel = 3, YesNo = 4, RetryCancel = 5 }
  public enum ShowMessageIcon { None = 0, Error = 0x10, Question = 0x20, Exclamation = 0x30, Information = 0x40, Warning = 0x30 }
  public enum ShowMessageResult { None = 0, OK = 1, Cancel = 2, Abort = 3, Retry = 4, Ignore = 5, Yes = 6, No = 7 }

  /// <summary>Dockable panels: the registrations are kept and opening a panel creates its control.</summary>
  public static partial class Panels
  {
    internal class Registration
    {
      public PlugIn PlugIn; public Type Type; public string Caption; public PanelType PanelType; public bool Visible;
      // A per-document panel has one control for each document: the active document's is current.
      readonly Dictionary<uint, object> m_controls = new Dictionary<uint, object>();
      uint Key => PanelType == PanelType.PerDoc ? RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0 : 0;
      public object Control { get => m_controls.TryGetValue(Key, out var c) ? c : null; set => m_controls[Key] = value; }
    }
    internal static readonly Dictionary<Guid, Registration> Registered = new Dictionary<Guid, Registration>();
    public static void RegisterPanel(PlugIn plugin, Type panelType, string caption, Icon icon) => RegisterPanel(plugin, panelType, caption, icon, PanelType.PerDoc);
    public static void RegisterPanel(PlugIn plugin, Type panelType, string caption, Icon icon, PanelType panelType2)
    {
      // Registering a panel again keeps the first registration and its open panel.
      if (!Registered.TryGetValue(panelType.GUID, out var r) || r.Type != panelType)
        Registered[panelType.GUID] = new Registration { PlugIn = plugin, Type = panelType, Caption = caption, PanelType = panelType2 };
    }
    public static void RegisterPanel(PlugIn plugin, Type panelType, string caption, System.Reflection.Assembly iconAssembly, string iconResourceId, PanelType panelType2) => RegisterPanel(plugin, panelType, caption, (Icon)null, panelType2);
    public static event EventHandler<ShowPanelEventArgs> Show;
    public static event EventHandler<ShowPanelEventArgs> Closed;
    public static Guid OpenPanel(Guid panelId) => OpenPanel(panelId, true);
    public static Guid OpenPanel(Guid panelId, bool makeSelectedPanel)
    {
      if (!Registered.TryGetValue(panelId, out var r)) return Guid.Empty;
      if (r.Control == null)
      {
        var ctor = r.Type.GetConstructor(new[] { typeof(uint) });
        var doc_ctor = r.Type.GetConstructor(new[] { typeof(RhinoDoc) });
        r.Control = ctor != null ? ctor.Invoke(new object[] { RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0 }) : doc_ctor != null ? doc_ctor.Invoke(new object[] { RhinoDoc.ActiveDoc }) : Activator.CreateInstance(r.Type, true);
      }
      // placed in the host's window: an Eto panel gets its Load and LoadComplete (once)
      (r.Control as Eto.Forms.Control)?.AttachNative();
      if (!r.Visible)
      {
        r.Visible = true;
        (r.Control as IPanel)?.PanelShown(RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0, ShowPanelReason.Show);
        Show?.Invoke(null, new ShowPanelEventArgs(panelId, RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0, true));
      }
      return panelId;
    }
    public static void OpenPanel(Guid dockBarId, Guid panelId) => OpenPanel(dockBarId, panelId, true);
    public static void OpenPanel(Guid dockBarId, Guid panelId, bool makeSelectedPanel) { OpenPanel(panelId); SetDockBar(panelId, dockBarId); }
    public static void ClosePanel(Guid panelId)
    {
      if (!Registered.TryGetValue(panelId, out var r) || !r.Visible) return;
      r.Visible = false;
      (r.Control as IPanel)?.PanelHidden(RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0, ShowPanelReason.Hide);
      Closed?.Invoke(null, new ShowPanelEventArgs(panelId, RhinoDoc.ActiveDoc?.RuntimeSerialNumber ?? 0, false));
    }
    public static void ClosePanel(Guid panelId, RhinoDoc doc) => ClosePanel(panelId);
    public static bool IsPanelVisible(Guid panelId) => Registered.TryGetValue(panelId, out var r) && r.Visible;
    public static bool IsPanelVisible(Guid panelId, bool isSelectedTab) => IsPanelVisible(panelId);
    public static object GetPanel(Guid panelId) => Registered.TryGetValue(panelId, out var r) ? r.Control : null;
    /// <summary>
    /// The document argument is ignored in this stub, so a per-document panel gives the active
    /// document's control, unlike RhinoCommon, which looks up the control for the given document.
    /// </summary>
    public static object GetPanel(Guid panelId, RhinoDoc rhinoDoc) => GetPanel(panelId);
    public static object GetPanel(Guid panelId, uint documentSerialNumber) => GetPanel(panelId);
    public static T GetPanel<T>(RhinoDoc rhinoDoc) where T : class => GetPanel(typeof(T).GUID) as T;
    public static T GetPanel<T>(uint documentSerialNumber) where T : class => GetPanel(typeof(T).GUID) as T;
    public static object[] GetPanels(Guid panelId, RhinoDoc doc) => GetPanel(panelId) is object o ? new[] { o } : new object[0];
    public static T[] GetPanels<T>(RhinoDoc rhinoDoc) where T : class => GetPanel(typeof(T).GUID) is T t ? new[] { t } : new T[0];
    public static T[] GetPanels<T>(uint documentRuntimeSerialNumber) where T : class => GetPanels<T>((RhinoDoc)null);
    public static Guid[] GetOpenPanelIds() => Registered.Where(kv => kv.Value.Visible).Select(kv => kv.Key).ToArray();
  }

  public enum ShowPanelReason { Show = 0, ShowOnDeactivate = 1, Hide = 2, HideOnDeactivate = 3 }
  public class ShowPanelEventArgs : EventArgs
  {
    internal ShowPanelEventArgs(Guid panelId, uint serial, bool show) { PanelId = panelId; DocumentSerialNumber = serial; Show = show; }
    public Guid PanelId { get; }
    public uint DocumentSerialNumber { get; }
    public bool Show { get; }
  }
  public interface IPanel
  {
    void PanelShown(uint documentSerialNumber, ShowPanelReason reason);
    void PanelHidden(uint documentSerialNumber, ShowPanelReason reason);
    void PanelClosing(uint documentSerialNumber, bool onCloseDocument);
  }

  /// <summary>A page of the options or document-properties dialog.</summary>
  public abstract partial class StackedDialogPage
  {
    readonly List<StackedDialogPage> m_children = new List<StackedDialogPage>();
    protected StackedDialogPage(string englishPageTitle) { EnglishPageTitle = englishPageTitle; }
    public virtual string EnglishPageTitle { get; }
    public virtual string LocalPageTitle => EnglishPageTitle;
    public abstract object PageControl { get; }
    public virtual Image PageImage => null;
    public List<StackedDialogPage> Children => m_children;
    public bool HasChildren => m_children.Count > 0;
    public virtual bool ShowDefaultsButton => false;
    public virtual bool ShowApplyButton => false;
    public virtual bool OnActivate(bool active) => true;
    public virtual bool OnApply() => true;
    public virtual void OnCancel() { }
    public virtual void OnDefaults() { }
    public virtual void OnHelp() { }
    public virtual void OnCreateParent(IntPtr hwndParent) { }
    public virtual void OnSizeParent(int width, int height) { }
    public bool Modified { get; set; }
    /// <summary>
    /// Does nothing in this stub, whereas RhinoCommon makes this page the selected one in its
    /// dialog.
    /// </summary>
    public void MakeActivePage() { }
    public virtual bool NavigationTextIsBold => false;
    public virtual void SetEnabled(bool enable) { }
  }

  public abstract partial class OptionsDialogPage : StackedDialogPage
  {
    protected OptionsDialogPage(string englishPageTitle) : base(englishPageTitle) { }
    public virtual Result RunScript(RhinoDoc doc, RunMode mode) => Result.Nothing;
    public virtual bool OnDefaults2() => true;
    /// <summary>
    /// Always false in this stub, whereas RhinoCommon reports true when the page is hosted in the
    /// document properties dialog rather than the options dialog.
    /// </summary>
    public bool HostIsDocumentProperties => false;
  }

  public enum PropertyPageType { Custom = 0, Material = 1, ObjectProperties = 2, Light = 3, Dimension = 4, Text = 5, Leader = 6, Hatch = 7, Detail = 8, ClippingPlane = 9, View = 10, Dot = 11, Display = 12, PageLayout = 13 }

  public class ObjectPropertiesPageEventArgs : EventArgs
  {
    public ObjectPropertiesPageEventArgs(ObjectPropertiesPage page, RhinoDoc doc, RhinoObject[] objects, Display.RhinoViewport viewport) { Page = page; Document = doc; Objects = objects ?? new RhinoObject[0]; Viewport = viewport; }
    public ObjectPropertiesPage Page { get; }
    public RhinoDoc Document { get; }
    public uint DocRuntimeSerialNumber => Document?.RuntimeSerialNumber ?? 0;
    public RhinoObject[] Objects { get; }
    public int ObjectCount => Objects.Length;
    public Display.RhinoViewport Viewport { get; }
    public Display.RhinoView View => Viewport?.ParentView;
    public bool IncludesObjectsType(ObjectType objectTypes) => Objects.Any(o => (o.ObjectType & objectTypes) != 0);
    public bool IncludesObjectsType<T>() where T : RhinoObject => Objects.OfType<T>().Any();
    public T[] GetObjects<T>() where T : RhinoObject => Objects.OfType<T>().ToArray();
    public bool EventRaisedInViewport => Viewport != null;
  }

  /// <summary>A page of the object properties panel.</summary>
  public abstract partial class ObjectPropertiesPage
  {
    public virtual string EnglishPageTitle => GetType().Name;
    public virtual string LocalPageTitle => EnglishPageTitle;
    public abstract object PageControl { get; }
    public virtual PropertyPageType PageType => PropertyPageType.Custom;
    public virtual Icon PageIcon(Size sizeInPixels) => null;
    public virtual Image Icon => null;
    public virtual bool ShouldDisplay(ObjectPropertiesPageEventArgs e) => true;
    public virtual void UpdatePage(ObjectPropertiesPageEventArgs e) { }
    public virtual bool OnActivate(bool active) => true;
    public virtual Result RunScript(ObjectPropertiesPageEventArgs e) => Result.Nothing;
    public virtual bool SupportsSubObjects => false;
    public virtual ObjectType SupportedTypes => ObjectType.AnyObject;
    public virtual bool AllObjectsMustBeSupported => false;
    public virtual int Index => 0;
    public virtual void OnHelp() { }
    internal RhinoObject[] CurrentObjects = new RhinoObject[0];
    /// <summary>Runs the callback with the page's current objects, as the host does when the page is modified.</summary>
    public void ModifyPage(Action<ObjectPropertiesPageEventArgs> callbackAction) => callbackAction(new ObjectPropertiesPageEventArgs(this, RhinoDoc.ActiveDoc, CurrentObjects, null));
  }

  public partial class ObjectPropertiesPageCollection
  {
    readonly List<ObjectPropertiesPage> m_pages = new List<ObjectPropertiesPage>();
    public void Add(ObjectPropertiesPage page) => m_pages.Add(page);
    public void Remove(PropertyPageType pageType) => m_pages.RemoveAll(p => p.PageType == pageType);
    public int Count => m_pages.Count;
    public ObjectPropertiesPage[] Pages => m_pages.ToArray();
    public RhinoDoc Document => RhinoDoc.ActiveDoc;
  }

  public static partial class RhinoEtoApp
  {
    static Eto.Forms.Window g_main;
    /// <summary>The host's main window: a form that is never shown.</summary>
    public static Eto.Forms.Window MainWindow => g_main ??= new Eto.Forms.Form { Title = "Main window" };
    public static Eto.Forms.Window MainWindowForDocument(RhinoDoc doc) => MainWindow;
    public static Eto.Forms.Window MainWindowForDocument(uint documentSerialNumber) => MainWindow;
  }

  public static partial class Dialogs
  {
    /// <summary>Prints the message; the answer is the first button's.</summary>
    public static ShowMessageResult ShowMessage(string message, string title) => ShowMessage(message, title, ShowMessageButton.OK, ShowMessageIcon.None);
    public static ShowMessageResult ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon)
    {
      RhinoApp.WriteLine($"{title}: {message}");
      switch (buttons)
      {
        case ShowMessageButton.YesNo:
        case ShowMessageButton.YesNoCancel: return ShowMessageResult.Yes;
        case ShowMessageButton.RetryCancel: return ShowMessageResult.Retry;
        case ShowMessageButton.AbortRetryIgnore: return ShowMessageResult.Abort;
        default: return ShowMessageResult.OK;
      }
    }
    public static ShowMessageResult ShowMessage(object parent, string message, string title, ShowMessageButton buttons, ShowMessageIcon icon) => ShowMessage(message, title, buttons, icon);
  }

  public static partial class DrawingUtilities
  {
    /// <summary>The host's images are not here: a blank placeholder of the asked size.</summary>
    public static Icon IconFromResource(string resourceName, Type assemblyFromType) => SystemIcons.Application;
    public static Icon IconFromResource(string resourceName, System.Reflection.Assembly assembly) => SystemIcons.Application;
    /// <summary>
    /// The resource name and size are ignored, so every call gives the system's application icon,
    /// whereas RhinoCommon loads the named embedded icon.
    /// </summary>
    public static Icon IconFromResource(string resourceName, Size size, System.Reflection.Assembly assembly) => SystemIcons.Application;
    /// <summary>
    /// Always a blank 16 by 16 bitmap whatever the resource is, whereas RhinoCommon loads the named
    /// embedded image.
    /// </summary>
    public static Image ImageFromResource(string resourceName, System.Reflection.Assembly assembly) => new Bitmap(16, 16);
    public static Image ImageFromResource(string resourceName, Type assemblyFromType) => new Bitmap(16, 16);
  }

  public static partial class RhinoHelp
  {
    /// <summary>
    /// Only prints the topic and reports true, whereas RhinoCommon opens the help topic.
    /// </summary>
    public static bool Show(string helpTopicLink) { RhinoApp.WriteLine("Help: " + helpTopicLink); return true; }
  }
}
