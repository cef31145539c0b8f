// Stand-in for the host application's SDK: commands. The stand-in host registers them and runs
// them from its command line.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.DocObjects;
using Rhino.PlugIns;
using Rhino.Geometry;

namespace Rhino.Commands
{
  public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4, CancelModelessDialog = 5, ExitRhino = 0x0fffffff }
  public enum RunMode { Interactive = 0, Scripted = 1, Script = Scripted }

  [Flags]
  public enum Style { None = 0, Hidden = 1, ScriptRunner = 2, Transparent = 4, DoNotRepeat = 8, NotUndoable = 16, DoNotLoadScriptRunnerPanelOnLoad = 32 }

  [AttributeUsage(AttributeTargets.Class)]
  public class CommandStyleAttribute : Attribute
  {
    public CommandStyleAttribute(Style styles) { Styles = styles; }
    public Style Styles { get; }
  }

  public class CommandEventArgs : EventArgs
  {
    internal CommandEventArgs(Command cmd, Result rc) { CommandEnglishName = cmd.EnglishName; CommandResult = rc; CommandId = cmd.Id; }
    public string CommandEnglishName { get; }
    public string CommandLocalName => CommandEnglishName;
    public Guid CommandId { get; }
    public Result CommandResult { get; }
    public RhinoDoc Document => RhinoDoc.ActiveDoc;
    public uint DocumentRuntimeSerialNumber => Document?.RuntimeSerialNumber ?? 0;
    /// <summary>
    /// A fixed name here, where Rhino reports the name of the command's plug-in.
    /// </summary>
    public string CommandPluginName => "Commands";
  }

  public abstract partial class Command
  {
    PersistentSettings m_settings;
    protected Command() { }
    public abstract string EnglishName { get; }
    public virtual string LocalName => EnglishName;
    public Guid Id => GetType().GUID;
    public PlugIn PlugIn { get; internal set; }
    public PersistentSettings Settings => m_settings ??= (PlugIn?.Settings ?? PersistentSettings.Root).AddChild("Commands").AddChild(EnglishName);
    protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
    public static Guid LastCommandId { get; private set; }
    public static event EventHandler<CommandEventArgs> BeginCommand;
    public static event EventHandler<CommandEventArgs> EndCommand;
    internal Result Run(RhinoDoc doc, RunMode mode)
    {
      LastCommandId = Id;
      BeginCommand?.Invoke(this, new CommandEventArgs(this, Result.Nothing));
      var rc = AfterRunCommand(doc, RunCommand(doc, mode));
      EndCommand?.Invoke(this, new CommandEventArgs(this, rc));
      return rc;
    }
    internal virtual Result AfterRunCommand(RhinoDoc doc, Result rc) => rc;
    /// <summary>
    /// The englishName argument is ignored: this stub always returns the English name, where Rhino
    /// returns the localized name when the argument is false.
    /// </summary>
    public static string LookupCommandName(Guid commandId, bool englishName) => HostSdk.StandInHost.Commands.FirstOrDefault(c => c.Id == commandId)?.EnglishName;
    public static bool IsCommand(string name) => HostSdk.StandInHost.Find(name) != null;
    /// <summary>
    /// Always empty in this stub, unlike Rhino, which reports the commands currently running.
    /// </summary>
    public static Command[] GetCommandStack() => Array.Empty<Command>();
  }

  /// <summary>A command that selects the objects its filters accept, after its RunCommand succeeds.</summary>
  public abstract partial class SelCommand : Command
  {
    public bool TestLights { get; set; }
    public bool TestGrips { get; set; }
    protected abstract bool SelFilter(RhinoObject rhObj);
    protected virtual bool SelSubObjectFilter(RhinoObject rhObj, List<ComponentIndex> indicesToSelect) => false;
    protected override Result RunCommand(RhinoDoc doc, RunMode mode) => Result.Success;
    internal override Result AfterRunCommand(RhinoDoc doc, Result rc)
    {
      if (rc != Result.Success) return rc;
      var count = 0;
      foreach (var obj in doc.Objects.ToList())
      {
        if (!obj.IsSelectable() || obj.IsSelected(false) > 0 || (obj.ObjectType == ObjectType.Light && !TestLights))
          continue;
        if (!SelFilter(obj) && !SelSubObjectFilter(obj, new List<ComponentIndex>()))
          continue;
        obj.Select(true);
        count++;
      }
      RhinoApp.WriteLine(count == 0 ? "No objects added to selection." : count == 1 ? "1 object added to selection." : $"{count} objects added to selection.");
      doc.Views.Redraw();
      return rc;
    }
  }
}
