using System;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI.Tether;
using Rhino.UI.Gumball;
using Rhino.UI;
using Rhino.Geometry;

#pragma warning disable 1591

namespace Commands.Commands.FilletEdge
{
  /// <summary>
  /// This class is used to define one of the fillet radii on the brep edge.
  /// The radii are defined with a curve parameter and a radius.
  /// </summary>
  struct EdgeFilletRadiusPoint
  {
    /// <summary>
    /// Curve parameter
    /// </summary>
    public double Parameter { get; set; }
    /// <summary>
    /// Radius
    /// </summary>
    public double Radius { get; set; }
    /// <summary>
    /// Control point visible
    /// </summary>
    public bool Visible { get; set; }
  }

  /// <summary>
  /// Used to apply fillets or chamfers to brep edges.
  /// </summary>
  internal class EdgeFilleter : IDisposable
  {
    IntPtr m_ptr = IntPtr.Zero;
    IntPtr ConstPointer() { return m_ptr; }
    IntPtr NonConstPointer() { return m_ptr; }

    private EdgeFilleter(IntPtr pteEdgeFilleter) { m_ptr = pteEdgeFilleter; }

    ~EdgeFilleter()
    {
      DisposeHelper();
    }
    public void Dispose()
    {
      DisposeHelper();
      // Once the native object is freed the finalizer has nothing left to do.
      GC.SuppressFinalize(this);
    }
    private void DisposeHelper()
    {
      // The pointer is cleared before deleting, so a second Dispose call or the finalizer after
      // Dispose finds zero and returns without a double delete.
      IntPtr tmp = m_ptr;
      m_ptr = IntPtr.Zero;
      if (IntPtr.Zero == tmp)
        return;
      UnsafeNativeMethods.CRhEdgeFilleter_Delete(tmp);
    }

    /// <summary>
    /// Create a fillet or chamfer edge filleter object.
    /// </summary>
    /// <param name="brep">The brep to fillet.</param>
    /// <returns>The edge filleter object or null.</returns>
    public static EdgeFilleter Create(Brep brep)
    {
      // A zero pointer means the native side could not build a filleter for this brep, and null is
      // returned in place of a wrapper.
      IntPtr filleter_ptr = UnsafeNativeMethods.CRhEdgeFilleter_New(brep.ConstPointer());
      if (filleter_ptr == IntPtr.Zero) return null;
      return new EdgeFilleter(filleter_ptr);
    }

    /// <summary>
    /// Add a fillet or chamfer to an edge.
    /// </summary>
    /// <param name="edgeId">A brep edge index.</param>
    /// <param name="railType">The fillet or chamfer type.</param>
    /// <param name="blendType">The blend type.</param>
    /// <param name="r0">The radius or setback distance.</param>
    /// <param name="r1">The radius or setback distance.</param>
    /// <returns>True on success. False otherwise.</returns>
    public bool AddEdge(int edgeId, UnsafeNativeMethods.EdgeFilletRailTypeConsts railType, UnsafeNativeMethods.EdgeFilletBlendTypeConsts blendType, double r0, double r1)
    {
      // Two radii give different start and end values along the edge; the single radius overload
      // uses one value for the whole edge.
      return UnsafeNativeMethods.CRhEdgeFilleter_AddEdge(NonConstPointer(), edgeId, railType, blendType, r0, r1);
    }
    /// <summary>
    /// Add a fillet or chamfer to an edge.
    /// </summary>
    /// <param name="edgeId">A brep edge index.</param>
    /// <param name="railType">The fillet or chamfer type.</param>
    /// <param name="blendType">The blend type.</param>
    /// <param name="r">The radius or setback distance.</param>
    /// <returns>True on success. False otherwise.</returns>
    public bool AddEdge(int edgeId, UnsafeNativeMethods.EdgeFilletRailTypeConsts railType, UnsafeNativeMethods.EdgeFilletBlendTypeConsts blendType, double r)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_AddEdge2(NonConstPointer(), edgeId, railType, blendType, r);
    }

    /// <summary>
    /// Remove an edge from the current edge set.
    /// </summary>
    /// <param name="edgeId">A brep edge index.</param>
    /// <returns>True on success. False otherwise.</returns>
    public bool RemoveEdge(int edgeId)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_RemoveEdge(NonConstPointer(), edgeId);
    }

    /// <summary>
    /// Add an interior radius.
    /// </summary>
    /// <param name="edgeId">The brep edge index.</param>
    /// <param name="edgeParam">The domain parameter.</param>
    /// <param name="r">The radius. This value must be greater than zero.</param>
    /// <returns>True on success. False otherwise.</returns>
    public bool AddInteriorRadiusPoint(int edgeId, double edgeParam, double r)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_AddInteriorRadiusPoint(NonConstPointer(), edgeId, edgeParam, r);
    }

    /// <summary>
    /// Remove an interior radius
    /// </summary>
    /// <param name="edgeId">The brep edge index.</param>
    /// <param name="rid">A radius point ID. This value is used to identify the radius point in the radius point collection.</param>
    /// <returns>True on success. False otherwise.</returns>
    public bool RemoveInteriorRadiusPoint(int edgeId, int rid)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_RemoveInteriorRadiusPoint(NonConstPointer(), edgeId, rid);
    }

    /// <summary>
    /// Change the radius of an interior point of a curve
    /// </summary>
    /// <param name="edgeId">The brep edge index.</param>
    /// <param name="rid">A radius point ID. This value is used to identify the radius point in the radius point collection.</param>
    /// <param name="r">The new radius. This value must be greater than 0.</param>
    public bool ChangeRadius(int edgeId, int rid, double r)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_ChangeRadius(NonConstPointer(), edgeId, rid, r);
    }
    /// <summary>
    /// Change the start radius.
    /// </summary>
    /// <param name="edgeId">The brep edge index.</param>
    /// <param name="r">The beginning radius or chamfer setback distance.</param>
    /// <returns>True on success. False otherwise.</returns>
    public bool ChangeStartRadius(int edgeId, double r)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_ChangeStartRadius(NonConstPointer(), edgeId, r);
    }
    /// <summary>
    /// Change the end radius.
    /// </summary>
    /// <param name="edgeId">The brep edge index.</param>
    /// <param name="r">The ending radius or chamfer setback distance.</param>
    /// <returns>True on success. False otherwise.</returns>
    public bool ChangeEndRadius(int edgeId, double r)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_ChangeEndRadius(NonConstPointer(), edgeId, r);
    }
    /// <summary>
    /// Add a corner setback.
    /// </summary>
    /// <param name="vid">The vertex index.</param>
    /// <param name="distance">The setback distance. The value must be greater than 0.</param>
    /// <returns>True on success. False otherwise.</returns>
    public bool AddSetback(int vid, double distance)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_AddSetback(NonConstPointer(), vid, distance);
    }
    /// <summary>
    /// Remove a corner setback.
    /// </summary>
    /// <param name="vid">The vertex index.</param>
    public void RemoveSetback(int vid)
    {
      UnsafeNativeMethods.CRhEdgeFilleter_RemoveSetback(NonConstPointer(), vid);
    }
    /// <summary>
    /// Determine if a vertex has a setback.
    /// </summary>
    /// <param name="vid">The vertex index.</param>
    /// <param name="distance">The setback distance.</param>
    /// <returns>True is a setback is set for the sepecified vertex index. False otherwise.</returns>
    public bool IsSetback(int vid, out double distance)
    {
      // Set before the call because the native side may leave the value untouched when the vertex
      // has no setback.
      distance = 0;
      return UnsafeNativeMethods.CRhEdgeFilleter_IsSetback(ConstPointer(), vid, ref distance);
    }
    /// <summary>
    /// Set an edge rail type.
    /// </summary>
    /// <param name="edgeId">The edge index.</param>
    /// <param name="railType">The new rail type or RC_FilletRailTypeNone to remove the edge from the edge set.</param>
    /// <returns>True on success. False on failure.</returns>
    public bool SetEdgeRailType(int edgeId, UnsafeNativeMethods.EdgeFilletRailTypeConsts railType)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_SetEdgeRailType(NonConstPointer(), edgeId, railType);
    }

    /// <summary>
    /// Set an edge blend type.
    /// </summary>
    /// <param name="edgeId">The edge index.</param>
    /// <param name="blendType">The new blend type.</param>
    /// <returns>True on success. False on failure.</returns>
    public bool SetEdgeBlendType(int edgeId, UnsafeNativeMethods.EdgeFilletBlendTypeConsts blendType)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_SetEdgeBlendType(NonConstPointer(), edgeId, blendType);
    }
    /// <summary>
    /// Change the rail type of all the edges.
    /// </summary>
    /// <param name="railType">The rail type.</param>
    public void ChangeRailTypeAll(UnsafeNativeMethods.EdgeFilletRailTypeConsts railType)
    {
      UnsafeNativeMethods.CRhEdgeFilleter_ChangeRailTypeAll(NonConstPointer(), railType);
    }
    /// <summary>
    /// Change the blend type of all the edges.
    /// </summary>
    /// <param name="blendType">The blend type.</param>
    public void ChangeBlendTypeAll(UnsafeNativeMethods.EdgeFilletBlendTypeConsts blendType)
    {
      UnsafeNativeMethods.CRhEdgeFilleter_ChangeBlendTypeAll(NonConstPointer(), blendType);
    }
    /// <summary>
    /// Get the rail type of an edge.
    /// </summary>
    /// <param name="edgeId">The edge index.</param>
    /// <returns>Fillet or chamfer. if the edge has not added, then FilletRailTypeNone is returned.</returns>
    public UnsafeNativeMethods.EdgeFilletRailTypeConsts RailType(int edgeId)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_RailType(ConstPointer(), edgeId);
    }
    /// <summary>
    /// Get the blend type of an edge.
    /// </summary>
    /// <param name="edgeId">The edge index.</param>
    /// <returns>The blend type. The return value is RC_BlendTypeNone if the edge is not part of the edge set.</returns>
    public UnsafeNativeMethods.EdgeFilletBlendTypeConsts BlendType(int edgeId)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_BlendType(ConstPointer(), edgeId);
    }

    /// <summary>
    /// Fillet all of the specified edges.
    /// </summary>
    /// <param name="tolerance">The tolerance.</param>
    /// <returns>True on success. False otherwise.</returns>
    public bool Fillet(double tolerance)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_Fillet(NonConstPointer(), tolerance);
    }
    /// <summary>
    /// Get a list of errors should the filleting process fail.
    /// </summary>
    /// <returns>A list of errors.</returns>
    public UnsafeNativeMethods.EdgeFilletErrorTypeConsts[] GetErrors()
    {
      // The native side fills a managed int array, which is then cast item by item to the error
      // enum; an empty list gives an empty array.
      IntPtr ptr = ConstPointer();
      using (var list = new SimpleArrayInt())
      {
        IntPtr list_ptr = list.NonConstPointer();
        UnsafeNativeMethods.CRhEdgeFilleter_GetErrorList(ptr, list_ptr);
        int[] id_list = list.ToArray();
        UnsafeNativeMethods.EdgeFilletErrorTypeConsts[] rc = new UnsafeNativeMethods.EdgeFilletErrorTypeConsts[id_list.Length];
        for (int i = 0; i < id_list.Length; i++)
          rc[i] = (UnsafeNativeMethods.EdgeFilletErrorTypeConsts)id_list[i];
        return rc;
      }

    }
    /// <summary>
    /// Determine if an edge has been filleted.
    /// </summary>
    /// <param name="edgeId">The edge index.</param>
    /// <returns>True if the edge has been modified. False otherwise.</returns>
    public bool IsFillet(int edgeId)
    {
      return UnsafeNativeMethods.CRhEdgeFilleter_IsFillet(ConstPointer(), edgeId);
    }

    /// <summary>
    /// Determine if an edge has been filleted.
    /// </summary>
    /// <param name="edgeId">The edge index.</param>
    /// <param name="railType">The fillet or chamfer type is returned in this variable.</param>
    /// <param name="blendType">The blend type used to edgeId.</param>
    /// <param name="radii">The radius points of the edge.</param>
    /// <returns>True if the edge has been modified. False otherwise.</returns>
    public bool IsFillet(int edgeId, out UnsafeNativeMethods.EdgeFilletRailTypeConsts railType, out UnsafeNativeMethods.EdgeFilletBlendTypeConsts blendType, out EdgeFilletRadiusPoint[] radii)
    {
      IntPtr const_ptr = ConstPointer();
      int rail_type=0, blend_type=0;
      // The native radius point array is created here and must be deleted below; if a call in
      // between throws, it is not freed.
      IntPtr pRadiusPoints = UnsafeNativeMethods.CRhEdgeFilleter_NewRadiusPointArray();
      bool rc = UnsafeNativeMethods.CRhEdgeFilleter_IsFillet2(const_ptr, edgeId, ref rail_type, ref blend_type, pRadiusPoints);
      // The count is read even when IsFillet2 returns false, so radii holds whatever points the
      // native array has, possibly none.
      int count = UnsafeNativeMethods.CRhEdgeFilleter_RadiusPointArrayCount(pRadiusPoints);

      radii = new EdgeFilletRadiusPoint[count];
      for (int i = 0; i < count; i++)
      {
        double param = 0;
        double radius = 0;
        bool visible = false;
        // Each point is copied into a managed struct so the native array can be freed before
        // returning.
        UnsafeNativeMethods.CRhEdgeFilleter_ReadiusPointAt(pRadiusPoints, i, ref param, ref radius, ref visible);
        radii[i] = new EdgeFilletRadiusPoint { Parameter = param, Radius = radius, Visible = visible };
      }

      UnsafeNativeMethods.CRhEdgeFilleter_DeleteRadiusPointArray(pRadiusPoints);

      // Native rail and blend types come back as ints and are cast to the enums; zero stays
      // whatever the enum maps to zero.
      railType = (UnsafeNativeMethods.EdgeFilletRailTypeConsts)rail_type;
      blendType = (UnsafeNativeMethods.EdgeFilletBlendTypeConsts)blend_type;
      return rc;
    }


    /// <summary>
    /// Reports whether the vertex at the edge start has a setback; the distance stays 0 when it has
    /// none.
    /// </summary>
    public bool EdgeStartIsSetback(int edgeId, out double startSetbackDistance)
    {
      startSetbackDistance = 0;
      return UnsafeNativeMethods.CRhEdgeFilleter_EdgeStartIsSetback(ConstPointer(), edgeId, ref startSetbackDistance);
    }

    /// <summary>
    /// Same as EdgeStartIsSetback, for the vertex at the edge end.
    /// </summary>
    public bool EdgeEndIsSetback(int edgeId, out double endSetbackDistance)
    {
      endSetbackDistance = 0;
      return UnsafeNativeMethods.CRhEdgeFilleter_EdgeEndIsSetback(ConstPointer(), edgeId, ref endSetbackDistance);
    }

    /// <summary>
    /// Returns the breps the native filleter produced, typically read after Fillet; the array may
    /// be empty.
    /// </summary>
    public Brep[] GetResults()
    {
      IntPtr const_ptr = ConstPointer();
      using (var breps = new SimpleArrayBrepPointer())
      {
        IntPtr list_ptr = breps.NonConstPointer();
        UnsafeNativeMethods.CRhEdgeFilleter_GetResults(const_ptr, list_ptr);
        // The breps come back as non-const managed objects while the temporary pointer list is
        // disposed.
        return breps.ToNonConstArray();
      }
    }
  }

  /// <summary>
  /// Edge tether that adds a radius; the setter goes through SetProperty so bound controls are
  /// notified of changes.
  /// </summary>
  class EdgeRadiusTether : BrepEdgeTether
  {
    double m_radius;
    public EdgeRadiusTether(BrepEdge edge) : base(edge)
    {
    }
    public double Radius
    {
      get
      {
        return m_radius;
      }
      set
      {
        SetProperty(value, ref m_radius);
      }
    }
  }
  /// <summary>
  /// Face tether with a radius, placed at a base point on the face; changes notify bound controls
  /// the same way as the edge tether.
  /// </summary>
  class FaceRadiusTether : BrepFaceTether
  {
    double m_radius;
    public FaceRadiusTether(BrepFace face, Point3d basePoint) : base(face, basePoint)
    {

    }

    public double Radius
    {
      get
      {
        return m_radius;
      }
      set
      {
        SetProperty(value, ref m_radius);
      }
    }
  }
}
