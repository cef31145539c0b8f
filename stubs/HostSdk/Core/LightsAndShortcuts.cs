// Stand-in for the host application's SDK: document parts that the developer test commands use
// (lights, block definition updates, linear dimensions and leaders, keyboard shortcuts, search
// paths, colours). Tables keep what is added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
  public partial class RhinoDoc
  {
    LightTable m_lights;
    public LightTable Lights => m_lights ??= new LightTable(this);
  }

  public static partial class RhinoMath
  {
    public const double SqrtEpsilon = 1.490116119385e-8;
  }
}

namespace Rhino.Runtime
{
  public static partial class HostUtils
  {
    /// <summary>Adds each package folder whose package (the folder under the version folder) is not on the list yet.</summary>
    public static void AddSearchPathsWithoutDuplicatePackages(ref List<string> searchPaths, IEnumerable<DirectoryInfo> packageFolders)
    {
      string PackageName(string path)
      {
        var parts = path.Replace('\\', '/').Split('/');
        var i = Array.IndexOf(parts, "packages");
        return i >= 0 && i + 2 < parts.Length ? parts[i + 2] : path;
      }
      foreach (var folder in packageFolders)
      {
        var name = PackageName(folder.FullName);
        if (!searchPaths.Any(p => string.Equals(PackageName(p), name, StringComparison.OrdinalIgnoreCase)))
          searchPaths.Add(folder.FullName);
      }
    }
  }
}

namespace Rhino.Input
{
  public static partial class RhinoGet
  {
    /// <summary>Reads a colour typed as r,g,b.</summary>
    public static Commands.Result GetColor(string prompt, bool acceptNothing, ref Color color)
    {
      var gs = new Custom.GetString();
      gs.SetCommandPrompt(prompt + " (r,g,b)");
      gs.AcceptNothing(acceptNothing);
      if (gs.Get() != GetResult.String) return gs.CommandResult();
      var parts = gs.StringResult().Split(',');
      if (parts.Length != 3 || !parts.All(p => int.TryParse(p, out var v) && v >= 0 && v <= 255)) return Commands.Result.Failure;
      color = Color.FromArgb(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
      return Commands.Result.Success;
    }
  }
}

namespace Rhino.Input.Custom
{
  /// <summary>Waits for a task while the user may press Escape; here the task is simply waited for.</summary>
  public partial class GetCancel : IDisposable
  {
    readonly System.Threading.CancellationTokenSource m_source = new System.Threading.CancellationTokenSource();
    public System.Threading.CancellationToken Token => m_source.Token;
    /// <summary>
    /// A faulted or cancelled task throws AggregateException from Wait, so either gives Failure.
    /// Nothing here cancels Token. The host's version returns Cancel when the user presses Escape.
    /// </summary>
    public Commands.Result Wait(System.Threading.Tasks.Task task, RhinoDoc doc)
    {
      try { task.Wait(); } catch (AggregateException) { return Commands.Result.Failure; }
      return Commands.Result.Success;
    }
    public void Dispose() => m_source.Dispose();
  }
}

namespace Rhino.ApplicationSettings
{
  public enum KeyboardKey { None = 0, A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }
  [Flags]
  public enum ModifierKey { None = 0, Control = 1, Shift = 2, Alt = 4 }

  /// <summary>Keyboard shortcuts: the macros kept for the run.</summary>
  public static partial class ShortcutKeySettings
  {
    static readonly Dictionary<(KeyboardKey, ModifierKey), string> g_macros = new Dictionary<(KeyboardKey, ModifierKey), string>();
    public static void SetMacro(KeyboardKey key, ModifierKey modifier, string macro) => g_macros[(key, modifier)] = macro;
    public static string GetMacro(KeyboardKey key, ModifierKey modifier) => g_macros.TryGetValue((key, modifier), out var m) ? m : string.Empty;
  }
}

namespace Rhino.DocObjects
{
  public enum InstanceDefinitionUpdateType { Static = 0, Embedded = 1, LinkedAndEmbedded = 2, Linked = 3 }

  public partial class InstanceDefinition
  {
    public InstanceDefinitionUpdateType UpdateType { get; set; } = InstanceDefinitionUpdateType.Static;
    /// <summary>The host renders a preview: here a blank bitmap of the size asked for.</summary>
    public Bitmap CreatePreviewBitmap(Display.DefinedViewportProjection definedViewportProjection, Size bitmapSize, bool applyDpiScaling) => new Bitmap(bitmapSize.Width, bitmapSize.Height);
  }

  public partial class Layer
  {
    public bool IsReference { get; internal set; }
  }

  public partial class ObjectAttributes
  {
    public Color HatchBackgroundFillColor { get; set; } = Color.Empty;
    public bool HatchBoundaryVisible { get; set; }
  }

  /// <summary>A light in the document.</summary>
  public partial class LightObject : RhinoObject
  {
    public Light LightGeometry => Geometry as Light;
  }

  public partial class Font
  {
    public static Font[] InstalledFonts() => AvailableFontFaceNames().Select(n => new Font(n)).ToArray();
  }

  public partial class DimensionStyle
  {
    public enum MaskFrame { NoFrame = 0, RectFrame = 1, CapsuleFrame = 2 }
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class InstanceDefinitionTable
  {
    /// <summary>Replaces the definition's objects with the geometry and attributes given.</summary>
    public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry, IEnumerable<ObjectAttributes> newAttributes)
    {
      var idef = this[idefIndex];
      if (idef == null) return false;
      var attrs = newAttributes?.ToList() ?? new List<ObjectAttributes>();
      idef.Objects.Clear();
      var i = 0;
      foreach (var g in newGeometry)
      {
        var obj = RhinoObject.Create(g.Duplicate());
        obj.m_doc = m_doc;
        obj.Id = Guid.NewGuid();
        obj.Attributes = (i < attrs.Count ? attrs[i]?.Duplicate() : null) ?? new ObjectAttributes();
        obj.Attributes.Mode = ObjectMode.InstanceDefinitionObject;
        idef.Objects.Add(obj);
        i++;
      }
      m_doc.Modified = true;
      return true;
    }
  }

  public partial class ObjectTable
  {
    public bool Delete(RhinoObject obj) => Delete(obj, true);
    public Guid AddLinearDimension(LinearDimension dimension) => Add(dimension?.Duplicate(), null);
    public Guid AddLeader(Leader leader) => Add(leader?.Duplicate(), null);
  }

  /// <summary>The document's lights and its sun.</summary>
  public partial class LightTable : IEnumerable<LightObject>
  {
    readonly RhinoDoc m_doc;
    internal LightTable(RhinoDoc doc) { m_doc = doc; }
    List<LightObject> Items => m_doc.Objects.OfType<LightObject>().ToList();
    public int Count => Items.Count;
    public LightObject this[int index] => Items[index];
    public int Add(Light light)
    {
      var id = m_doc.Objects.Add(light, null);
      return Items.FindIndex(l => l.Id == id);
    }
    public bool Modify(int index, Light newLight) => index >= 0 && index < Count && m_doc.Objects.Replace(this[index].Id, newLight);
    public bool Delete(int index, bool quiet) => index >= 0 && index < Count && m_doc.Objects.Delete(this[index], quiet);
    public IEnumerator<LightObject> GetEnumerator() => Items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

namespace Rhino.Geometry
{
  public enum LightStyle { None = 0, CameraDirectional = 4, CameraPoint = 5, CameraSpot = 6, WorldDirectional = 7, WorldPoint = 8, WorldSpot = 9, Ambient = 10, WorldLinear = 11, WorldRectangular = 12 }

  /// <summary>A light: its place, direction, colour and style.</summary>
  public partial class Light : GeometryBase
  {
    public LightStyle LightStyle { get; set; } = LightStyle.WorldDirectional;
    public Point3d Location { get; set; } = Point3d.Origin;
    public Vector3d Direction { get; set; } = -Vector3d.ZAxis;
    public Color Diffuse { get; set; } = Color.White;
    public double Intensity { get; set; } = 1.0;
    public bool IsEnabled { get; set; } = true;
    public string Name { get; set; }
    public override ObjectType ObjectType => ObjectType.Light;
    internal override IEnumerable<Point3d> BoundingPoints() => new[] { Location };
    public override bool Transform(Transform xform)
    {
      var p = Location; p.Transform(xform); Location = p;
      var d = Direction; d.Transform(xform); Direction = d;
      return true;
    }
  }

  public partial class AnnotationBase
  {
    public DimensionStyle.MaskFrame MaskFrame { get; set; }
  }

  /// <summary>A linear dimension: two extension points and a dimension line point on its plane.</summary>
  public partial class LinearDimension : Dimension
  {
    public LinearDimension() { }
    public LinearDimension(Plane dimensionPlane, Point2d extensionLine1End, Point2d extensionLine2End, Point2d pointOnDimensionLine)
    {
      Plane = dimensionPlane;
      ExtensionLine1End = extensionLine1End;
      ExtensionLine2End = extensionLine2End;
      DimensionLinePoint = pointOnDimensionLine;
      PlainText = NumericValue.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
    }
    public Point2d ExtensionLine1End { get; set; }
    public Point2d ExtensionLine2End { get; set; }
    public Point2d DimensionLinePoint { get; set; }
    public bool Aligned { get; set; }
    /// <summary>
    /// This stub measures the straight-line distance between the extension points, so (0,0) and
    /// (3,4) give 5. The host measures along the dimension plane's x direction, which gives 3 for
    /// those points.
    /// </summary>
    public double NumericValue => ExtensionLine1End.DistanceTo(ExtensionLine2End);
  }

  /// <summary>A leader: a polyline of points on its plane with text at its end.</summary>
  public partial class Leader : AnnotationBase
  {
    public Point2d[] Points2D { get; set; } = new Point2d[0];
  }
}

namespace Rhino.UI.ObjectManager
{
  /// <summary>Reads a block instance's transform: whether it mirrors.</summary>
  public partial class TransformHelper
  {
    readonly Transform m_xform;
    public TransformHelper(Transform xform) { m_xform = xform; }
    public bool IsMirror => m_xform.M00 * (m_xform.M11 * m_xform.M22 - m_xform.M12 * m_xform.M21) - m_xform.M01 * (m_xform.M10 * m_xform.M22 - m_xform.M12 * m_xform.M20) + m_xform.M02 * (m_xform.M10 * m_xform.M21 - m_xform.M11 * m_xform.M20) < 0;
  }
}

public static partial class UnsafeNativeMethods
{
  /// <summary>Points the block instance at another definition.</summary>
  public static void RhinoObjectManager_Helper_SetInstanceDefinition(uint docSerial, Guid instanceId, Guid idefId)
  {
    var doc = Rhino.RhinoDoc.FromRuntimeSerialNumber(docSerial);
    if (doc?.Objects.FindId(instanceId)?.Geometry is InstanceReferenceGeometry g)
    {
      var copy = new InstanceReferenceGeometry(idefId, g.Xform);
      doc.Objects.Replace(instanceId, copy);
    }
  }
}
