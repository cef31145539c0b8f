/*
 * Gives one page layout to the UI as a view model that keeps only runtime serial numbers and looks
 * up the live document and page view each time a property is read. When the page view no longer
 * resolves, the properties fall back to null, -1, false or a zero size. Text is a cached copy of
 * the page name set in the constructor and by Update. The two static comparers sort layouts by
 * page number or by page name.
 */
using Eto.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Resources;
using Rhino.UI;
using System;

#pragma warning disable CA1416

namespace Commands.Commands.Layouts {

  public class Layout : ViewModel {
    public Layout(Rhino.Display.RhinoPageView pageView) {
      if (pageView != null) {
        // set these properties only when pageView != null.
        // The small use case of setting propertied manually later in
        // the options UI could otherwise interfere.
        DocumentSerialNumber = pageView.Document.RuntimeSerialNumber;
        PageViewSerialNumber = pageView.RuntimeSerialNumber;
        Text = pageView.PageName;
      }
    }

    /// <summary>
    /// Update this layout from the a new page view
    /// </summary>
    /// <param name="pageView"></param>
    /// <returns>true if page view was updated, false otherwise</returns>
    public bool Update(Rhino.Display.RhinoPageView pageView) {
      bool rc = false;
      // Only the page view this layout was built from can update it; other views are ignored.
      if (pageView != null && pageView.RuntimeSerialNumber == PageViewSerialNumber) {
        if (!string.Equals(Text, pageView.PageName, StringComparison.Ordinal)) {
          Text = pageView.PageName;
          rc = true;
        }
      }

      return rc;
    }

    private static string g_image = ResourceIds.LayoutPng;
    private static Size g_image_size = new Size(16, 16);
    public Image Icon => Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(g_image, g_image_size);
    public uint DocumentSerialNumber { get; private set; }
    public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);
    public uint PageViewSerialNumber { get; private set; }
    /// <summary>
    /// The cast yields null when the serial number no longer matches a live page view.
    /// </summary>
    public RhinoPageView PageView => RhinoView.FromRuntimeSerialNumber(PageViewSerialNumber) as RhinoPageView;

    /// <summary>
    /// This reads the live name, unlike Text, which keeps the last copied name.
    /// </summary>
    public string PageName => PageView?.PageName;

    public string Text { get; set; }

    public string PageSize {
      get {
        var w = 0.0;
        var h = 0.0;
        var us = "mm";
        var pv = PageView;
        if (pv != null) {
          var doc = pv.Document;
          if (doc != null) {
            us = Localization.UnitSystemName(doc.PageUnitSystem, capitalize: false, singular: false, abbreviate: true);
            w = pv.PageWidth;
            h = pv.PageHeight;
          }
        }

        // For example, a 210 by 297 page in millimetres gives "210.0 x 297.0 mm"; with no view it
        // gives "0.0 x 0.0 mm".
        return string.Format("{0:F1} x {1:F1} {2}", w, h, us);
      }
    }

    /// <summary>
    /// 0-based page number
    /// </summary>
    public int PageNumber => PageView?.PageNumber ?? -1;

    /// <summary>
    /// 1-based page number
    /// </summary>
    public string PageNumberString => (PageView != null ? PageView.PageNumber + 1 : -1).ToString();

    public bool IsActiveLayout {
      get {
        var rc = false;
        var pv = PageView;
        if (pv != null) {
          var doc = pv.Document;
          if (doc != null) {
            var av = doc.Views.ActiveView;
            if (av != null) {
              // Views are matched by runtime serial number rather than by reference.
              rc = av.RuntimeSerialNumber == pv.RuntimeSerialNumber;
            }
          }
        }

        return rc;
      }
    }

    public override string ToString() => PageName;

    /// <summary>
    /// Layouts with no live page view (number -1) sort after all others; when both are -1 this
    /// still returns 1.
    /// </summary>
    public static int ComparePageNumbers(Layout a, Layout b) {
      if (a.PageNumber == -1)
        return 1;
      if (b.PageNumber == -1)
        return -1;
      return a.PageNumber.CompareTo(b.PageNumber);
    }

    /// <summary>
    /// The comparison ignores case, and a null page name sorts before any name.
    /// </summary>
    public static int ComparePageNames(Layout a, Layout b) =>
      string.Compare(a.PageName, b.PageName, StringComparison.OrdinalIgnoreCase);
  }
}
#pragma warning restore CA1416
