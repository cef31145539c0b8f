/*
 * Builds the view capture settings form. Each control is bound through the data context to a
 * ViewCaptureProperties, so the panel reads and writes the model only through those bindings, and
 * they take effect only once that model is the DataContext. Drop-downs map between list positions
 * and dictionary keys. Several controls are enabled or relabelled by read-only model values, and
 * the rows are stacked top to bottom.
 */
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Display;
using Rhino.UI;

namespace Commands.Commands.ViewCaptureCommand
{
  /// <summary>
  /// The view capture settings: the view and its preview, the resolution, size, units and DPI or
  /// scale, what to draw, and the output file name prefix. Bound to ViewCaptureProperties; a compact
  /// panel leaves out the preview.
  /// </summary>
  class ViewCapturePanel : Panel
  {
    public ViewCapturePanel(bool compact)
    {
      var views = new DropDown();
      // The list holds the model's view names, and the selected position is two-way bound to
      // ViewIndex, an index into that same list.
      views.BindDataContext(c => c.DataStore, (ViewCaptureProperties m) => m.ViewsNames.Cast<object>());
      views.SelectedIndexBinding.BindDataContext((ViewCaptureProperties m) => m.ViewIndex);

      var preview = new ImageView { Size = new Size(320, 240) };
      // One-way: the preview only displays the model's bitmap and never writes back.
      preview.BindDataContext(c => c.Image, (ViewCaptureProperties m) => m.ViewBitmap, DualBindingMode.OneWay);

      // Keys and Values of the same dictionary enumerate in matching order, so position i in the
      // drop-down's items and in resolution_keys name the same entry.
      var resolution_keys = ViewCaptureProperties.resolutions.Keys.ToList();
      var resolution = new DropDown { DataStore = ViewCaptureProperties.resolutions.Values.Cast<object>().ToList() };
      // Model to control, a key becomes its position, or -1 (nothing selected) for a key not in
      // the dictionary. Control to model, -1 falls back to Resolutions.Custom. For example,
      // picking the third entry writes resolution_keys[2].
      resolution.SelectedIndexBinding.BindDataContext(Binding.Property((ViewCaptureProperties m) => m.ResolutionSource)
        .Convert(r => resolution_keys.IndexOf(r), i => i < 0 ? Resolutions.Custom : resolution_keys[i]));

      var width = Number(2);
      width.ValueBinding.BindDataContext((ViewCaptureProperties m) => m.Width);
      var height = Number(2);
      height.ValueBinding.BindDataContext((ViewCaptureProperties m) => m.Height);
      // Width and height can be typed only while the model reports a custom resolution; otherwise
      // they just show the values the model holds.
      foreach (var size in new[] { width, height })
        size.BindDataContext(c => c.Enabled, (ViewCaptureProperties m) => m.IsCustomResolution, DualBindingMode.OneWay);

      var lock_ratio = Check(Localization.LocalizeString("Lock aspect ratio", 728), m => m.LockAspectRatio);

      var unit_keys = ViewCaptureProperties.units.Keys.ToList();
      var units = new DropDown { DataStore = ViewCaptureProperties.units.Values.Cast<object>().ToList() };
      // Uses the same index/key mapping as the resolution list, with an unmatched index falling
      // back to SizeUnit.Pixels.
      units.SelectedIndexBinding.BindDataContext(Binding.Property((ViewCaptureProperties m) => m.Unit)
        .Convert(u => unit_keys.IndexOf(u), i => i < 0 ? SizeUnit.Pixels : unit_keys[i]));

      var dpi_label = new Label();
      // The caption comes from the model, so this row's label follows the model rather than being
      // fixed text.
      dpi_label.TextBinding.BindDataContext((ViewCaptureProperties m) => m.DpiScaleLabel, DualBindingMode.OneWay);
      var dpi = Number(2);
      dpi.ValueBinding.BindDataContext((ViewCaptureProperties m) => m.DpiScale);
      var pixels = new Label();
      pixels.TextBinding.BindDataContext((ViewCaptureProperties m) => m.ResolutionInPixels, DualBindingMode.OneWay);

      var transparent = Check(Localization.LocalizeString("Transparent background", 729), m => m.Transparent);
      transparent.BindDataContext(c => c.Enabled, (ViewCaptureProperties m) => m.TransparentEnabled, DualBindingMode.OneWay);

      var passes = Number(0);
      // The stepper holds a double and the model an int, and the cast truncates, so 3.0 becomes 3;
      // with zero decimals the stepper only offers whole numbers.
      passes.ValueBinding.Convert(v => (int)v, p => p).BindDataContext((ViewCaptureProperties m) => m.Passes);
      // Passes can be set only while the model reports the view as ray traced.
      passes.BindDataContext(c => c.Enabled, (ViewCaptureProperties m) => m.IsRaytrace, DualBindingMode.OneWay);

      var filename = new TextBox();
      filename.TextBinding.BindDataContext((ViewCaptureProperties m) => m.Filename);

      var layout = new DynamicLayout { Spacing = new Size(4, 4), Padding = new Padding(8) };
      layout.AddRow(new Label { Text = Localization.LocalizeString("View:", 730) }, views);
      if (!compact)
        layout.AddRow(null, preview);
      layout.AddRow(new Label { Text = Localization.LocalizeString("Resolution:", 731) }, resolution);
      layout.AddRow(new Label { Text = Localization.LocalizeString("Width:", 732) }, width);
      layout.AddRow(new Label { Text = Localization.LocalizeString("Height:", 733) }, height);
      layout.AddRow(null, lock_ratio);
      layout.AddRow(new Label { Text = Localization.LocalizeString("Units:", 734) }, units);
      layout.AddRow(dpi_label, dpi);
      layout.AddRow(null, pixels);
      layout.AddRow(null, Check(Localization.LocalizeString("Grid", 735), m => m.DrawGrid));
      layout.AddRow(null, Check(Localization.LocalizeString("World axes", 736), m => m.DrawAxes));
      layout.AddRow(null, Check(Localization.LocalizeString("CPlane axes", 737), m => m.DrawGridAxes));
      layout.AddRow(null, transparent);
      layout.AddRow(new Label { Text = Localization.LocalizeString("Passes:", 738) }, passes);
      layout.AddRow(new Label { Text = Localization.LocalizeString("File name prefix:", 739) }, filename);
      // A trailing null item takes the spare height so the rows stay packed at the top.
      layout.Add(null);
      Content = layout;
    }

    /// <summary>
    /// Every numeric field is made here, so none of them accepts negative values.
    /// </summary>
    static NumericStepper Number(int decimals) => new NumericStepper { DecimalPlaces = decimals, MinValue = 0 };

    static CheckBox Check(string text, System.Linq.Expressions.Expression<System.Func<ViewCaptureProperties, bool>> property)
    {
      var box = new CheckBox { Text = text };
      // CheckedBinding is a bool?, and an indeterminate null is written to the model as false.
      box.CheckedBinding.Convert(c => c ?? false, v => v).BindDataContext(property);
      return box;
    }
  }
}
