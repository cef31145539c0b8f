/*
 * Builds the panel for the draft angle analysis mode. The angle range, isocurve switch and pull
 * direction controls bind to the one shared DraftAngleAnalysisStaticViewModel.Instance. The curve
 * check boxes and the Add curves button bind to the document's view model. AddCurves reads the
 * shared range and direction at click time and hands them to the document's view model. Because of
 * this split, a range change shows in every document's panel, while the curve choices stay with
 * one document.
 */
using Eto.Forms;
using Rhino;
using Rhino.UI;
using Rhino.UI.Controls;
using System;
using System.Runtime.InteropServices;

namespace Commands.UI.DraftAngleAnalysis
{
  /// <summary>
  /// Panel of the draft angle analysis: the angle range and pull direction shared by all documents,
  /// and the draft curves added to the document it was made for.
  /// </summary>
  // Make sure this class remains public
  [Guid("5E1B0A4C-7C3E-4E0F-9F43-2B8E5C1D7A61")]
  public class DraftAngleAnalysisPanel : AnalysisDisplayPanel, IHelp
  {
    public DraftAngleAnalysisPanel(RhinoDoc doc)
      : base(Rhino.Display.VisualAnalysisMode.RhinoDraftAngleAnalysisModeId)
    {
      var svm = DraftAngleAnalysisStaticViewModel.Instance;
      // FromDoc can return null. A new view model is then used, so the document bindings below
      // always have a non-null source.
      DocumentViewModel = DraftAngleAnalysisViewModel.FromDoc(doc) ?? new DraftAngleAnalysisViewModel();
      // Shared-model controls bind to svm explicitly. Document controls pass dvm as their source,
      // so they do not depend on this DataContext.
      DataContext = svm;

      // Eto's Bind is two-way here, so typing a value writes MinRange on the shared model and
      // model changes refresh the box. Two decimal places are shown.
      var min_nud = new NumericUpDownWithUnitParsing { MaximumDecimalPlaces = 2 };
      min_nud.Bind(c => c.Value, svm, m => m.MinRange);
      var max_nud = new NumericUpDownWithUnitParsing { MaximumDecimalPlaces = 2 };
      max_nud.Bind(c => c.Value, svm, m => m.MaxRange);
      var mid_label = new Label();
      // The middle value is display only, so it binds to a Label rather than an editable box.
      mid_label.Bind(c => c.Text, svm, m => m.MidRange);
      var iso_cb = new CheckBox { Text = Localization.LocalizeString("Show isocurves", 2037) };
      iso_cb.Bind(c => c.Checked, svm, m => m.ShowIsoCurve);

      var projection_dd = new DropDown { DataStore = svm.ViewProjectionsOptionList };
      // The index points into ViewProjectionsOptionList, which is the same list given as DataStore
      // above, so both must keep the same order.
      projection_dd.Bind(c => c.SelectedIndex, svm, m => m.SelectedProjectionOptionIndex);
      var set_button = new Button { Text = Localization.LocalizeString("Set", 2038) };
      // The Set button hands the chosen projection to the shared model through
      // SetViewProjectionClick.
      set_button.Click += (s, e) => svm.SetViewProjectionClick();

      var dvm = DocumentViewModel;
      var min_cb = new CheckBox { Text = Localization.LocalizeString("Minimum draft curves", 2064) };
      min_cb.Bind(c => c.Checked, dvm, m => m.AddMinDraftCurve);
      var max_cb = new CheckBox { Text = Localization.LocalizeString("Maximum draft curves", 2065) };
      max_cb.Bind(c => c.Checked, dvm, m => m.AddMaxDraftCurve);
      var parting_cb = new CheckBox { Text = Localization.LocalizeString("Parting curves", 2066) };
      parting_cb.Bind(c => c.Checked, dvm, m => m.AddPartingCurves);
      var curves_button = new Button { Text = Localization.LocalizeString("Add curves", 2067) };
      // The button's Enabled state follows EnablePartingLineButton on the document's model, so it
      // updates as that property changes.
      curves_button.Bind(c => c.Enabled, dvm, m => m.EnablePartingLineButton);
      curves_button.Click += (s, e) => AddCurves();

      var add_button = new Button { Text = Localization.LocalizeString("Add objects", 2068) };
      // Both buttons call the same base-class handler: true adds objects and false removes them.
      add_button.Click += (s, e) => OnAddRemoveObjects(true);
      var remove_button = new Button { Text = Localization.LocalizeString("Remove objects", 2069) };
      remove_button.Click += (s, e) => OnAddRemoveObjects(false);
      var mesh_button = new Button { Text = Localization.LocalizeString("Adjust mesh", 2070) };
      mesh_button.Click += (s, e) => dvm.AdjustMesh();

      var options_list = new OptionsList { Padding = 0 };
      options_list.AddSection(Localization.LocalizeString("Angle range", 2071));
      options_list.AddSectionItem(Localization.LocalizeString("Minimum", 2072), min_nud);
      options_list.AddSectionItem(Localization.LocalizeString("Middle", 2073), mid_label);
      options_list.AddSectionItem(Localization.LocalizeString("Maximum", 2074), max_nud);
      options_list.AddSection(Localization.LocalizeString("Pull direction", 2075));
      // Puts the projection drop-down and the Set button on one row of the Pull direction section.
      options_list.AddSectionItem(projection_dd, true, set_button, false);
      options_list.AddSection(Localization.LocalizeString("Draft curves", 2076));

      // The Scrollable lets the stacked rows scroll when the panel is shorter than its content.
      Content = new Scrollable
      {
        Border = BorderType.None,
        Content = new RhinoPropertiesPageTableLayout
        {
          Spacing = new Eto.Drawing.Size(0, 8),
          Rows = { options_list, iso_cb, min_cb, max_cb, parting_cb, curves_button, add_button, remove_button, mesh_button, null }
        }
      };
    }

    /// <summary>The draft curves settings of the document this panel was made for.</summary>
    public DraftAngleAnalysisViewModel DocumentViewModel { get; }

    /// <summary>Adds the checked draft curves of the analysed objects along the current pull direction.</summary>
    public void AddCurves()
    {
      // The instance is read at call time, so the range and direction are the values in effect
      // when the button is clicked.
      var svm = DraftAngleAnalysisStaticViewModel.Instance;
      // The range is passed maximum first, then minimum.
      DocumentViewModel.AddPartingLine(svm.DirectionVector, svm.MaxRange, svm.MinRange);
    }

    public string HelpUrl => "commands/draftangleanalysis.htm";
  }
}
