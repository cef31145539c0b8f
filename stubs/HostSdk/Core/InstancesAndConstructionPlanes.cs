// Stand-in for the host application's SDK: panel layouts and option lists, instance objects,
// object reference parts and named construction planes (parts other files may also need).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.UI
{
  public static partial class Localization
  {
  }
}

namespace Rhino.UI.Controls
{
  public partial class NumericUpDownWithUnitParsing
  {
    public bool ShowStepper { get; set; } = true;
  }

  public static partial class RhinoLayout
  {
    public static Eto.Drawing.Padding Padding(PaddingType p) => Pixels(p);
    public static Eto.Drawing.Size Spacing(SpacingType s) => new Eto.Drawing.Size(Pixels(s), Pixels(s));
  }

  public partial class RhinoPropertiesPageTableLayout : TableLayout { }

  /// <summary>Sections of labelled option rows.</summary>
  public partial class OptionsList : TableLayout
  {
    public void AddSection(string text) => Rows.Add(new TableRow(new Label { Text = text }));
    public void AddSectionItem(string text, Control control) => Rows.Add(new TableRow(new Label { Text = text }, new TableCell(control, true)));
    public void AddSectionItem(Control label, bool scaleLabel, Control control, bool scaleControl) => Rows.Add(new TableRow(new TableCell(label, scaleLabel), new TableCell(control, scaleControl)));
  }
}

namespace Rhino.DocObjects
{
  public partial class InstanceObject
  {
    /// <summary>The definition's objects, each with the transform that places it in model space.</summary>
    public void Explode(bool explodeNestedInstances, out RhinoObject[] pieces, out ObjectAttributes[] pieceAttributes, out Transform[] pieceTransforms)
    {
      pieces = InstanceDefinition?.GetObjects() ?? new RhinoObject[0];
      pieceAttributes = pieces.Select(p => p.Attributes).ToArray();
      var xform = InstanceXform;
      pieceTransforms = pieces.Select(p => xform).ToArray();
    }
  }

  public partial class ObjRef
  {
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class NamedConstructionPlaneTable : IEnumerable<ConstructionPlane>
  {
    readonly List<ConstructionPlane> m_planes = new List<ConstructionPlane>();
    public int Count => m_planes.Count;
    public int Add(string name, Plane plane) { m_planes.Add(new ConstructionPlane { Name = name, Plane = plane }); return m_planes.Count - 1; }
    public IEnumerator<ConstructionPlane> GetEnumerator() => m_planes.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}

namespace Rhino
{
  public partial class RhinoDoc : IDisposable
  {
    /// <summary>A document that the user has open stays open when a reference to it is disposed.</summary>
    public void Dispose() { }
    DocObjects.Tables.NamedConstructionPlaneTable m_named_cplanes;
    public DocObjects.Tables.NamedConstructionPlaneTable NamedConstructionPlanes => m_named_cplanes ??= new DocObjects.Tables.NamedConstructionPlaneTable();
  }

  public static partial class RhinoMath
  {
  }
}

namespace Rhino.DocObjects.Tables
{
  public partial class ObjectTable
  {
    public int Select(IEnumerable<Guid> objectIds, bool select) => objectIds.Count(id => Select(id, select));
  }
}
