using Rhino.UI;

namespace Commands.Commands.SurfaceFillets
{
  /// <summary>
  /// Adds a radius to the surface blend options, plus a callback that reports whether the fillet
  /// has been computed yet.
  /// </summary>
  class FilletSrfViewModel : SurfaceFilletViewModel
  {
    // delegate called to see if ComputeSurfaceFillet method has previously been called, and intiializes the fillet.
    internal delegate bool FilletInitializedCheckFunction();
    private FilletInitializedCheckFunction _filletInitializedCheckFunction;


    // Summary:
    //   Initializes the new view model pare to defef from Surface Blend commands
    //
    // Parameters:
    //   radius:
    //     Radius value to set
    //
    //   innerSlider:
    //     Inner slider value.
    //
    //   tanSlider:
    //     Tangent slider value.
    //
    //   nBlendType:
    //     Blend type 0 = round, 1 = G1, 2 = G2, 3 = Curvature.
    //
    //   nDegree:
    //     Blend segment degree: 2 to 255 and equal to or greater than
    //     _nRailDegree
    //
    //   nRailDegree:
    //     Rail degree must be 1 through 9.
    //
    //   bTrim:
    //     If true, input surfaces are trimmed to the blend surface.
    //
    //   bExtend:
    //     If true, extend an untrimmed surface instead of creating a blend
    //     surface.
    //
    //   bZebra:
    //     If true, display zebra analysis to check continuity.
    //
    //   filletInitializedCheckFunction:
    //     method that checks if the fillet has been initialized
    public FilletSrfViewModel(double radius, double innerSlider, double tanSlider, int nBlendType, int nDegree, int nRailDegree, bool bTrim, bool bExtend, bool bZebra, FilletInitializedCheckFunction filletInitializedCheckFunction) : base(innerSlider, tanSlider, nBlendType, nDegree, nRailDegree, bTrim, bExtend, bZebra)
    {
      this._radius = radius;
      this._filletInitializedCheckFunction = filletInitializedCheckFunction;
    }

    double _radius;
    public double Radius
    {
      get => _radius;
      set
      {
        // Only a real change raises an update; setting the same radius again does nothing.
        if (!SetProperty(value, ref _radius)) return;
        RaiseUpdateNeeded(true, false, true);
      }
    }

    /// check fillet is initialized
    public bool FilletIsInitialized => _filletInitializedCheckFunction();

  }
}
