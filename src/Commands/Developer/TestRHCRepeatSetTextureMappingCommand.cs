/*
 * Registers a command that times texture-mapping assignment. It copies the first selected object's
 * geometry into a new document object and reads the original's texture mapping on channel 1
 * together with its local transform. It then builds a custom mesh mapping from that mapping's
 * mesh. The original mapping is set on the copy once and the rebuilt mapping twice, with a commit
 * and a printed time after each step. If the original has no mapping on that channel, or the
 * mapping gives no mesh, the copy is deleted and the command fails.
 */
using System;
using System.Diagnostics;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Render;

namespace Commands.Commands.Developer
{
    [CommandStyle(Style.ScriptRunner)]
    public class TestRHCRepeatSetTextureMappingCommand : Command
    {
        /// <summary>
        /// _instance holds the most recently constructed command and backs the static Instance
        /// property.
        /// </summary>
        static TestRHCRepeatSetTextureMappingCommand _instance;
        public TestRHCRepeatSetTextureMappingCommand()
        {
            _instance = this;
        }

        public static new TestRHCRepeatSetTextureMappingCommand Instance => _instance;

        public override string EnglishName => "TestRHCRepeatSetTextureMapping";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            var go = new GetObject();
            go.SetCommandPrompt("select");
            // At least one object is required and there is no upper limit, but only the first
            // object is used.
            go.GetMultiple(1, 0);
            if (go.CommandResult() != Result.Success)
                return go.CommandResult();

            // Every printed time is a difference between two readings of this one stopwatch, so
            // each covers only the set-and-commit step between those readings.
            var sw = new Stopwatch();
            sw.Start();
            
            var orgObj = go.Object(0).Object();

            // The copy is added before the mapping is checked, which is why the failure path below
            // has to delete it.
            var dupBrepId = doc.Objects.Add(orgObj.Geometry);
            var dupObj = doc.Objects.Find(dupBrepId);

            var t1 = orgObj.GetTextureMapping(1, out Transform localMappingTransform);
            if (t1 == null || !t1.TryGetMappingMesh(out var mesh))
            {
                doc.Objects.Delete(dupBrepId, true);
                return Result.Failure;
            }
            var t2 = TextureMapping.CreateCustomMeshMapping(mesh);

            var t3 = sw.ElapsedMilliseconds;
            dupObj.SetTextureMapping(1, t1, localMappingTransform);
            dupObj.CommitChanges();
            var t4 = sw.ElapsedMilliseconds;
            RhinoApp.WriteLine($"New Object Set the Same TextureMapping Back. Time:{t4 - t3} ms");
            dupObj.SetTextureMapping(1, t2, localMappingTransform);
            dupObj.CommitChanges();
            var t5 = sw.ElapsedMilliseconds;
            RhinoApp.WriteLine($"New Object Set rebuild TextureMapping Time:{t5-t4} ms");

            // Setting the same rebuilt mapping a second time times a repeated assignment
            // separately from the first one.
            dupObj.SetTextureMapping(1, t2, localMappingTransform);
            dupObj.CommitChanges();
            var t6 = sw.ElapsedMilliseconds;
            RhinoApp.WriteLine($"New Object Set rebuild TextureMapping AGAIN. Time:{t6 - t5} ms");
            return Result.Success;

        }


    }
}
