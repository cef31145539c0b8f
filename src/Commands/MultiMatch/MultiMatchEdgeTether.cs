/*
 * Wraps one Brep edge as a tether that carries the continuity to match at that edge, G2 by
 * default. Continuity can be set directly or through ContinuityCommand, and either way the change
 * goes through SetProperty. The command listens for that change to re-solve its preview.
 */
using Rhino.UI.Tether;
using System.Windows.Input;
using Eto.Forms;
using Rhino.Geometry;

namespace Commands.Commands.MultiMatch
{
  class MultiMatchEdgeTether : BrepEdgeTether
  {
    RelayCommand<NurbsMultiMatcher.EdgeContinuityOption> _continuityCommand;
    public ICommand ContinuityCommand => _continuityCommand;
    void Execute(NurbsMultiMatcher.EdgeContinuityOption continuity)
    {
      Continuity = continuity;
    }

    NurbsMultiMatcher.EdgeContinuityOption m_continuity = NurbsMultiMatcher.EdgeContinuityOption.G2;
    public MultiMatchEdgeTether(BrepEdge edge)
        : base(edge)
    {
      _continuityCommand = new RelayCommand<NurbsMultiMatcher.EdgeContinuityOption>(Execute);
    }
    public NurbsMultiMatcher.EdgeContinuityOption Continuity
    {
      get { return m_continuity; }
      set
      {
        SetProperty(value, ref m_continuity, nameof(Continuity));
      }
    }
  }
}
