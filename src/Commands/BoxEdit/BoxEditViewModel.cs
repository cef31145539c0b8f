using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Commands.Commands.BoxEdit
{
  /// <summary>
  /// The box edit state of one document: the selected objects, their box (eight corners and the
  /// center, index 8) and the size, position and rotation typed for it. The edit is previewed by
  /// BoxEditViewDraw and applied through the ApplyBoxEdit command.
  /// </summary>
  internal class BoxEditViewModel : ViewModel
  {
    readonly List<BoxEditObject> _objects = new List<BoxEditObject>();
    BoundingBox _box = BoundingBox.Empty;
    double _sizeX, _sizeY, _sizeZ, _posX, _posY, _posZ, _rotX, _rotY, _rotZ;
    bool _uniform, _local, _copy, _selectCopy, _showBbox = true;

    public BoxEditViewModel(uint documentSerialNumber)
    {
      DocumentRuntimeSerialNumber = documentSerialNumber;
      Points = new Point3dList(9);
      for (int i = 0; i < 9; i++)
        Points.Add(Point3d.Origin);
    }

    public uint DocumentRuntimeSerialNumber { get; }
    public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(DocumentRuntimeSerialNumber) ?? RhinoDoc.ActiveDoc;

    /// <summary>The box of all objects (global mode): corners 0-3 at the bottom, 4-7 at the top, 8 the center.</summary>
    public Point3dList Points { get; }
    public Transform Xform { get; private set; } = Transform.Identity;

    public int ObjectCount() => _objects.Count;
    public List<BoxEditObject> GetObjects() => _objects;
    public bool GetLocalMode() => _local;

    public double SizeX { get => _sizeX; set => SetSize(value, ref _sizeX, _box.Diagonal.X); }
    public double SizeY { get => _sizeY; set => SetSize(value, ref _sizeY, _box.Diagonal.Y); }
    public double SizeZ { get => _sizeZ; set => SetSize(value, ref _sizeZ, _box.Diagonal.Z); }
    public double PositionX { get => _posX; set { if (SetProperty(value, ref _posX)) Update(); } }
    public double PositionY { get => _posY; set { if (SetProperty(value, ref _posY)) Update(); } }
    public double PositionZ { get => _posZ; set { if (SetProperty(value, ref _posZ)) Update(); } }
    public double RotationX { get => _rotX; set { if (SetProperty(value, ref _rotX)) Update(); } }
    public double RotationY { get => _rotY; set { if (SetProperty(value, ref _rotY)) Update(); } }
    public double RotationZ { get => _rotZ; set { if (SetProperty(value, ref _rotZ)) Update(); } }
    public bool Uniform { get => _uniform; set => SetProperty(value, ref _uniform); }
    public bool LocalMode { get => _local; set { if (SetProperty(value, ref _local)) Load(); } }
    public bool Copy { get => _copy; set => SetProperty(value, ref _copy); }
    public bool SelectCopy { get => _selectCopy; set => SetProperty(value, ref _selectCopy); }
    public bool ShowBbox { get => _showBbox; set { if (SetProperty(value, ref _showBbox)) Document?.Views.Redraw(); } }
    public string SelectionText => _objects.Count == 1 ? "1 object selected" : $"{_objects.Count} objects selected";

    /// <summary>With Uniform on, changing one size scales the other two by the same factor.</summary>
    void SetSize(double value, ref double field, double original, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
    {
      if (value < 0) value = 0;
      var old = field;
      if (!SetProperty(value, ref field, name)) return;
      if (_uniform && old > 0)
      {
        var f = value / old;
        if (name != nameof(SizeX)) { _sizeX *= f; RaisePropertyChanged(nameof(SizeX)); }
        if (name != nameof(SizeY)) { _sizeY *= f; RaisePropertyChanged(nameof(SizeY)); }
        if (name != nameof(SizeZ)) { _sizeZ *= f; RaisePropertyChanged(nameof(SizeZ)); }
      }
      Update();
    }

    static void SetBox(Point3dList points, BoundingBox box)
    {
      var corners = box.GetCorners();
      for (int i = 0; i < 8; i++)
        points[i] = corners[i];
      points[8] = box.Center;
    }

    /// <summary>Takes the document's selected objects and starts a new edit from their box.</summary>
    public void Load()
    {
      _objects.Clear();
      _box = BoundingBox.Empty;
      var doc = Document;
      if (doc != null)
      {
        foreach (var obj in doc.Objects.GetSelectedObjects(false, false))
        {
          var item = new BoxEditObject(obj.Id);
          var box = obj.GetBoundingBox();
          SetBox(item.Points, box);
          _objects.Add(item);
          _box.Union(box);
        }
      }
      if (_box.IsValid)
        SetBox(Points, _box);
      var size = _box.IsValid ? _box.Diagonal : Vector3d.Zero;
      var center = _box.IsValid ? _box.Center : Point3d.Origin;
      _sizeX = size.X; _sizeY = size.Y; _sizeZ = size.Z;
      _posX = center.X; _posY = center.Y; _posZ = center.Z;
      _rotX = _rotY = _rotZ = 0;
      foreach (var name in new[] { nameof(SizeX), nameof(SizeY), nameof(SizeZ), nameof(PositionX), nameof(PositionY), nameof(PositionZ), nameof(RotationX), nameof(RotationY), nameof(RotationZ) })
        RaisePropertyChanged(name);
      Update();
    }

    /// <summary>Scale about the box center, rotate about it, then move the center to the position.</summary>
    Transform EditOf(BoundingBox box)
    {
      static double Ratio(double size, double original) => original > RhinoMath.ZeroTolerance ? size / original : 1.0;
      var d = _box.Diagonal;
      var c = box.Center;
      var scale = Transform.Scale(new Plane(c, Vector3d.XAxis, Vector3d.YAxis), Ratio(_sizeX, d.X), Ratio(_sizeY, d.Y), Ratio(_sizeZ, d.Z));
      var rotate = Transform.Rotation(RhinoMath.ToRadians(_rotZ), Vector3d.ZAxis, c) * Transform.Rotation(RhinoMath.ToRadians(_rotY), Vector3d.YAxis, c) * Transform.Rotation(RhinoMath.ToRadians(_rotX), Vector3d.XAxis, c);
      var move = Transform.Translation(new Point3d(_posX, _posY, _posZ) - _box.Center);
      return move * rotate * scale;
    }

    void Update()
    {
      if (_box.IsValid)
      {
        Xform = EditOf(_box);
        // In local mode each object is edited about its own center by the same amounts.
        foreach (var item in _objects)
          item.Xform = EditOf(new BoundingBox(item.Points.Take(8)));
      }
      RaisePropertyChanged(nameof(Xform));
      RaisePropertyChanged(nameof(SelectionText));
      Document?.Views.Redraw();
    }

    /// <summary>Runs ApplyBoxEdit with the edit, then starts again from the edited objects.</summary>
    public void Apply()
    {
      var cmd = ApplyBoxEditCommand.Instance;
      if (cmd == null || _objects.Count == 0)
        return;
      cmd.Objects.Clear();
      cmd.Objects.AddRange(_objects.Select(o => o.Uuid));
      cmd.Xforms.Clear();
      cmd.Xforms.AddRange(_objects.Select(o => o.Xform));
      cmd.Xform = Xform;
      cmd.BLocal = _local;
      cmd.BCopy = _copy;
      cmd.BSelectCopy = _selectCopy;
      RhinoApp.RunScript("_ApplyBoxEdit", false);
      Load();
    }

    public void Reset() => Load();

    /// <summary>
    /// 0 for a box, 1 for a flat box whose outline comes back in pts, 2 when the box is a line or a
    /// point.
    /// </summary>
    public static int ClassifyBox(Point3dList corners, out Point3dList pts)
    {
      pts = new Point3dList(4);
      if (corners.Count < 8)
        return 2;
      bool x = corners[0].DistanceTo(corners[1]) > RhinoMath.ZeroTolerance;
      bool y = corners[0].DistanceTo(corners[3]) > RhinoMath.ZeroTolerance;
      bool z = corners[0].DistanceTo(corners[4]) > RhinoMath.ZeroTolerance;
      if (x && y && z)
      {
        pts.AddRange(corners.Take(8));
        return 0;
      }
      if (x && y) pts.AddRange(new[] { corners[0], corners[1], corners[2], corners[3] });
      else if (x && z) pts.AddRange(new[] { corners[0], corners[1], corners[5], corners[4] });
      else if (y && z) pts.AddRange(new[] { corners[0], corners[3], corners[7], corners[4] });
      else return 2;
      return 1;
    }
  }
}
