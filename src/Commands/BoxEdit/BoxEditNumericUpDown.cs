using System;
using Rhino;
using Rhino.UI;
using Rhino.UI.Controls;

namespace Commands.Commands.BoxEdit
{
  /// <summary>
  /// What a box edit number box shows of its document: the model unit and the distance display
  /// precision.
  /// </summary>
  internal class BoxEditNumericUpDownViewModel : ViewModel
  {
    readonly BoxEditViewModel _owner;
    public BoxEditNumericUpDownViewModel(BoxEditViewModel owner) { _owner = owner; }
    public RhinoDoc Document => _owner.Document;
    public int DistanceDisplayPrecision => Document?.DistanceDisplayPrecision ?? 3;
    public string UnitSuffix => Document == null ? "" : UnitAbbreviation(Document.ModelUnitSystem);

    static string UnitAbbreviation(UnitSystem units)
    {
      switch (units)
      {
        case UnitSystem.Millimeters: return "mm";
        case UnitSystem.Centimeters: return "cm";
        case UnitSystem.Meters: return "m";
        case UnitSystem.Kilometers: return "km";
        case UnitSystem.Inches: return "in";
        case UnitSystem.Feet: return "ft";
        default: return "";
      }
    }
  }

  /// <summary>A number box for box edit sizes and positions; in distance display mode it shows the model unit.</summary>
  internal class BoxEditNumericUpDown : NumericUpDownWithUnitParsing
  {
    readonly BoxEditNumericUpDownViewModel _viewModel;
    bool _distance;

    public BoxEditNumericUpDown(BoxEditNumericUpDownViewModel viewModel) : base(true)
    {
      _viewModel = viewModel;
      DecimalPlaces = viewModel.DistanceDisplayPrecision;
      MaximumDecimalPlaces = viewModel.DistanceDisplayPrecision;
      Increment = 1.0;
    }

    public bool UseDistanceDisplayMode
    {
      get => _distance;
      set
      {
        _distance = value;
        var suffix = _viewModel.UnitSuffix;
        FormatString = value && suffix.Length > 0 ? "{0:F" + Math.Max(DecimalPlaces, MaximumDecimalPlaces) + "} " + suffix : null;
      }
    }
  }
}
