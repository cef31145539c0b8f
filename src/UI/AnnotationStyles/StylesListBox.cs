/*
 * Creates the list box that shows each style by name. Its selection follows the view model's
 * Current one way, and a user selection is pushed back to the view model as SelectedObjects.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Commands;


namespace Commands.UI.AnnotationStyles
{
  class StylesListBox : ListBox
  {
    /// <summary>
    /// The private constructor means instances come only from NewListBox, which wires the data
    /// store and bindings.
    /// </summary>
    StylesListBox() { }

    public static StylesListBox NewListBox(StylesViewModel viewModel)
    {
      var list_box = 
        new StylesListBox()
        {
          DataStore = viewModel.AnnotationStyles,
          ItemTextBinding = Binding.Delegate<StyleViewModel, string>(m => m.Name)
        };

      list_box.SelectedValueBinding.BindDataContext((StylesViewModel m) => m.Current, DualBindingMode.OneWay);

      list_box.SelectedValueChanged +=
        (sender, args) =>
        {
          // A cleared selection is passed on as an empty array, not as null.
          viewModel.SelectedObjects = list_box.SelectedValue == null ? new object[] { } : new[] { list_box.SelectedValue };
        };

      return list_box;
    }
  }
}
