/*
 * Tests for the modelling commands, each building its geometry with Session.Run and then reading
 * back objects of a chosen geometry type from the active document. The Last and Count helpers
 * filter document objects by that type. SrfPt yields a whole 10 by 10 planar surface input as one
 * newline-separated argument, so it can be mixed with other commands in a single run.
 */
using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;

namespace Commands.Tests
{
  /// <summary>The modelling commands, run from the command line with typed input.</summary>
  public class ModellingTests
  {
    static RhinoDoc Doc => RhinoDoc.ActiveDoc;
    /// <summary>
    /// Last throws when no object of type T exists, so a call fails the test if the command added
    /// nothing of that kind.
    /// </summary>
    static Guid Last<T>() where T : GeometryBase => Doc.Objects.Last(o => o.Geometry is T).Id;
    static int Count<T>() where T : GeometryBase => Doc.Objects.Count(o => o.Geometry is T);
    /// <summary>
    /// Newlines split the string into the command and its four corner answers, giving a square from
    /// 0,0 to 10,10 at height z.
    /// </summary>
    static string SrfPt(double z = 0) => $"SrfPt\n0,0,{z}\n10,0,{z}\n10,10,{z}\n0,10,{z}";

    [Fact]
    public void SubDBoxAndSubDPlaneAddSubDs()
    {
      Session.NewDocument();
      Session.Run("SubDBox", "0,0,0", "10,10,0", "0,0,5", "SubDPlane", "XCount=3", "0,0,0", "4,4,0");
      var subds = Doc.Objects.Select(o => o.Geometry).OfType<SubD>().ToList();
      Assert.Equal(2, subds.Count);
      // Objects come back in creation order: the SubD box first, then the plane.
      Assert.Equal(24, subds[0].Faces.Count);
      Assert.Equal(6, subds[1].Faces.Count);
    }

    [Fact]
    public void MeshSphereThenUnifyWriteObjAndSurfaceParameters()
    {
      Session.NewDocument();
      var output = Session.Run("TestMeshSphere", "Style=Quad", "0,0,0", "2", "TestTalveto_UMN", "All",
        "TestWriteMeshesToOBJ", "All", "SetMeshSurfaceParameters", "All", "2");
      var mesh = (Mesh)Doc.Objects.Single().Geometry;
      // The first vertex lies on the radius 2 sphere about the origin, checked to 3 decimals.
      Assert.Equal(2.0, mesh.Vertices.Point3dAt(0).DistanceTo(Point3d.Origin), 3);
      Assert.Contains("already oriented in the same direction", output);
      Assert.Contains("has no texture mapping on channel 2", output);
      // The export is written to junk.obj on the desktop, and its "f " lines are counted against
      // the mesh's faces.
      var obj = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop), "junk.obj");
      Assert.Equal(mesh.Faces.Count, File.ReadAllLines(obj).Count(l => l.StartsWith("f ")));
    }

    [Fact]
    public void MeshPatchParallelMeshingAndClearColors()
    {
      Session.NewDocument();
      var output = Session.Run("Circle", "0,0,0", "5", "TestRhinoCommonMeshPatch", "All", "", "TestParallelMeshing", "4", SrfPt(), "TestClearPerFaceColors", "All");
      // Only the patch is left as a mesh; the last object is the brep from SrfPt.
      Assert.Equal(1, Count<Mesh>());
      Assert.Contains("Identical meshes among 4 tasks: 24", output);
      Assert.True(((Brep)Doc.Objects.Last().Geometry).Faces.All(f => f.PerFaceColor.IsEmpty));
    }

    [Fact]
    public void PlanarUnionJoinsCoplanarSurfaces()
    {
      Session.NewDocument();
      Session.Run(SrfPt(), "SrfPt", "10,0,0", "20,0,0", "20,10,0", "10,10,0", "PlanarUnion", "All");
      // The two touching coplanar squares become a single brep with 2 faces.
      Assert.Equal(2, ((Brep)Doc.Objects.Single().Geometry).Faces.Count);
    }

    [Fact]
    public void RefitTrimWithKnotEditingReplacesTheSurface()
    {
      Session.NewDocument();
      Session.Run(SrfPt());
      var id = Last<Brep>();
      Session.Run("RefitTrim", $"{id}:e0", "Degree=3", "EditKnots", "5,5,0", "Automatic", "", "");
      // The original id is gone because the refit surface replaces the object.
      Assert.Null(Doc.Objects.FindId(id));
      var srf = ((Brep)Doc.Objects.Single().Geometry).Faces[0].ToNurbsSurface();
      // The refit direction has degree 3 while the other direction stays at 1.
      Assert.Equal(new[] { 3, 1 }, new[] { srf.Degree(0), srf.Degree(1) });
    }

    [Fact]
    public void SplitRefitAndFitCurveToSurface()
    {
      Session.NewDocument();
      Session.Run(SrfPt(), "Line", "5,-1,0", "5,11,0");
      // The line at x = 5 crosses the square, so splitting leaves 3 breps in the document.
      Session.Run("SplitRefitSurface", Last<Brep>().ToString(), Last<Curve>().ToString(), "");
      Assert.Equal(3, Count<Brep>());
      Session.Run("FitCurveToSurface", Last<Curve>().ToString(), Last<Brep>().ToString(), "");
      Assert.Equal(2, Count<Curve>());
    }

    [Fact]
    public void RibbonOffsetFromDialogAndScripted()
    {
      Session.NewDocument();
      Session.Run("Circle", "0,0,5", "3", "RibbonOffset", "All", "10,0,5");
      Assert.Equal(2, Count<Curve>());
      // SelNone clears the earlier selection so the first object's id is picked explicitly.
      Session.Run("SelNone", "-RibbonOffset", Doc.Objects.First().Id.ToString(), "10,0,5", "OffsetDistance=2", "CreateSurface", "KeepCrossSections", "");
      Assert.Equal(1, Count<Brep>());
      // The circle of radius 3 offset by 2 reaches x = 3 + 2 = 5.
      Assert.Equal(5.0, Doc.Objects.Last(o => o.Geometry is NurbsCurve).Geometry.GetBoundingBox(true).Max.X, 6);
    }

    [Fact]
    public void ScaleEachScalesAboutEachCentroid()
    {
      Session.NewDocument();
      Session.Run(SrfPt(), "ScaleEach", "All", "3");
      var box = Doc.Objects.Single().Geometry.GetBoundingBox(true);
      // Scaling by 3 about the centroid x = 5 maps 0..10 to 5 - 15 = -10 and 5 + 15 = 20.
      Assert.Equal(-10, box.Min.X, 6);
      Assert.Equal(20, box.Max.X, 6);
    }

    [Fact]
    public void AutoAlignCPlaneFollowsTheSelection()
    {
      Session.NewDocument();
      // Locking before any Auto CPlane exists only prints a notice; selecting the z = 5 square
      // then aligns the plane.
      var output = Session.Run("AutoAlignCPlane", "Locked", "Enabled=Yes", "", SrfPt(5), "SelAll");
      Assert.Contains("No Auto CPlane to lock.", output);
      // The plane origin moves to the square's centre, 5,5,5.
      Assert.Equal(new Point3d(5, 5, 5), Doc.Views.ActiveView.ActiveViewport.ConstructionPlane().Origin);
      Session.Run("SelNone", "AutoAlignCPlane", "Enabled=No", "");
      // Disabling the option puts the origin back at the world origin.
      Assert.Equal(Point3d.Origin, Doc.Views.ActiveView.ActiveViewport.ConstructionPlane().Origin);
    }
  }
}
