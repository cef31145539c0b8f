/*
 * Builds the Rhino side panel for the point deviation tool and keeps it in step with a
 * per-document PointDeviationViewModel, which it uses as its Eto DataContext. The constructor lays
 * out colour swatches, distance and display edits, checkboxes, a statistics block and a Start/End
 * button. Edit events go through UpdateViewModel, which always pushes distance values and
 * recolours them, but pushes hair scale and proximity angle only when auto-update is checked or
 * Apply is pressed. The Start/End button and the panel lifecycle callbacks call SetMode, which
 * switches the button caption, enables or disables the bound controls and resets the view model
 * when returning to Start.
 */
#pragma warning disable 86
using System;
using Eto.Forms;
using Eto.Drawing;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;
using Rhino.UI.Internal.TabPanels.Controls;
using Rhino.UI.Controls;
#pragma warning restore 86

namespace Commands.Commands.PointDeviationCommand
{
  /// <summary>
  /// PanelId is read from this attribute, so changing the GUID gives the panel a new identity.
  /// </summary>
  [System.Runtime.InteropServices.Guid("717D8D14-8A49-4720-A71C-986BA8224671")]
  public class PointDeviationPanel : Eto.Forms.Panel, Rhino.UI.IPanel, Rhino.UI.IHelp
  {
    /// <summary>
    /// Set to true at the top of every OnPushButton call and otherwise only initialised to false in
    /// the constructor.
    /// </summary>
    private bool m_button_pushed;
    private readonly Eto.Forms.Button m_button;
    /// <summary>
    /// Every nested layout and LayoutSpacing use this compact spacing, so one change here respawns
    /// them all.
    /// </summary>
    private RhinoLayout.SpacingType SpacingType { get { return RhinoLayout.SpacingType.Compact; } }
    private Eto.Drawing.Size LayoutSpacing => RhinoLayout.Spacing(SpacingType);
    /// <summary>
    /// The three distance edits are checked against each other in SetEditColors; the last two edits
    /// are read only by PrivateUpdateViewModel.
    /// </summary>
    private NumericUpDownWithUnitParsing IgnoreDistanceEdit;
    private NumericUpDownWithUnitParsing BadDistanceEdit;
    private NumericUpDownWithUnitParsing GoodDistanceEdit;
    private NumericUpDownWithUnitParsing ProximityAngleEdit;
    private NumericUpDownWithUnitParsing HairScaleEdit;
    private Eto.Forms.Button m_apply_button;
    private Eto.Forms.Button m_copy_button;
    private Eto.Forms.CheckBox m_auto_update;
    /// <summary>
    /// True while the main button reads Start; OnPushButton reads it to choose between starting the
    /// command and ending it.
    /// </summary>
    private bool m_start_button = true;

    public static Guid PanelId => typeof(PointDeviationPanel).GUID;
    /// <summary>
    /// Returns the panel instance Rhino keeps for the document with this runtime serial number.
    /// </summary>
    public static PointDeviationPanel FromDocument(uint documentSerialNumber) =>
      Rhino.UI.Panels.GetPanel<PointDeviationPanel>(documentSerialNumber);
    
    public PointDeviationPanel(uint documentRuntimeSerialNumber)
    {
      // The view model lives in the document's RuntimeData, so reopening the panel for the same
      // document reuses the existing one and only the first request builds it through the factory
      // lambda.
      var document = RhinoDoc.FromRuntimeSerialNumber(documentRuntimeSerialNumber);
      var viewModel = document?.RuntimeData.GetValue(typeof(PointDeviationViewModel), rhinoDoc => { return new PointDeviationViewModel(rhinoDoc.RuntimeSerialNumber); }) as PointDeviationViewModel;
      DataContext = viewModel;

      m_button_pushed = false;

      var colorDrawables = new Eto.Forms.TableLayout()
      {
        Width = 80,
        Padding = new Padding(0, 6, 0, 0)
      };
      // The five swatch rows run from far to near: the first two draw a top line, the middle one
      // draws none, and the last two draw a bottom line.
      colorDrawables.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(NewColorDrawable(nameof(PointDeviationViewModel.IgnoreColor), true, false), true)
      ));
      colorDrawables.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(NewColorDrawable(nameof(PointDeviationViewModel.BadColor), true, false), true)
      ));
      colorDrawables.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(NewColorDrawable(nameof(PointDeviationViewModel.MiddleColor), false, false), true)
      ));
      colorDrawables.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(NewColorDrawable(nameof(PointDeviationViewModel.GoodColor), false, true), true)
      ));
      colorDrawables.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(NewColorDrawable(nameof(PointDeviationViewModel.OnSurfaceColor), false, true), true)
      ));

      IgnoreDistanceEdit = PointDeviationNumericEditWithUnitParsing(nameof(PointDeviationViewModel.IgnoreDistance));
      IgnoreDistanceEdit.Value = viewModel.IgnoreDistance;

      BadDistanceEdit = PointDeviationNumericEditWithUnitParsing(nameof(PointDeviationViewModel.BadDistance));
      BadDistanceEdit.Value = viewModel.BadDistance;

      var distanceEdits = new Eto.Forms.TableLayout()
      {
        Padding = new Padding(0, 0, 0, 0),
        Spacing = new Size(LayoutSpacing.Width, 15)
      };
      distanceEdits.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(new Label { Text = Rhino.UI.Localization.LocalizeString("Ignore: ", 265), VerticalAlignment = VerticalAlignment.Stretch, TextAlignment = Eto.Forms.TextAlignment.Right }),
        IgnoreDistanceEdit
      ));
      distanceEdits.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(new Label { Text = Rhino.UI.Localization.LocalizeString("Bad point: ", 266), VerticalAlignment = VerticalAlignment.Stretch, TextAlignment = Eto.Forms.TextAlignment.Right }),
        BadDistanceEdit
      ));
      // An empty 60-wide panel that pads the distance column below the bad-point edit.
      distanceEdits.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(new Eto.Forms.Panel { Width = 60 })
      ));

      GoodDistanceEdit = PointDeviationNumericEditWithUnitParsing(nameof(PointDeviationViewModel.GoodDistance));
      GoodDistanceEdit.Value = viewModel.GoodDistance;

      var groupEdits = new Eto.Forms.TableLayout()
      {
        Padding = new Padding(0, 20, 0, 0),
        Spacing = new Size(LayoutSpacing.Width, 8)
      };
      groupEdits.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(new Label { Text = Rhino.UI.Localization.LocalizeString("Good point: ", 267), VerticalAlignment = VerticalAlignment.Top, TextAlignment = Eto.Forms.TextAlignment.Right }),
        GoodDistanceEdit
      ));
      // The on-surface threshold is fixed at zero, so it shows as a plain label instead of an
      // edit.
      groupEdits.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(new Label { Text = Rhino.UI.Localization.LocalizeString("On Surface:  ", 268), VerticalAlignment = VerticalAlignment.Top, TextAlignment = Eto.Forms.TextAlignment.Right }),
        new Eto.Forms.TableCell(new Label { Text = "0" })
      ));

      var editColumns = new Eto.Forms.TableLayout();
      editColumns.Rows.Add(new Eto.Forms.TableRow(
        distanceEdits
      ));
      editColumns.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(new Eto.Forms.Label())
      ));
      editColumns.Rows.Add(groupEdits);

      var topRow = new Eto.Forms.TableLayout
      {
        Spacing = new Size(LayoutSpacing.Width, 8),
      };
      topRow.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(colorDrawables, true),
        editColumns
      ));

      // Proximity angle and hair scale use the stepper variant with an increment of 1, while the
      // distance edits hide their stepper.
      ProximityAngleEdit = PointDeviationNumericUpDownWithUnitParsing();
      ProximityAngleEdit.Value = viewModel.ProximityAngle;
      var proximityAngle = new Eto.Forms.TableLayout
      {
        Padding = new Padding(0, 10, 0, 0)
      };
      proximityAngle.Rows.Add(new Eto.Forms.TableRow(
        null,
        ProximityAngleEdit
      ));
      topRow.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(new Label { Text = Rhino.UI.Localization.LocalizeString("Proximity angle:", 258), VerticalAlignment = VerticalAlignment.Top }),
        proximityAngle
      ));

      HairScaleEdit = PointDeviationNumericUpDownWithUnitParsing();
      HairScaleEdit.Value = viewModel.HairScale;
      var hairScale = new Eto.Forms.TableLayout();
      hairScale.Rows.Add(new Eto.Forms.TableRow(
        null,
        HairScaleEdit
      ));
      topRow.Rows.Add(new Eto.Forms.TableRow(
        new Eto.Forms.TableCell(new Label { Text = Rhino.UI.Localization.LocalizeString("Hair scale:", 259), VerticalAlignment = VerticalAlignment.Top }),
        hairScale
      ));

      var bottomRow = new RhinoNestedTableLayout(SpacingType);
      bottomRow.Rows.Add(new Label { Text = "" });
      bottomRow.Rows.Add(DisplayHair());
      bottomRow.Rows.Add(MakePermanentHairs());
      bottomRow.Rows.Add(AutoUpdate());
      bottomRow.Rows.Add(new Label { Text = "" });
      bottomRow.Rows.Add(new RhinoNestedTableLayout(SpacingType)
      {
        Rows =
        {
          new TableRow(null, ApplyButton())
        }
      });

      var panel = new RhinoPanelStackLayout(Orientation.Vertical)
      {
        Items =
        {
          new RhinoNestedTableLayout(SpacingType)
          {
            Rows =
            {
              topRow,
              bottomRow
            }
          },
          RhinoLayout.NewLabelSeparator(Localization.LocalizeString("Statistics", 260)),
          Statistics(),
          null
        }
      };

      // Binds the whole content panel's Enabled state to the view model, so SetMode toggles every
      // edit and checkbox at once.
      panel.BindDataContext(c => c.Enabled, (PointDeviationViewModel m) => m.Enabled);

      // With no view model the count falls back to 0, which leaves the controls disabled and the
      // button reading Start.
      var pointCount = viewModel?.PointCount ?? 0;

      if (viewModel != null)
      {
        viewModel.Enabled = pointCount > 0;
      }

      m_button = new Eto.Forms.Button();
      // For example, zero points gives true and the caption Start; three points gives false and
      // the caption End.
      SetButtonText(pointCount < 1);
      m_button.Click += (sender, e) => OnPushButton();

      var upperPanel = new RhinoPanelScrollable
      {
        Content = panel
      };
      var panelPadding = RhinoLayout.Padding(RhinoLayout.PaddingType.Edges);
      var helpButton = new Eto.Forms.Button { Text = Rhino.UI.Localization.LocalizeString("Help", 2291) };
      if (Rhino.Runtime.HostUtils.RunningOnOSX)
        helpButton.Style = "mac-help"; // For Rhino-specific help button style.
      helpButton.Click += (sender, e) => Rhino.UI.RhinoHelp.Show(this.HelpUrl);

      // The Start/End button sits above the units note, the scrollable content takes all spare
      // height through ScaleHeight, and the help button stays at the bottom.
      var layout = new Rhino.UI.Controls.RhinoPanelTableLayout
      {
        Padding = new Eto.Drawing.Padding(panelPadding.Left, panelPadding.Top + 8, panelPadding.Right, 0),
        Spacing = RhinoLayout.Spacing(RhinoLayout.SpacingType.Compact),
        Rows =
            {
              new RhinoPanelTableLayout { Padding = new Eto.Drawing.Padding(panelPadding.Left, 0, panelPadding.Right, panelPadding.Bottom), Rows = { new TableRow(m_button, null) } },
              RhinoLayout.NewLabelSeparator(Localization.LocalizeString("All measurements are in file units", 270)),
              new TableRow(new TableCell(upperPanel)) { ScaleHeight = true },
              new TableRow(new TableCell(new Rhino.UI.Controls.RhinoPanelTableLayout { Padding = new Eto.Drawing.Padding(0, 0, panelPadding.Right, 8), Rows = { new TableRow(helpButton, null) } }))
            }
      };
      this.Content = layout;
    }

    /// <summary>
    /// Stores the mode together with the caption so OnPushButton and the visible text cannot
    /// disagree.
    /// </summary>
    private void SetButtonText(bool start)
    {
      m_start_button = start;
      m_button.Text = m_start_button ? Rhino.UI.Localization.LocalizeString("Start", 254) : Rhino.UI.Localization.LocalizeString("End", 269);
      m_button.Invalidate();
    }

    /// <summary>
    /// Turns the viewport display back on when the panel becomes visible and redraws so the
    /// deviation graphics show at once.
    /// </summary>
    public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
    {
      if (!(DataContext is PointDeviationViewModel viewModel)) return;
      viewModel.Display.Enabled = true;
      var doc = viewModel.Document;
      doc?.Views.Redraw();
    }

    /// <summary>
    /// Turns the viewport display off while the panel is hidden and redraws to remove the graphics.
    /// </summary>
    public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
    {
      if (!(DataContext is PointDeviationViewModel viewModel)) return;
      viewModel.Display.Enabled = false;
      var doc = viewModel.Document;
      doc?.Views.Redraw();
    }
    /// <summary>
    /// Closing ends the session through Finish, passing whether the whole document is closing, then
    /// returns to Start mode, which also resets the view model.
    /// </summary>
    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
    {
      if (!(DataContext is PointDeviationViewModel viewModel)) return;
      viewModel.Finish(onCloseDocument, "PanelClosing");
      SetMode(true, true);
    }

    private TableRow DrawbleSeparatorRow()
    {
      return NewDrawbleTableRow(new Label(), new Label(), new Label());
    }

    private TableRow NewDrawbleTableRow(Control drawable, string text, Control control)
    {
      return NewDrawbleTableRow(drawable, new Label { Text = text }, control);
    }

    /// <summary>
    /// The null cell between the drawable and the two controls acts as a flexible spacer column.
    /// </summary>
    private TableRow NewDrawbleTableRow(Control drawable, Control control1, Control control2)
    {
      return new TableRow(drawable, null, control1, control2);
    }

    /// <summary>
    /// Each swatch is tied to the named colour property of the view model; the two flags choose
    /// which border lines it draws.
    /// </summary>
    private ColorDrawable NewColorDrawable(string propertyName, bool topLine, bool bottomLine)
    {
      return new ColorDrawable(propertyName, 20, 30) { DrawTopLine = topLine, DrawBottomLine = bottomLine };
    }

    /// <summary>
    /// Both finished text entry and finished stepping go to UpdateViewModel, so typed and stepped
    /// values take the same path.
    /// </summary>
    private NumericUpDownWithUnitParsing PointDeviationNumericEditWithUnitParsing(string propertyName)
    {
      var control = new NumericUpDownWithUnitParsing(allowDecimals: true)
      {
        ShowStepper = false,
        Width = RhinoLayout.FixedWidth(RhinoLayout.WidthControlType.NumericStepper),
        MaximumDecimalPlaces = 10
      };
      control.TextChangingDone += (sender, e) => UpdateViewModel();
      control.SteppingDone += (sender, e) => UpdateViewModel();
      return control;
    }
    private NumericUpDownWithUnitParsing PointDeviationNumericUpDownWithUnitParsing()
    {
      var control = new NumericUpDownWithUnitParsing(allowDecimals: true)
      {
        Increment = 1,
        Width = RhinoLayout.FixedWidth(RhinoLayout.WidthControlType.NumericStepper),
        MaximumDecimalPlaces = 10
      };
      control.TextChangingDone += (sender, args) => UpdateViewModel();
      control.SteppingDone += (sender, args) => UpdateViewModel();
      return control;
    }

    /// <summary>
    /// Binds the label's Text to the named string property of the DataContext, so the statistics
    /// refresh whenever the view model raises change notifications.
    /// </summary>
    private Label NewStatValueLabel(string propertyName)
    {
      var label = RhinoLayout.NewLabel("");
      label.TextAlignment = Eto.Forms.TextAlignment.Left;
      label.BindDataContext(Binding.Property<string>("Text"), Binding.Property<string>(propertyName));
      return label;
    }

    /// <summary>
    /// The trailing null cell absorbs extra width so label and value stay packed at the left.
    /// </summary>
    private static TableRow NewStatisticsRow(string labelText, Label label)
    {
      return new TableRow(RhinoLayout.NewLabel(labelText), label, null);
    }

    /// <summary>
    /// Six statistic rows followed by the Copy button, which is placed in the middle cell of its
    /// row.
    /// </summary>
    private TableLayout Statistics()
    {
      var rows = new RhinoIndentedTableLayout(SpacingType);
      rows.Rows.Add(NewStatisticsRow(Localization.LocalizeString("Point count:", 261), NewStatValueLabel(nameof(PointDeviationViewModel.PointCountString))));
      rows.Rows.Add(NewStatisticsRow(Localization.LocalizeString("Average distance:", 262), NewStatValueLabel(nameof(PointDeviationViewModel.MeanDistanceString))));
      rows.Rows.Add(NewStatisticsRow(Localization.LocalizeString("Median distance:", 263), NewStatValueLabel(nameof(PointDeviationViewModel.MedianDistanceString))));
      rows.Rows.Add(NewStatisticsRow(Localization.LocalizeString("Standard deviation:", 264), NewStatValueLabel(nameof(PointDeviationViewModel.StandardDeviationString))));
      rows.Rows.Add(NewStatisticsRow(Rhino.UI.Localization.LocalizeString("Maximum distance:", 1950), NewStatValueLabel(nameof(PointDeviationViewModel.MaxDistanceString))));
      rows.Rows.Add(NewStatisticsRow(Rhino.UI.Localization.LocalizeString("Minimum distance:", 1951), NewStatValueLabel(nameof(PointDeviationViewModel.MinDistanceString))));
      rows.Rows.Add(new TableRow(null, CopyButton(), null));
      return rows;
    }

    private Eto.Forms.CheckBox DisplayHair()
    {
      var checkBox = new Eto.Forms.CheckBox
      {
        Text = Rhino.UI.Localization.LocalizeString("Display hair", 255)
      };
      // Two-way bound to ShowHair, and a change also calls UpdateViewModel so auto-update applies
      // it at once.
      checkBox.CheckedBinding.BindDataContext((PointDeviationViewModel m) => m.ShowHair);

      checkBox.CheckedChanged += (sender, args) => UpdateViewModel();

      return checkBox;
    }

    private Eto.Forms.CheckBox MakePermanentHairs()
    {
      var checkBox = new Eto.Forms.CheckBox
      {
        Text = Rhino.UI.Localization.LocalizeString("Make hair permanent", 256)
      };
      // Bound only; the value reaches the view model through the binding and no update is
      // triggered here.
      checkBox.CheckedBinding.BindDataContext((PointDeviationViewModel m) => m.CreateLines);
      return checkBox;
    }

    private Eto.Forms.CheckBox AutoUpdate()
    {
      m_auto_update = new Eto.Forms.CheckBox
      {
        Text = Rhino.UI.Localization.LocalizeString("Automatically apply changes", 1553)
      };
      // Stored in a field because UpdateViewModel and OnAutoUpdate read its state.
      m_auto_update.CheckedBinding.BindDataContext((PointDeviationViewModel m) => m.AutoUpdate);

      m_auto_update.CheckedChanged += (sender, e) => OnAutoUpdate();

      return m_auto_update;
    }

    private Eto.Forms.Button ApplyButton()
    {
      m_apply_button = new Eto.Forms.Button
      {
        Text = Rhino.UI.Localization.LocalizeString("Apply", 1554)
      };
      m_apply_button.Click += (sender, e) => OnApply();
      return m_apply_button;
    }

    private Eto.Forms.Button CopyButton()
    {
      m_copy_button = new Eto.Forms.Button
      {
        Text = Rhino.UI.Localization.LocalizeString("Copy", 1952)
      };
      m_copy_button.Click += (sender, e) => OnCopy();
      return m_copy_button;
    }

    /// <summary>
    /// Start mode (true) shows Start, disables the bound controls and resets the view model; false
    /// shows End and enables them. The panel is invalidated only when asked and visible.
    /// </summary>
    public void SetMode(bool start, bool shouldInvalidate)
    {
      SetButtonText(start);

      var viewModel = DataContext as PointDeviationViewModel;
      if (viewModel != null)
      {
        viewModel.Enabled = !start;
      }

      if (start)
      {
        viewModel?.Reset();
      }

      if (shouldInvalidate && this.Visible)
      {
        this.Invalidate();
      }
    }

    private void OnAutoUpdate()
    {
      // The constructor builds this checkbox before the Apply button, so a change event can arrive
      // while m_apply_button is still null.
      if (m_apply_button == null || m_auto_update == null) return;
      // An indeterminate checkbox leaves Apply as it is; checked disables Apply because changes
      // already go through automatically.
      if (m_auto_update.Checked.HasValue)
      {
        m_apply_button.Enabled = !m_auto_update.Checked.Value;
      }
    }

    /// <summary>
    /// Copies hair scale and proximity angle from the edits and then asks the view model to
    /// recompute; the distance values are copied separately by ValidateEditValues.
    /// </summary>
    private void PrivateUpdateViewModel()
    {
      var viewModel = DataContext as PointDeviationViewModel;
      if (viewModel != null)
      {
        viewModel.HairScale = HairScaleEdit.Value;
        viewModel.ProximityAngle = ProximityAngleEdit.Value;
      }
      viewModel?.UpdateValues();
    }

    /// <summary>
    /// The expected order is Good &lt; Bad &lt; Ignore. For example Good 0.1, Bad 0.5, Ignore 0.3
    /// makes Bad &gt;= Ignore true, so the ignore and bad edits turn red while the good edit keeps
    /// the dialog text colour.
    /// </summary>
    private void SetEditColors()
    {
      var viewModel = DataContext as PointDeviationViewModel;
      // Eto takes red, green, blue and then alpha here, giving opaque red.
      var fgRed = Eto.Drawing.Color.FromArgb(255, 0, 0, 255);
      var fgAppearance = Rhino.UI.EtoExtensions.ToEto(Rhino.ApplicationSettings.AppearanceSettings.GetPaintColor(Rhino.ApplicationSettings.PaintColor.DialogText));
      if (viewModel.BadDistance >= viewModel.IgnoreDistance)
      {
        IgnoreDistanceEdit.TextColor = fgRed;
      }
      else
      {
        IgnoreDistanceEdit.TextColor = fgAppearance;
      }

      if (viewModel.IgnoreDistance <= viewModel.BadDistance || viewModel.GoodDistance >= viewModel.BadDistance)
      {
        BadDistanceEdit.TextColor = fgRed;
      }
      else
      {
        BadDistanceEdit.TextColor = fgAppearance;
      }

      if (viewModel.BadDistance <= viewModel.GoodDistance)
      {
        GoodDistanceEdit.TextColor = fgRed;
      }
      else
      {
        GoodDistanceEdit.TextColor = fgAppearance;
      }
    }

    /// <summary>
    /// Writes at most one changed distance per call, checking Ignore, then Bad, then Good; if two
    /// edits differ, only the first is written now and the other on a later call. The colours are
    /// refreshed either way.
    /// </summary>
    private void ValidateEditValues()
    {
      var viewModel = DataContext as PointDeviationViewModel;

      if (IgnoreDistanceEdit.Value != viewModel.IgnoreDistance)
      {
        viewModel.IgnoreDistance = IgnoreDistanceEdit.Value;
      }
      else if (BadDistanceEdit.Value != viewModel.BadDistance)
      {
        viewModel.BadDistance = BadDistanceEdit.Value;
      }
      else if (GoodDistanceEdit.Value != viewModel.GoodDistance)
      {
        viewModel.GoodDistance = GoodDistanceEdit.Value;
      }
      SetEditColors();
    }

    /// <summary>
    /// Distances are always validated and pushed, even with auto-update off; the recompute waits
    /// for Apply unless the auto-update box is checked.
    /// </summary>
    private void UpdateViewModel()
    {
      ValidateEditValues();

      // Returns when the checkbox does not exist yet or is indeterminate.
      if (m_auto_update == null || !m_auto_update.Checked.HasValue) return;

      if (m_auto_update.Checked.Value)
      {
        PrivateUpdateViewModel();
      }
    }

    private void OnCopy()
    {
      if (!(DataContext is PointDeviationViewModel vm)) return;
      // Puts the view model's formatted results on the system clipboard and confirms on the Rhino
      // command line.
      var clipboard = new Clipboard();
      clipboard.Text = vm.FormatResults();
      RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("PointDeviation statistics copied to clipboard.", 1953));
    }

    /// <summary>
    /// Runs the same update that auto-update would run, for when auto-update is off.
    /// </summary>
    private void OnApply()
    {
      PrivateUpdateViewModel();
    }

    public void OnPushButton()
    {
      // The flag is set before the guard, so it becomes true even when there is no view model.
      m_button_pushed = true;
      if (!(DataContext is PointDeviationViewModel vm)) return;
      if (m_start_button)
      {
        // End mode is set before the command runs so the controls are enabled while it is active;
        // any result other than Success goes back to Start.
        SetMode(false, true);
        var result = RhinoApp.ExecuteCommand(vm.Document, "_PointDeviation");
        if (result != Result.Success)
        {
          SetMode(true, true);
        }
      }
      else
      {
        // The flag is already true here, so Finish receives false, unlike PanelClosing, which
        // passes the document-closing state.
        vm.Finish(!m_button_pushed, "OnPushButton");
        // Runs the "!" macro without echo to cancel the running command before the panel returns
        // to Start mode.
        RhinoApp.RunScript("!", false);
        SetMode(true, true);
      }
    }

    /// <summary>
    /// Relative help page opened by the help button through RhinoHelp.Show.
    /// </summary>
    public string HelpUrl => "commands/pointdeviation.htm";
  }
}
