// Stand-in for the host application's SDK: the host's own commands that the edit commands work
// on: Line, SrfPt and Box make input geometry (each says the id it added), Move moves objects
// (and so replays the history of objects made from them), History turns history recording on,
// What describes objects.
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace HostSdk
{
  static partial class GeometryCommands
  {
    internal static void Register()
    {
      StandInHost.AddHostCommand("Line", mode => Line());
      StandInHost.AddHostCommand("SrfPt", mode => SrfPt());
      StandInHost.AddHostCommand("Box", mode => Box());
      StandInHost.AddHostCommand("Move", mode => Move());
      StandInHost.AddHostCommand("History", mode => History());
      StandInHost.AddHostCommand("What", mode => What());
    }

    static bool Points(string[] prompts, out Point3d[] points)
    {
      points = new Point3d[prompts.Length];
      for (var i = 0; i < prompts.Length; i++)
      {
        if (RhinoGet.GetPoint(prompts[i], false, out points[i]) != Result.Success)
          return false;
      }
      return true;
    }

    static Result Added(string kind, Guid id)
    {
      if (id == Guid.Empty) return Result.Failure;
      RhinoApp.WriteLine($"Added {kind} {id}");
      RhinoDoc.ActiveDoc.Views.Redraw();
      return Result.Success;
    }

    static Result Line() => Points(new[] { "Start of line", "End of line" }, out var p) ? Added("line", RhinoDoc.ActiveDoc.Objects.AddLine(p[0], p[1])) : Result.Cancel;

    /// <summary>
    /// Exactly four corners are needed here; the host's SrfPt also makes a three-sided surface when
    /// input ends after the third point.
    /// </summary>
    static Result SrfPt() => Points(new[] { "First corner of surface", "Second corner of surface", "Third corner of surface", "Fourth corner of surface" }, out var p)
      ? Added("surface", RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromSurface(NurbsSurface.CreateFromCorners(p[0], p[1], p[2], p[3])))) : Result.Cancel;

    /// <summary>
    /// Two opposite corners define the box here; the host's Box asks for the corners of a base
    /// rectangle and then a height.
    /// </summary>
    static Result Box() => Points(new[] { "First corner of box", "Opposite corner of box" }, out var p)
      ? Added("box", RhinoDoc.ActiveDoc.Objects.AddBrep(Brep.CreateFromBox(new BoundingBox(new[] { p[0], p[1] })))) : Result.Cancel;

    static Result Move()
    {
      var go = new GetObject();
      go.SetCommandPrompt("Select objects to move");
      if (go.GetMultiple(1, 0) != GetResult.Object) return Result.Cancel;
      if (!Points(new[] { "Point to move from", "Point to move to" }, out var p)) return Result.Cancel;
      var doc = RhinoDoc.ActiveDoc;
      foreach (var id in go.Objects().Select(r => r.ObjectId).Distinct().ToList())
        doc.Objects.Transform(id, Transform.Translation(p[1] - p[0]), true);
      doc.Views.Redraw();
      return Result.Success;
    }

    /// <summary>Describes the chosen objects: kind, id, layer and bounding box.</summary>
    static Result What()
    {
      var go = new GetObject();
      go.SetCommandPrompt("Select objects to describe");
      if (go.GetMultiple(1, 0) != GetResult.Object) return Result.Cancel;
      var doc = RhinoDoc.ActiveDoc;
      foreach (var o in go.Objects().Select(r => r.Object()).Distinct())
      {
        var box = o.GetBoundingBox();
        RhinoApp.WriteLine($"{o.Geometry?.GetType().Name} {o.Id} on layer {doc.Layers.FindIndex(o.Attributes.LayerIndex)?.Name}: {box.Min} to {box.Max}");
      }
      doc.Objects.UnselectAll();
      return Result.Success;
    }

    static Result History()
    {
      // Only the Record option exists here; the host's History command also offers Update, Lock
      // and BrokenRecordWarning.
      var record = new OptionToggle(Rhino.ApplicationSettings.HistorySettings.RecordingEnabled, "No", "Yes");
      var go = new GetOption();
      go.SetCommandPrompt("History options");
      go.AcceptNothing(true);
      go.AddOptionToggle("Record", ref record);
      while (go.Get() == GetResult.Option)
        Rhino.ApplicationSettings.HistorySettings.RecordingEnabled = record.CurrentValue;
      if (go.CommandResult() == Result.Cancel) return Result.Cancel;
      RhinoApp.WriteLine($"History recording is {(Rhino.ApplicationSettings.HistorySettings.RecordingEnabled ? "on" : "off")}.");
      return Result.Success;
    }
  }
}
