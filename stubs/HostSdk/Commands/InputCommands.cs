// Stand-in for the host application's SDK: the host's own commands that make the input of the
// light, hatch, extrusion, decal, texture, animation and mesh jobs: Layer, Light, Hatch, ExtrudeCrv,
// Decal, SetTexture (a bitmap file or a texture type that a plug-in registered, in a slot of an
// object's material), SetAnimation and Import (OBJ meshes). Each says the id of what it added.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Render;

namespace HostSdk
{
  static partial class GeometryCommands
  {
    internal static void RegisterInput()
    {
      StandInHost.AddHostCommand("Layer", mode => Layer());
      StandInHost.AddHostCommand("Light", mode => Light());
      StandInHost.AddHostCommand("Hatch", mode => Hatch());
      StandInHost.AddHostCommand("ExtrudeCrv", mode => ExtrudeCrv());
      StandInHost.AddHostCommand("Decal", mode => Decal());
      StandInHost.AddHostCommand("SetTexture", mode => SetTexture());
      StandInHost.AddHostCommand("SetAnimation", mode => SetAnimation());
      StandInHost.AddHostCommand("Import", mode => Import());
    }

    /// <summary>Makes the named layer current, adding it when the document has none of that name.</summary>
    static Result Layer()
    {
      var doc = RhinoDoc.ActiveDoc;
      var name = doc.Layers.CurrentLayer.Name;
      var rc = RhinoGet.GetString("Name of layer to make current", false, ref name);
      if (rc != Result.Success) return rc;
      var index = doc.Layers.FindName(name)?.Index ?? doc.Layers.Add(new Rhino.DocObjects.Layer { Name = name });
      if (!doc.Layers.SetCurrentLayerIndex(index, true)) return Result.Failure;
      RhinoApp.WriteLine($"Current layer: {name}");
      return Result.Success;
    }

    static Result Light() => Points(new[] { "Location of point light" }, out var p)
      ? Added("light", RhinoDoc.ActiveDoc.Lights[RhinoDoc.ActiveDoc.Lights.Add(new Rhino.Geometry.Light { LightStyle = LightStyle.WorldPoint, Location = p[0] })].Id) : Result.Cancel;

    static Result Hatch()
    {
      var doc = RhinoDoc.ActiveDoc;
      var rc = RhinoGet.GetMultipleObjects("Select closed curves to hatch", false, ObjectType.Curve, out var refs);
      if (rc != Result.Success) return rc;
      // A new document of the host has the default patterns; the stand-in's has none until here.
      if (doc.HatchPatterns.Count == 0) doc.HatchPatterns.Add(HatchPattern.Defaults.Solid);
      var name = doc.HatchPatterns.FindIndex(doc.HatchPatterns.CurrentHatchPatternIndex)?.Name ?? doc.HatchPatterns.First().Name;
      rc = RhinoGet.GetString("Hatch pattern ( " + string.Join(" ", doc.HatchPatterns.Select(p => p.Name)) + " )", false, ref name);
      if (rc != Result.Success) return rc;
      var pattern = doc.HatchPatterns.FindName(name);
      if (pattern == null) { RhinoApp.WriteLine($"No hatch pattern named {name}."); return Result.Failure; }
      var hatches = Rhino.Geometry.Hatch.Create(refs.Select(r => r.Curve()), pattern.Index, 0, 1, doc.ModelAbsoluteTolerance);
      if (hatches.Length == 0) { RhinoApp.WriteLine("No closed curves to hatch."); return Result.Failure; }
      foreach (var h in hatches) Added("hatch", doc.Objects.Add(h));
      return Result.Success;
    }

    static Result ExtrudeCrv()
    {
      var rc = RhinoGet.GetMultipleObjects("Select curves to extrude", false, ObjectType.Curve, out var refs);
      if (rc != Result.Success) return rc;
      var height = 1.0;
      rc = RhinoGet.GetNumber("Extrusion distance", false, ref height);
      if (rc != Result.Success) return rc;
      foreach (var r in refs) Added("extrusion", RhinoDoc.ActiveDoc.Objects.AddExtrusion(Extrusion.Create(r.Curve(), height, true)));
      return Result.Success;
    }

    /// <summary>One of the named choices, as a plain option; null when none was picked.</summary>
    static string Choose(string prompt, params string[] names)
    {
      var go = new GetOption();
      go.SetCommandPrompt(prompt);
      foreach (var n in names) go.AddOption(n);
      return go.Get() == GetResult.Option ? go.Option().EnglishName : null;
    }

    /// <summary>One decal on the object's attributes: a bitmap texture projected from the origin.</summary>
    static Result Decal()
    {
      var rc = RhinoGet.GetOneObject("Select object for the decal", false, ObjectType.AnyObject, out var objref);
      if (rc != Result.Success) return rc;
      string file = null;
      rc = RhinoGet.GetString("Decal bitmap file", false, ref file);
      if (rc != Result.Success) return rc;
      var mapping = Choose("Decal mapping", "Planar", "Cylindrical", "Spherical", "UV");
      if (mapping == null) return Result.Cancel;
      rc = RhinoGet.GetPoint("Decal origin", false, out var origin);
      if (rc != Result.Success) return rc;
      var texture = new BitmapTextureContent(new Texture { FileName = file });
      var obj = objref.Object();
      obj.Attributes.Decals.Add(new Rhino.Render.Decal { Mapping = (DecalMapping)Enum.Parse(typeof(DecalMapping), mapping), Origin = origin, TextureInstanceId = texture.Id });
      obj.CommitChanges();
      RhinoApp.WriteLine($"Added decal {texture.Id} to {obj.Id}");
      return Result.Success;
    }

    /// <summary>Puts a bitmap file, or a new texture of a type that a plug-in registered, in a slot
    /// of the object's render material (a basic one is made when it has none).</summary>
    static Result SetTexture()
    {
      var doc = RhinoDoc.ActiveDoc;
      var rc = RhinoGet.GetOneObject("Select object", false, ObjectType.Mesh | ObjectType.Brep | ObjectType.Extrusion | ObjectType.SubD, out var objref);
      if (rc != Result.Success) return rc;
      var slot = Choose("Texture slot", "Bitmap", "Bump", "Transparency", "Environment");
      if (slot == null) return Result.Cancel;
      var registered = RenderContent.RegisteredContentTypes.Where(t => typeof(RenderTexture).IsAssignableFrom(t))
        .Select(t => (RenderTexture)Activator.CreateInstance(t)).ToList();
      string answer = null;
      rc = RhinoGet.GetString("Bitmap file or texture type ( " + string.Join(" ", registered.Select(t => t.TypeName.Replace(" ", ""))) + " )", false, ref answer);
      if (rc != Result.Success) return rc;
      var texture = registered.FirstOrDefault(t => t.TypeName.Replace(" ", "").Equals(answer, StringComparison.OrdinalIgnoreCase));
      if (texture != null)
      {
        var s = texture.SimulatedTexture(RenderTexture.TextureGeneration.Allow);
        RhinoApp.WriteLine($"{texture.TypeName}: {texture.TypeDescription}");
        RhinoApp.WriteLine($"Simulation: file {s.Filename}, repeat {s.Repeat}, rotation {s.Rotation.ToString(CultureInfo.InvariantCulture)}");
      }
      texture ??= new BitmapTextureContent(new Texture { FileName = answer });
      var obj = objref.Object();
      if (obj.RenderMaterial == null)
      {
        obj.RenderMaterial = RenderMaterial.CreateBasicMaterial(new Material(), doc);
        doc.RenderMaterials.Add(obj.RenderMaterial);
        obj.CommitChanges();
      }
      obj.RenderMaterial.SetSlotTexture(texture, slot == "Environment" ? TextureType.Emap : (TextureType)Enum.Parse(typeof(TextureType), slot));
      RhinoApp.WriteLine($"Added texture {texture.Id} in the {slot} slot of the material of {obj.Id}");
      return Result.Success;
    }

    /// <summary>The frames' points along a curve: evenly spaced, the end left out of a closed curve.</summary>
    static Point3d[] FramePoints(Curve c, int frames) =>
      Enumerable.Range(0, frames).Select(i => c.PointAt(c.Domain.Min + c.Domain.Length * i / Math.Max(1, c.IsClosed ? frames : frames - 1))).ToArray();

    /// <summary>The animation set-up: a camera path, a target curve or point, and the frame count.</summary>
    static Result SetAnimation()
    {
      var doc = RhinoDoc.ActiveDoc;
      var rc = RhinoGet.GetOneObject("Select camera path curve", false, ObjectType.Curve, out var camera);
      if (rc != Result.Success) return rc;
      rc = RhinoGet.GetOneObject("Select target path curve or target point", false, ObjectType.Curve | ObjectType.Point, out var target);
      if (rc != Result.Success) return rc;
      var frames = 10;
      rc = RhinoGet.GetInteger("Number of frames", false, ref frames, 1, 100000);
      if (rc != Result.Success) return rc;
      var properties = doc.AnimationProperties;
      properties.CaptureType = AnimationProperties.CaptureTypes.path;
      properties.FrameCount = frames;
      properties.CameraPathId = camera.ObjectId;
      properties.TargetPathId = target.ObjectId;
      properties.CameraPoints = FramePoints(camera.Curve(), frames);
      properties.TargetPoints = target.Curve() is Curve c ? FramePoints(c, frames) : Enumerable.Repeat(((Rhino.Geometry.Point)target.Object().Geometry).Location, frames).ToArray();
      doc.AnimationProperties = properties;
      RhinoApp.WriteLine($"Animation: {frames} frame(s), camera path {camera.ObjectId}, target {target.ObjectId}");
      return Result.Success;
    }

    /// <summary>Imports an OBJ file's vertices and faces (v and f lines) as one mesh.</summary>
    static Result Import()
    {
      string path = null;
      var rc = RhinoGet.GetString("Name of the file to import", false, ref path);
      if (rc != Result.Success) return rc;
      path = path.Trim('"');
      if (!File.Exists(path)) { RhinoApp.WriteLine($"Unable to import {path}"); return Result.Failure; }
      var mesh = new Mesh();
      foreach (var fields in File.ReadLines(path).Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).Where(f => f.Length > 3))
      {
        if (fields[0] == "v")
          mesh.Vertices.Add(double.Parse(fields[1], CultureInfo.InvariantCulture), double.Parse(fields[2], CultureInfo.InvariantCulture), double.Parse(fields[3], CultureInfo.InvariantCulture));
        else if (fields[0] == "f")
        {
          // A face corner is v, v/vt or v/vt/vn, with 1-based vertex numbers.
          var v = fields.Skip(1).Select(f => int.Parse(f.Split('/')[0], CultureInfo.InvariantCulture) - 1).ToArray();
          if (v.Length == 3) mesh.Faces.AddFace(v[0], v[1], v[2]);
          else if (v.Length == 4) mesh.Faces.AddFace(v[0], v[1], v[2], v[3]);
        }
      }
      mesh.Normals.ComputeNormals();
      return Added("mesh", RhinoDoc.ActiveDoc.Objects.AddMesh(mesh));
    }
  }
}

namespace Rhino.Render
{
  public abstract partial class RenderMaterial
  {
    /// <summary>The texture in the slot's child, and its simulation in the material's simulation.</summary>
    internal void SetSlotTexture(RenderTexture texture, TextureType slot)
    {
      SetChild(texture, SlotName(slot));
      var s = texture.SimulatedTexture(RenderTexture.TextureGeneration.Allow);
      var t = s.Texture() ?? texture.ToTexture();
      t.ProjectionMode = s.ProjectionMode == TextureProjectionMode.WcsBox ? TextureProjectionModes.WcsBox
        : s.ProjectionMode == TextureProjectionMode.Wcs ? TextureProjectionModes.Wcs : TextureProjectionModes.ExplicitMapping;
      (m_basic ??= new Material()).SetTexture(t, slot);
    }
  }
}
