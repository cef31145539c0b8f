/*
 * Holds BrepEdgeTether entries for chosen edges. Toggle adds an entry for an edge it does not find
 * and removes one it does. Radius is a separate value that raises change notification through
 * SetProperty.
 */
using Rhino.Geometry;
using Rhino.UI.Tether;

namespace Commands.Commands.FilletEdge
{
  class MultiEdgeRadiusTether : MultiTether
  {

    double m_radius;

    int FindTether(BrepEdge edge)
    {
      for (int i = 0; i < Tethers.Count; i++)
      {
        // Tethers of any other type are skipped, so they are never matched or removed by Toggle.
        if (Tethers[i] is BrepEdgeTether)
        {
          BrepEdgeTether bet = (BrepEdgeTether)Tethers[i];
          // Edges match when they share the same Brep object and have equal component index and
          // type. The first match's position is returned, or -1 if none.
          if (bet.Edge.Brep == edge.Brep)
            if (bet.Edge.ComponentIndex().Index == edge.ComponentIndex().Index)
              if (bet.Edge.ComponentIndex().ComponentIndexType == edge.ComponentIndex().ComponentIndexType)
                return i;
        }
      }
      return -1;
    }

    public bool Contains(BrepEdge edge)
    {
      if (FindTether(edge) > -1)
        return true;
      else
        return false;
    }

    public void Toggle(BrepEdge edge)
    {
      int select = FindTether(edge);
      if (select > -1)
      {
        // Found it, remove it
        Tethers.RemoveAt(select);
      }
      else
      {
        // Not found, Add it
        BrepEdgeTether bet = new BrepEdgeTether(edge);
        // New tethers get a vector scale of 0.1 before being added to the list.
        bet.TetherVectorScale = 0.1;
        Tethers.Add(bet);
      }
    }

    public double Radius
    {
      get { return m_radius; }
      set
      {
          SetProperty(value, ref m_radius, nameof(Radius));
      }
    }
  }

}
