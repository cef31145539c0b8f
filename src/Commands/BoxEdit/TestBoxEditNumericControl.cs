/*
 * Hidden test command that shows a modal dialog with three numeric controls. The first is the
 * BoxEdit numeric up-down bound to a test view model. The second is a unit-parsing numeric
 * up-down, and the third is an order-of-magnitude control whose changes set the view model's
 * Increment. The view model writes every read and write of Value to the command line.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;
using Command = Rhino.Commands.Command;

namespace Commands.Commands.BoxEdit
{
  [CommandStyle(Style.Hidden)]
  public class TestBoxEditNumericControl : Command
  {
    public static TestBoxEditNumericControl Instance => null;

    public override string EnglishName => "TestBoxEditNumericControl";

    protected override Result RunCommand( RhinoDoc doc, RunMode mode )
    {
      var vm = new TestBoxEditNumericViewModel(doc.RuntimeSerialNumber);
      var panel = new CommandDialog()
      {
        Content = new TestBoxEditNumericPanel(vm),
        ShowHelpButton = false,
      };

      // The dialog's result becomes the command's result.
      return panel.ShowModal(RhinoEtoApp.MainWindow);
    }

    internal class TestBoxEditNumericViewModel : BoxEditViewModel
    {
      internal BoxEditNumericUpDownViewModel NudVm;

      public TestBoxEditNumericViewModel( uint documentSerialNumber ) : base(documentSerialNumber)
      {
        NudVm = new BoxEditNumericUpDownViewModel(this);
      }

      double m_increment;
      public double Increment
      {
        get { return m_increment; }
        set { SetProperty(value, ref m_increment); }
      }

      /// <summary>
      /// Value is backed by a static field starting at 1.0, so it keeps its last value across
      /// dialogs and is shared by every instance.
      /// </summary>
      static double g_value = 1.0;
      public double Value
      {
        get { RhinoApp.WriteLine($"Value.get({g_value})");  return g_value;}
        set { SetProperty(value, ref g_value); RhinoApp.WriteLine($"Value.set({g_value})"); }
      }
    }
    internal class TestBoxEditNumericPanel : Panel
    {
      public TestBoxEditNumericPanel (TestBoxEditNumericViewModel vm)
      {
        DataContext = vm;
        var nud_control = new BoxEditNumericUpDown(vm.NudVm);

        // Both up-down controls bind Increment to the same property that the order-of-magnitude
        // handler sets.
        nud_control.Bind(c => c.Increment, vm, m => m.Increment);
        // Decimal places follow the document's distance display precision.
        nud_control.MaximumDecimalPlaces = vm.Document.DistanceDisplayPrecision;
        nud_control.UseDistanceDisplayMode = true;
        nud_control.Bind(c => c.Value, vm, m => m.Value);

        var numericWithParsing = new NumericUpDownWithUnitParsing(true);
        numericWithParsing.Bind(c => c.Increment, vm, m => m.Increment);
        numericWithParsing.MaximumDecimalPlaces = vm.Document.DistanceDisplayPrecision;
        // This control's Value is set directly rather than bound, so it does not share the view
        // model's Value.
        numericWithParsing.Value = 1.0;

        var order_of_magnitude = new NumericUpDownByOrderOfMagnitude();
        order_of_magnitude.ValueChanged += ( sender, args ) => vm.Increment = order_of_magnitude.Value;
        order_of_magnitude.SetBaseValue(1.0);

        var layout = new TableLayout()
        {
          Rows =
          {
            new TableRow(new TableCell(new Label(){Text = "BoxEdit NumericUpDown"}), nud_control),
            new TableRow(new TableCell(new Label(){Text = "Base class NumericUpDown"}), numericWithParsing),
            new TableRow(new TableCell(new Label(){Text = "Order of Magnitude"}), order_of_magnitude),
          }
        };

        Content = layout;
      }
    }
  }
}
