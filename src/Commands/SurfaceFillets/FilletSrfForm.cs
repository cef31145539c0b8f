using System;
using Eto.Forms;
using Rhino.UI.Controls;
using Eto.Drawing;
using System.ComponentModel;
using Rhino.UI;


namespace Commands.Commands.SurfaceFillets
{
  class FilletSrfForm : SurfaceFilletForm
  {
    Rhino.UI.Controls.Slider _sldRadius;

    ButtonSegmentedItem m_one_btn;
    ButtonSegmentedItem m_two_btn;
    ButtonSegmentedItem m_three_btn;
    ButtonSegmentedItem m_four_btn;
    SegmentedButton m_buttons;
    /// <summary>
    /// Last range computed by the range buttons; OnRadiusChanged compares the slider's bounds with
    /// it to tell whether the range needs rebuilding.
    /// </summary>
    double _min, _max; // check for change in range

    Label _errorLabel;

    public virtual void EnableError(bool enable)
    {
      if (_errorLabel != null)
      {
        _errorLabel.Visible = enable;
      }
    }

    // enabling controls in the case the fillet produced an error for ComputeSurfaceFillet. We just want radio button selection, in case the result will
    // get better with another option.
    public override void EnableControls()
    {
      // Before the fillet exists, only the radius stays usable and the error label is shown, so
      // another radius can be tried.
      if (!ViewModel.FilletIsInitialized)
      {
        EnableError(true);
        // disable next controls
        _radioBlendType.Enabled = false;
        _sldTanSlider.Enabled = false;
        _sldInnerSlider.Enabled = false;
        _blendDegreeDropdown.Enabled = false;
      }
      else
      {
        _radioBlendType.Enabled = true;
        _sldTanSlider.Enabled = true;
        _sldInnerSlider.Enabled = true;
        _blendDegreeDropdown.Enabled = true;

        EnableError(false);
        base.EnableControls();
      }

    }

    /////////////////////////////////////////////
    //// THE LAYOUT
    /////////////////////////////////////////////


    //The form constructor.
    public FilletSrfForm(FilletSrfViewModel viewModel) : base(viewModel)
    {
      Title = Localization.LocalizeString("FilletSrf", 2271);
    }

    public new FilletSrfViewModel ViewModel => _viewModel as FilletSrfViewModel;

    //add components
    protected override void AddComponents()
    {
      // The decimal count is fixed from the starting radius and not recomputed as the radius
      // changes.
      int decimals = CalcDecimals(ViewModel.Radius);

      // a label to display the error message
      _errorLabel = new Label
      {
        Text = $"({Localization.LocalizeString("Failed at the current radius.", 2518)})",
        Wrap = WrapMode.Word,
        TextAlignment = TextAlignment.Left,
        Visible = false
      };

      Label r_label = new Label
      {
        Text = Localization.LocalizeString("Radius:", 2272),
        TextAlignment = TextAlignment.Left
      };

      StackLayout label_error_stack = new StackLayout
      {
        Orientation = Orientation.Horizontal,
        Spacing = 5,
        Items =
        {
          null,
          _errorLabel

        }
      };

      // view for the radius, overall layout stacking up label and error
      var r_view = new TableLayout
      {
        Spacing = new Size(5, 5),
        Rows =
        {
          new TableRow
          {
            Cells =
            {
              r_label,
              label_error_stack
            }
          },
          null
        }
      };

      // buttons for setting slider range increment
      m_one_btn = new ButtonSegmentedItem() { Text = "0.1" };
      m_two_btn = new ButtonSegmentedItem() { Text = "1.0" };
      m_three_btn = new ButtonSegmentedItem() { Text = "10" };
      m_four_btn = new ButtonSegmentedItem() { Text = "100" };
      m_buttons = new SegmentedButton
      {
        SelectionMode = SegmentedSelectionMode.Single,
        Items = { m_one_btn, m_two_btn, m_three_btn, m_four_btn }
      };

      // control for setting the value
      _sldRadius = new Rhino.UI.Controls.Slider(this, false)
      {
        DrawNumberUnderPoint = true,
        DrawBarColor = false,
        NewUIStyle = true,
        Decimals = decimals,
        MultipleValues = false,
        AllowValuesToCrossMaxRangeWhenManuallyEntered = true,
        AllowValuesToCrossMinRangeWhenManuallyEntered = true,
        Increment = 1,
        DisplayRange = true
      };

      // rows inside radius view
      var slider_col = new TableLayout
      {
        Spacing = new Size(0, 2),
        Rows =
        {
          new TableRow
          {
            Cells =
            {
              r_view
            }
          },
        }
      };

      // increment variables
      Label setRange_label = new Label
      {
        Text = Localization.LocalizeString("Range", 2482),
        TextAlignment = TextAlignment.Center
      };

      // rows 
      var range_cell = new TableLayout
      {
        Spacing = new Size(0, 2),
        Padding = new Padding(0, 4, 0, 0),
        Rows =
        {
          new TableRow
          {
            Cells = {
              new TableCell(null, true),
              new TableCell(m_buttons, false),
              new TableCell(null, true), }
          }
        }
      };

      // layout holding the increment buttons
      var increment_cell = new TableLayout
      {
        Spacing = new Size(0, 4),
        Padding = new Padding(0, 4, 0, 0),
        Rows =
        {
          new TableRow
          {
            Cells =
            {
              range_cell
            }
          },
          new TableRow
          {
            Cells =
            {
              setRange_label
            }
          }
        }
      };

      // adding all together, much be within the main layout so it is organized
      var controls_rows = new TableLayout
      {
        Spacing = new Size(0, 2),
        Rows =
        {
          new TableRow
          {
            Cells =
            {
              slider_col
            }
          },
          new TableRow
          {
            Cells =
            {
              _sldRadius
            }
          },
          new TableRow
          {
            Cells =
            {
              increment_cell
            }
          }
        }
      };

      // set the initial range of the radius slider
      _sldRadius.SetMinMax(0, ViewModel.Radius * 2);

      // Binds the slider value to Radius; the next line binds the same pair again through a typed
      // expression.
      _sldRadius.BindDataContext<double>("Value1", "Radius", DualBindingMode.TwoWay, 1, 1);
      _sldRadius.BindDataContext(c => c.Value1, (FilletSrfViewModel m) => m.Radius, DualBindingMode.TwoWay);

      // manually set initial value of bindable data
      _sldRadius.Value1 = ViewModel.Radius;

      // insert the layout into the main layout
      _stackLayout.AddRange(new StackLayoutItem[]
      {
        controls_rows,
        new LabelSeparator()
      });

      // base Form's method
      base.AddComponents();

      //register controls
      RegisterControls();

      //set initial state
      m_three_btn.Selected = true;
      // Runs after the events are registered and the 10 button is selected, so the first range is
      // the value plus or minus 5.
      HandleRange();
    }


    /////////////////////////////////////////////
    //// EVENTS
    /////////////////////////////////////////////

    private bool controls_registered = false;

    /// <summary>
    /// The flag guards against adding the handlers twice, which would run each range handler twice
    /// per click.
    /// </summary>
    private void RegisterControls()
    {
      if (!controls_registered)
      {
        m_one_btn.Click += OnOneClick;
        m_two_btn.Click += OnTwoClick;
        m_three_btn.Click += OnThreeClick;
        m_four_btn.Click += OnFourClick;

        _sldRadius.PropertyChanged += OnRadiusChanged;
        controls_registered = true;
      }
    }


    private void UnRegisterControls()
    {
      if (controls_registered)
      {
        m_one_btn.Click -= OnOneClick;
        m_two_btn.Click -= OnTwoClick;
        m_three_btn.Click -= OnThreeClick;
        m_four_btn.Click -= OnFourClick;

        _sldRadius.PropertyChanged -= OnRadiusChanged;
        controls_registered = false;
      }
    }

    // handles the range re-setting of the sliders
    void HandleRange()
    {
      if (m_one_btn.Selected)
        HandleOneClick();
      if (m_two_btn.Selected)
        HandleTwoClick();
      if (m_three_btn.Selected)
        HandleThreeClick();
      if (m_four_btn.Selected)
        HandleFourClick();
    }

    // ------------------ ON CLICK -----------------------

    void OnOneClick(object sender, EventArgs e)
    {
      HandleOneClick();
    }


    /// <summary>
    /// Handlers are removed while the range is reset so the slider's own change events cannot call
    /// HandleRange again. Range is value ±0.05; with value 0.02 the low end is clamped to 0 and the
    /// high end becomes 0.04, so the width is 2 × value.
    /// </summary>
    void HandleOneClick()
    {
      UnRegisterControls();

      _min = (double)_sldRadius.Value1 - 0.05;
      _max = (double)_sldRadius.Value1 + 0.05;

      // setting values
      double val = (double)_sldRadius.Value1;

      // A negative value is set to 0, and val takes the half-width so the clamped range becomes 0
      // to 0.1.
      if (val < 0)
      {
        _sldRadius.Value1 = 0;
        val = 0.05;
      }

      if (_min < 0)
      {
        _min = 0;
        _max = 2 * val;
      }

      _sldRadius.Increment = 3;
      _sldRadius.ResetMinMax(_min, _max, (double)_sldRadius.Value1);

      RegisterControls();
    }



    void OnTwoClick(object sender, EventArgs e)
    {
      HandleTwoClick();
    }


    /// <summary>
    /// Same as the 0.1 case with half-width 0.5; for example, value 3 gives a range of 2.5 to 3.5.
    /// </summary>
    void HandleTwoClick()
    {
      UnRegisterControls();

      _min = (double)_sldRadius.Value1 - 0.5;
      _max = (double)_sldRadius.Value1 + 0.5;

      // setting values
      double val = (double)_sldRadius.Value1;

      if (val < 0)
      {
        _sldRadius.Value1 = 0;
        val = 0.5;
      }

      if (_min < 0)
      {
        _min = 0;
        _max = 2 * val;
      }

      _sldRadius.Increment = 2;
      _sldRadius.ResetMinMax(_min, _max, (double)_sldRadius.Value1);

      RegisterControls();
    }

    void OnThreeClick(object sender, EventArgs e)
    {
      HandleThreeClick();
    }

    /// <summary>
    /// Half-width 5; for example, value 2 gives min -3, clamped to 0, and max 4.
    /// </summary>
    void HandleThreeClick()
    {
      UnRegisterControls();

      _min = (double)_sldRadius.Value1 - 5;
      _max = (double)_sldRadius.Value1 + 5;

      // setting values
      double val = (double)_sldRadius.Value1;

      if (val < 0)
      {
        _sldRadius.Value1 = 0;
        val = 5;
      }

      if (_min < 0)
      {
        _min = 0;
        _max = 2 * val;
      }

      _sldRadius.Increment = 1;
      _sldRadius.ResetMinMax(_min, _max, (double)_sldRadius.Value1);

      RegisterControls();
    }



    void OnFourClick(object sender, EventArgs e)
    {
      HandleFourClick();
    }
    /// <summary>
    /// Half-width 50; for example, value 120 gives 70 to 170.
    /// </summary>
    void HandleFourClick()
    {
      UnRegisterControls();

      _min = (double)_sldRadius.Value1 - 50;
      _max = (double)_sldRadius.Value1 + 50;

      // setting values
      double val = (double)_sldRadius.Value1;

      if (val < 0)
      {
        _sldRadius.Value1 = 0;
        val = 50;
      }

      if (_min < 0)
      {
        _min = 0;
        _max = 2 * val;
      }

      _sldRadius.Increment = 1;
      _sldRadius.ResetMinMax(_min, _max, (double)_sldRadius.Value1);

      RegisterControls();

    }


    void OnRadiusChanged(object sender, PropertyChangedEventArgs e)
    {
      // After typed input ends, the range is rebuilt only if the slider's bounds no longer match
      // the last computed ones.
      if (e.PropertyName.Equals("OnEndChanged")) // changed through typing
      {
        // recycle the input commmand line if any
        ViewModel?.RaiseRecycleCommandLine();


        // handle range
        if ((_sldRadius.Min != _min) || (_sldRadius.Max != _max)) // if (slider.Min, slider.Max) out of (_min, _max)
        {
          HandleRange();
        }

      }
      else if (e.PropertyName.Equals("Value1")) // change in radius pre-preview
      {
        // handle min/max ranges if entered a value out of current ranges
        if (((double)_sldRadius.Value1 > _sldRadius.Max) || ((double)_sldRadius.Value1 < _sldRadius.Min))
        // if (value1 out of (slider.Min, slider.Max)) 
        {
          HandleRange();
        }
      }
    }

    // int CalcDecimals(double radius)
    //
    // assigns decimal amount per radius size

    protected int CalcDecimals(double radius)
    {
      int decimals = 2;
      if (radius > 0)
      {
        // Math.Floor(a) gives you the integral part (like the 10 in 10.5)
        // Math.Log10(r) gives you a value that corresponds to how many 
        // digits is needed to represent / the integer part of the radius
        // by using floor and + 1, + 2 I add decimals to that number
        decimals = 4 - ((int)System.Math.Floor(System.Math.Log10(radius)) + 1);
        if (decimals < 0) { decimals = 0; }
        if (decimals > 4) { decimals = 4; }
      }
      return decimals;
    }
  }// END FilletSrfForm
}//END namespace SurfaceFillets
