/*
 * Tests whether meshing a single Brep from many tasks at once gives repeatable results. The
 * command asks for a task count and two toggles, all saved in its settings, then builds one solid
 * from a box and two tori. It starts that many tasks, each running the same BrepMesher.DoIt, and
 * compares every task's meshes with those of the first task by CRC. Finally it prints the match
 * counts and adds the solid to the document.
 */
using System;
using System.Threading.Tasks;

using Rhino;
using Rhino.Runtime;
using Rhino.Geometry;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;


namespace GrasshopperPlugin
{
    [CommandStyle(Style.Hidden)]
    [System.Runtime.InteropServices.Guid("FD9815AC-3319-47E8-8650-4EFAF38BD17A")]
    public sealed class TestParallelMeshingCommand : Rhino.Commands.Command
    {
        public override string EnglishName => "TestParallelMeshing";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Last run's values are read back, so the prompt defaults to them.
            var max_tasks = Settings.GetInteger("Parallel", 16);
            var duplicate = Settings.GetBool("Duplicate", false);
            var setfaces = Settings.GetBool("SetFaces", false);
            while(true)
            {
              var gi_tasks = new GetInteger();
              // Passing false means the limit itself is allowed, so the accepted range is 1
              // through 1024.
              gi_tasks.SetLowerLimit(1, false);
              gi_tasks.SetUpperLimit(1024, false);
              gi_tasks.SetDefaultInteger(max_tasks);
              gi_tasks.SetCommandPrompt("Number of simultaneous tasks");
              gi_tasks.AddOption("Duplicate", duplicate?"Yes":"No");
              gi_tasks.AddOption("SetFaces", setfaces?"Yes":"No");
              var rc = gi_tasks.Get();
              switch (rc)
              {
                // Pressing Enter keeps the current task count and falls through to the outer
                // break, which ends the prompt.
                case GetResult.NoResult:
                case GetResult.Nothing:
                  break;
                case GetResult.Number:
                  max_tasks = gi_tasks.Number();
                  Settings.SetInteger("Parallel", max_tasks);
                  break;
                case GetResult.Option:
                  var option = gi_tasks.Option().EnglishName;
                  if( option == "Duplicate" )
                  {
                    duplicate = !duplicate;
                    Settings.SetBool("Duplicate", duplicate);
                  }
                  else if( option == "SetFaces" )
                  {
                    setfaces = !setfaces;
                    Settings.SetBool("SetFaces", setfaces);
                  }
                  else
                    break;
                  // A toggled option re-shows the prompt with its new value; an unrecognised
                  // option reaches break and leaves the loop instead.
                  continue;
                default:
                  // Cancel and any other result end the command without meshing.
                  return Result.Cancel;
              }
              break;
            }

            var box = new Box(Plane.WorldXY, new Interval(-1,1), new Interval(-1,1), new Interval(-1,1));
            var tor_1 = new Torus(new Plane(new Point3d(1.75,0,0), Vector3d.ZAxis), 2, 0.5);
            var tor_2 = new Torus(new Plane(new Point3d(-1.75,0,0), Vector3d.YAxis), 2, 0.5);
            // Only the first Brep of the union is used.
            var brep = Brep.CreateBooleanUnion(new Brep[] {box.ToBrep(), tor_1.ToBrep(), tor_2.ToBrep()}, 0.001)[0];
            var mesher = new BrepMesher(brep, duplicate, setfaces);

            var tasks = new Task<Mesh[]>[max_tasks];
            try
            {
              for (var i=0; i<max_tasks; i++)
              {
                // Every task calls DoIt on the same mesher; unless Duplicate is on, they all mesh,
                // and with SetFaces write to, the same Brep at once.
                tasks[i] = Task.Run(mesher.DoIt);
              }
              Task.WhenAll(tasks).Wait();
            }
            catch(Exception ex)
            {
              // Wait wraps task failures in an AggregateException, so the chain of inner
              // exceptions is printed to show the real cause.
              for(var exs=ex; exs!=null; exs=exs.InnerException)
              {
                RhinoApp.WriteLine();
                RhinoApp.WriteLine($"Exception: {exs.GetType()}");
                RhinoApp.WriteLine(exs.Message);
              }
              return Result.Failure;
            }

            var same = 0;
            var differ = 0;
            // Each task from index 1 on is compared with task 0. A count mismatch counts once as
            // different; otherwise each mesh pair is counted by CRC. With 4 tasks of 3 identical
            // meshes each, same is 9 and differ is 0; with one task both stay 0.
            for (var i=1; i<tasks.Length; i++)
            {
              var meshes_0 = tasks[0].Result;
              var meshes_i = tasks[i].Result;
              if (meshes_0.Length != meshes_i.Length) {
                differ++;
              }
              else {
                for (var m=0; m<meshes_0.Length; m++) {
                  if (meshes_0[m].DataCRC(0) == meshes_i[m].DataCRC(0)) {
                    same++;
                  }
                  else {
                    differ++;
                  }
                }
              }
            }

            RhinoApp.WriteLine($"Identical meshes among {max_tasks} tasks: {same}");
            RhinoApp.WriteLine($"Different meshes among {max_tasks} tasks: {differ}");

            doc.Objects.AddBrep(brep);
            return Result.Success;
        }
    }

    public sealed class BrepMesher
    {
        private readonly Brep _brep;
        private readonly bool _setfaces;
        private readonly bool _duplicate;

        /// <summary>
        /// Holds one shared Brep and the two switches; DoIt may be called from several threads at
        /// once.
        /// </summary>
        public BrepMesher(Brep brep, bool duplicate, bool setfaces)
        {
            _brep = brep;
            _setfaces = setfaces;
            _duplicate = duplicate;
        }

        public Mesh[] DoIt()
        {
            var brep = _brep;
            // With duplicate on, each call meshes its own copy, so calls do not share the Brep.
            if (_duplicate) {
              brep = brep.DuplicateBrep();
            }
            var meshes = Mesh.CreateFromBrep(brep, MeshingParameters.QualityRenderMesh);
            // Assigns mesh i to face i, so it relies on the mesh array lining up index for index
            // with the Brep's faces.
            if (_setfaces)
            {
              for (var i = 0; i < meshes.Length; i++) {
                brep.Faces[i].SetMesh(MeshType.Render, meshes[i]);
              }
            }
            return meshes;
        }
    }
}
