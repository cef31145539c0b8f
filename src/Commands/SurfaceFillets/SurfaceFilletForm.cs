/*
 * Builds a floating Eto window for the surface fillet command, with its controls bound to the
 * SurfaceFilletViewModel passed to the constructor, so edits flow into the view model rather than
 * being read back by the form. The constructor runs InitializeComponents, which calls the
 * overridable AddComponents to fill _stackLayout, turns that list into the Content stack, and then
 * sets which controls are enabled. OK, Cancel, Enter, Space and Escape never close the window
 * themselves; they post Enter or Cancel events to the active document's command line. The window
 * really closes only when DoClose sets _CommandEnding first.
 */
using Rhino.Input.Custom;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Eto.Drawing;
using Rhino.UI;
using Rhino.DocObjects;
using Rhino.UI.Controls;
using Slider = Rhino.UI.Controls.Slider;

namespace Commands.Commands.SurfaceFillets
{
  public class SurfaceFilletForm : FloatingForm
  {
    /// <summary>
    /// Also set as the DataContext, so the BindDataContext calls below resolve against this object.
    /// </summary>
    protected SurfaceFilletViewModel _viewModel;
    protected RadioButtonList _radioBlendType;
    protected Slider _sldTanSlider;
    protected Slider _sldInnerSlider;
    protected DropDown _blendDegreeDropdown;
    private CheckBox _trimCheck;
    private CheckBox _extendCheck;
    /// <summary>
    /// AddComponents collects items here and InitializeComponents turns them into the form's
    /// Content; subclasses may add, remove or reorder entries before that happens.
    /// </summary>
    protected List<StackLayoutItem> _stackLayout;
    /// <summary>
    /// Stays false until DoClose; while it is false, OnClosing refuses every close request.
    /// </summary>
    protected bool _CommandEnding;

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {

      // Closing the form while the command is still running cancels
      // the command instead. The form is closed through DoClose once
      // the command ends.
      if (!_CommandEnding)
      {
        e.Cancel = true;
        Rhino.RhinoApp.PostCancelEvent(Rhino.RhinoDoc.ActiveDoc.RuntimeSerialNumber);
      }
      base.OnClosing(e);
    }

    public SurfaceFilletForm(SurfaceFilletViewModel viewModel)
    {
      _viewModel = viewModel;
      DataContext = viewModel;

      MinimumSize = new Size(300, 420);

      Resizable = true;
      Closeable = true;
      Maximizable = false;
      Minimizable = false;
      ShowInTaskbar = false;
      _CommandEnding = false;
      _stackLayout = new List<StackLayoutItem>();

      // This runs inside the base constructor, so a subclass's AddComponents override executes
      // before the subclass constructor body and must not depend on fields that body assigns.
      InitializeComponents();
      this.UseRhinoStyle();
    }


    /// <summary>
    /// When overridden to false, the Extend check box is left out of the layout, though it is still
    /// created and bound.
    /// </summary>
    protected virtual bool AllowExtend => true;

    /// <summary>
    /// Returns URL for context sensitive help
    /// </summary>
    protected virtual string HelpUrl => null;

    /// <summary>
    /// Shows help for the command
    /// </summary>
    protected virtual void ShowHelp()
    {
      // HelpUrl is null unless a subclass overrides it.
      RhinoHelp.Show(HelpUrl);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      if (e.Key == Keys.Enter || e.Key == Keys.Space)
      {
        // So the Enter and Space keys can be used as the OK button
        e.Handled = true;
        Rhino.RhinoApp.PostEnterEvent(Rhino.RhinoDoc.ActiveDoc.RuntimeSerialNumber, false);
      }
      else if (e.Key == Keys.Escape)
      {
        // So the Escape key can be used as the Cancel button
        e.Handled = true;
        Rhino.RhinoApp.PostCancelEvent(Rhino.RhinoDoc.ActiveDoc.RuntimeSerialNumber);
      }
      else if (e.Key == Keys.F1)
      {
        // So the F1 Key can be used as a Help button
        e.Handled = true;
        ShowHelp();
      }
    }


    /// <summary>
    /// Sub classes should override this method 
    /// to add to or modify the default layout
    /// </summary>
    protected virtual void AddComponents()
    {
      // The radio item order matters: indexes 0, 1 and 2 are what SelectedIndex and BlendType
      // carry, and EnableControls treats index 1, Deformable, as the only type with degree and
      // slider settings.
      var lblBlendType = new Label { Text = Rhino.UI.Localization.LocalizeString("Blend Type:", 2273), TextAlignment = TextAlignment.Left };

      _radioBlendType = new RadioButtonList()
      {
        Orientation = Orientation.Horizontal,
        Spacing = new Size(15, 0),
        Items =
        {
          Rhino.UI.Localization.LocalizeString("&Arc", 2520),
          Rhino.UI.Localization.LocalizeString("&Deformable", 2524),
          Rhino.UI.Localization.LocalizeString("&G2 Blend", 2525)
        },
        SelectedIndex = _viewModel.BlendType
      };
      _radioBlendType.BindDataContext(c => c.SelectedIndex, (FilletSrfViewModel m) => m.BlendType);
      _radioBlendType.SelectedValueChanged += OnBlendTypeChanged;

      var layoutBlendType = new TableLayout
      {
        Spacing = new Size(0, 2),
        Rows =
        {
          new TableRow( new TableCell(lblBlendType)),
          new TableRow( new TableCell(_radioBlendType))
        }
      };

      var lblTangent = new Label { Text = Rhino.UI.Localization.LocalizeString("Tangent:", 2126), TextAlignment = TextAlignment.Left };
      _sldTanSlider = new Slider(this, false)
      {
        DrawNumberUnderPoint = true,
        DrawBarColor = true,
        NewUIStyle = true,
        Decimals = 3,
        MultipleValues = false,
        ShowSettings = false
      };

      var lblInner = new Label { Text = Rhino.UI.Localization.LocalizeString("Bulge:", 2133), TextAlignment = TextAlignment.Left };
      _sldInnerSlider = new Slider(this, false)
      {
        DrawNumberUnderPoint = true,
        DrawBarColor = true,
        NewUIStyle = true,
        Decimals = 3,
        MultipleValues = false,
        ShowSettings = false
      };

      // The range is set before Value1 so the initial view-model value is placed within -1 to +1.
      _sldTanSlider.SetMinMax(-1.0, +1.0);
      _sldTanSlider.Value1 = _viewModel.TanSlider;
      _sldTanSlider.BindDataContext<double>(nameof(_sldTanSlider.Value1), nameof(_viewModel.TanSlider));
      _sldTanSlider.BindDataContext(c => c.Value1, (FilletSrfViewModel m) => m.TanSlider);

      _sldInnerSlider.SetMinMax(-1.0, +1.0);
      _sldInnerSlider.Value1 = _viewModel.InnerSlider;
      _sldInnerSlider.BindDataContext<double>(nameof(_sldInnerSlider.Value1), nameof(_viewModel.InnerSlider));
      _sldInnerSlider.BindDataContext(c => c.Value1, (FilletSrfViewModel m) => m.InnerSlider);

      var okButton = new Button { Text = Rhino.UI.Localization.LocalizeString("O&K", 179) };
      okButton.Click += OnOK;
      var cancelButton = new Button { Text = Rhino.UI.Localization.LocalizeString("C&ancel", 180) };
      cancelButton.Click += OnCancel;
      StackLayout buttons;
      // On macOS Cancel comes before OK, and elsewhere OK comes first; the leading null item is a
      // spacer that pushes the buttons to the trailing edge.
      if (Rhino.Runtime.HostUtils.RunningOnOSX)
      {
        buttons = new StackLayout
        {
          Orientation = Orientation.Horizontal,
          Spacing = 5,
          Items = { null, cancelButton, okButton },
        };
      }
      else
      {
        buttons = new StackLayout
        {
          Orientation = Orientation.Horizontal,
          Spacing = 5,
          Items = { null, okButton, cancelButton },
        };
      }

      _blendDegreeDropdown = new DropDown()
      {
        Width = 60
      };
      // The entries are degrees 3, 4 and 5, so list index i means degree i + 3, matching
      // BlendDegreeIndex in the view model; for example, degree 4 is index 1.
      _blendDegreeDropdown.Items.Add(3.ToString());
      _blendDegreeDropdown.Items.Add(4.ToString());
      _blendDegreeDropdown.Items.Add(5.ToString());
      _blendDegreeDropdown.SelectedValue = _viewModel.BlendDegreeIndex;
      _blendDegreeDropdown.SelectedIndexChanged += OnBlendDegreeChanged;
      _blendDegreeDropdown.BindDataContext(c => c.SelectedIndex, (FilletSrfViewModel m) => m.BlendDegreeIndex);

      var pl = new PropertyLayout { Spacing = new Size(5, 0) };
      pl.AddPropertyRow(Rhino.UI.Localization.LocalizeString("Deformable degree:", 2266), _blendDegreeDropdown);


      var layoutTangent = new TableLayout
      {
        Spacing = new Size(5, 5),
        Rows =
        {
          new TableRow( new TableCell(pl)),
          lblTangent,
          new TableRow( new TableCell(_sldTanSlider)),
          lblInner,
          new TableRow( new TableCell(_sldInnerSlider)),
          null
        }
      };

      _trimCheck = new CheckBox { Text = Rhino.UI.Localization.LocalizeString("&Trim", 2277), Checked = _viewModel.Trim };
      _trimCheck.BindDataContext(c => c.Checked, (FilletSrfViewModel m) => m.Trim);
      _extendCheck = new CheckBox { Text = Rhino.UI.Localization.LocalizeString("&Extend", 2278), Checked = _viewModel.Extend };
      _extendCheck.BindDataContext(c => c.Checked, (FilletSrfViewModel m) => m.Extend);

      StackLayout spacer;
      if (AllowExtend)
      {
        spacer = new StackLayout
        {
          Orientation = Orientation.Horizontal,
          Spacing = 15,
          Items =
          {
            _trimCheck,
            _extendCheck
          },
        };
      }
      else
      {
        spacer = new StackLayout
        {
          Orientation = Orientation.Horizontal,
          Spacing = 15,
          Items =
          {
            _trimCheck,
          },
        };
      }
      // Items stack top to bottom; the null entry is a spacer between the check boxes and the
      // buttons.
      _stackLayout.AddRange(new StackLayoutItem[] {
          layoutBlendType,
          new LabelSeparator(),
          layoutTangent,
          new LabelSeparator(),
          spacer,
          null,
          buttons
      });
      
    }

    /// <summary>
    /// Sets up the Eto Form. Subclasses should override AddComponets
    /// when they need to add or modify the default GUI components.
    /// </summary>
    protected virtual void InitializeComponents()
    {
      AddComponents();
      // Content is built once here from _stackLayout, so items added after this call do not
      // appear.
      Content = new StackLayout(_stackLayout.ToArray())
      {
        Padding = new Padding(10),
        Spacing = 5,
        HorizontalContentAlignment = HorizontalAlignment.Stretch
      };

      EnableControls();
    }

    protected virtual void LocalizeAndRestore()
    {
      // Localization is skipped while there is no Content to localize.
      if (Content != null)
      {
        Rhino.UI.EtoExtensions.LocalizeAndRestore(this, typeof(SurfaceFilletForm));
      }
    }

    /// <summary>
    /// Set the form localization
    /// </summary>
    /// <param name="e"></param>
    protected override void OnLoadComplete(EventArgs e)
    {
      base.OnLoadComplete(e);
      // Localization runs after load so it applies to the controls already built in the
      // constructor.
      LocalizeAndRestore();
    }

    /// <summary>
    /// Deformable (index 1) with degree 3 (index 0) enables the dropdown and the tangent slider but
    /// not bulge; degree 4 or 5 enables bulge too; Arc or G2 disables all three.
    /// </summary>
    public virtual void EnableControls()
    {
      if (_radioBlendType.SelectedIndex == 1)
      {
        _blendDegreeDropdown.Enabled = true;
        _sldTanSlider.Enabled = true;
        if( _blendDegreeDropdown.SelectedIndex > 0)
          _sldInnerSlider.Enabled = true;
        else
          _sldInnerSlider.Enabled = false;
      }
      else
      {
        _blendDegreeDropdown.Enabled = false;
        _sldTanSlider.Enabled = false;
        _sldInnerSlider.Enabled = false;
      }
    }

    public void OnBlendTypeChanged(object sender, EventArgs e)
    {
      // Changing the blend type triggers the preview recomputation
      // which is handled in the view model
    }

    public void OnBlendDegreeChanged(object sender, EventArgs e)
    {
      // Changing the blend degree triggers the preview recomputation
      // which is handled in the view model
    }
    

    /// <summary>
    /// The flag is set before Close so OnClosing lets the close through instead of posting another
    /// cancel.
    /// </summary>
    public void DoClose()
    {
      _CommandEnding = true;
      this.Close();
    }

    public void OnOK(object sender, EventArgs e)
    {
      // OK does not close the form; it posts Enter to the active document's command line, and the
      // form goes away only through DoClose.
      Rhino.RhinoApp.PostEnterEvent(Rhino.RhinoDoc.ActiveDoc.RuntimeSerialNumber, false);
    }
    
    public void OnCancel(object sender, EventArgs e)
    {
      Rhino.RhinoApp.PostCancelEvent(Rhino.RhinoDoc.ActiveDoc.RuntimeSerialNumber);
    }
    
  }
}
