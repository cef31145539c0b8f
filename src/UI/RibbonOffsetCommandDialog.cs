/*
 * Builds the RibbonOffset dialog and ties each control to a property of a RibbonOffsetViewModel
 * made from the document, curve, point and normal passed in. The view model becomes the dialog's
 * DataContext, and every stepper, check box and the drop-down bind through it, so the controls
 * read and write the model directly. Add slash is a plain click handler that calls into the same
 * model. Static helpers build the non-negative numeric steppers and the check boxes, for nullable
 * or plain bool properties.
 */
using Eto.Forms;
using Rhino;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.UI.Forms;
using System;
using System.Linq.Expressions;

namespace Commands.UI
{
  /// <summary>
  /// The RibbonOffset dialog: distance, blend radius, rebuild or refit of the result, the surface
  /// method, what to keep and the preview, bound to a RibbonOffsetViewModel.
  /// </summary>
  class RibbonOffsetCommandDialog : CommandDialog
  {
    public RibbonOffsetCommandDialog(RhinoDoc doc, Curve curve, Point3d point, Vector3d normal)
    {
      Title = Localization.LocalizeString("Ribbon Offset", 1957);
      DataContext = new RibbonOffsetViewModel(doc, curve, point, normal);

      // The drop-down's position is the bound value, so None, Sweep2 and Mixed network stand for
      // RibbonGenerationIndex 0, 1 and 2.
      var method = new DropDown { DataStore = new[] { Localization.LocalizeString("None", 1963), Localization.LocalizeString("Sweep2", 1964), Localization.LocalizeString("Mixed network", 1965) } };
      method.SelectedIndexBinding.BindDataContext((RibbonOffsetViewModel m) => m.RibbonGenerationIndex);
      var add_slash = new Button { Text = Localization.LocalizeString("Add slash", 1966) };
      add_slash.Click += (s, e) => (DataContext as RibbonOffsetViewModel)?.AddSlashClick();

      // The null last row is a spacer that takes the extra height, keeping the rows at the top.
      Content = new TableLayout
      {
        Spacing = new Eto.Drawing.Size(4, 4),
        Rows =
        {
          new TableRow(new Label { Text = Localization.LocalizeString("Offset distance", 1958) }, Number(m => m.OffsetDistance, 3)),
          new TableRow(new Label { Text = Localization.LocalizeString("Blend radius", 1959) }, Number(m => m.BlendRadius, 3)),
          new TableRow(Check(Localization.LocalizeString("Rebuild", 1969), m => m.RebuildCurve), Number(m => m.ControlPointCount, 0)),
          new TableRow(Check(Localization.LocalizeString("Refit", 1970), m => m.RefitCurve), Number(m => m.RefitValue, 4)),
          new TableRow(new Label { Text = Localization.LocalizeString("Surface", 1973) }, method),
          new TableRow(Check(Localization.LocalizeString("Align cross sections", 1992), m => m.SimpleCrossSections), add_slash),
          new TableRow(Check(Localization.LocalizeString("Keep segments", 1993), m => m.ExportSegments)),
          new TableRow(Check(Localization.LocalizeString("Keep cross sections", 1994), m => m.ExportCrossSections)),
          new TableRow(Check(Localization.LocalizeString("Preview", 1997), m => m.ShowPreview)),
          null
        }
      };
    }

    static NumericStepper Number(Expression<Func<RibbonOffsetViewModel, double>> property, int decimals)
    {
      // MinValue 0 keeps every bound value from going negative; decimals sets the digits shown, so
      // 3 shows 1.250 and 0 gives whole counts.
      var stepper = new NumericStepper { DecimalPlaces = decimals, MinValue = 0 };
      stepper.ValueBinding.BindDataContext(property);
      return stepper;
    }

    static CheckBox Check(string text, Expression<Func<RibbonOffsetViewModel, bool?>> property)
    {
      var check = new CheckBox { Text = text };
      check.CheckedBinding.BindDataContext(property);
      return check;
    }

    static CheckBox Check(string text, Expression<Func<RibbonOffsetViewModel, bool>> property)
    {
      var check = new CheckBox { Text = text };
      // The plain bool property is wrapped so the check box's nullable state maps back as v ==
      // true: checked gives true, unchecked or indeterminate gives false.
      check.CheckedBinding.BindDataContext(Binding.Property(property).Convert(v => (bool?)v, v => v == true));
      return check;
    }
  }
}
