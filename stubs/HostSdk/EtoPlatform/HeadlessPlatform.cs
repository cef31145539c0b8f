// Stand-in for the host application's SDK: the host program supplies Eto's platform at run time.
// This headless platform draws nothing. It registers, for every handler interface in Eto's
// assembly, a proxy handler that keeps the values set on it and gives them back (or a plain
// default; a stepper or slider keeps its value within its limits, a list whose items are cleared
// loses its selection), so that controls, layouts, bindings and dialogs can be created and used.
// A modal dialog returns at once with its default result, a message box with its default button,
// Invoke/AsyncInvoke run the action at once on the calling thread, and timers never fire.
// File and folder dialogs ask for a typed path; the clipboard is the system clipboard.

namespace Rhino.Runtime.Headless
{
  // inside the namespace, so that the host stand-in's own types of the same names do not hide Eto's
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.ComponentModel;
  using System.Linq;
  using System.Reflection;
  using System.Threading.Tasks;
  using EtoPlatform = global::Eto.Platform;
  using EtoWidget = global::Eto.Widget;
  using EtoSpecialFolder = global::Eto.EtoSpecialFolder;
  using global::Eto.Drawing;
  using global::Eto.Forms;

  /// <summary>The headless Eto platform: <see cref="Start"/> once per process before any Eto control is made.</summary>
  public class HeadlessPlatform : EtoPlatform
  {
    static readonly object s_gate = new object();
    static HeadlessPlatform s_started;

    public override string ID => "headless";
    public override bool IsDesktop => true;
    public override bool IsValid => true;

    /// <summary>The started platform, or null before <see cref="Start"/>.</summary>
    public static HeadlessPlatform Current => s_started;

    /// <summary>
    /// Creates the platform and Eto's <see cref="Application"/> on the first call; later calls
    /// (from any thread) return the same platform and make it current on the calling thread.
    /// </summary>
    public static HeadlessPlatform Start()
    {
      lock (s_gate)
      {
        if (s_started == null)
        {
          var platform = new HeadlessPlatform();
          if (Application.Instance == null)
            new Application(platform);
          else
            Initialize(platform);
          s_started = platform;
        }
        if (Instance != s_started)
          Initialize(s_started);
        return s_started;
      }
    }

    public HeadlessPlatform()
    {
      // Eto casts some factories to Func<THandler>, so each one is made with its own type
      var factory = typeof(HeadlessPlatform).GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Static);
      foreach (var type in HandlerInterfaces())
        Add(type, (Func<object>)factory.MakeGenericMethod(type).Invoke(null, null));
    }

    static Func<T> Factory<T>() where T : class => () => (T)HandlerProxy.Create(typeof(T));

    /// <summary>Every public nested handler interface (IHandler, IScreensHandler, ...) in Eto's assembly.</summary>
    static IEnumerable<Type> HandlerInterfaces()
    {
      Type[] types;
      try { types = typeof(EtoWidget).Assembly.GetTypes(); }
      catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
      return types.Where(t => t.IsInterface && t.IsNested && t.IsNestedPublic && !t.ContainsGenericParameters
                              && t.Name.StartsWith("I") && t.Name.EndsWith("Handler")
                              && (t.DeclaringType?.IsPublic ?? false));
    }
  }

  /// <summary>
  /// The proxy behind every headless handler: properties keep what is set on them, methods do
  /// nothing and return a plain default. Public only because the proxy generator derives from it.
  /// </summary>
  public class HandlerProxy : DispatchProxy
  {
    static readonly MethodInfo s_create = typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create));
    static readonly Dictionary<Type, MethodInfo> s_creators = new Dictionary<Type, MethodInfo>();

    Dictionary<string, object> _values = NewValues();
    Type _interface;

    /// <summary>A new proxy handler that implements <paramref name="iface"/>.</summary>
    public static object Create(Type iface)
    {
      MethodInfo create;
      lock (s_creators)
        if (!s_creators.TryGetValue(iface, out create))
          s_creators[iface] = create = s_create.MakeGenericMethod(iface, typeof(HandlerProxy));
      var proxy = create.Invoke(null, null);
      ((HandlerProxy)proxy)._interface = iface;
      return proxy;
    }

    static Dictionary<string, object> NewValues() => new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    public override string ToString() => "Headless " + _interface?.FullName;

    protected override object Invoke(MethodInfo method, object[] args)
    {
      args = args ?? new object[0];
      var name = method.Name;
      var rt = method.ReturnType;
      var owner = method.DeclaringType?.DeclaringType?.Name ?? method.DeclaringType?.Name ?? "";
      if (_interface == typeof(Clipboard.IHandler) && SystemClipboard.Handles(method))
      {
        var data = SystemClipboard.Call(name, args);
        return Fits(data, rt) ? data : MethodDefault(rt);
      }
      if (method.IsSpecialName && name.StartsWith("set_"))
      {
        var prop = name.Substring(4);
        if (prop == "Value" && args.Length == 1 && (_interface == typeof(NumericStepper.IHandler) || _interface == typeof(Slider.IHandler)))
          args[0] = WithinLimits(args[0]); // as Eto's platforms keep a stepper's or slider's value
        if (prop == "DataStore" && args.Length == 1 && args[0] is INotifyCollectionChanged items && typeof(ListControl.IHandler).IsAssignableFrom(_interface))
          items.CollectionChanged += (s, e) => { if (e.Action == NotifyCollectionChangedAction.Reset && Get<object>("DataStore", null) == items) ClearSelection(); };
        bool changed;
        lock (_values)
          changed = SetValue(Key(prop, args, args.Length - 1), args[args.Length - 1]);
        if (changed && args.Length == 1)
          Raise("On" + prop + "Changed", EventArgs.Empty); // TextChanged, CheckedChanged, ... as a real control would
        if (changed && (prop == "SelectedRows" || prop == "SelectedRow"))
          Raise("OnSelectionChanged", EventArgs.Empty); // a grid whose selection is set tells its listeners
        return null;
      }
      if (name == "Close" && args.Length == 0 && owner == "Window")
      {
        var closing = new CancelEventArgs();
        Raise("OnClosing", closing);
        if (!closing.Cancel) Raise("OnClosed", EventArgs.Empty);
        return null;
      }
      if ((name == "Invoke" || name == "AsyncInvoke") && args.Length == 1 && args[0] is Action action)
      {
        action(); // at once, on the calling thread: there is no UI loop
        return null;
      }
      if ((name == "Show" || name == "ShowModal" || name == "ShowModalAsync") && args.Length == 0)
        Raise("OnShown", EventArgs.Empty); // shown at once; nothing waits for the user
      lock (_values)
      {
        if (method.IsSpecialName && name.StartsWith("get_"))
        {
          var prop = name.Substring(4);
          // a grid's selected items are the rows of its data store that are selected
          if (prop == "SelectedItems" && args.Length == 0 && _values.TryGetValue("DataStore", out var store) && store is IEnumerable rows_of_store)
          {
            var all = rows_of_store.Cast<object>().ToList();
            var rows = _values.TryGetValue("SelectedRows", out var sr) && sr is IEnumerable<int> selected ? selected : Enumerable.Empty<int>();
            return rows.Where(i => i >= 0 && i < all.Count).Select(i => all[i]).ToList();
          }
          var key = Key(prop, args, args.Length);
          if (_values.TryGetValue(key, out var stored) && Fits(stored, rt))
            return stored;
          var settable = method.DeclaringType.GetProperty(prop)?.CanWrite ?? false;
          var value = PropertyDefault(owner, prop, rt, settable);
          if (value != null && !rt.IsValueType && rt != typeof(string))
            _values[key] = value; // keep made collections, fonts, screens, ... for the next call
          return value;
        }
        if (method.IsSpecialName && (name.StartsWith("add_") || name.StartsWith("remove_")))
          return null;
        return CallMethod(owner, name, method, args, rt);
      }
    }

    static string Key(string name, object[] args, int count) =>
      count <= 0 ? name : name + "|" + string.Join("|", args.Take(count).Select(a => a?.ToString() ?? ""));

    static bool Fits(object value, Type type) =>
      value == null ? !type.IsValueType || Nullable.GetUnderlyingType(type) != null : type.IsInstanceOfType(value);

    /// <summary>Calls the widget's callback method (e.g. OnTextChanged(widget, e)) if it has one.</summary>
    void Raise(string callbackMethod, EventArgs e)
    {
      object widget;
      lock (_values)
        if (!_values.TryGetValue("Widget", out widget)) return;
      var callback = (widget as global::Eto.ICallbackSource)?.Callback;
      var m = callback?.GetType().GetMethod(callbackMethod);
      var ps = m?.GetParameters();
      if (ps != null && ps.Length == 2 && ps[0].ParameterType.IsInstanceOfType(widget) && ps[1].ParameterType.IsInstanceOfType(e))
        m.Invoke(callback, new[] { widget, e });
    }

    bool SetValue(string key, object value)
    {
      var changed = !_values.TryGetValue(key, out var old) || !Equals(old, value);
      _values[key] = value;
      // keep Size, Width and Height in step
      if (key == "Size" && value is Size s) { _values["Width"] = s.Width; _values["Height"] = s.Height; }
      else if ((key == "Width" || key == "Height") && value is int)
        _values["Size"] = new Size(Get("Width", 0), Get("Height", 0));
      return changed;
    }

    /// <summary>A list whose items are cleared loses its selection, as on Eto's platforms.</summary>
    void ClearSelection()
    {
      lock (_values)
      {
        if (Get("SelectedIndex", -1) == -1) return;
        _values["SelectedIndex"] = -1;
      }
      Raise("OnSelectedIndexChanged", EventArgs.Empty);
    }

    object WithinLimits(object value)
    {
      lock (_values)
      {
        if (value is double d) return Math.Max(Get("MinValue", double.MinValue), Math.Min(Get("MaxValue", double.MaxValue), d));
        if (value is int i) return Math.Max(Get("MinValue", 0), Math.Min(Get("MaxValue", 100), i));
      }
      return value;
    }

    T Get<T>(string key, T fallback) => _values.TryGetValue(key, out var v) && v is T t ? t : fallback;

    object CallMethod(string owner, string name, MethodInfo method, object[] args, Type rt)
    {
      var parameters = method.GetParameters();
      switch (name)
      {
        case "ShowDialog" when owner == "MessageBox":
          return MessageBoxResult(Get("Buttons", MessageBoxButtons.OK), Get("DefaultButton", MessageBoxDefaultButton.Default));
        case "MeasureString":
          {
            var font = args.Length > 1 ? args[0] as Font : null;
            var size = font?.Size ?? FontSize();
            return new SizeF((args[args.Length - 1] as string ?? "").Length * size * 0.6f, size * 1.2f);
          }
        case "Measure" when owner == "FormattedText":
          {
            var size = (Get<Font>("Font", null))?.Size ?? FontSize();
            return new SizeF(Get("Text", "").Length * size * 0.6f, size * 1.2f);
          }
        case "FontFamilyAvailable":
          return true;
        case "ShowDialog" when _interface == typeof(OpenFileDialog.IHandler) || _interface == typeof(SaveFileDialog.IHandler) || _interface == typeof(SelectFolderDialog.IHandler):
          {
            // a prompt, as the host's own file dialogs here: the typed line is the path, Enter or Escape cancels
            var save = _interface == typeof(SaveFileDialog.IHandler);
            var path = global::Rhino.Input.RhinoGet.GetFileName(save ? global::Rhino.Input.GetFileNameMode.Save : global::Rhino.Input.GetFileNameMode.Open, null, Get("Title", ""), null);
            if (string.IsNullOrEmpty(path)) return DialogResult.Cancel;
            _values[_interface == typeof(SelectFolderDialog.IHandler) ? "Directory" : "FileName"] = path;
            _values["Filenames"] = new[] { path };
            return DialogResult.Ok;
          }
        case "GetFolderPath" when args.Length == 1 && args[0] is EtoSpecialFolder folder:
          return FolderPath(folder);
        case "TrySetObject" when args.Length == 2:
          _values["Object|" + args[1]] = args[0];
          return true;
        case "TryGetObject" when args.Length == 3:
          {
            var found = _values.TryGetValue("Object|" + args[0], out var v);
            args[2] = v;
            return found;
          }
        case "Create" when owner == "IconFrame": // the frame's control object is a bitmap
          return args.Length > 1 && args[1] is Bitmap frameBitmap ? frameBitmap : new Bitmap(16, 16, PixelFormat.Format32bppRgba);
        case "GetBitmap" when owner == "IconFrame":
          return (args[0] as IconFrame)?.ControlObject as Bitmap ?? new Bitmap(16, 16, PixelFormat.Format32bppRgba);
        case "GetPixelSize" when owner == "IconFrame":
          return ((args[0] as IconFrame)?.ControlObject as Bitmap)?.Size ?? new Size(16, 16);
        case "Clone" when owner == "Bitmap":
          return new Bitmap(ImageSize(), PixelFormat.Format32bppRgba);
        case "Clear" when owner == "Clipboard" || owner == "DataObject":
          _values.Clear();
          return null;
      }
      if (name.StartsWith("Create") && rt == typeof(void))
      {
        // keep the creation arguments under their parameter names (size, family, width, ...)
        for (int i = 0; i < parameters.Length && i < args.Length; i++)
          if (args[i] != null && !parameters[i].IsOut)
            _values[parameters[i].Name] = args[i];
        if (args.Length == 1 && args[0] is string familyName && owner == "FontFamily")
          _values["Name"] = familyName;
        if (owner == "Font")
        {
          if (args.FirstOrDefault(a => a is FontStyle) is FontStyle style) _values["FontStyle"] = style;
          if (args.FirstOrDefault(a => a is FontDecoration) is FontDecoration decoration) _values["FontDecoration"] = decoration;
        }
        return null;
      }
      if (name.Length > 3 && name.StartsWith("Set") && args.Length >= 1 && rt == typeof(void))
      {
        // SetString(value, type), SetData(value, type), ... : kept for the matching Get call
        _values[Key(name.Substring(3), args.Skip(1).ToArray(), args.Length - 1)] = args[0];
        return null;
      }
      if (name.Length > 3 && name.StartsWith("Get") && rt != typeof(void)
          && _values.TryGetValue(Key(name.Substring(3), args, args.Length), out var kept) && Fits(kept, rt))
        return kept;
      return MethodDefault(rt);
    }

    static DialogResult MessageBoxResult(MessageBoxButtons buttons, MessageBoxDefaultButton button)
    {
      var yesNo = buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel;
      switch (button) // OK and Yes are the same value: the positive button
      {
        case MessageBoxDefaultButton.No: return DialogResult.No;
        case MessageBoxDefaultButton.Cancel: return DialogResult.Cancel;
      }
      return yesNo ? DialogResult.Yes : DialogResult.Ok;
    }

    static string FolderPath(EtoSpecialFolder folder)
    {
      switch (folder)
      {
        case EtoSpecialFolder.ApplicationSettings: return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        case EtoSpecialFolder.Documents: return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        case EtoSpecialFolder.Downloads:
          return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        default: return AppDomain.CurrentDomain.BaseDirectory;
      }
    }

    float FontSize() => _values.TryGetValue("size", out var s) && s is float f && f > 0 ? f : 12f;

    /// <summary>The value of a property that nothing was set on.</summary>
    object PropertyDefault(string owner, string prop, Type rt, bool settable)
    {
      var size = FontSize();
      switch (owner + "." + prop)
      {
        case "Screen.Bounds": return new RectangleF(0, 0, 1920, 1080);
        case "Screen.WorkingArea": return new RectangleF(0, 0, 1920, 1040);
        case "Screen.BitsPerPixel": return 32;
        case "Screen.IsPrimary": return true;
        case "Screen.Screens": return new[] { (Screen)PropertyDefaultStored("PrimaryScreen", typeof(Screen)) };
        case "Font.Size": return size;
        case "Font.LineHeight": return size * 1.2f;
        case "Font.Ascent": return size * 0.9f;
        case "Font.Baseline": return size * 0.9f;
        case "Font.Descent": return size * 0.3f;
        case "Font.XHeight": return size * 0.5f;
        case "Font.UnderlinePosition": return size * 0.1f;
        case "Font.UnderlineThickness": return 1f;
        case "Font.FamilyName": return Get<FontFamily>("family", null)?.Name ?? Get<FontTypeface>("typeface", null)?.Family?.Name ?? "Sans";
        case "Font.Family": return Get<FontTypeface>("typeface", null)?.Family ?? new FontFamily("Sans");
        case "Font.Typeface": return Get<FontTypeface>("typeface", null) ?? new FontFamily("Sans").Typefaces.FirstOrDefault();
        case "FontFamily.Typefaces": return new[] { new FontTypeface(new FontFamily("Sans"), (FontTypeface.IHandler)HandlerProxy.Create(typeof(FontTypeface.IHandler))) };
        case "FontTypeface.Name": return "Regular";
        case "Fonts.AvailableFontFamilies": return new[] { "Sans", "Serif", "Monospace" }.Select(n => new FontFamily(n)).ToList();
        case "FontFamily.LocalizedName": return Get("Name", "Sans");
        case "FontFamily.Name": return "Sans";
        case "Image.Size": return ImageSize();
        case "Window.Opacity": return 1.0;
        case "Application.CommonModifier": return Keys.Control;
        case "Application.AlternateModifier": return Keys.Alt;
        case "SystemColors." + nameof(SystemColors.ControlText):
        case "SystemColors." + nameof(SystemColors.DisabledText):
        case "SystemColors." + nameof(SystemColors.SelectionText):
          return Colors.Black;
        case "SystemColors." + nameof(SystemColors.LinkText): return Colors.Blue;
        case "SystemColors." + nameof(SystemColors.Highlight):
        case "SystemColors." + nameof(SystemColors.Selection):
          return Colors.SkyBlue;
        case "SystemColors." + nameof(SystemColors.HighlightText): return Colors.White;
      }
      if (owner == "SystemColors" && rt == typeof(Color)) return Colors.WhiteSmoke;
      if (rt == typeof(bool))
      {
        if (prop.StartsWith("Contains")) return _values.ContainsKey(prop.Substring(8));
        switch (prop)
        {
          case "Enabled": case "Visible": case "TabStop": case "Resizable": case "Maximizable": case "Minimizable":
          case "Closeable": case "ShowInTaskbar": case "IsUIThread": case "IsMain": case "IsActive":
          case "QuitIsSupported": case "AntiAlias": case "ShowHeader": case "AllowColumnReordering":
            return true;
        }
        return false;
      }
      if (rt == typeof(bool?)) return prop == "Checked" ? (object)false : null;
      if (rt == typeof(float) && (prop.EndsWith("Scale") || prop == "LogicalPixelSize" || prop == "PointsPerPixel")) return 1f;
      if (prop.StartsWith("Selected") && prop.EndsWith("Index") && rt == typeof(int)) return -1;
      if (prop == "SelectedRow" && rt == typeof(int)) return -1;
      if (prop == "MaxValue") return rt == typeof(double) ? double.MaxValue : rt == typeof(int) ? (object)100 : MethodDefault(rt);
      if (prop == "MinValue" && rt == typeof(double)) return double.MinValue;
      if (prop == "Increment" && rt == typeof(double)) return 1.0;
      if (rt == typeof(string)) return "";
      if (rt == typeof(Font)) return new Font(SystemFont.Default);
      if (prop == "DataStore") return null;
      if (settable && !rt.IsValueType && !IsCollection(rt)) return null;
      return MethodDefault(rt);
    }

    object PropertyDefaultStored(string prop, Type rt)
    {
      if (_values.TryGetValue(prop, out var v) && Fits(v, rt)) return v;
      return _values[prop] = MethodDefault(rt);
    }

    Size ImageSize()
    {
      if (_values.TryGetValue("width", out var w) && w is int width && _values.TryGetValue("height", out var h) && h is int height)
        return new Size(width, height);
      if (_values.TryGetValue("image", out var i) && i is Image image) return image.Size;
      if (_values.TryGetValue("frames", out var f) && f is IEnumerable<IconFrame> frames && frames.Any())
        return frames.First().Size;
      return new Size(16, 16);
    }

    static bool IsCollection(Type t) => t != typeof(string) && typeof(IEnumerable).IsAssignableFrom(t);

    /// <summary>The plain value of a type: default for value types, "" for strings, an empty collection, a proxy for an interface.</summary>
    static object MethodDefault(Type rt)
    {
      if (rt == typeof(void)) return null;
      if (rt.IsValueType) return Nullable.GetUnderlyingType(rt) != null ? null : Activator.CreateInstance(rt);
      if (rt == typeof(string)) return "";
      if (rt == typeof(Task)) return Task.FromResult(true);
      if (rt.IsGenericType && rt.GetGenericTypeDefinition() == typeof(Task<>))
      {
        var arg = rt.GetGenericArguments()[0];
        return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(arg)
          .Invoke(null, new[] { arg.IsValueType ? Activator.CreateInstance(arg) : null });
      }
      if (rt.IsArray) return Array.CreateInstance(rt.GetElementType(), 0);
      if (IsCollection(rt))
      {
        if (rt.IsInterface)
        {
          var item = rt.IsGenericType ? rt.GetGenericArguments()[0] : typeof(object);
          var list = Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
          return rt.IsInstanceOfType(list) ? list : null;
        }
        return !rt.IsAbstract && rt.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(rt) : null;
      }
      if (rt.IsInterface && (rt.IsPublic || rt.IsNestedPublic) && !rt.ContainsGenericParameters)
        return Create(rt);
      if (typeof(EtoWidget).IsAssignableFrom(rt) && !rt.IsAbstract && rt.GetConstructor(Type.EmptyTypes) != null)
        return Activator.CreateInstance(rt); // e.g. the primary screen
      return null;
    }
  }

  /// <summary>
  /// The headless clipboard is the system clipboard (Mono's WinForms one), as on the host's own UI
  /// platform: what Eto code puts there, WinForms code reads, and the other way round.
  /// </summary>
  static class SystemClipboard
  {
    /// <summary>True for the clipboard's data members, not the widget's.</summary>
    internal static bool Handles(MethodInfo method) => method.DeclaringType == typeof(IDataObject) || method.DeclaringType == typeof(Clipboard.IHandler);

    static string Format(string property) =>
      property == "Text" ? System.Windows.Forms.DataFormats.UnicodeText : property == "Html" ? System.Windows.Forms.DataFormats.Html : property;

    internal static object Call(string name, object[] args)
    {
      var data = System.Windows.Forms.Clipboard.GetDataObject();
      if (name == "Clear")
      {
        System.Windows.Forms.Clipboard.Clear();
        return null;
      }
      if (name.StartsWith("Set") || name.StartsWith("set_") || name == "TrySetObject")
      {
        // a set replaces the whole system clipboard, so the formats already there are copied along
        var copy = new System.Windows.Forms.DataObject();
        foreach (var format in data?.GetFormats(false) ?? new string[0])
          copy.SetData(format, data.GetData(format, false));
        copy.SetData(name.StartsWith("set_") ? Format(name.Substring(4)) : (string)args[1], args[0]);
        System.Windows.Forms.Clipboard.SetDataObject(copy, true);
        return true;
      }
      if (name == "get_Types") return data?.GetFormats() ?? new string[0];
      if (name.StartsWith("get_Contains")) return data?.GetDataPresent(Format(name.Substring(12))) ?? false;
      if (name == "Contains") return data?.GetDataPresent((string)args[0]) ?? false;
      var value = data?.GetData(name.StartsWith("get_") ? Format(name.Substring(4)) : (string)args[0]);
      if (name != "TryGetObject") return value;
      args[2] = value;
      return value != null;
    }
  }
}
