using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Commands.Commands.Developer
{
  public class TestCreateMeshForSurfaceCommand : Command
  {
    public TestCreateMeshForSurfaceCommand()
    {
      Instance = this;
    }

    ///<summary>The only instance of the TestCreateMeshForSurfaceCommand command.</summary>
    public static TestCreateMeshForSurfaceCommand Instance { get; private set; }

    public override string EnglishName => "TestCreateMeshForSurfaceCommand";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Pick surfaces and mesh them
      GetObject go = new GetObject();
      go.SetCommandPrompt("Select surfaces, polysurfaces, or extrusions");
      // Sub-object selection is turned off below, so only whole objects of these types can be
      // picked.
      go.GeometryFilter = ObjectType.Surface | ObjectType.PolysrfFilter | ObjectType.Extrusion;
      go.GroupSelect = true;
      go.SubObjectSelect = false;
      go.EnableClearObjectsOnEntry(false);
      go.EnableUnselectObjectsOnExit(false);
      go.DeselectAllBeforePostSelect = false;

      // Repeats until objects are picked in the getter itself; when the objects were preselected,
      // preselection is turned off and the loop runs again.
      for (;;)
      {
        // At least one object; 0 as the maximum means no upper limit.
        GetResult res = go.GetMultiple(1, 0);
        if (res == GetResult.Option)
        {
          go.EnablePreSelect(false, true);
          continue;
        }

        else if (res != GetResult.Object)
          return Result.Cancel;
        if (go.ObjectsWerePreselected)
        {
          go.EnablePreSelect(false, true);
          continue;
        }
        break;
      }

      // Meshes are made for every picked object, whether it was preselected or picked at the prompt.
      if (go.ObjectCount > 0)
      {
        // If there are preselected objects at this point and
        // you respond to GetResult.Object by calling
        // ObjRef.Object().Select(), the objects will NOT
        // highlight because they are already highlighted.
        for (int i = 0; i < go.ObjectCount; i++)
        {
          RhinoObject object2highlight = go.Object(i).Object();
          // The null check covers only the Select call; the ObjectType access below runs even when
          // the object is null.
          if (null != object2highlight)
            object2highlight.Select(false);

          // Only extrusions and surfaces are meshed; a polysurface can be picked but nothing is
          // made from it.
          if (object2highlight.ObjectType == ObjectType.Extrusion || object2highlight.ObjectType == ObjectType.Surface)
          {
            if (object2highlight.ObjectType == ObjectType.Extrusion)
            {
              // Extrusion is passed where a Surface is expected, which works because Extrusion
              // derives from Surface.
              Mesh meshHandle = Mesh.CreateFromSurface(object2highlight.Geometry as Extrusion, MeshingParameters.Default);
              doc.Objects.Add(meshHandle);

            }
            if (object2highlight.ObjectType == ObjectType.Surface)
            {
              Mesh meshHandle = Mesh.CreateFromSurface(object2highlight.Geometry as Surface, MeshingParameters.Default);
              doc.Objects.Add(meshHandle);
            }
          }
        }
        // A single redraw after the loop shows all the added meshes at once.
        doc.Views.Redraw();
      }
      return Result.Success;
    }
  }
}
