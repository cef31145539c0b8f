/*
 * Builds a Rhino analysis panel for edge continuity whose Eto controls are bound to a view model
 * that mirrors native display settings. A user edit flows from a control through its binding into
 * a view model setter, which stores the value, forwards it to the native setter and redraws every
 * document. The view model is one static instance, so every panel shares its state, and its native
 * reads happen once, when that instance is created. Scale and ScaleName are proxies chosen by the
 * current continuity mode, so changing the mode re-raises both and the shared scale field and
 * label follow.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;
using Rhino.UI.Controls;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using static Rhino.Display.VisualAnalysisMode;

namespace Commands.UI.EdgeContinuity
{
  // Make sure this class remains public
  [Guid("F7CDA9C5-A66C-4AE6-87B5-89C24254E3B3")]
  public class EdgeContinuityPanel : AnalysisDisplayPanel, IHelp
  {
    /// <summary>
    /// Sets DataContext before anything else so that the BindDataContext bindings below resolve
    /// against the shared view model. Other controls bind to the view model directly with Bind
    /// instead, which gives the same target.
    /// </summary>
    public EdgeContinuityPanel()
      : base(Rhino.Display.VisualAnalysisMode.RhinoEdgeContinuityAlalysisModeId)
    {
      DataContext = vm;
      var assembly = typeof(EdgeContinuityPanel).Assembly;
      // Replaces the English scale names with localized ones on the shared view model before the
      // scale label is bound below. The label therefore reads localized text from its first
      // binding.
      vm.SetScaleNames(Localization.LocalizeString("Distance scale", assembly, 2039),
                       Localization.LocalizeString("Tangency scale", assembly, 2040),
                       Localization.LocalizeString("Curvature scale", assembly, 2041));

      // SelectedIndex is passed straight to Continuity, which casts it to EdgeContinuityMode. The
      // order of these three items therefore decides which mode each entry selects. An index of -1
      // (no selection) is dropped by the Continuity range check.
      var continuity_dd = new DropDown();
      continuity_dd.Items.Add(new Eto.Forms.ListItem { Text = Localization.LocalizeString("Distance", assembly, 2043) });
      continuity_dd.Items.Add(new Eto.Forms.ListItem { Text = Localization.LocalizeString("Tangency", assembly, 2044) });
      continuity_dd.Items.Add(new Eto.Forms.ListItem { Text = Localization.LocalizeString("Curvature", assembly, 2045) });
      continuity_dd.BindDataContext(c => c.SelectedIndex, (EdgeContinuityViewmodel m) => m.Continuity);

      // Density accepts whole numbers of at least 2; zero decimal places keeps the value integral
      // before it reaches the int property.
      var density_nud = new NumericUpDownWithUnitParsing(true)
      {
        MinValue = 2,
        MaximumDecimalPlaces = 0
      };
      density_nud.Bind(c => c.Value, vm, m => m.Density);

      var scale_label = new Label { Text = Localization.LocalizeString("Scale", assembly, 2047) };
      // Both the text and the tooltip follow ScaleName, so switching continuity from Distance to
      // Tangency relabels this row as the tangency scale.
      scale_label.Bind(c => c.Text, vm, m => m.ScaleName);
      scale_label.Bind(c => c.ToolTip, vm, m => m.ScaleName);

      // This single field edits whichever of the three scales the current mode selects, through
      // the Scale proxy.
      var scale_nud = new NumericUpDownWithUnitParsing(true)
      {
        MinValue = 0,
        MaximumDecimalPlaces = 1,
        Increment = 1
      };
      scale_nud.Bind(c => c.Value, vm, m => m.Scale);


      // The tolerance fields have no stepper and accept non-negative values with up to three
      // decimals.
      var crv_tol_nud = new NumericUpDownWithUnitParsing(true)
      {
        ShowStepper = false,
        MinValue = 0,
        MaximumDecimalPlaces = 3,
      };
      crv_tol_nud.Bind(c => c.Value, vm, m => m.CurvatureTolerance);

      var tan_tol_nud = new NumericUpDownWithUnitParsing(true)
      {
        ShowStepper = false,
        MinValue = 0,
        MaximumDecimalPlaces = 3,
      };
      tan_tol_nud.Bind(c => c.Value, vm, m => m.TangentTolerance);

      var dist_tol_nud = new NumericUpDownWithUnitParsing(true)
      {
        ShowStepper = false,
        MinValue = 0,
        MaximumDecimalPlaces = 3,
      };
      dist_tol_nud.Bind(c => c.Value, vm, m => m.DistanceTolerance);

      var good_cp = new ColorPicker();
      good_cp.BindDataContext(c => c.Value, (EdgeContinuityViewmodel m) => m.GoodColor);
      var bad_cp = new ColorPicker();
      bad_cp.BindDataContext(c => c.Value, (EdgeContinuityViewmodel m) => m.BadColor);
      var max_cp = new ColorPicker();
      max_cp.BindDataContext(c => c.Value, (EdgeContinuityViewmodel m) => m.MaxColor);

      var show_dist_cb = new CheckBox();
      show_dist_cb.CheckedBinding.BindDataContext((EdgeContinuityViewmodel m) => m.ShowDistance);
      var show_tan_cb = new CheckBox();
      show_tan_cb.CheckedBinding.BindDataContext((EdgeContinuityViewmodel m) => m.ShowTangency);
      var show_crv_cb = new CheckBox();
      show_crv_cb.CheckedBinding.BindDataContext((EdgeContinuityViewmodel m) => m.ShowCurvature);

      var add_button = new Button { Text = Localization.LocalizeString("Add edge pair", assembly, 2061) };
      // The shared base handler adds edge pairs when passed true and removes them when passed
      // false.
      add_button.Click += (s, e) => OnAddRemoveObjects(true);
      var remove_button = new Button { Text = Localization.LocalizeString("Remove edge pair", assembly, 2062) };
      remove_button.Click += (s, e) => OnAddRemoveObjects(false);
      var remove_all_button = new Button { Text = Localization.LocalizeString("Remove all edge pairs", assembly, 2063) };
      remove_all_button.Click += OnRemoveAllEdgePairs;

      var help_button = new Button { Text = Localization.LocalizeString("Help", 2361) };
      // On macOS the button takes the platform help-button style; elsewhere it keeps its text.
      if (Rhino.Runtime.HostUtils.RunningOnOSX)
        help_button.Style = "mac-help";
      help_button.Click += new EventHandler<EventArgs>((object sender, EventArgs e) => {
        RhinoHelp.Show(HelpUrl);
      });

      var options_list = new OptionsList { Padding = 0 };
      options_list.AddSection(Localization.LocalizeString("Options", 2362));
      options_list.AddSectionItem(Localization.LocalizeString("Continuity", assembly, 2042), continuity_dd);
      options_list.AddSectionItem(Localization.LocalizeString("Density", assembly, 2046), density_nud);
      // Passing the label control rather than a string lets the bound ScaleName text appear as
      // this row's caption.
      options_list.AddSectionItem(scale_label, true, scale_nud, true);
      options_list.AddSectionItem(Localization.LocalizeString("Curvature tolerance", assembly, 2051), crv_tol_nud);
      options_list.AddSectionItem(Localization.LocalizeString("Tangent tolerance", assembly, 2052), tan_tol_nud);
      options_list.AddSectionItem(Localization.LocalizeString("Distance tolerance", assembly, 2053), dist_tol_nud);
      options_list.AddSectionItem(Localization.LocalizeString("Good color", assembly, 2054), good_cp);
      options_list.AddSectionItem(Localization.LocalizeString("Bad color", assembly, 2055), bad_cp);
      options_list.AddSectionItem(Localization.LocalizeString("Max color", assembly, 2056), max_cp);

      options_list.AddSection(Localization.LocalizeString("Labels", assembly, 2057));
      options_list.AddSectionItem(Localization.LocalizeString("Show distance", assembly, 2058), show_dist_cb);
      options_list.AddSectionItem(Localization.LocalizeString("Show tangency", assembly, 2059), show_tan_cb);
      options_list.AddSectionItem(Localization.LocalizeString("Show curvature", assembly, 2060), show_crv_cb);

      var layout = new TableLayout { Padding = RhinoLayout.Padding(RhinoLayout.PaddingType.Dialog), Spacing = new Eto.Drawing.Size(8, 8) };
      layout.Rows.Add(new TableRow(new TableCell(add_button, false)));
      layout.Rows.Add(new TableRow(new TableCell(remove_button, false)));
      layout.Rows.Add(new TableRow(new TableCell(remove_all_button, false)));
      // The null cell takes the spare width, so the help button keeps its natural size at the
      // left.
      layout.Rows.Add(new TableLayout() { Rows = { new TableRow(help_button, null) } });

      // The trailing null row absorbs extra height, so the options and buttons stay at the top of
      // the scroll area.
      Content = new Scrollable()
      {
        Border = BorderType.None,
        Content = new RhinoPropertiesPageTableLayout()
        {
          Spacing = new Eto.Drawing.Size(0,0),
          Rows =
          {
              options_list,
              layout,
              null
          }
        }
      };
    }

    /// <summary>
    /// Clears every edge pair through the view model, which also triggers the redraw.
    /// </summary>
    void OnRemoveAllEdgePairs(object sender, EventArgs e)
    {
      vm.RemoveAllEdgeContinuityPairs();
    }

    /// <summary>
    /// Steps the value by a factor of ten rather than adding an increment: stepping 5 up gives 50,
    /// and stepping it down gives 0.5.
    /// </summary>
    private void ScaleStep(object sender, StepperEventArgs e)
    {
      var nud = sender as NumericUpDownWithUnitParsing;
      var value = e.Direction == StepperDirection.Up ? nud.Value * 10 : nud.Value / 10;
      nud.Value = value;
    }

    /// <summary>
    /// A relative help path handed to RhinoHelp.Show by the help button.
    /// </summary>
    public string HelpUrl
    {
      get { return "commands/edgecontinuity.htm"; }
    }

    /// <summary>
    /// Static, so all panel instances bind to and change the same settings.
    /// </summary>
    private static EdgeContinuityViewmodel vm = new EdgeContinuityViewmodel();
  }

  /// <summary>
  /// Keeps a local copy of each edge continuity setting, seeded from the native side. Each setter
  /// writes through to the native setter only when the value actually changes, then redraws.
  /// </summary>
  class EdgeContinuityViewmodel : ViewModel
  {
    /// <summary>
    /// Each field is read from native state once, when the view model is constructed; the three
    /// colors arrive as ARGB integers.
    /// </summary>
    EdgeContinuityMode m_continuity = UnsafeNativeMethods.CRhEdgeContinuity_Continuity();
    int m_density = UnsafeNativeMethods.CRhEdgeContinuity_Density();
    /// <summary>
    /// English defaults that stay in use until SetScaleNames replaces them.
    /// </summary>
    string m_distance_scale_name = "Distance scale";
    string m_tangency_scale_name = "Tangency scale";
    string m_curvature_scale_name = "Curvature scale";
    double m_distance_scale = UnsafeNativeMethods.CRhEdgeContinuity_DistanceScale();
    double m_tangency_scale = UnsafeNativeMethods.CRhEdgeContinuity_TangencyScale();
    double m_curvature_scale = UnsafeNativeMethods.CRhEdgeContinuity_CurvatureScale();
    double m_crv_tolerance = UnsafeNativeMethods.CRhEdgeContinuity_CurvatureTolerance();
    double m_tan_tolerance = UnsafeNativeMethods.CRhEdgeContinuity_TangentTolerance();
    double m_dist_tolerance = UnsafeNativeMethods.CRhEdgeContinuity_DistanceTolerance();
    Color m_good_color = Color.FromArgb(UnsafeNativeMethods.CRhEdgeContinuity_GoodHairColor());
    Color m_bad_color = Color.FromArgb(UnsafeNativeMethods.CRhEdgeContinuity_BadHairColor());
    Color m_max_color = Color.FromArgb(UnsafeNativeMethods.CRhEdgeContinuity_MaxHairColor());
    bool m_show_distance = UnsafeNativeMethods.CRhEdgeContinuity_ShowDistance();
    bool m_show_tangency = UnsafeNativeMethods.CRhEdgeContinuity_ShowTangency();
    bool m_show_curvature = UnsafeNativeMethods.CRhEdgeContinuity_ShowCurvature();

    /// <summary>
    /// SetProperty returns true only when the value differs, so setting the same density again
    /// skips both the native call and the redraw.
    /// </summary>
    public int Density
    {
      get => m_density;
      set
      {
        if (SetProperty(value, ref m_density))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetDensity(m_density);
          RedrawViews();
        }
      }
    }
    /// <summary>
    /// Exposed as an int so the dropdown's SelectedIndex can bind to it directly.
    /// </summary>
    public int Continuity
    {
      get => (int)m_continuity;
      set
      {
        // Only 0, 1 and 2 are accepted; any other value is ignored without raising a change.
        if (value > 2 || value < 0) return;

        if (SetProperty((EdgeContinuityMode)value, ref m_continuity))
        {
          // The mode decides which scale and name the proxies return, so both are re-raised. For
          // example, going from Distance to Curvature makes the bound field show CurvatureScale
          // and the label show the curvature scale name.
          RaisePropertyChanged(nameof(Scale));
          RaisePropertyChanged(nameof(ScaleName));
          UnsafeNativeMethods.CRhEdgeContinuity_SetContinuity(m_continuity);
          RedrawViews();
        }
      }
    }
    public double Scale
    {
      get
      {
        // Any mode other than Distance or Tangency reads CurvatureScale.
        return m_continuity == EdgeContinuityMode.Distance ? DistanceScale : m_continuity == EdgeContinuityMode.Tangency ? TangencyScale : CurvatureScale;        
      }
      set
      {
        // Routes the value to the scale for the current mode. That setter pushes the value to
        // native code and redraws only if it changed.
        if (m_continuity == EdgeContinuityMode.Distance)
          DistanceScale = value;
        else if (m_continuity == EdgeContinuityMode.Tangency)
          TangencyScale = value;
        else if (m_continuity == EdgeContinuityMode.Curvature)
          CurvatureScale = value;
        else
          return;
        // Runs for every recognized mode, so views redraw even when the chosen scale was
        // unchanged.
        RedrawViews();
      }
    }

    /// <summary>
    /// Uses the same mode-to-scale mapping as the Scale getter, with curvature as the fallback.
    /// </summary>
    public string ScaleName => m_continuity == EdgeContinuityMode.Distance ? m_distance_scale_name : m_continuity == EdgeContinuityMode.Tangency ? m_tangency_scale_name : m_curvature_scale_name;      

    /// <summary>
    /// Raises no change notification, so controls already bound to ScaleName keep their text until
    /// Continuity next re-raises it.
    /// </summary>
    public void SetScaleNames(string dist_scale_name, string tan_scale_name, string crv_scale_name)
    {
      m_distance_scale_name = dist_scale_name;
      m_tangency_scale_name = tan_scale_name;
      m_curvature_scale_name = crv_scale_name;
    }

    /// <summary>
    /// Stores the distance scale and, on a change, pushes it to native code and redraws.
    /// </summary>
    public double DistanceScale
    {
      get => m_distance_scale;
      set
      {
        if (SetProperty(value, ref m_distance_scale))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetDistanceScale(m_distance_scale);
          RedrawViews();
        }
      }
    }

    /// <summary>
    /// Stores the tangency scale and, on a change, pushes it to native code and redraws.
    /// </summary>
    public double TangencyScale
    {
      get => m_tangency_scale;
      set
      {
        if (SetProperty(value, ref m_tangency_scale))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetTangencyScale(m_tangency_scale);
          RedrawViews();
        }
      }
    }

    /// <summary>
    /// Stores the curvature scale and, on a change, pushes it to native code and redraws.
    /// </summary>
    public double CurvatureScale
    {
      get => m_curvature_scale;
      set
      {
        if (SetProperty(value, ref m_curvature_scale))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetCurvatureScale(m_curvature_scale);
          RedrawViews();
        }
      }
    }

    /// <summary>
    /// Changed tolerances are written to native code as they are; the non-negative limit comes only
    /// from the bound field's MinValue.
    /// </summary>
    public double CurvatureTolerance
    {
      get => m_crv_tolerance;
      set
      {
        if (SetProperty(value, ref m_crv_tolerance))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetCurvatureTolerance(m_crv_tolerance);
          RedrawViews();
        }
      }
    }

    public double TangentTolerance
    {
      get => m_tan_tolerance;
      set
      {
        if (SetProperty(value, ref m_tan_tolerance))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetTangentTolerance(m_tan_tolerance);
          RedrawViews();
        }
      }
    }
    public double DistanceTolerance
    {
      get => m_dist_tolerance;
      set
      {
        if (SetProperty(value, ref m_dist_tolerance))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetDistanceTolerance(m_dist_tolerance);
          RedrawViews();
        }
      }
    }
    /// <summary>
    /// Colors are compared locally as Color values and passed to native code as ARGB integers, the
    /// reverse of how the fields were seeded.
    /// </summary>
    public Color GoodColor
    {
      get => m_good_color;
      set
      {
        if (SetProperty(value, ref m_good_color))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetGoodHairColor(m_good_color.ToArgb());
          RedrawViews();
        }
      }
    }
    public Color BadColor
    {
      get => m_bad_color;
      set
      {
        if (SetProperty(value, ref m_bad_color))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetBadHairColor(m_bad_color.ToArgb());
          RedrawViews();
        }
      }
    }
    public Color MaxColor
    {
      get => m_max_color;
      set
      {
        if (SetProperty(value, ref m_max_color))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetMaxHairColor(m_max_color.ToArgb());
          RedrawViews();
        }
      }
    }

    /// <summary>
    /// Toggles the distance labels; a change is pushed to native code and the views are redrawn.
    /// </summary>
    public bool ShowDistance
    {
      get => m_show_distance;
      set
      {
        if(SetProperty(value, ref m_show_distance))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetShowDistance(m_show_distance);
          RedrawViews();
        }
      }
    }
    /// <summary>
    /// Toggles the tangency labels with the same write-through and redraw.
    /// </summary>
    public bool ShowTangency
    {
      get => m_show_tangency;
      set
      {
        if (SetProperty(value, ref m_show_tangency))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetShowTangency(m_show_tangency);
          RedrawViews();
        }
      }
    }

    /// <summary>
    /// Toggles the curvature labels with the same write-through and redraw.
    /// </summary>
    public bool ShowCurvature
    {
      get => m_show_curvature;
      set
      {
        if (SetProperty(value, ref m_show_curvature))
        {
          UnsafeNativeMethods.CRhEdgeContinuity_SetShowCurvature(m_show_curvature);
          RedrawViews();
        }
      }
    }

    /// <summary>
    /// Has no local state to update; it clears the native pairs and then redraws so the removed
    /// pairs disappear.
    /// </summary>
    public void RemoveAllEdgeContinuityPairs()
    {
      UnsafeNativeMethods.CRhEdgeContinuity_RemoveAllEdgeContinuityPairs();
      RedrawViews();
    }

    /// <summary>
    /// Switches the native analysis off and redraws so its display is cleared.
    /// </summary>
    public void ModeOff()
    {
      UnsafeNativeMethods.CRhEdgeContinuity_Off();
      RedrawViews();
    }

    /// <summary>
    /// Redraws every open document, not only the active one.
    /// </summary>
    void RedrawViews()
    {
      AnalysisDisplayPanel.RedrawAllDocuments();
    }
  }
}
