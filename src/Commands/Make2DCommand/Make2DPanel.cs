/*
 * Builds the Make2D options form as a stack of controls, each bound to a property of the
 * Make2DProperties set as the data context. Edits flow straight into that model, and change events
 * raised by the model refresh the controls. No model is passed to the constructor, so the controls
 * show values only once a data context is assigned.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;

namespace Commands.Commands.Make2DCommand
{
  /// <summary>
  /// The Make2D options, bound to the Make2DProperties in the data context. The clipping plane
  /// option is offered only when the document has clipping planes.
  /// </summary>
  class Make2DPanel : Panel
  {
    public Make2DPanel(bool isClippingPlanes)
    {
      var view = new DropDown();
      view.BindDataContext(c => c.DataStore, (Make2DProperties m) => m.ViewNames);
      // ViewIndex is a position in ViewNames, so both the list and the selection are bound to the
      // same model.
      view.BindDataContext(c => c.SelectedIndex, (Make2DProperties m) => m.ViewIndex);

      var layout = new EnumDropDown<LayoutStyle>();
      layout.BindDataContext(c => c.SelectedValue, (Make2DProperties m) => m.LayoutStyle);

      var output = new EnumRadioButtonList<OutputProperties> { Orientation = Orientation.Vertical };
      output.BindDataContext(c => c.SelectedValue, (Make2DProperties m) => m.OutputProperties);

      // This local helper keeps each option box to one line. CheckBox.Checked is bool? while the
      // model holds bool, so the binding converts both ways, and an indeterminate (null) state is
      // written back as false.
      CheckBox Check(string text, System.Linq.Expressions.Expression<Func<Make2DProperties, bool>> property)
      {
        var check = new CheckBox { Text = text };
        check.CheckedBinding.BindDataContext(Binding.Property(property).Convert(b => (bool?)b, b => b ?? false));
        return check;
      }

      var clipping = Check(Localization.LocalizeString("Clipping plane intersections", 829), m => m.CreateClippingPlaneIntersections);
      // The box stays bound even when it is disabled, so a saved true value is still shown but
      // cannot be edited.
      clipping.Enabled = isClippingPlanes;

      var layerName = new TextBox();
      layerName.TextBinding.BindDataContext((Make2DProperties m) => m.LayerName);

      Content = new StackLayout
      {
        Padding = new Padding(10),
        Spacing = 5,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
        Items =
        {
          new Label { Text = Localization.LocalizeString("Layout", 787) },
          view,
          layout,
          new Label { Text = Localization.LocalizeString("Properties", 808) },
          output,
          Check(Localization.LocalizeString("Show tangent edges", 783), m => m.ShowTangents),
          Check(Localization.LocalizeString("Hidden lines", 784), m => m.CreateHidden),
          Check(Localization.LocalizeString("Scene silhouette", 825), m => m.CreateSceneSilhouette),
          clipping,
          Check(Localization.LocalizeString("View rectangle", 785), m => m.ShowViewRectangle),
          Check(Localization.LocalizeString("Group output", 396), m => m.CreateGroup),
          Check(Localization.LocalizeString("Register with previous", 826), m => m.RegisterWithPrevious),
          new Label { Text = Localization.LocalizeString("Layer", 824) },
          layerName,
        }
      };
    }
  }
}
