// Stand-in for the host application's SDK: the application object, the host utilities and the
// command line of the stand-in host. The host program itself is not rebuilt; this keeps what the
// plug-in's code reads and calls, and runs typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

namespace Rhino
{
  public static partial class RhinoApp
  {
    public static TextWriter Out { get; set; } = Console.Out;
    public static void WriteLine(string message) => Out.WriteLine(message);
    public static void WriteLine(string format, params object[] args) => Out.WriteLine(args == null || args.Length == 0 ? format : string.Format(format, args));
    public static void WriteLine() => Out.WriteLine();
    public static void Write(string message) => Out.Write(message);
    public static void Write(string format, params object[] args) => Out.Write(string.Format(format, args));
    public static Version Version => new Version(8, 0, 0, 0);
    public static Guid CurrentRhinoId => new Guid("A5E5C0A1-0000-4000-8000-000000000008");
    public static int ExeServiceRelease => 0;
    public static int InCommand => HostSdk.StandInHost.CommandDepth;
    public static event EventHandler Idle;
    public static event EventHandler Closing;
    public static event EventHandler AppSettingsChanged;
    public static string CommandPrompt { get; set; } = "Command";
    public static void SetCommandPrompt(string prompt) => CommandPrompt = prompt;
    public static void SetCommandPrompt(string prompt, string promptDefault) => CommandPrompt = prompt;
    /// <summary>Runs a command line as if typed: the stand-in host's command line.</summary>
    public static bool RunScript(string script, bool echo) => HostSdk.StandInHost.RunScript(script, echo);
    public static bool RunScript(uint documentSerialNumber, string script, bool echo) => RunScript(script, echo);
    public static bool RunScript(string script, string mruDisplayString, bool echo) => RunScript(script, echo);
    public static Result ExecuteCommand(RhinoDoc document, string commandName) => HostSdk.StandInHost.RunLine(commandName);
    /// <summary>Nothing runs behind the command line here, so waiting only raises Idle once.</summary>
    public static void Wait() => RaiseIdle();
    internal static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);
    public static void InvokeOnUiThread(Delegate method, params object[] args) => method.DynamicInvoke(args);
    public static bool IsOnMainThread => true;
    public static void PostCancelEvent(uint runtimeSerialNumber) { }
    public static void PostEnterEvent(uint runtimeSerialNumber) { }
    public static void SetFocusToMainWindow() { }
    public static event EventHandler EscapeKeyPressed;
    public static void Exit() => HostSdk.StandInHost.ExitRequested = true;
    public static void Exit(bool allowCancel) => Exit();
    public static string ParseTextField(string formula, DocObjects.RhinoObject obj, DocObjects.RhinoObject topParentObject) => formula;
  }
}

namespace Rhino.Runtime
{
  public partial class NamedParametersEventArgs : EventArgs, IDisposable
  {
    readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
    public void Set(string name, object value) => m_values[name] = value;
    public void Set(string name, bool value) => m_values[name] = value;
    public void Set(string name, int value) => m_values[name] = value;
    public void Set(string name, uint value) => m_values[name] = value;
    public void Set(string name, double value) => m_values[name] = value;
    public void Set(string name, string value) => m_values[name] = value;
    public void Set(string name, Guid value) => m_values[name] = value;
    public void Set(string name, IntPtr value) => m_values[name] = value;
    bool TryGet<T>(string name, out T value)
    {
      if (m_values.TryGetValue(name, out var v) && v is T t) { value = t; return true; }
      value = default;
      return false;
    }
    public bool TryGetBool(string name, out bool value) => TryGet(name, out value);
    public bool TryGetInt(string name, out int value) => TryGet(name, out value);
    // A number typed at the command line comes as an int.
    public bool TryGetUnsignedInt(string name, out uint value)
    {
      if (TryGet(name, out int i) && i >= 0) { value = (uint)i; return true; }
      return TryGet(name, out value);
    }
    internal object Get(string name) => m_values.TryGetValue(name, out var v) ? v : null;
    // A whole number typed at the command line comes as an int, and reads as a double too.
    public bool TryGetDouble(string name, out double value)
    {
      if (TryGet(name, out int i)) { value = i; return true; }
      return TryGet(name, out value);
    }
    public bool TryGetString(string name, out string value) => TryGet(name, out value);
    public bool TryGetGuid(string name, out Guid value) => TryGet(name, out value);
    public bool TryGetPointer(string name, out IntPtr value) => TryGet(name, out value);
    public bool TryGetWindowHandle(string name, out IntPtr value) => TryGet(name, out value);
    public IEnumerable<string> Names => m_values.Keys;
    public void Set(string name, string[] value) => m_values[name] = value;
    public void Set(string name, System.Drawing.Color value) => m_values[name] = value;
    public void Set(string name, Rhino.Geometry.Point3d value) => m_values[name] = value;
    public bool TryGetStrings(string name, out string[] value) => TryGet(name, out value);
    public bool TryGetColor(string name, out System.Drawing.Color value) => TryGet(name, out value);
    public bool TryGetPoint(string name, out Rhino.Geometry.Point3d value) => TryGet(name, out value);
    public void Dispose() { }
  }

  public static partial class HostUtils
  {
    internal static readonly Dictionary<string, EventHandler<NamedParametersEventArgs>> NamedCallbacks = new Dictionary<string, EventHandler<NamedParametersEventArgs>>(StringComparer.OrdinalIgnoreCase);
    public static bool RunningOnOSX => false;
    public static bool RunningOnWindows => false;
    public static bool RunningInMono => Type.GetType("Mono.Runtime") != null;
    public static void RegisterNamedCallback(string name, EventHandler<NamedParametersEventArgs> callback) => NamedCallbacks[name] = callback;
    public static bool ExecuteNamedCallback(string name, NamedParametersEventArgs args)
    {
      if (!NamedCallbacks.TryGetValue(name, out var callback))
        return false;
      callback(null, args);
      return true;
    }
    public static bool RegisterDynamicCommand(PlugIn plugin, Command cmd)
    {
      HostSdk.StandInHost.Register(plugin, cmd);
      return true;
    }
    public static void ExceptionReport(Exception ex) => RhinoApp.WriteLine("Exception: " + ex);
    public static void ExceptionReport(string source, Exception ex) => ExceptionReport(ex);
    public static void DebugString(string msg) => System.Diagnostics.Debug.WriteLine(msg);
    public static void DebugString(string format, params object[] args) => System.Diagnostics.Debug.WriteLine(format, args);
    public static string AutoInstallPlugInFolder(bool currentUser)
    {
      var dir = Path.Combine(HostSdk.StandInHost.DataFolder, "packages");
      Directory.CreateDirectory(dir);
      return dir;
    }
  }
}

namespace HostSdk
{
  /// <summary>
  /// The stand-in host's own part: loads a plug-in as the host does, keeps the registered
  /// commands and reads the command line.
  /// </summary>
  public static class StandInHost
  {
    static readonly List<Command> g_commands = new List<Command>();
    static readonly Dictionary<string, Func<RunMode, Result>> g_host_commands = new Dictionary<string, Func<RunMode, Result>>(StringComparer.OrdinalIgnoreCase);
    internal static int CommandDepth;
    public static bool ExitRequested;
    public static IReadOnlyList<Command> Commands => g_commands;
    public static PlugIn PlugIn { get; private set; }
    /// <summary>The folder that stands for the user's application data (settings, packages).</summary>
    public static string DataFolder { get; set; } = Environment.GetEnvironmentVariable("HOSTSDK_DATA") ?? Path.Combine(Path.GetTempPath(), "hostsdk-data");
    /// <summary>The typed input: the command line and every prompt read from it.</summary>
    public static TextReader Input { get; set; } = Console.In;

    /// <summary>Starts the headless UI platform and opens a new document.</summary>
    public static void Start(TextReader input = null, TextWriter output = null)
    {
      if (input != null) Input = input;
      if (output != null) RhinoApp.Out = output;
      Rhino.Runtime.Headless.HeadlessPlatform.Start();
      // Nobody answers a WinForms modal dialog here: each one closes as soon as it waits, as if
      // cancelled; a file or folder dialog first asks its path on the command line.
      System.Windows.Forms.Application.Idle += (s, e) =>
      {
        foreach (var f in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Modal && f.DialogResult == System.Windows.Forms.DialogResult.None).ToList())
          if (!AnswerFileDialog(f))
            f.Close();
      };
      HostCommands.Register();
      if (RhinoDoc.ActiveDoc == null)
        RhinoDoc.Create(null);
    }

    /// <summary>
    /// A file or folder dialog of Mono's WinForms takes the path typed at the prompt, as the host's
    /// file dialogs here do, and closes with OK; false when it is no such dialog or nothing was typed.
    /// </summary>
    static bool AnswerFileDialog(System.Windows.Forms.Form form)
    {
      const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
      // Mono's dialog form knows its dialog by the field "owner"
      var dialog = form.GetType().GetField("owner", Private)?.GetValue(form);
      var file = dialog as System.Windows.Forms.FileDialog;
      var folder = dialog as System.Windows.Forms.FolderBrowserDialog;
      if (file == null && folder == null) return false;
      var mode = file is System.Windows.Forms.SaveFileDialog ? Rhino.Input.GetFileNameMode.Save : Rhino.Input.GetFileNameMode.Open;
      var path = Rhino.Input.RhinoGet.GetFileName(mode, null, file?.Title ?? folder.Description, null);
      if (string.IsNullOrEmpty(path)) return false;
      if (folder != null) folder.SelectedPath = path;
      else
      {
        file.FileName = path;
        // Mono's file dialog takes a closing form for Cancel unless its own OK button closed it
        typeof(System.Windows.Forms.FileDialog).GetField("disable_form_closed_event", Private)?.SetValue(file, true);
      }
      form.DialogResult = System.Windows.Forms.DialogResult.OK;
      return true;
    }

    /// <summary>Creates the plug-in and runs the host's load sequence.</summary>
    public static PlugIn Load(Type plugInType)
    {
      var plugin = (PlugIn)Activator.CreateInstance(plugInType);
      PlugIn = plugin;
      string error = null;
      var rc = plugin.CallOnLoad(ref error);
      if (rc != LoadReturnCode.Success)
        throw new InvalidOperationException("plug-in did not load: " + error);
      plugin.CallCreateCommands();
      return plugin;
    }

    internal static void Register(PlugIn plugin, Command cmd)
    {
      cmd.PlugIn = plugin;
      g_commands.Add(cmd);
    }

    /// <summary>A host command: one that the host itself has beside the plug-in's.</summary>
    public static void AddHostCommand(string name, Func<RunMode, Result> run) => g_host_commands[name] = run;

    public static Command Find(string englishName) => g_commands.FirstOrDefault(c => string.Equals(c.EnglishName, englishName, StringComparison.OrdinalIgnoreCase));

    /// <summary>Runs one command line: the command's English name, with a leading - for scripted.</summary>
    public static Result RunLine(string line)
    {
      line = line?.Trim();
      if (string.IsNullOrEmpty(line))
        return Result.Nothing;
      var mode = RunMode.Interactive;
      while (line.Length > 0 && (line[0] == '_' || line[0] == '-' || line[0] == '!'))
      {
        if (line[0] == '-') mode = RunMode.Scripted;
        line = line.Substring(1);
      }
      if (g_host_commands.TryGetValue(line, out var host_command))
      {
        // the host goes idle after its own commands too
        var host_rc = host_command(mode);
        RhinoApp.RaiseIdle();
        return host_rc;
      }
      var cmd = Find(line);
      if (cmd == null)
      {
        RhinoApp.WriteLine($"Unknown command: {line}");
        return Result.UnknownCommand;
      }
      CommandDepth++;
      Result rc;
      try
      {
        rc = cmd.Run(RhinoDoc.ActiveDoc, mode);
      }
      finally
      {
        CommandDepth--;
        Rhino.Input.Custom.GetBaseClass.PendingTokens.Clear();
      }
      PlugIn?.RaiseSettingsSaved();
      RhinoApp.RaiseIdle();
      return rc;
    }

    /// <summary>Runs a script: the first word is the command, the rest answer its prompts.</summary>
    internal static bool RunScript(string script, bool echo)
    {
      var tokens = Rhino.Input.Custom.GetBaseClass.Tokenize(script);
      // "!" (cancel what runs) and _NoEcho lead a macro; nothing else runs here and echo is asked apart.
      while (tokens.Count > 0 && (tokens[0] == "!" || tokens[0].TrimStart('_').Equals("NoEcho", StringComparison.OrdinalIgnoreCase)))
      {
        if (tokens[0] != "!") echo = false;
        tokens.RemoveAt(0);
      }
      if (tokens.Count == 0)
        return false;
      if (echo) RhinoApp.WriteLine(script);
      var saved = new Queue<string>(Rhino.Input.Custom.GetBaseClass.PendingTokens);
      Rhino.Input.Custom.GetBaseClass.PendingTokens.Clear();
      foreach (var t in tokens.Skip(1))
        Rhino.Input.Custom.GetBaseClass.PendingTokens.Enqueue(t);
      // A script's own answers end with the script: what is left over is cancelled, not read
      // from the typed input.
      Rhino.Input.Custom.GetBaseClass.ScriptDepth++;
      Result rc;
      try
      {
        var line = tokens[0];
        if (g_host_commands.ContainsKey(line.TrimStart('_', '-', '!')) || Find(line.TrimStart('_', '-', '!')) != null)
          rc = RunLineKeepTokens(line);
        else
          rc = Result.UnknownCommand;
      }
      finally
      {
        Rhino.Input.Custom.GetBaseClass.ScriptDepth--;
        Rhino.Input.Custom.GetBaseClass.PendingTokens.Clear();
        foreach (var t in saved) Rhino.Input.Custom.GetBaseClass.PendingTokens.Enqueue(t);
      }
      return rc == Result.Success || rc == Result.Nothing;
    }

    static Result RunLineKeepTokens(string line)
    {
      var mode = RunMode.Interactive;
      var name = line;
      while (name.Length > 0 && (name[0] == '_' || name[0] == '-' || name[0] == '!'))
      {
        if (name[0] == '-') mode = RunMode.Scripted;
        name = name.Substring(1);
      }
      if (g_host_commands.TryGetValue(name, out var host_command))
        return host_command(mode);
      var cmd = Find(name);
      CommandDepth++;
      try { return cmd.Run(RhinoDoc.ActiveDoc, mode); }
      finally { CommandDepth--; }
    }

    /// <summary>
    /// The host's UI thread: what background work posts back to it waits here and runs on the
    /// command line's thread while that waits for the next line.
    /// </summary>
    sealed class CommandLineSynchronizationContext : System.Threading.SynchronizationContext
    {
      readonly System.Collections.Concurrent.ConcurrentQueue<Action> m_posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();
      public readonly System.Threading.AutoResetEvent Posted = new System.Threading.AutoResetEvent(false);
      public override void Post(System.Threading.SendOrPostCallback d, object state)
      {
        m_posted.Enqueue(() => d(state));
        Posted.Set();
      }
      public override System.Threading.SynchronizationContext CreateCopy() => this;
      public void RunPosted()
      {
        while (m_posted.TryDequeue(out var action))
        {
          try { action(); }
          catch (Exception ex) { RhinoApp.WriteLine("Command failed: " + ex); }
        }
      }

      /// <summary>Runs what is posted until the line is read.</summary>
      public string ReadLine(TextReader input)
      {
        RunPosted();
        var read = System.Threading.Tasks.Task.Run(() => input.ReadLine());
        while (System.Threading.WaitHandle.WaitAny(new[] { ((IAsyncResult)read).AsyncWaitHandle, Posted }) == 1)
          RunPosted();
        return read.Result;
      }
    }
    static readonly CommandLineSynchronizationContext g_ui_thread = new CommandLineSynchronizationContext();

    /// <summary>Reads command lines from the input until its end or Exit.</summary>
    public static void RunCommandLine()
    {
      ExitRequested = false;
      var saved_context = System.Threading.SynchronizationContext.Current;
      while (!ExitRequested)
      {
        // set each time: a WinForms control that a command made puts its own context in place
        System.Threading.SynchronizationContext.SetSynchronizationContext(g_ui_thread);
        Rhino.Runtime.Notifications.NotificationCenter.ShowPending();
        RhinoApp.Write("Command: ");
        var line = g_ui_thread.ReadLine(Input);
        if (line == null)
          break;
        RhinoApp.WriteLine(line);
        if (string.Equals(line.Trim(), "Exit", StringComparison.OrdinalIgnoreCase))
          break;
        try
        {
          RunLine(line);
        }
        catch (Exception ex)
        {
          RhinoApp.WriteLine("Command failed: " + ex);
        }
      }
      System.Threading.SynchronizationContext.SetSynchronizationContext(saved_context);
    }
  }
}
