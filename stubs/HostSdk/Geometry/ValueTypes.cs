// Stand-in for the host application's SDK: the geometry value types (points, vectors, planes,
// transforms, lines, intervals, bounding boxes, boxes, circles, triangles, polylines), computed
// for real. Only the members that the plug-in calls are here; each type is partial so that other
// files of the stand-in can add the members that involve curves, surfaces, meshes and breps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
  /// <summary>Numbers shared by the value types (the host's unset value and tolerances).</summary>
  internal static class ValueTypeMath
  {
    public const double UnsetValue = -1.23432101234321e+308;
    public const double ZeroTolerance = 2.3283064365386963e-10;
    public const double SqrtEpsilon = 1.490116119385e-8;
    public const double DefaultAngleTolerance = Math.PI / 180.0;

    public static bool IsValidDouble(double x) =>
      x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);

    public static string Format(double v, string format, IFormatProvider provider) =>
      v.ToString(format, provider ?? CultureInfo.InvariantCulture);

    public static string Format(double v) => v.ToString(CultureInfo.InvariantCulture);

    public static int Hash(double a, double b, double c = 0, double d = 0)
    {
      unchecked
      {
        int h = 17;
        h = h * 31 + a.GetHashCode();
        h = h * 31 + b.GetHashCode();
        h = h * 31 + c.GetHashCode();
        h = h * 31 + d.GetHashCode();
        return h;
      }
    }
  }

  // ---------------------------------------------------------------------------------------------
  // Points and vectors
  // ---------------------------------------------------------------------------------------------

  /// <summary>A point in 3D, with double coordinates.</summary>
  public partial struct Point3d : IEquatable<Point3d>, IFormattable
  {
    internal double m_x, m_y, m_z;

    public Point3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }
    public Point3d(Point3d point) { m_x = point.m_x; m_y = point.m_y; m_z = point.m_z; }

    /// <summary>Euclidean point of a homogeneous one (divided by its weight unless that is 0 or 1).</summary>
    public Point3d(Point4d point)
    {
      double w = (point.W != 1.0 && point.W != 0.0) ? 1.0 / point.W : 1.0;
      m_x = point.X * w; m_y = point.Y * w; m_z = point.Z * w;
    }

    public static Point3d Origin => new Point3d(0, 0, 0);
    public static Point3d Unset => new Point3d(ValueTypeMath.UnsetValue, ValueTypeMath.UnsetValue, ValueTypeMath.UnsetValue);

    public double X { get => m_x; set => m_x = value; }
    public double Y { get => m_y; set => m_y = value; }
    public double Z { get => m_z; set => m_z = value; }

    public double this[int index]
    {
      get
      {
        switch (index)
        {
          case 0: return m_x;
          case 1: return m_y;
          case 2: return m_z;
          default: throw new IndexOutOfRangeException();
        }
      }
      set
      {
        switch (index)
        {
          case 0: m_x = value; break;
          case 1: m_y = value; break;
          case 2: m_z = value; break;
          default: throw new IndexOutOfRangeException();
        }
      }
    }

    public bool IsValid =>
      ValueTypeMath.IsValidDouble(m_x) && ValueTypeMath.IsValidDouble(m_y) && ValueTypeMath.IsValidDouble(m_z);

    public double DistanceTo(Point3d other)
    {
      if (!IsValid || !other.IsValid) return 0.0;
      return new Vector3d(other.m_x - m_x, other.m_y - m_y, other.m_z - m_z).Length;
    }

    /// <summary>Applies a transformation (with the projective divide).</summary>
    public void Transform(Transform xform) { this = xform * this; }

    public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
    public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.m_x + v.m_x, p.m_y + v.m_y, p.m_z + v.m_z);
    public static Point3d operator +(Vector3d v, Point3d p) => new Point3d(p.m_x + v.m_x, p.m_y + v.m_y, p.m_z + v.m_z);
    public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
    public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.m_x - v.m_x, p.m_y - v.m_y, p.m_z - v.m_z);
    public static Point3d operator *(Point3d p, double t) => new Point3d(p.m_x * t, p.m_y * t, p.m_z * t);
    public static Point3d operator *(double t, Point3d p) => new Point3d(p.m_x * t, p.m_y * t, p.m_z * t);
    public static Point3d operator /(Point3d p, double t) => new Point3d(p.m_x / t, p.m_y / t, p.m_z / t);
    public static bool operator ==(Point3d a, Point3d b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
    public static bool operator !=(Point3d a, Point3d b) => !(a == b);

    public static explicit operator Point3d(Vector3d v) => new Point3d(v.m_x, v.m_y, v.m_z);
    public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);

    public bool Equals(Point3d other) => this == other;
    public override bool Equals(object obj) => obj is Point3d p && this == p;
    public override int GetHashCode() => ValueTypeMath.Hash(m_x, m_y, m_z);

    public override string ToString() =>
      ValueTypeMath.Format(m_x) + "," + ValueTypeMath.Format(m_y) + "," + ValueTypeMath.Format(m_z);

    public string ToString(string format, IFormatProvider formatProvider) =>
      ValueTypeMath.Format(m_x, format, formatProvider) + "," + ValueTypeMath.Format(m_y, format, formatProvider) + "," +
      ValueTypeMath.Format(m_z, format, formatProvider);
  }

  /// <summary>A vector in 3D, with double coordinates.</summary>
  public partial struct Vector3d : IEquatable<Vector3d>
  {
    internal double m_x, m_y, m_z;

    public Vector3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }
    public Vector3d(Vector3d vector) { m_x = vector.m_x; m_y = vector.m_y; m_z = vector.m_z; }
    public Vector3d(Point3d point) { m_x = point.m_x; m_y = point.m_y; m_z = point.m_z; }

    public static Vector3d Zero => new Vector3d(0, 0, 0);
    public static Vector3d XAxis => new Vector3d(1, 0, 0);
    public static Vector3d YAxis => new Vector3d(0, 1, 0);
    public static Vector3d ZAxis => new Vector3d(0, 0, 1);
    public static Vector3d Unset => new Vector3d(ValueTypeMath.UnsetValue, ValueTypeMath.UnsetValue, ValueTypeMath.UnsetValue);

    public double X { get => m_x; set => m_x = value; }
    public double Y { get => m_y; set => m_y = value; }
    public double Z { get => m_z; set => m_z = value; }

    public bool IsValid =>
      ValueTypeMath.IsValidDouble(m_x) && ValueTypeMath.IsValidDouble(m_y) && ValueTypeMath.IsValidDouble(m_z);

    /// <summary>Length, computed without overflow for large coordinates.</summary>
    public double Length
    {
      get
      {
        double x = Math.Abs(m_x), y = Math.Abs(m_y), z = Math.Abs(m_z);
        double big = Math.Max(x, Math.Max(y, z));
        if (big <= 0.0) return 0.0;
        if (big > 1e150 || big < 1e-150)
        {
          x /= big; y /= big; z /= big;
          return big * Math.Sqrt(x * x + y * y + z * z);
        }
        return Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z);
      }
    }

    public double SquareLength => m_x * m_x + m_y * m_y + m_z * m_z;

    public bool IsZero => m_x == 0.0 && m_y == 0.0 && m_z == 0.0;

    /// <summary>Makes the vector unit length; false (and unchanged) for a zero or invalid vector.</summary>
    public bool Unitize()
    {
      if (!IsValid) return false;
      double d = Length;
      if (d > 2.2250738585072014e-308)
      {
        m_x /= d; m_y /= d; m_z /= d;
        return true;
      }
      return false;
    }

    /// <summary>1 when parallel, -1 when anti-parallel, 0 otherwise (within the angle tolerance).</summary>
    public int IsParallelTo(Vector3d other) => IsParallelTo(other, ValueTypeMath.DefaultAngleTolerance);

    public int IsParallelTo(Vector3d other, double angleTolerance)
    {
      double ll = Length * other.Length;
      if (ll <= 0.0) return 0;
      double cosAngle = (m_x * other.m_x + m_y * other.m_y + m_z * other.m_z) / ll;
      double cosTol = Math.Cos(angleTolerance);
      if (cosAngle >= cosTol) return 1;
      if (cosAngle <= -cosTol) return -1;
      return 0;
    }

    public bool IsPerpendicularTo(Vector3d other) => IsPerpendicularTo(other, ValueTypeMath.DefaultAngleTolerance);

    public bool IsPerpendicularTo(Vector3d other, double angleTolerance)
    {
      double ll = Length * other.Length;
      if (ll <= 0.0) return false;
      double cosAngle = (m_x * other.m_x + m_y * other.m_y + m_z * other.m_z) / ll;
      return Math.Abs(cosAngle) <= Math.Sin(angleTolerance);
    }

    /// <summary>Sets this to a vector perpendicular to <paramref name="other"/> (not unitized).</summary>
    public bool PerpendicularTo(Vector3d other)
    {
      double vx = Math.Abs(other.m_x), vy = Math.Abs(other.m_y), vz = Math.Abs(other.m_z);
      int i, j, k; double a, b;
      if (vy > vx)
      {
        if (vz > vy) { i = 2; j = 1; k = 0; a = other.m_z; b = -other.m_y; }
        else if (vz >= vx) { i = 1; j = 2; k = 0; a = other.m_y; b = -other.m_z; }
        else { i = 1; j = 0; k = 2; a = other.m_y; b = -other.m_x; }
      }
      else if (vz > vx) { i = 2; j = 0; k = 1; a = other.m_z; b = -other.m_x; }
      else if (vz > vy) { i = 0; j = 2; k = 1; a = other.m_x; b = -other.m_z; }
      else { i = 0; j = 1; k = 2; a = other.m_x; b = -other.m_y; }
      var c = new double[3];
      c[i] = b; c[j] = a; c[k] = 0.0;
      m_x = c[0]; m_y = c[1]; m_z = c[2];
      return a != 0.0;
    }

    /// <summary>Applies the linear part of a transformation (translation does not move a vector).</summary>
    public void Transform(Transform xform) { this = xform * this; }

    public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
      new Vector3d(a.m_y * b.m_z - b.m_y * a.m_z, a.m_z * b.m_x - b.m_z * a.m_x, a.m_x * b.m_y - b.m_x * a.m_y);

    /// <summary>Angle from a to b measured counter-clockwise about the plane's normal, 0 to 2 pi.</summary>
    public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
    {
      // Project both vectors onto the plane.
      a = plane.ClosestPoint(plane.Origin + a) - plane.Origin;
      b = plane.ClosestPoint(plane.Origin + b) - plane.Origin;
      if (!a.Unitize() || !b.Unitize()) return ValueTypeMath.UnsetValue;
      double dot = Math.Max(-1.0, Math.Min(1.0, a * b));
      double angle = Math.Acos(dot);
      if (Math.Abs(angle) < 1e-64) return 0.0;
      if (Math.Abs(angle - Math.PI) < 1e-64) return Math.PI;
      return plane.ZAxis.IsParallelTo(CrossProduct(a, b)) == 1 ? angle : 2.0 * Math.PI - angle;
    }

    public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.m_x + b.m_x, a.m_y + b.m_y, a.m_z + b.m_z);
    public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.m_x - b.m_x, a.m_y - b.m_y, a.m_z - b.m_z);
    public static Vector3d operator -(Vector3d v) => new Vector3d(-v.m_x, -v.m_y, -v.m_z);
    public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.m_x * t, v.m_y * t, v.m_z * t);
    public static Vector3d operator *(double t, Vector3d v) => new Vector3d(v.m_x * t, v.m_y * t, v.m_z * t);
    public static Vector3d operator /(Vector3d v, double t) => new Vector3d(v.m_x / t, v.m_y / t, v.m_z / t);
    /// <summary>Dot product.</summary>
    public static double operator *(Vector3d a, Vector3d b) => a.m_x * b.m_x + a.m_y * b.m_y + a.m_z * b.m_z;
    public static bool operator ==(Vector3d a, Vector3d b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
    public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);

    public static explicit operator Vector3d(Point3d p) => new Vector3d(p.m_x, p.m_y, p.m_z);
    public static implicit operator Vector3d(Vector3f v) => new Vector3d(v.X, v.Y, v.Z);

    public bool Equals(Vector3d other) => this == other;
    public override bool Equals(object obj) => obj is Vector3d v && this == v;
    public override int GetHashCode() => ValueTypeMath.Hash(m_x, m_y, m_z);

    public override string ToString() =>
      ValueTypeMath.Format(m_x) + "," + ValueTypeMath.Format(m_y) + "," + ValueTypeMath.Format(m_z);
  }

  /// <summary>A point in 2D, with double coordinates (screen points and surface parameters).</summary>
  public partial struct Point2d : IEquatable<Point2d>
  {
    internal double m_x, m_y;

    public Point2d(double x, double y) { m_x = x; m_y = y; }
    /// <summary>The X and Y of a 3D point.</summary>
    public Point2d(Point3d point) { m_x = point.X; m_y = point.Y; }

    public static Point2d Unset => new Point2d(ValueTypeMath.UnsetValue, ValueTypeMath.UnsetValue);

    public double X { get => m_x; set => m_x = value; }
    public double Y { get => m_y; set => m_y = value; }

    public bool IsValid => ValueTypeMath.IsValidDouble(m_x) && ValueTypeMath.IsValidDouble(m_y);

    public double DistanceTo(Point2d other)
    {
      if (!IsValid || !other.IsValid) return 0.0;
      double dx = other.m_x - m_x, dy = other.m_y - m_y;
      return Math.Sqrt(dx * dx + dy * dy);
    }

    public static bool operator ==(Point2d a, Point2d b) => a.m_x == b.m_x && a.m_y == b.m_y;
    public static bool operator !=(Point2d a, Point2d b) => !(a == b);

    public bool Equals(Point2d other) => this == other;
    public override bool Equals(object obj) => obj is Point2d p && this == p;
    public override int GetHashCode() => ValueTypeMath.Hash(m_x, m_y);
    public override string ToString() => ValueTypeMath.Format(m_x) + "," + ValueTypeMath.Format(m_y);
  }

  /// <summary>A vector in 2D, with double coordinates.</summary>
  public partial struct Vector2d : IEquatable<Vector2d>
  {
    internal double m_x, m_y;

    public Vector2d(double x, double y) { m_x = x; m_y = y; }

    public double X { get => m_x; set => m_x = value; }
    public double Y { get => m_y; set => m_y = value; }

    public static bool operator ==(Vector2d a, Vector2d b) => a.m_x == b.m_x && a.m_y == b.m_y;
    public static bool operator !=(Vector2d a, Vector2d b) => !(a == b);

    public bool Equals(Vector2d other) => this == other;
    public override bool Equals(object obj) => obj is Vector2d v && this == v;
    public override int GetHashCode() => ValueTypeMath.Hash(m_x, m_y);
    public override string ToString() => ValueTypeMath.Format(m_x) + "," + ValueTypeMath.Format(m_y);
  }

  /// <summary>A point in 3D with single precision coordinates (mesh vertices).</summary>
  public partial struct Point3f : IEquatable<Point3f>
  {
    internal float m_x, m_y, m_z;

    public Point3f(float x, float y, float z) { m_x = x; m_y = y; m_z = z; }

    public float X { get => m_x; set => m_x = value; }
    public float Y { get => m_y; set => m_y = value; }
    public float Z { get => m_z; set => m_z = value; }

    public static bool operator ==(Point3f a, Point3f b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
    public static bool operator !=(Point3f a, Point3f b) => !(a == b);

    public bool Equals(Point3f other) => this == other;
    public override bool Equals(object obj) => obj is Point3f p && this == p;
    public override int GetHashCode() => ValueTypeMath.Hash(m_x, m_y, m_z);
    public override string ToString() => ValueTypeMath.Format(m_x) + "," + ValueTypeMath.Format(m_y) + "," + ValueTypeMath.Format(m_z);
  }

  /// <summary>A vector in 3D with single precision coordinates (mesh normals).</summary>
  public partial struct Vector3f : IEquatable<Vector3f>
  {
    internal float m_x, m_y, m_z;

    public Vector3f(float x, float y, float z) { m_x = x; m_y = y; m_z = z; }

    public float X { get => m_x; set => m_x = value; }
    public float Y { get => m_y; set => m_y = value; }
    public float Z { get => m_z; set => m_z = value; }

    public static bool operator ==(Vector3f a, Vector3f b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
    public static bool operator !=(Vector3f a, Vector3f b) => !(a == b);

    public bool Equals(Vector3f other) => this == other;
    public override bool Equals(object obj) => obj is Vector3f v && this == v;
    public override int GetHashCode() => ValueTypeMath.Hash(m_x, m_y, m_z);
    public override string ToString() => ValueTypeMath.Format(m_x) + "," + ValueTypeMath.Format(m_y) + "," + ValueTypeMath.Format(m_z);
  }

  /// <summary>A homogeneous (weighted) point: x, y, z are the weighted coordinates, w the weight.</summary>
  public partial struct Point4d : IEquatable<Point4d>
  {
    internal double m_x, m_y, m_z, m_w;

    public Point4d(double x, double y, double z, double w) { m_x = x; m_y = y; m_z = z; m_w = w; }

    public double X { get => m_x; set => m_x = value; }
    public double Y { get => m_y; set => m_y = value; }
    public double Z { get => m_z; set => m_z = value; }
    public double W { get => m_w; set => m_w = value; }

    public static bool operator ==(Point4d a, Point4d b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z && a.m_w == b.m_w;
    public static bool operator !=(Point4d a, Point4d b) => !(a == b);

    public bool Equals(Point4d other) => this == other;
    public override bool Equals(object obj) => obj is Point4d p && this == p;
    public override int GetHashCode() => ValueTypeMath.Hash(m_x, m_y, m_z, m_w);
    public override string ToString() =>
      ValueTypeMath.Format(m_x) + "," + ValueTypeMath.Format(m_y) + "," + ValueTypeMath.Format(m_z) + "," + ValueTypeMath.Format(m_w);
  }

  // ---------------------------------------------------------------------------------------------
  // Interval
  // ---------------------------------------------------------------------------------------------

  /// <summary>A parameter range from T0 to T1 (T0 may be larger than T1: a decreasing interval).</summary>
  public partial struct Interval : IEquatable<Interval>
  {
    internal double m_t0, m_t1;

    public Interval(double t0, double t1) { m_t0 = t0; m_t1 = t1; }

    public static Interval Unset => new Interval(ValueTypeMath.UnsetValue, ValueTypeMath.UnsetValue);

    public double T0 { get => m_t0; set => m_t0 = value; }
    public double T1 { get => m_t1; set => m_t1 = value; }
    public double Min => Math.Min(m_t0, m_t1);
    public double Max => Math.Max(m_t0, m_t1);
    public double Mid => Math.Abs(m_t0 - m_t1) <= ValueTypeMath.ZeroTolerance ? m_t0 : 0.5 * (m_t0 + m_t1);
    /// <summary>T1 - T0: negative for a decreasing interval.</summary>
    public double Length => m_t1 - m_t0;
    public bool IsValid => ValueTypeMath.IsValidDouble(m_t0) && ValueTypeMath.IsValidDouble(m_t1);

    /// <summary>Parameter at a normalized position: 0 gives T0, 1 gives T1.</summary>
    public double ParameterAt(double normalizedParameter) =>
      IsValid ? (1.0 - normalizedParameter) * m_t0 + normalizedParameter * m_t1 : ValueTypeMath.UnsetValue;

    public static bool operator ==(Interval a, Interval b) => a.m_t0 == b.m_t0 && a.m_t1 == b.m_t1;
    public static bool operator !=(Interval a, Interval b) => !(a == b);

    public bool Equals(Interval other) => this == other;
    public override bool Equals(object obj) => obj is Interval i && this == i;
    public override int GetHashCode() => ValueTypeMath.Hash(m_t0, m_t1);
    public override string ToString() => ValueTypeMath.Format(m_t0) + "," + ValueTypeMath.Format(m_t1);
  }

  // ---------------------------------------------------------------------------------------------
  // Plane
  // ---------------------------------------------------------------------------------------------

  /// <summary>An origin and three orthonormal axes (the Z axis is the normal).</summary>
  public partial struct Plane : IEquatable<Plane>
  {
    internal Point3d m_origin;
    internal Vector3d m_xaxis, m_yaxis, m_zaxis;

    public Plane(Plane other)
    {
      m_origin = other.m_origin; m_xaxis = other.m_xaxis; m_yaxis = other.m_yaxis; m_zaxis = other.m_zaxis;
    }

    /// <summary>Plane through a point with a normal; the X axis is chosen perpendicular to the normal.</summary>
    public Plane(Point3d origin, Vector3d normal)
    {
      m_origin = origin;
      m_zaxis = normal;
      m_zaxis.Unitize();
      m_xaxis = Vector3d.Zero;
      m_xaxis.PerpendicularTo(m_zaxis);
      m_xaxis.Unitize();
      m_yaxis = Vector3d.CrossProduct(m_zaxis, m_xaxis);
      m_yaxis.Unitize();
    }

    /// <summary>Plane from an origin and two directions: X along the first, Y in the plane of both.</summary>
    public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
    {
      m_origin = origin;
      m_xaxis = xDirection;
      m_xaxis.Unitize();
      m_yaxis = yDirection - (yDirection * m_xaxis) * m_xaxis;
      m_yaxis.Unitize();
      m_zaxis = Vector3d.CrossProduct(m_xaxis, m_yaxis);
      m_zaxis.Unitize();
    }

    /// <summary>Plane through three points: origin, a point on the X axis, a point towards +Y.</summary>
    public Plane(Point3d origin, Point3d xPoint, Point3d yPoint)
    {
      m_origin = origin;
      Vector3d a = xPoint - origin, b = yPoint - origin;
      m_zaxis = Vector3d.CrossProduct(a, b);
      m_zaxis.Unitize();
      m_xaxis = a;
      m_xaxis.Unitize();
      m_yaxis = Vector3d.CrossProduct(m_zaxis, m_xaxis);
      m_yaxis.Unitize();
    }

    public static Plane WorldXY => new Plane { m_origin = Point3d.Origin, m_xaxis = Vector3d.XAxis, m_yaxis = Vector3d.YAxis, m_zaxis = Vector3d.ZAxis };
    public static Plane WorldYZ => new Plane { m_origin = Point3d.Origin, m_xaxis = Vector3d.YAxis, m_yaxis = Vector3d.ZAxis, m_zaxis = Vector3d.XAxis };
    public static Plane WorldZX => new Plane { m_origin = Point3d.Origin, m_xaxis = Vector3d.ZAxis, m_yaxis = Vector3d.XAxis, m_zaxis = Vector3d.YAxis };
    public static Plane Unset => new Plane { m_origin = Point3d.Unset, m_xaxis = Vector3d.Unset, m_yaxis = Vector3d.Unset, m_zaxis = Vector3d.Unset };

    public Point3d Origin { get => m_origin; set => m_origin = value; }
    public Vector3d XAxis { get => m_xaxis; set => m_xaxis = value; }
    public Vector3d YAxis { get => m_yaxis; set => m_yaxis = value; }
    public Vector3d ZAxis { get => m_zaxis; set => m_zaxis = value; }
    public Vector3d Normal => m_zaxis;

    /// <summary>Valid when the origin and axes are valid and the axes are a right-handed orthonormal frame.</summary>
    public bool IsValid
    {
      get
      {
        if (!m_origin.IsValid || !m_xaxis.IsValid || !m_yaxis.IsValid || !m_zaxis.IsValid) return false;
        const double tol = ValueTypeMath.SqrtEpsilon * 10;
        if (Math.Abs(m_xaxis.Length - 1) > tol || Math.Abs(m_yaxis.Length - 1) > tol || Math.Abs(m_zaxis.Length - 1) > tol) return false;
        if (Math.Abs(m_xaxis * m_yaxis) > tol || Math.Abs(m_yaxis * m_zaxis) > tol || Math.Abs(m_zaxis * m_xaxis) > tol) return false;
        return Vector3d.CrossProduct(m_xaxis, m_yaxis) * m_zaxis > 0.0;
      }
    }

    public Point3d PointAt(double u, double v) => m_origin + u * m_xaxis + v * m_yaxis;
    public Point3d PointAt(double u, double v, double w) => m_origin + u * m_xaxis + v * m_yaxis + w * m_zaxis;

    /// <summary>Plane coordinates (along X and Y) of the projection of a point.</summary>
    public bool ClosestParameter(Point3d testPoint, out double s, out double t)
    {
      Vector3d v = testPoint - m_origin;
      s = v * m_xaxis;
      t = v * m_yaxis;
      return true;
    }

    public Point3d ClosestPoint(Point3d testPoint)
    {
      ClosestParameter(testPoint, out double s, out double t);
      return PointAt(s, t);
    }

    /// <summary>Signed distance from the plane to a point (positive on the normal's side).</summary>
    public double DistanceTo(Point3d testPoint) => (testPoint - m_origin) * m_zaxis;

    /// <summary>Transforms the origin and axes, keeping an orthonormal frame.</summary>
    public bool Transform(Transform xform)
    {
      if (!IsValid) return false;
      Point3d origin = xform * m_origin;
      bool affine = xform.M30 == 0.0 && xform.M31 == 0.0 && xform.M32 == 0.0 && xform.M33 == 1.0;
      Vector3d xv = affine ? xform * m_xaxis : (xform * (m_origin + m_xaxis)) - origin;
      Vector3d yv = affine ? xform * m_yaxis : (xform * (m_origin + m_yaxis)) - origin;
      var p = new Plane(origin, xv, yv);
      if (!p.IsValid) return false;
      this = p;
      return true;
    }

    public bool Rotate(double angle, Vector3d axis) => Rotate(angle, axis, m_origin);

    public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation)
    {
      if (!axis.IsValid || axis.IsZero) return false;
      return Transform(global::Rhino.Geometry.Transform.Rotation(angle, axis, centerOfRotation));
    }

    /// <summary>
    /// Brings the plane equation up to date after the origin or axes were set. The stand-in works
    /// the equation out from the origin and Z axis when needed, so this only reports validity.
    /// </summary>
    public bool UpdateEquation() => m_origin.IsValid && m_zaxis.IsValid && !m_zaxis.IsZero;

    /// <summary>Swaps the X and Y axes and reverses the normal.</summary>
    public void Flip()
    {
      Vector3d v = m_xaxis;
      m_xaxis = m_yaxis;
      m_yaxis = v;
      m_zaxis = -m_zaxis;
    }

    public static bool operator ==(Plane a, Plane b) =>
      a.m_origin == b.m_origin && a.m_xaxis == b.m_xaxis && a.m_yaxis == b.m_yaxis && a.m_zaxis == b.m_zaxis;
    public static bool operator !=(Plane a, Plane b) => !(a == b);

    public bool Equals(Plane other) => this == other;
    public override bool Equals(object obj) => obj is Plane p && this == p;
    public override int GetHashCode() => ValueTypeMath.Hash(m_origin.GetHashCode(), m_xaxis.GetHashCode(), m_yaxis.GetHashCode(), m_zaxis.GetHashCode());
    public override string ToString() =>
      "Origin=" + m_origin + " XAxis=" + m_xaxis + ", YAxis=" + m_yaxis + ", ZAxis=" + m_zaxis;
  }

  // ---------------------------------------------------------------------------------------------
  // Transform
  // ---------------------------------------------------------------------------------------------

  /// <summary>A 4x4 matrix acting on column vectors: p' = M * (x, y, z, 1).</summary>
  public partial struct Transform : IEquatable<Transform>
  {
    public double M00, M01, M02, M03;
    public double M10, M11, M12, M13;
    public double M20, M21, M22, M23;
    public double M30, M31, M32, M33;

    /// <summary>A matrix with <paramref name="diagonalValue"/> on the diagonal and zeros elsewhere.</summary>
    public Transform(double diagonalValue) : this()
    {
      M00 = M11 = M22 = M33 = diagonalValue;
    }

    public static Transform Identity => new Transform(1.0);
    public static Transform Unset
    {
      get
      {
        var t = new Transform();
        for (int r = 0; r < 4; r++)
          for (int c = 0; c < 4; c++)
            t[r, c] = ValueTypeMath.UnsetValue;
        return t;
      }
    }

    public double this[int row, int column]
    {
      get
      {
        switch (row * 4 + column)
        {
          case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
          case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
          case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
          case 12: return M30; case 13: return M31; case 14: return M32; case 15: return M33;
          default: throw new IndexOutOfRangeException();
        }
      }
      set
      {
        if (row < 0 || row > 3 || column < 0 || column > 3) throw new IndexOutOfRangeException();
        switch (row * 4 + column)
        {
          case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
          case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
          case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
          case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; default: M33 = value; break;
        }
      }
    }

    public bool IsValid
    {
      get
      {
        for (int r = 0; r < 4; r++)
          for (int c = 0; c < 4; c++)
            if (!ValueTypeMath.IsValidDouble(this[r, c])) return false;
        return true;
      }
    }

    public bool IsIdentity
    {
      get
      {
        for (int r = 0; r < 4; r++)
          for (int c = 0; c < 4; c++)
            if (this[r, c] != (r == c ? 1.0 : 0.0)) return false;
        return true;
      }
    }

    public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);

    public static Transform Translation(double dx, double dy, double dz)
    {
      var t = Identity;
      t.M03 = dx; t.M13 = dy; t.M23 = dz;
      return t;
    }

    /// <summary>Uniform scale about an anchor point.</summary>
    public static Transform Scale(Point3d anchor, double scaleFactor)
    {
      var t = Identity;
      t.M00 = t.M11 = t.M22 = scaleFactor;
      t.M03 = anchor.X * (1.0 - scaleFactor);
      t.M13 = anchor.Y * (1.0 - scaleFactor);
      t.M23 = anchor.Z * (1.0 - scaleFactor);
      return t;
    }

    /// <summary>Scale along the axes of a plane, about its origin.</summary>
    public static Transform Scale(Plane plane, double xScaleFactor, double yScaleFactor, double zScaleFactor)
    {
      var s = Identity;
      s.M00 = xScaleFactor; s.M11 = yScaleFactor; s.M22 = zScaleFactor;
      return PlaneToPlane(Plane.WorldXY, plane) * s * PlaneToPlane(plane, Plane.WorldXY);
    }

    /// <summary>Rotation by an angle (radians, right hand rule) about an axis through a center.</summary>
    public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) =>
      Rotation(Math.Sin(angleRadians), Math.Cos(angleRadians), rotationAxis, rotationCenter);

    /// <summary>Rotation given by the sine and cosine of its angle.</summary>
    public static Transform Rotation(double sinAngle, double cosAngle, Vector3d rotationAxis, Point3d rotationCenter)
    {
      // Snap values that are within rounding of 0 or 1, then make sin^2 + cos^2 = 1.
      if (Math.Abs(sinAngle) >= 1.0 - ValueTypeMath.SqrtEpsilon && Math.Abs(cosAngle) <= ValueTypeMath.SqrtEpsilon)
      { cosAngle = 0.0; sinAngle = sinAngle < 0.0 ? -1.0 : 1.0; }
      if (Math.Abs(cosAngle) >= 1.0 - ValueTypeMath.SqrtEpsilon && Math.Abs(sinAngle) <= ValueTypeMath.SqrtEpsilon)
      { cosAngle = cosAngle < 0.0 ? -1.0 : 1.0; sinAngle = 0.0; }
      double len = Math.Sqrt(sinAngle * sinAngle + cosAngle * cosAngle);
      if (len > 0.0 && Math.Abs(len - 1.0) > ValueTypeMath.ZeroTolerance) { sinAngle /= len; cosAngle /= len; }

      var t = Identity;
      var a = rotationAxis;
      if (Math.Abs(a.SquareLength - 1.0) > 1e-12) a.Unitize();
      double omc = 1.0 - cosAngle;
      t.M00 = a.X * a.X * omc + cosAngle;
      t.M01 = a.X * a.Y * omc - a.Z * sinAngle;
      t.M02 = a.X * a.Z * omc + a.Y * sinAngle;
      t.M10 = a.Y * a.X * omc + a.Z * sinAngle;
      t.M11 = a.Y * a.Y * omc + cosAngle;
      t.M12 = a.Y * a.Z * omc - a.X * sinAngle;
      t.M20 = a.Z * a.X * omc - a.Y * sinAngle;
      t.M21 = a.Z * a.Y * omc + a.X * sinAngle;
      t.M22 = a.Z * a.Z * omc + cosAngle;
      Point3d c = rotationCenter;
      if (c.X != 0.0 || c.Y != 0.0 || c.Z != 0.0)
      {
        t.M03 = -((t.M00 - 1.0) * c.X + t.M01 * c.Y + t.M02 * c.Z);
        t.M13 = -(t.M10 * c.X + (t.M11 - 1.0) * c.Y + t.M12 * c.Z);
        t.M23 = -(t.M20 * c.X + t.M21 * c.Y + (t.M22 - 1.0) * c.Z);
      }
      return t;
    }

    /// <summary>Maps the frame of one plane onto another: origin to origin, axis to axis.</summary>
    public static Transform PlaneToPlane(Plane plane0, Plane plane1)
    {
      // T = translate(O1) * [X1 Y1 Z1] * [X0 Y0 Z0]^T * translate(-O0)
      Vector3d x0 = plane0.XAxis, y0 = plane0.YAxis, z0 = plane0.ZAxis;
      Vector3d x1 = plane1.XAxis, y1 = plane1.YAxis, z1 = plane1.ZAxis;
      var r = Identity;
      r.M00 = x1.X * x0.X + y1.X * y0.X + z1.X * z0.X;
      r.M01 = x1.X * x0.Y + y1.X * y0.Y + z1.X * z0.Y;
      r.M02 = x1.X * x0.Z + y1.X * y0.Z + z1.X * z0.Z;
      r.M10 = x1.Y * x0.X + y1.Y * y0.X + z1.Y * z0.X;
      r.M11 = x1.Y * x0.Y + y1.Y * y0.Y + z1.Y * z0.Y;
      r.M12 = x1.Y * x0.Z + y1.Y * y0.Z + z1.Y * z0.Z;
      r.M20 = x1.Z * x0.X + y1.Z * y0.X + z1.Z * z0.X;
      r.M21 = x1.Z * x0.Y + y1.Z * y0.Y + z1.Z * z0.Y;
      r.M22 = x1.Z * x0.Z + y1.Z * y0.Z + z1.Z * z0.Z;
      Point3d o0 = plane0.Origin, o1 = plane1.Origin;
      return Translation(o1.X, o1.Y, o1.Z) * r * Translation(-o0.X, -o0.Y, -o0.Z);
    }

    /// <summary>General 4x4 inverse (Gauss-Jordan with partial pivoting); false when singular.</summary>
    public bool TryGetInverse(out Transform inverseTransform)
    {
      inverseTransform = Unset;
      if (!IsValid) return false;
      var a = ToArray();
      var inv = Identity.ToArray();
      double scale = 0.0;
      for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++)
          scale = Math.Max(scale, Math.Abs(a[r, c]));
      if (scale == 0.0) return false;
      double tiny = scale * 1e-14;

      for (int col = 0; col < 4; col++)
      {
        int pivot = col;
        for (int r = col + 1; r < 4; r++)
          if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
        if (Math.Abs(a[pivot, col]) <= tiny) return false;
        if (pivot != col)
        {
          for (int c = 0; c < 4; c++)
          {
            double t = a[col, c]; a[col, c] = a[pivot, c]; a[pivot, c] = t;
            t = inv[col, c]; inv[col, c] = inv[pivot, c]; inv[pivot, c] = t;
          }
        }
        double p = a[col, col];
        for (int c = 0; c < 4; c++) { a[col, c] /= p; inv[col, c] /= p; }
        for (int r = 0; r < 4; r++)
        {
          if (r == col) continue;
          double f = a[r, col];
          if (f == 0.0) continue;
          for (int c = 0; c < 4; c++) { a[r, c] -= f * a[col, c]; inv[r, c] -= f * inv[col, c]; }
        }
      }
      inverseTransform = FromArray(inv);
      return true;
    }

    private double[,] ToArray()
    {
      var m = new double[4, 4];
      for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++)
          m[r, c] = this[r, c];
      return m;
    }

    private static Transform FromArray(double[,] m)
    {
      var t = new Transform();
      for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++)
          t[r, c] = m[r, c];
      return t;
    }

    public static Transform operator *(Transform a, Transform b)
    {
      var t = new Transform();
      for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++)
          t[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
      return t;
    }

    /// <summary>Transforms a point, dividing by the homogeneous weight when it is not 0 or 1.</summary>
    public static Point3d operator *(Transform m, Point3d p)
    {
      double x = p.X, y = p.Y, z = p.Z;
      double w = m.M30 * x + m.M31 * y + m.M32 * z + m.M33;
      double s = (w != 0.0 && w != 1.0) ? 1.0 / w : 1.0;
      return new Point3d(
        s * (m.M00 * x + m.M01 * y + m.M02 * z + m.M03),
        s * (m.M10 * x + m.M11 * y + m.M12 * z + m.M13),
        s * (m.M20 * x + m.M21 * y + m.M22 * z + m.M23));
    }

    /// <summary>Transforms a vector by the upper 3x3 part.</summary>
    public static Vector3d operator *(Transform m, Vector3d v) =>
      new Vector3d(
        m.M00 * v.X + m.M01 * v.Y + m.M02 * v.Z,
        m.M10 * v.X + m.M11 * v.Y + m.M12 * v.Z,
        m.M20 * v.X + m.M21 * v.Y + m.M22 * v.Z);

    public static bool operator ==(Transform a, Transform b)
    {
      for (int r = 0; r < 4; r++)
        for (int c = 0; c < 4; c++)
          if (a[r, c] != b[r, c]) return false;
      return true;
    }

    public static bool operator !=(Transform a, Transform b) => !(a == b);

    public bool Equals(Transform other) => this == other;
    public override bool Equals(object obj) => obj is Transform t && this == t;
    public override int GetHashCode()
    {
      unchecked
      {
        int h = 17;
        for (int r = 0; r < 4; r++)
          for (int c = 0; c < 4; c++)
            h = h * 31 + this[r, c].GetHashCode();
        return h;
      }
    }

    public override string ToString()
    {
      var rows = new string[4];
      for (int r = 0; r < 4; r++)
        rows[r] = "R" + r + "=(" + ValueTypeMath.Format(this[r, 0]) + "," + ValueTypeMath.Format(this[r, 1]) + "," +
                  ValueTypeMath.Format(this[r, 2]) + "," + ValueTypeMath.Format(this[r, 3]) + ")";
      return string.Join(", ", rows);
    }
  }

  // ---------------------------------------------------------------------------------------------
  // Line
  // ---------------------------------------------------------------------------------------------

  /// <summary>A finite line segment from From to To; parameter 0 is From and 1 is To.</summary>
  public partial struct Line : IEquatable<Line>
  {
    /// <summary>
    /// The ends are public fields in this stub. In RhinoCommon they are internal, so code outside
    /// the library reaches them only through From and To.
    /// </summary>
    public Point3d m_from, m_to;

    public Line(Point3d from, Point3d to) { m_from = from; m_to = to; }
    public Line(Point3d start, Vector3d span) { m_from = start; m_to = start + span; }
    public Line(double x0, double y0, double z0, double x1, double y1, double z1)
    {
      m_from = new Point3d(x0, y0, z0);
      m_to = new Point3d(x1, y1, z1);
    }

    public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);

    public Point3d From { get => m_from; set => m_from = value; }
    public Point3d To { get => m_to; set => m_to = value; }
    public double FromX { get => m_from.X; set => m_from.X = value; }
    public double FromY { get => m_from.Y; set => m_from.Y = value; }
    public double FromZ { get => m_from.Z; set => m_from.Z = value; }
    public double ToX { get => m_to.X; set => m_to.X = value; }
    public double ToY { get => m_to.Y; set => m_to.Y = value; }
    public double ToZ { get => m_to.Z; set => m_to.Z = value; }

    /// <summary>Valid when both ends are valid and distinct.</summary>
    public bool IsValid => m_from.IsValid && m_to.IsValid && m_from != m_to;

    public double Length => m_from.DistanceTo(m_to);
    public Vector3d Direction => m_to - m_from;

    public Point3d PointAt(double t)
    {
      double s = 1.0 - t;
      return new Point3d(
        m_from.X == m_to.X ? m_from.X : s * m_from.X + t * m_to.X,
        m_from.Y == m_to.Y ? m_from.Y : s * m_from.Y + t * m_to.Y,
        m_from.Z == m_to.Z ? m_from.Z : s * m_from.Z + t * m_to.Z);
    }

    /// <summary>Parameter of the point on the infinite line closest to a test point.</summary>
    public double ClosestParameter(Point3d testPoint)
    {
      Vector3d d = m_to - m_from;
      double dd = d * d;
      if (dd <= 0.0) return 0.0;
      return ((testPoint - m_from) * d) / dd;
    }

    public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
    {
      double t = ClosestParameter(testPoint);
      if (limitToFiniteSegment) t = Math.Max(0.0, Math.Min(1.0, t));
      return PointAt(t);
    }

    public static bool operator ==(Line a, Line b) => a.m_from == b.m_from && a.m_to == b.m_to;
    public static bool operator !=(Line a, Line b) => !(a == b);

    public bool Equals(Line other) => this == other;
    public override bool Equals(object obj) => obj is Line l && this == l;
    public override int GetHashCode() => ValueTypeMath.Hash(m_from.GetHashCode(), m_to.GetHashCode());
    public override string ToString() => m_from + "," + m_to;
  }

  // ---------------------------------------------------------------------------------------------
  // BoundingBox and Box
  // ---------------------------------------------------------------------------------------------

  /// <summary>A world-aligned box from Min to Max.</summary>
  public partial struct BoundingBox : IEquatable<BoundingBox>
  {
    internal Point3d m_min, m_max;

    public BoundingBox(Point3d min, Point3d max) { m_min = min; m_max = max; }
    public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ)
    {
      m_min = new Point3d(minX, minY, minZ);
      m_max = new Point3d(maxX, maxY, maxZ);
    }

    /// <summary>The box of the valid points in a list (Empty when there are none).</summary>
    public BoundingBox(IEnumerable<Point3d> points)
    {
      this = Empty;
      if (points == null) return;
      bool first = true;
      foreach (var p in points)
      {
        if (!p.IsValid) continue;
        if (first) { m_min = p; m_max = p; first = false; }
        else
        {
          m_min = new Point3d(Math.Min(m_min.X, p.X), Math.Min(m_min.Y, p.Y), Math.Min(m_min.Z, p.Z));
          m_max = new Point3d(Math.Max(m_max.X, p.X), Math.Max(m_max.Y, p.Y), Math.Max(m_max.Z, p.Z));
        }
      }
    }

    /// <summary>The box of the points after each is transformed.</summary>
    public BoundingBox(IEnumerable<Point3d> points, Transform xform)
      : this(points?.Select(p => xform * p))
    {
    }

    public static BoundingBox Empty => new BoundingBox(1, 0, 0, -1, 0, 0);
    public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);

    public Point3d Min { get => m_min; set => m_min = value; }
    public Point3d Max { get => m_max; set => m_max = value; }

    public bool IsValid =>
      m_min.IsValid && m_max.IsValid && m_min.X <= m_max.X && m_min.Y <= m_max.Y && m_min.Z <= m_max.Z;

    public Point3d Center => 0.5 * (m_min + m_max);
    public Vector3d Diagonal => m_max - m_min;

    public double Volume
    {
      get
      {
        if (!IsValid) return 0.0;
        Vector3d d = Diagonal;
        return d.X * d.Y * d.Z;
      }
    }

    /// <summary>The eight corners: the four at Min.Z counter-clockwise from Min, then the four at Max.Z.</summary>
    public Point3d[] GetCorners()
    {
      if (!IsValid) return null;
      return new[]
      {
        new Point3d(m_min.X, m_min.Y, m_min.Z), new Point3d(m_max.X, m_min.Y, m_min.Z),
        new Point3d(m_max.X, m_max.Y, m_min.Z), new Point3d(m_min.X, m_max.Y, m_min.Z),
        new Point3d(m_min.X, m_min.Y, m_max.Z), new Point3d(m_max.X, m_min.Y, m_max.Z),
        new Point3d(m_max.X, m_max.Y, m_max.Z), new Point3d(m_min.X, m_max.Y, m_max.Z),
      };
    }

    /// <summary>Closest point on (or, with includeInterior, in) the box.</summary>
    public Point3d ClosestPoint(Point3d point, bool includeInterior)
    {
      double x = Math.Max(m_min.X, Math.Min(m_max.X, point.X));
      double y = Math.Max(m_min.Y, Math.Min(m_max.Y, point.Y));
      double z = Math.Max(m_min.Z, Math.Min(m_max.Z, point.Z));
      var p = new Point3d(x, y, z);
      if (includeInterior || !StrictlyContains(point)) return p;
      // Strictly inside: move to the nearest face.
      double[] d = { x - m_min.X, m_max.X - x, y - m_min.Y, m_max.Y - y, z - m_min.Z, m_max.Z - z };
      int best = 0;
      for (int i = 1; i < 6; i++) if (d[i] < d[best]) best = i;
      switch (best)
      {
        case 0: p.X = m_min.X; break;
        case 1: p.X = m_max.X; break;
        case 2: p.Y = m_min.Y; break;
        case 3: p.Y = m_max.Y; break;
        case 4: p.Z = m_min.Z; break;
        default: p.Z = m_max.Z; break;
      }
      return p;
    }

    private bool StrictlyContains(Point3d point) =>
      point.IsValid && IsValid && m_min.X < point.X && point.X < m_max.X && m_min.Y < point.Y && point.Y < m_max.Y &&
      m_min.Z < point.Z && point.Z < m_max.Z;

    /// <summary>Grows the box by the amount on every side.</summary>
    public void Inflate(double amount)
    {
      if (!IsValid) return;
      m_min = new Point3d(m_min.X - amount, m_min.Y - amount, m_min.Z - amount);
      m_max = new Point3d(m_max.X + amount, m_max.Y + amount, m_max.Z + amount);
    }

    /// <summary>Grows this box to hold another; an invalid box takes the other one as it is.</summary>
    public void Union(BoundingBox other) { this = Union(this, other); }

    public static BoundingBox Union(BoundingBox a, BoundingBox b)
    {
      if (!a.IsValid) return b.IsValid ? b : a;
      if (!b.IsValid) return a;
      return new BoundingBox(
        Math.Min(a.m_min.X, b.m_min.X), Math.Min(a.m_min.Y, b.m_min.Y), Math.Min(a.m_min.Z, b.m_min.Z),
        Math.Max(a.m_max.X, b.m_max.X), Math.Max(a.m_max.Y, b.m_max.Y), Math.Max(a.m_max.Z, b.m_max.Z));
    }

    public static bool operator ==(BoundingBox a, BoundingBox b) => a.m_min == b.m_min && a.m_max == b.m_max;
    public static bool operator !=(BoundingBox a, BoundingBox b) => !(a == b);

    public bool Equals(BoundingBox other) => this == other;
    public override bool Equals(object obj) => obj is BoundingBox b && this == b;
    public override int GetHashCode() => ValueTypeMath.Hash(m_min.GetHashCode(), m_max.GetHashCode());
    public override string ToString() => m_min + " - " + m_max;
  }

  /// <summary>A box aligned with a plane: X, Y and Z are the extents along the plane's axes.</summary>
  public partial struct Box : IEquatable<Box>
  {
    internal Plane m_plane;
    internal Interval m_dx, m_dy, m_dz;

    public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize)
    {
      m_plane = basePlane; m_dx = xSize; m_dy = ySize; m_dz = zSize;
    }

    public Plane Plane { get => m_plane; set => m_plane = value; }
    public Interval X { get => m_dx; set => m_dx = value; }
    public Interval Y { get => m_dy; set => m_dy = value; }
    public Interval Z { get => m_dz; set => m_dz = value; }

    public bool IsValid =>
      m_plane.IsValid && m_dx.IsValid && m_dy.IsValid && m_dz.IsValid &&
      m_dx.T0 <= m_dx.T1 && m_dy.T0 <= m_dy.T1 && m_dz.T0 <= m_dz.T1;

    public Point3d Center => PointAt(0.5, 0.5, 0.5);
    /// <summary>Point at normalized coordinates along the three extents (0.5, 0.5, 0.5 is the centre).</summary>
    public Point3d PointAt(double x, double y, double z) =>
      m_plane.PointAt(m_dx.ParameterAt(x), m_dy.ParameterAt(y), m_dz.ParameterAt(z));

    /// <summary>Moves the plane's origin to a point, shifting the extents so the box stays where it is.</summary>
    public void RepositionBasePlane(Point3d origin)
    {
      m_plane.ClosestParameter(origin, out double s, out double t);
      double h = m_plane.DistanceTo(origin);
      m_dx = new Interval(m_dx.T0 - s, m_dx.T1 - s);
      m_dy = new Interval(m_dy.T0 - t, m_dy.T1 - t);
      m_dz = new Interval(m_dz.T0 - h, m_dz.T1 - h);
      m_plane.Origin = m_plane.PointAt(s, t, h);
    }

    public static bool operator ==(Box a, Box b) => a.m_plane == b.m_plane && a.m_dx == b.m_dx && a.m_dy == b.m_dy && a.m_dz == b.m_dz;
    public static bool operator !=(Box a, Box b) => !(a == b);

    public bool Equals(Box other) => this == other;
    public override bool Equals(object obj) => obj is Box b && this == b;
    public override int GetHashCode() => ValueTypeMath.Hash(m_plane.GetHashCode(), m_dx.GetHashCode(), m_dy.GetHashCode(), m_dz.GetHashCode());
    public override string ToString() => "Plane=(" + m_plane + ") X=" + m_dx + " Y=" + m_dy + " Z=" + m_dz;
  }

  // ---------------------------------------------------------------------------------------------
  // Circle, Torus, Triangle3d
  // ---------------------------------------------------------------------------------------------

  /// <summary>A circle: a plane (its origin is the centre) and a radius.</summary>
  public partial struct Circle : IEquatable<Circle>
  {
    internal Plane m_plane;
    internal double m_radius;

    public Circle(Plane plane, double radius) { m_plane = plane; m_radius = radius; }
    public Circle(Point3d center, double radius)
    {
      m_plane = Plane.WorldXY;
      m_plane.Origin = center;
      m_radius = radius;
    }

    public static Circle Unset => new Circle(Plane.Unset, ValueTypeMath.UnsetValue);

    public Plane Plane { get => m_plane; set => m_plane = value; }
    public double Radius { get => m_radius; set => m_radius = value; }
    public Point3d Center { get => m_plane.Origin; set => m_plane.Origin = value; }
    public bool IsValid => ValueTypeMath.IsValidDouble(m_radius) && m_radius > 0.0 && m_plane.IsValid;

    /// <summary>
    /// The smallest circle in the world XY plane that holds all the points (Welzl's method, made
    /// iterative). <paramref name="indicesOnCircle"/> names the two or three points that fix it.
    /// A circle that is grown by at most <paramref name="tolerance"/> counts as holding a point.
    /// </summary>
    public static bool TrySmallestEnclosingCircle(IEnumerable<Point2d> points, double tolerance, out Circle circle, out int[] indicesOnCircle)
    {
      circle = Unset;
      indicesOnCircle = Array.Empty<int>();
      var pts = points?.ToList();
      if (pts == null || pts.Count == 0 || pts.Any(p => !p.IsValid)) return false;
      if (tolerance < 0.0 || !ValueTypeMath.IsValidDouble(tolerance)) tolerance = 0.0;
      double eps = Math.Max(tolerance, 1e-12);

      // A fixed shuffle keeps the expected linear time and gives the same result on every run.
      var order = Enumerable.Range(0, pts.Count).ToList();
      var rnd = new Random(1);
      for (int i = order.Count - 1; i > 0; i--) { int j = rnd.Next(i + 1); int tmp = order[i]; order[i] = order[j]; order[j] = tmp; }

      Disk2 d = Disk2.Of(pts, order[0]);
      for (int a = 1; a < order.Count; a++)
      {
        int i = order[a];
        if (d.Holds(pts[i], eps)) continue;
        d = Disk2.Of(pts, i);
        for (int b = 0; b < a; b++)
        {
          int j = order[b];
          if (d.Holds(pts[j], eps)) continue;
          d = Disk2.Of(pts, i, j);
          for (int c = 0; c < b; c++)
          {
            int k = order[c];
            if (d.Holds(pts[k], eps)) continue;
            d = Disk2.Of(pts, i, j, k);
          }
        }
      }

      if (d.R <= 0.0 || !ValueTypeMath.IsValidDouble(d.R)) return false;
      circle = new Circle(new Point3d(d.X, d.Y, 0.0), d.R);
      indicesOnCircle = d.Support.OrderBy(i => i).ToArray();
      return true;
    }

    /// <summary>A disk in the XY plane and the indices of the points on its boundary.</summary>
    private struct Disk2
    {
      public double X, Y, R;
      public int[] Support;

      public bool Holds(Point2d p, double eps)
      {
        double dx = p.X - X, dy = p.Y - Y;
        return Math.Sqrt(dx * dx + dy * dy) <= R + eps;
      }

      public static Disk2 Of(List<Point2d> p, int i) => new Disk2 { X = p[i].X, Y = p[i].Y, R = 0.0, Support = new[] { i } };

      public static Disk2 Of(List<Point2d> p, int i, int j) => new Disk2
      {
        X = 0.5 * (p[i].X + p[j].X),
        Y = 0.5 * (p[i].Y + p[j].Y),
        R = 0.5 * p[i].DistanceTo(p[j]),
        Support = new[] { i, j },
      };

      public static Disk2 Of(List<Point2d> p, int i, int j, int k)
      {
        // Circumcircle; for (nearly) collinear points the disk on the two farthest points.
        double ax = p[i].X, ay = p[i].Y, bx = p[j].X, by = p[j].Y, cx = p[k].X, cy = p[k].Y;
        double d = 2.0 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
        double scale = Math.Max(p[i].DistanceTo(p[j]), Math.Max(p[j].DistanceTo(p[k]), p[k].DistanceTo(p[i])));
        if (Math.Abs(d) <= 1e-14 * scale * scale)
        {
          var pairs = new[] { Of(p, i, j), Of(p, j, k), Of(p, k, i) };
          return pairs.OrderByDescending(x => x.R).First();
        }
        double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
        double ux = (a2 * (by - cy) + b2 * (cy - ay) + c2 * (ay - by)) / d;
        double uy = (a2 * (cx - bx) + b2 * (ax - cx) + c2 * (bx - ax)) / d;
        double r = Math.Sqrt((ax - ux) * (ax - ux) + (ay - uy) * (ay - uy));
        return new Disk2 { X = ux, Y = uy, R = r, Support = new[] { i, j, k } };
      }
    }

    public static bool operator ==(Circle a, Circle b) => a.m_plane == b.m_plane && a.m_radius == b.m_radius;
    public static bool operator !=(Circle a, Circle b) => !(a == b);

    public bool Equals(Circle other) => this == other;
    public override bool Equals(object obj) => obj is Circle c && this == c;
    public override int GetHashCode() => ValueTypeMath.Hash(m_plane.GetHashCode(), m_radius);
    public override string ToString() => "Center=" + Center + " Radius=" + ValueTypeMath.Format(m_radius);
  }

  /// <summary>A torus: the major circle lies in the plane about its origin, the tube has the minor radius.</summary>
  public partial struct Torus : IEquatable<Torus>
  {
    internal Plane m_majorCirclePlane;
    internal double m_majorRadius, m_minorRadius;

    public Torus(Plane basePlane, double majorRadius, double minorRadius)
    {
      m_majorCirclePlane = basePlane; m_majorRadius = majorRadius; m_minorRadius = minorRadius;
    }

    public Plane Plane { get => m_majorCirclePlane; set => m_majorCirclePlane = value; }
    public double MajorRadius { get => m_majorRadius; set => m_majorRadius = value; }
    public double MinorRadius { get => m_minorRadius; set => m_minorRadius = value; }

    public bool IsValid =>
      m_majorCirclePlane.IsValid && m_minorRadius > 0.0 && m_majorRadius > 0.0 &&
      ValueTypeMath.IsValidDouble(m_majorRadius) && ValueTypeMath.IsValidDouble(m_minorRadius);

    public static bool operator ==(Torus a, Torus b) =>
      a.m_majorCirclePlane == b.m_majorCirclePlane && a.m_majorRadius == b.m_majorRadius && a.m_minorRadius == b.m_minorRadius;
    public static bool operator !=(Torus a, Torus b) => !(a == b);

    public bool Equals(Torus other) => this == other;
    public override bool Equals(object obj) => obj is Torus t && this == t;
    public override int GetHashCode() => ValueTypeMath.Hash(m_majorCirclePlane.GetHashCode(), m_majorRadius, m_minorRadius);
  }

  /// <summary>A triangle given by its three corners.</summary>
  public partial struct Triangle3d : IEquatable<Triangle3d>
  {
    internal Point3d m_a, m_b, m_c;

    public Triangle3d(Point3d a, Point3d b, Point3d c) { m_a = a; m_b = b; m_c = c; }

    public Point3d A { get => m_a; set => m_a = value; }
    public Point3d B { get => m_b; set => m_b = value; }
    public Point3d C { get => m_c; set => m_c = value; }

    public bool IsValid => m_a.IsValid && m_b.IsValid && m_c.IsValid;

    /// <summary>The closed polyline A, B, C, A.</summary>
    public Polyline ToPolyline() => new Polyline { m_a, m_b, m_c, m_a };

    /// <summary>
    /// A smallest-area triangle in the world XY plane that holds all the points. Its sides lie on
    /// supporting lines of the points' convex hull, so every point is on or inside it. One side is
    /// laid along each hull edge in turn (a smallest triangle always has a side flush with the
    /// hull); the directions of the other two are searched over the hull's edge directions and the
    /// directions in between, then the best three are refined. The sides touch the hull exactly, so
    /// <paramref name="tolerance"/> only has to be a valid number.
    /// </summary>
    public static bool TrySmallestEnclosingTriangle(IEnumerable<Point2d> points, double tolerance, out Triangle3d triangle)
    {
      triangle = new Triangle3d(Point3d.Unset, Point3d.Unset, Point3d.Unset);
      if (!ValueTypeMath.IsValidDouble(tolerance)) return false;
      var hull = ConvexHull(points?.Where(p => p.IsValid).ToList() ?? new List<Point2d>());
      if (hull.Count < 3) return false;
      int n = hull.Count;

      // Outward normal angles: of each hull edge (the hull runs counter-clockwise) and, for the
      // coarse search, three more between each pair of neighbouring edges.
      var edgeAngles = new double[n];
      for (int i = 0; i < n; i++)
      {
        var a = hull[i]; var b = hull[(i + 1) % n];
        edgeAngles[i] = Math.Atan2(-(b.X - a.X), b.Y - a.Y);
      }
      var candidates = new List<double>();
      for (int i = 0; i < n; i++)
      {
        double a0 = edgeAngles[i], span = NormalizeAngle(edgeAngles[(i + 1) % n] - a0);
        for (int s = 0; s < 4; s++) candidates.Add(a0 + span * s / 4.0);
      }
      var support = candidates.Select(t => Support(hull, t)).ToArray();

      double bestArea = double.MaxValue;
      double[] angles = null;
      for (int e = 0; e < n; e++)
      {
        int i1 = 4 * e;
        for (int i2 = 0; i2 < candidates.Count; i2++)
          for (int i3 = i2 + 1; i3 < candidates.Count; i3++)
          {
            var t = new[] { candidates[i1], candidates[i2], candidates[i3] };
            var h = new[] { support[i1], support[i2], support[i3] };
            double area = TriangleArea(t, h, out _);
            if (area < bestArea) { bestArea = area; angles = t; }
          }
      }
      if (angles == null) return false;

      // Refine the three directions by shrinking steps while the area goes down.
      double step = Math.PI / (4.0 * n);
      while (step > 1e-10)
      {
        bool improved = false;
        for (int k = 0; k < 3; k++)
          foreach (double sgn in new[] { -1.0, 1.0 })
          {
            var trial = (double[])angles.Clone();
            trial[k] += sgn * step;
            double area = TriangleArea(trial, trial.Select(t => Support(hull, t)).ToArray(), out _);
            if (area < bestArea * (1.0 - 1e-15))
            {
              bestArea = area; angles = trial; improved = true;
            }
          }
        if (!improved) step *= 0.5;
      }

      TriangleArea(angles, angles.Select(t => Support(hull, t)).ToArray(), out var best);
      if (best == null) return false;
      triangle = new Triangle3d(
        new Point3d(best[0].X, best[0].Y, 0), new Point3d(best[1].X, best[1].Y, 0), new Point3d(best[2].X, best[2].Y, 0));
      return triangle.IsValid;
    }

    private static double NormalizeAngle(double a)
    {
      a %= 2 * Math.PI;
      return a < 0 ? a + 2 * Math.PI : a;
    }

    /// <summary>Offset of the hull's supporting line whose outward normal has the given angle.</summary>
    private static double Support(List<Point2d> hull, double angle)
    {
      double nx = Math.Cos(angle), ny = Math.Sin(angle), h = double.MinValue;
      foreach (var p in hull) h = Math.Max(h, p.X * nx + p.Y * ny);
      return h;
    }

    /// <summary>
    /// Area of the triangle bounded by the lines x*cos(t) + y*sin(t) = h (outward normals at the
    /// angles t); MaxValue when those lines bound no triangle. Corners come out counter-clockwise.
    /// </summary>
    private static double TriangleArea(double[] t, double[] h, out Point2d[] corners)
    {
      corners = null;
      var order = new[] { 0, 1, 2 }.OrderBy(i => NormalizeAngle(t[i] - t[0])).ToArray();
      for (int i = 0; i < 3; i++)
        if (NormalizeAngle(t[order[(i + 1) % 3]] - t[order[i]]) >= Math.PI - 1e-12) return double.MaxValue;
      var pts = new Point2d[3];
      for (int i = 0; i < 3; i++)
      {
        // Corner where side order[i] meets the next side counter-clockwise.
        int a = order[i], b = order[(i + 1) % 3];
        double ax = Math.Cos(t[a]), ay = Math.Sin(t[a]), bx = Math.Cos(t[b]), by = Math.Sin(t[b]);
        double det = ax * by - ay * bx;
        if (Math.Abs(det) < 1e-14) return double.MaxValue;
        pts[i] = new Point2d((h[a] * by - ay * h[b]) / det, (ax * h[b] - h[a] * bx) / det);
      }
      double area = 0.5 * ((pts[1].X - pts[0].X) * (pts[2].Y - pts[0].Y) - (pts[2].X - pts[0].X) * (pts[1].Y - pts[0].Y));
      if (!(area > 0)) return double.MaxValue;
      corners = pts;
      return area;
    }

    /// <summary>Counter-clockwise convex hull (monotone chain), without collinear points.</summary>
    private static List<Point2d> ConvexHull(List<Point2d> pts)
    {
      var p = pts.Distinct().OrderBy(q => q.X).ThenBy(q => q.Y).ToList();
      if (p.Count < 3) return p;
      var h = new Point2d[2 * p.Count];
      int k = 0;
      Func<Point2d, Point2d, Point2d, double> cross = (o, a, b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
      for (int i = 0; i < p.Count; i++)
      {
        while (k >= 2 && cross(h[k - 2], h[k - 1], p[i]) <= 0) k--;
        h[k++] = p[i];
      }
      for (int i = p.Count - 2, t = k + 1; i >= 0; i--)
      {
        while (k >= t && cross(h[k - 2], h[k - 1], p[i]) <= 0) k--;
        h[k++] = p[i];
      }
      return h.Take(k - 1).ToList();
    }

    public static bool operator ==(Triangle3d a, Triangle3d b) => a.m_a == b.m_a && a.m_b == b.m_b && a.m_c == b.m_c;
    public static bool operator !=(Triangle3d a, Triangle3d b) => !(a == b);

    public bool Equals(Triangle3d other) => this == other;
    public override bool Equals(object obj) => obj is Triangle3d t && this == t;
    public override int GetHashCode() => ValueTypeMath.Hash(m_a.GetHashCode(), m_b.GetHashCode(), m_c.GetHashCode());
    public override string ToString() => m_a + ";" + m_b + ";" + m_c;
  }

  // ---------------------------------------------------------------------------------------------
  // Polyline
  // ---------------------------------------------------------------------------------------------

  /// <summary>An ordered list of points joined by straight segments; closed when the last point equals the first.</summary>
  public partial class Polyline : List<Point3d>
  {
    /// <summary>
    /// This stub's Polyline derives directly from List&lt;Point3d&gt;. RhinoCommon's Polyline
    /// derives from Point3dList, which is a RhinoList&lt;Point3d&gt;, so the members that list type
    /// adds beyond List&lt;T&gt; are not available here.
    /// </summary>
    public Polyline() { }
    public Polyline(IEnumerable<Point3d> collection) : base(collection) { }

    public bool IsClosed => Count >= 4 && this[0].DistanceTo(this[Count - 1]) <= ValueTypeMath.ZeroTolerance;

    /// <summary>The segment from point index to index + 1; Line.Unset when there is no such segment.</summary>
    public Line SegmentAt(int index) =>
      index < 0 || index >= Count - 1 ? Line.Unset : new Line(this[index], this[index + 1]);
  }
}
