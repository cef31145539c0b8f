/*
 * A hidden test command that duplicates the selected meshes and writes them to junk.obj on the
 * user's desktop, as mesh geometry without material definitions. It returns Success whatever the
 * outcome of the selection or the write.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.IO;

namespace Commands.Commands
{
  [System.Runtime.InteropServices.Guid("9BA94EBA-1598-47BF-AF2F-C1492BEF27D2")]
  [CommandStyle(Style.Hidden)]
  public class TestWriteMeshesToOBJ : Command
  {
    public TestWriteMeshesToOBJ()
    {
      _instance = this;
    }

    private static TestWriteMeshesToOBJ _instance;

    ///<summary>The only instance of the TestWriteMeshesToOBJ command.</summary>
    public static TestWriteMeshesToOBJ Instance => _instance;

    public override string EnglishName => nameof(TestWriteMeshesToOBJ);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var go = new GetObject();
      go.GeometryFilter = ObjectType.Mesh;
      // Any number of meshes, at least one.
      go.GetMultiple(1, 0);

      var meshes = new System.Collections.Generic.List<Mesh>();
      int count = go.ObjectCount;
      for (int i = 0; i < count; i++)
      {
        // Each selected mesh is copied before export, so the document objects are never handed to
        // the writer.
        var mesh = go.Object(i).Mesh().DuplicateMesh();
        if (mesh != null)
          meshes.Add(mesh);
      }

      // The OBJ options wrap a default FileWriteOptions. Only the geometry type and material
      // export are changed.
      var options = new FileObjWriteOptions(new FileWriteOptions());
      options.ObjectType = FileObjWriteOptions.GeometryType.Mesh;
      options.ExportMaterialDefinitions = false;
      FileObj.Write(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "junk.obj"), meshes.ToArray(), options);
      return Result.Success;
    }
  }
}
