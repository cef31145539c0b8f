/*
 * Shows the document's linetypes in a grid with name, drawn-pattern and model-units columns. Each
 * row wraps a duplicate, so edits in the grid leave the document's linetypes untouched. A
 * Continuous row comes first and cannot be deleted; the pattern column paints each row through
 * LinetypeDialogCustom.DrawLinetypePreview.
 */
using System.Collections.ObjectModel;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.UI;
using Commands.UI.DocumentProperties;

namespace Commands
{
  /// <summary>A grid of the document's linetypes (Continuous first), each row a working copy with its pattern drawn.</summary>
  class LineTypeGridView : GridView
  {
    public LineTypeGridView(RhinoDoc doc)
    {
      Document = doc;
      // This linetype is built here rather than taken from the table; it has no segments, so
      // DrawLinetypePreview draws it as a solid line.
      LineTypeCollection.Add(new LineTypeItem(new Linetype { Name = Localization.LocalizeString("Continuous", 1167) }) { CanDelete = false });
      foreach (var linetype in doc.Linetypes)
        LineTypeCollection.Add(new LineTypeItem(linetype.Duplicate()));
      var pattern = new DrawableCell();
      pattern.Paint += (sender, e) =>
      {
        if (e.Item is LineTypeItem item)
          LinetypeDialogCustom.DrawLinetypePreview(Document, item.LineType, (int)e.ClipRectangle.Width, (int)e.ClipRectangle.Height, e.Graphics, Eto.Drawing.Colors.Black);
      };
      Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Name", 1783), DataCell = new TextBoxCell { Binding = Binding.Property((LineTypeItem r) => r.Name) } });
      Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Pattern", 1784), DataCell = pattern, Expand = true });
      // The cast to bool? suits CheckBoxCell, whose binding takes a nullable value.
      Columns.Add(new GridColumn { HeaderText = Localization.LocalizeString("Model units", 1168), DataCell = new CheckBoxCell { Binding = Binding.Property((LineTypeItem r) => (bool?)r.AlwaysModelDistances) } });
      DataStore = LineTypeCollection;
    }

    public RhinoDoc Document { get; }
    public ObservableCollection<LineTypeItem> LineTypeCollection { get; } = new ObservableCollection<LineTypeItem>();
  }
}
