/*
 * A hidden test command that opens a modal dialog for trying out NumericUpDownWithUnitParsing. A
 * Model view model holds the prefix, alternate text, flags and value. Checkboxes and text boxes
 * bind to it through the dialog's DataContext, and the stepper binds its matching properties to
 * the same instance. Editing any control therefore changes the stepper live. Value changes and the
 * stepper's stepping and text-editing events are echoed to the command line with a running
 * counter.
 */
using System;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI.Controls;
using Rhino.UI.Forms;

namespace Commands.Commands
{
  [System.Runtime.InteropServices.Guid("D7BA9843-0EA0-42BA-B1E4-613E04883BD4")]
  [CommandStyle(Style.Hidden)]
  public class TestTextStepper : Rhino.Commands.Command
  {
    public override string EnglishName => nameof(TestTextStepper);

    /// <summary>
    /// A preset stepper subclass with four decimals and an increment of 10e-5, which equals 0.0001.
    /// </summary>
    class TestNumTB : NumericUpDownWithUnitParsing
    {
      public TestNumTB() : base(true)
      {
        DecimalPlaces = 4;
        MaximumDecimalPlaces = 4;
        Increment = 10e-5;
        ValueUpdateMode = NumericUpDownWithUnitParsingUpdateMode.Immediate;
      }
    }

    /// <summary>
    /// Every setter goes through SetProperty so bound controls receive change notifications. The
    /// two string getters return "" instead of null.
    /// </summary>
    class Model : Rhino.UI.ViewModel
    {
      bool _IsAlternateTextVisible = true;
      public bool IsAlternateTextVisible
      {
        get { return _IsAlternateTextVisible; }
        set { SetProperty(value, ref _IsAlternateTextVisible); }
      }

      bool _HideAlternateTextWhenValueChanges = true;
      public bool HideAlternateTextWhenValueChanges
      {
        get { return _HideAlternateTextWhenValueChanges; }
        set { SetProperty(value, ref _HideAlternateTextWhenValueChanges); }
      }

      bool _WantReturn = true;
      public bool WantReturn
      {
        get { return _WantReturn; }
        set { SetProperty(value, ref _WantReturn); }
      }

      string _Prefix = "Δ  ";
      public string Prefix
      {
        get { return _Prefix ?? ""; }
        set { SetProperty(value, ref _Prefix); }
      }

      string _Alternate = "(alternate)";
      public string Alternate
      {
        get { return _Alternate ?? ""; }
        set { SetProperty(value, ref _Alternate); }
      }

      double _value = 12.0;
      public double Value
      {
        get { return _value; }
        set
        {
          // SetProperty returns true only when the value differs, so re-assigning the same number
          // prints nothing.
          if (SetProperty(value, ref _value))
          {
            RhinoApp.WriteLine($"New value({_value})");
          }
        }
      }
    }

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {

      var dataContext = new Model();
      // Steps by 0.00001 but shows at most 4 decimals, so a single step may not change the
      // displayed text.
      var tbValue = new NumericUpDownWithUnitParsing(true)
      {
        Increment = 1e-5,
        DecimalPlaces = 4,
        MaximumDecimalPlaces = 4,
        ValueUpdateMode = NumericUpDownWithUnitParsingUpdateMode.Immediate
      };
      var tbPrefix = new Eto.Forms.TextBox();
      var tbAlternate = new TextBox();
      var chkShowAlt = new CheckBox { Text = "Show alternate text", ThreeState = false };
      var chkHideAltOnChange = new CheckBox { Text = "Hide alternate text when value changes", ThreeState = false };
      var chkWantReturn = new CheckBox { Text = "Want return", ThreeState = false };

      // BindDataContext binds against whatever DataContext the control inherits, which becomes the
      // Model once the dialog's DataContext is set below.
      chkShowAlt.CheckedBinding.BindDataContext((Model m) => m.IsAlternateTextVisible);
      chkHideAltOnChange.CheckedBinding.BindDataContext((Model m) => m.HideAlternateTextWhenValueChanges);
      chkWantReturn.CheckedBinding.BindDataContext((Model m) => m.WantReturn);

      tbPrefix.TextBinding.BindDataContext((Model m) => m.Prefix);
      tbAlternate.TextBinding.BindDataContext((Model m) => m.Alternate);


      // These bindings name dataContext explicitly, so they do not depend on the inherited
      // context. Only Value goes through the data context.
      tbValue.Bind(c => c.AlternateText, dataContext, m => m.Alternate);
      tbValue.Bind(c => c.Prefix, dataContext, m => m.Prefix);
      tbValue.Bind(c => c.IsAlternateTextVisible, dataContext, m => m.IsAlternateTextVisible);
      tbValue.Bind(c => c.HideAlternateTextWhenValueChanges, dataContext, m => m.HideAlternateTextWhenValueChanges);
      tbValue.Bind(c => c.WantReturn, dataContext, m => m.WantReturn);
      tbValue.BindDataContext(c => c.Value, (Model m) => m.Value);

      // One counter shared by all four handlers, so the printed numbers show the order in which
      // the events fire.
      int writeline = 0;
      tbValue.SteppingStarted += (object sender, NumericUpDownWithUnitParsingEventArgs args) =>
      {
        RhinoApp.WriteLine($"{writeline++}->Stepping started...");
      };
      tbValue.SteppingDone += (object sender, NumericUpDownWithUnitParsingEventArgs args) =>
      {
        RhinoApp.WriteLine($"{writeline++}->Stepping complete!!!!");
      };
      tbValue.TextChangingStarted += (object sender, NumericUpDownWithUnitParsingEventArgs args) =>
      {
        RhinoApp.WriteLine($"{writeline++}->TextChanged started...");
      };
      tbValue.TextChangingDone += (object sender, NumericUpDownWithUnitParsingEventArgs args) =>
      {
        RhinoApp.WriteLine($"{writeline++}->TextChanged complete!!!!");
      };

      var dialog = new CommandDialog();

      // Children inherit this DataContext, which is what makes every BindDataContext call above
      // resolve to the same Model.
      dialog.DataContext = dataContext;
      dialog.Resizable = false;
      dialog.Title = "TextStepper Test";
      dialog.Content = new RhinoDialogTableLayout(false)
      {
        Rows =
        {

          tbPrefix,
          tbAlternate,
          chkHideAltOnChange,
          chkShowAlt,
          chkWantReturn,
          tbValue
        }
      };

      // The dialog's Result becomes the command's result.
      return dialog.ShowModal(Rhino.UI.RhinoEtoApp.MainWindow);
    }
  }
}
