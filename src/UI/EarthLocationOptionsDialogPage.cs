/*
 * Adds a Location page to the document properties dialog, with the base point's latitude,
 * longitude and elevation. The page control is built once, on first use, and bound to a private
 * view model. OnActivate copies the document's earth anchor point into that model, and OnApply
 * copies the model back. With no document, neither step touches anything, and both still return
 * true.
 */
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;

namespace Commands.UI
{
  /// <summary>
  /// Document properties page with the document's earth location: latitude, longitude and
  /// elevation of its base point, written to the document when the dialog is applied.
  /// </summary>
  class EarthLocationOptionsDialogPage : OptionsDialogPage
  {
    /// <summary>
    /// SetProperty raises change notifications, so the steppers refresh when OnActivate writes new
    /// values.
    /// </summary>
    class EarthLocationViewModel : ViewModel
    {
      double m_latitude, m_longitude, m_elevation;
      public double Latitude { get => m_latitude; set => SetProperty(value, ref m_latitude); }
      public double Longitude { get => m_longitude; set => SetProperty(value, ref m_longitude); }
      public double Elevation { get => m_elevation; set => SetProperty(value, ref m_elevation); }
    }

    readonly RhinoDoc m_doc;
    readonly EarthLocationViewModel m_view_model = new EarthLocationViewModel();
    Control m_control;

    public static void DocumentPropertiesDialogPages(RhinoDoc doc, List<OptionsDialogPage> pages)
    {
      pages.Add(new EarthLocationOptionsDialogPage(doc));
    }

    EarthLocationOptionsDialogPage(RhinoDoc doc) : base(Localization.LocalizeString("Location", 1560))
    {
      m_doc = doc;
    }

    /// <summary>
    /// Creates the control on first access and reuses it after that. The null-coalescing assignment
    /// keeps the bindings on the same m_view_model.
    /// </summary>
    public override object PageControl => m_control ?? (m_control = CreateControl());

    Control CreateControl()
    {
      // Makes a stepper with six decimal places, limited to min..max, whose value binds to the
      // given property of the table's DataContext.
      NumericStepper Stepper(System.Linq.Expressions.Expression<System.Func<EarthLocationViewModel, double>> property, double min, double max)
      {
        var stepper = new NumericStepper { MinValue = min, MaxValue = max, DecimalPlaces = 6 };
        stepper.ValueBinding.BindDataContext(property);
        return stepper;
      }
      // Latitude is limited to -90..90 and longitude to -180..180. Elevation uses the full double
      // range, so it is effectively unbounded.
      return new TableLayout
      {
        DataContext = m_view_model,
        Spacing = new Size(4, 4),
        Rows =
        {
          new TableRow(new Label { Text = Localization.LocalizeString("Latitude", 1561) }, Stepper(m => m.Latitude, -90, 90)),
          new TableRow(new Label { Text = Localization.LocalizeString("Longitude", 1562) }, Stepper(m => m.Longitude, -180, 180)),
          new TableRow(new Label { Text = Localization.LocalizeString("Elevation", 1563) }, Stepper(m => m.Elevation, double.MinValue, double.MaxValue)),
          null
        }
      };
    }

    public override bool OnActivate(bool active)
    {
      // Every activation reloads the values from the document, so values typed but not applied are
      // replaced when the page is shown again.
      if (active && m_doc != null)
      {
        var anchor = m_doc.EarthAnchorPoint;
        m_view_model.Latitude = anchor.EarthBasepointLatitude;
        m_view_model.Longitude = anchor.EarthBasepointLongitude;
        m_view_model.Elevation = anchor.EarthBasepointElevation;
      }
      return true;
    }

    public override bool OnApply()
    {
      if (m_doc == null)
        return true;
      // Reads the current anchor so its other settings are kept, changes only the three base point
      // values, and assigns it back to the document.
      var anchor = m_doc.EarthAnchorPoint;
      anchor.EarthBasepointLatitude = m_view_model.Latitude;
      anchor.EarthBasepointLongitude = m_view_model.Longitude;
      anchor.EarthBasepointElevation = m_view_model.Elevation;
      m_doc.EarthAnchorPoint = anchor;
      return true;
    }
  }
}
