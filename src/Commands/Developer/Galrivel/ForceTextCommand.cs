/*
 * Lets the user pick a linear or angular dimension and edit its forced text and arrow positions in
 * a modal dialog. The command builds a view model over the picked object and a panel whose two
 * drop-downs bind to that model's properties. Each property setter writes the new value into the
 * dimension geometry, commits it, replaces the document object and redraws. As a result, every
 * change the user makes in the dialog takes effect at once rather than when the dialog closes.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Eto.Forms;
using Eto.Drawing;
using Rhino.UI.Controls;
using System.Linq.Expressions;
using static Rhino.Geometry.Dimension;
using Rhino.UI.Forms;

namespace Commands.Commands.Developer.Galrivel
{
  [CommandStyle(Style.Hidden)]
  public class ForceTextCommand : Rhino.Commands.Command
  {
    public override string EnglishName { get { return "TestForceDimParts"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {

      GetObject go = new GetObject();
      go.SetCommandPrompt("Pick a dimension");
      GetResult rc = go.Get();
      if (rc != GetResult.Object)
        return Result.Failure;
      Rhino.DocObjects.ObjRef oref = go.Object(0);
      // Both casts are tried so that either kind of dimension is accepted; any other picked object
      // ends the command with Failure before a dialog is shown.
      Rhino.DocObjects.LinearDimensionObject linear = oref.Object() as Rhino.DocObjects.LinearDimensionObject;
      Rhino.DocObjects.AngularDimensionObject angulardim = oref.Object() as Rhino.DocObjects.AngularDimensionObject;
      if (linear == null && angulardim == null)
        return Result.Failure;

      var vm = new ForceTextVM(doc, oref);
      var fp = new ForceTextPanel(vm);

      var dialog = new CommandDialog
      {
        Title = "Text and Arrows",
        Content = fp,
        MinimumSize = new Size(300,150)
      };
      // The command's result is whatever the dialog returns, so closing it still reports that
      // result even though edits were already applied.
      var result = dialog.ShowModal(RhinoEtoApp.MainWindow);

      return result;
    }
  }

  public class ForceTextPanel : Panel
  {
    public ForceTextPanel(ForceTextVM vm)
    {
      // The data context has to be set before the bindings below, because BindDataContext resolves
      // the ForceTextVM members from it.
      DataContext = vm;

      var arrows = new EnumDropDown<ForceArrow>();
      arrows.SelectedValueBinding.BindDataContext((ForceTextVM m)=>m.ForceArrow);
      var text = new EnumDropDown<ForceText>();
      text.SelectedValueBinding.BindDataContext((ForceTextVM m)=>m.ForceText);

      TableLayout layout = new TableLayout();
      layout.Spacing = new Size(5,5);
      layout.Rows.Add(new TableRow(new TableCell(new Label { Text = "Arrows: "}), arrows));
      layout.Rows.Add(new TableRow(new TableCell(new Label { Text = "Text: "}), text));
      // A null row takes up the remaining height, so the two rows stay packed at the top.
      layout.Rows.Add(null);

      Content = layout;
    }
  }
  /// <summary>
  /// Holds the picked dimension and mirrors its two forced-position values, pushing any change
  /// straight back into the document.
  /// </summary>
  public class ForceTextVM : ViewModel
  {
    Guid m_objid = System.Guid.Empty;
    RhinoDoc m_doc;
    Rhino.DocObjects.ObjRef m_objref;
    DimensionObject m_dimension_obj;
    ForceText m_force_text;
    ForceArrow m_force_arrow;

    public ForceTextVM(RhinoDoc doc, Rhino.DocObjects.ObjRef objref)
    {
      var dimension_obj = objref.Object() as DimensionObject;
      if (dimension_obj == null)
        return;
      m_doc = doc;
      m_objref = objref;
      m_dimension_obj = dimension_obj;
      var dim = dimension_obj.Geometry as Dimension;
      // These go through the setters rather than the fields. If the dimension's value differs from
      // the enum default in the field, the setter commits and replaces the object during
      // construction; if it equals the default, the equality guard skips all writes.
      ForceText = dim.ForceTextPosition;
      ForceArrow = dim.ForceArrowPosition;
    }

    public ForceText ForceText
    {
      get { return m_force_text; }
      set
      {
        // The guard avoids committing, replacing and redrawing when a binding sets the value it
        // already holds.
        if (m_force_text == value)
          return;
        m_force_text = value;
        var dim = m_dimension_obj.Geometry as Dimension;
        dim.ForceTextPosition = m_force_text;
        // The order matters: the geometry is changed first, then committed to the object, then the
        // object replaces the document entry through the saved reference, and the views are
        // redrawn last so they show the result.
        m_dimension_obj.CommitChanges();
        m_doc.Objects.Replace(m_objref, m_dimension_obj);
        m_doc.Views.Redraw();
      }
    }
    public ForceArrow ForceArrow
    {
      get { return m_force_arrow; }
      set
      {
        if (m_force_arrow == value)
          return;
        m_force_arrow = value;
        var dim = m_dimension_obj.Geometry as Dimension;
        dim.ForceArrowPosition = m_force_arrow;
        m_dimension_obj.CommitChanges();
        m_doc.Objects.Replace(m_objref, m_dimension_obj);
        m_doc.Views.Redraw();
      }
    }
  }
}
