using System;
using System.IO;
using System.Linq;
using HostSdk;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Xunit;
using Xunit.Abstractions;

namespace Commands.Tests
{
  public class ScratchPlugIn : PlugIn { }
  public class Scratch
  {
    readonly ITestOutputHelper m_out;
    public Scratch(ITestOutputHelper o) { m_out = o; }
    static bool g;
    static string Run(string script)
    {
      if (!g)
      {
        StandInHost.Start(new StringReader(""), new StringWriter());
        var p = new ScratchPlugIn();
        foreach (var t in typeof(global::Commands.Commands.RibbonOffset).Assembly.GetExportedTypes())
          if (!t.IsAbstract && typeof(Command).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
            try { Rhino.Runtime.HostUtils.RegisterDynamicCommand(p, (Command)Activator.CreateInstance(t)); } catch { }
        g = true;
      }
      var output = new StringWriter();
      RhinoApp.Out = output;
      StandInHost.Input = new StringReader(script.Replace("|", "\n") + "\n");
      try { StandInHost.RunCommandLine(); } catch (Exception ex) { output.WriteLine(ex.ToString()); }
      return output.ToString();
    }
    [Fact]
    public void Go()
    {
      Run("");
      foreach (var part in File.ReadAllText("/tmp/a3script.txt").Split(new[] { "----\n" }, StringSplitOptions.None))
      {
        var objs = RhinoDoc.ActiveDoc.Objects.ToList();
        var script = part.Replace("{brep}", objs.LastOrDefault(o => o.Geometry is Rhino.Geometry.Brep)?.Id.ToString() ?? "")
          .Replace("{curve}", objs.LastOrDefault(o => o.Geometry is Rhino.Geometry.Curve)?.Id.ToString() ?? "");
        m_out.WriteLine(Run(script));
      }
      m_out.WriteLine("CPLANE: " + RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane().Origin);
      m_out.WriteLine("OBJECTS: " + string.Join(", ", RhinoDoc.ActiveDoc.Objects.Select(o => o.Geometry.GetType().Name)));
    }
  }
}
