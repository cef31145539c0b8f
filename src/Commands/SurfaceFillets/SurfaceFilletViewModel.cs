/*
 * Holds the fillet settings shown by the form and tells listeners when the preview needs work.
 * Each setter stores its value through SetProperty and, only on an actual change, raises
 * OnRecalcNeeded with flags saying whether rails must be refit, the result retrimmed, or the
 * fillet recomputed. Changing the blend degree swaps in the slider values remembered for that
 * degree, with recalc events held back during the swap so listeners get a single update.
 */
using System;

namespace Commands.Commands.SurfaceFillets
{
  /// <summary>
  /// Carries which stages of the preview must be redone; receivers decide how to act on each flag.
  /// </summary>
  public class SurfaceFilletUpdateEventArgs : EventArgs
  {
    public bool RailFitNeeded { get; set; }
    public bool RetrimNeeded { get; set; }
    public bool RecalcNeeded { get; set; }
    public SurfaceFilletUpdateEventArgs(bool railFitNeeded, bool retrimNeeded, bool recalcNeeded)
    {
      RailFitNeeded = railFitNeeded;
      RetrimNeeded = retrimNeeded;
      RecalcNeeded = recalcNeeded;
    }
  }

  public class SurfaceFilletViewModel :Rhino.UI.ViewModel
  {
    private double _tanSlider;
    private double _innerSlider;
    private int _nBlendType;
    private int _nBlendDegree;
    private int _nRailDegree;
    private bool _bTrim;
    private bool _bExtend;
    private bool _bZebra;
    /// <summary>
    /// One slot per degree 3, 4 and 5, at index degree - 3, so switching to another degree and back
    /// restores that degree's slider values.
    /// </summary>
    double[] _savedTanSlider = new double[3];
    double[] _savedInnerSlider = new double[3];
    int _lastDegree = 3;

    /// <summary>
    /// Cleared by BlendDegree while it swaps sliders, so the nested TanSlider and InnerSlider sets
    /// do not each fire an update.
    /// </summary>
    protected bool m_bEnableRecalcNeeded = true;

    public SurfaceFilletViewModel(double innerSlider, double tanSlider, int nBlendType, int nDegree, int nRailDegree, bool bTrim, bool bExtend, bool bZebra)
    {
      _tanSlider = tanSlider;
      _innerSlider = innerSlider;
      _nBlendType = nBlendType;
      _nBlendDegree = nDegree;
      _nRailDegree = nRailDegree;
      _bTrim = bTrim;
      _bExtend = bExtend;
      // ensure that the blendsrf degree switch is good
      if (nBlendType == 1 && nDegree >= 3 && nDegree <= 5)
      {
        // Only the starting degree's slot is seeded; for example, starting at degree 4 with tan
        // 0.5 puts 0.5 in slot 1, and the other slots stay 0.0.
        _lastDegree = nDegree;
        _savedTanSlider[nDegree - 3] = tanSlider;
        _savedInnerSlider[nDegree - 3] = innerSlider;
      }
      _bZebra = bZebra;
    }

    public void Destroy()
    {
      OnDestroyed?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler OnDestroyed;

    
    public event EventHandler<SurfaceFilletUpdateEventArgs> OnRecalcNeeded;

    public event EventHandler<EventArgs> OnRecycleCommandLine;

    /// <summary>
    /// With the defaults, only a recompute is requested; nothing is raised while
    /// m_bEnableRecalcNeeded is false.
    /// </summary>
    public void RaiseUpdateNeeded(bool refitRails = false, bool retrim = false, bool recalc = true)
    {
      if(m_bEnableRecalcNeeded)
        OnRecalcNeeded?.Invoke(this, new SurfaceFilletUpdateEventArgs(refitRails, retrim, recalc));
    }

    public void RaiseRecycleCommandLine()
    {
      OnRecycleCommandLine?.Invoke(this, new EventArgs());
    }
    
    #region Slider values
    public double TanSlider
    {
      get { return _tanSlider; }
      set
      {
        if (!SetProperty(value, ref _tanSlider)) return;
        RaiseUpdateNeeded();
      }
    }

    public double InnerSlider
    {
      get { return _innerSlider; }
      set
      {
        if (!SetProperty(value, ref _innerSlider)) return;
        RaiseUpdateNeeded();
      }
    }

    public int BlendType
    {
      get { return _nBlendType; }
      set
      {
        if (!SetProperty(value, ref _nBlendType)) return;
        RaiseUpdateNeeded();
      }
    }

    public int BlendDegreeIndex
    {
      // Index 0 corresponds to degree 3, matching the dropdown's order.
      get { return BlendDegree - 3; }
      set
      { BlendDegree = value + 3; }
    }
    public int BlendDegree
    {
      get { return _nBlendDegree; }
      set
      {
        m_bEnableRecalcNeeded = false;
        // ensure that the blendsrf degree switch is good
        if (!SetProperty(value, ref _nBlendDegree))
        {
          m_bEnableRecalcNeeded = true;
          return;
        }
        // Keeps the index into the saved arrays valid if _lastDegree does not hold a degree from 3
        // to 5.
        if (_lastDegree < 3 || _lastDegree > 5)
        {
          _lastDegree = 3;
        }
        // Going from 3 to 5 with tan 0.2 stores 0.2 in slot 0 and loads slot 2, which is 0.0
        // unless degree 5 was used before; going back to 3 restores 0.2.
        _savedTanSlider[_lastDegree - 3] = _tanSlider;
        _savedInnerSlider[_lastDegree - 3] = _innerSlider;
        TanSlider = _savedTanSlider[_nBlendDegree - 3];
        InnerSlider = _savedInnerSlider[_nBlendDegree - 3];
        _lastDegree = _nBlendDegree;
        m_bEnableRecalcNeeded = true;
        RaiseUpdateNeeded();
      }
    }

    public int RailDegree
    {
      get { return _nRailDegree; }
      set
      {
        // Values other than 3 and 5, and the current value, are ignored without raising an update.
        if (value == _nRailDegree || (value != 3 && value != 5)) return;
        if (!SetProperty(value, ref _nRailDegree)) return;
        RaiseUpdateNeeded();
      }
    }

    public bool Trim
    {
      get { return _bTrim; }
      set
      {
        if (!SetProperty(value, ref _bTrim)) return;
        // Trim and Extend ask for a retrim as well as the default recompute.
        RaiseUpdateNeeded(false, true);
      }
    }

    public bool Extend
    {
      get { return _bExtend; }
      set
      {
        if (!SetProperty(value, ref _bExtend)) return;
        RaiseUpdateNeeded(false, true);
      }
    }

    /// <summary>
    /// Whether zebra stripe analysis shading should be displayed on fillets.
    /// </summary>
    public bool ZebraMode
    {
      get => _bZebra;
      set
      {
        if (!SetProperty(value, ref _bZebra)) return;
        // Sends an update with every flag false, so listeners can redraw without recomputing.
        RaiseUpdateNeeded(refitRails:false, retrim:false, recalc:false);
      }
    }
    #endregion
  }
}
