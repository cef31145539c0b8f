/*
 * Opens a modeless Eto form with a font picker, two buttons and a sample label. The label's font
 * is bound to the picker's value, so any change made through the picker or the buttons restyles
 * the sample text.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Eto.Forms;
using Rhino.UI;
using Rhino.Input.Custom;
using Eto.Drawing;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestFontPicker : Rhino.Commands.Command
  {
    public override string EnglishName { get { return "TestFontPicker"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var label = new Label { Text = "The quick brown fox jumped over the lazy dog" };
      var picker = new FontPicker();
      // This writes to the process console, not the Rhino command line; the null-conditional
      // operators handle a cleared value.
      picker.ValueChanged += (sender, e) =>
        Console.WriteLine($"Font changed to {picker.Value?.FamilyName}, {picker.Value?.Typeface.Name}");
      // Checks that the picker accepts null as its value; if it does not, an exception is thrown
      // before any UI is shown.
      picker.Value = null;
      if (picker.Value != null)
        throw new Exception("Value should be null!");
      label.Bind(c => c.Font, picker, p => p.Value);

      var clear_button = new Button { Text = "Clear Font" };
      // Setting null returns the picker to having no font selected, which the binding passes on to
      // the label.
      clear_button.Click += (sender, e) => picker.Value = null;

      var system_default_button = new Button { Text = "Set to System Font" };
      system_default_button.Click += (sender, e) => picker.Value = SystemFonts.Default();


      var form = new Form
      {
        ClientSize = new Eto.Drawing.Size(200, 200),
        Resizable = true,
        Content = new StackLayout
        {
          Padding = 10,
          Spacing = 5,
          Items =
          {
            "Font Picker",
            picker,
            clear_button,
            system_default_button,
            label                    
          }
        }
      };
      // Show does not block, so the command returns Success while the form stays open.
      form.Show();
      return Result.Success;
    }
  }
}
