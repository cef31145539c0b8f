/*
 * Keeps one document's point deviation state. Measure fills a list of point, closest point and
 * distance, and the statistics, colours and conduit all read that list, filtered by the ignore
 * distance. UpdateValues re-raises the statistic names and redraws, so any change to the results
 * must be followed by a call to it. Finish can turn the hairs into document lines under one undo
 * record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Eto.Drawing;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Commands.Commands.PointDeviationCommand
{
  /// <summary>
  /// Measurement of one document's point deviation: each point's distance to the closest of the
  /// test objects, the distance bands that colour it and the statistics shown in the panel.
  /// </summary>
  public class PointDeviationViewModel : ViewModel
  {
    /// <summary>
    /// Stores only points whose closest point was found, in the order of the input points.
    /// </summary>
    readonly List<(Point3d point, Point3d closest, double distance)> m_results = new List<(Point3d, Point3d, double)>();

    public PointDeviationViewModel(uint documentRuntimeSerialNumber)
    {
      DocumentSerialNumber = documentRuntimeSerialNumber;
      Display = new PointDeviationConduit(this);
    }

    public uint DocumentSerialNumber { get; }
    /// <summary>
    /// Looked up on each use, so it returns null once the document is gone; UpdateValues and Finish
    /// both allow for that.
    /// </summary>
    public RhinoDoc Document => RhinoDoc.FromRuntimeSerialNumber(DocumentSerialNumber);
    public PointDeviationConduit Display { get; }

    public Color IgnoreColor => Colors.Gray;
    public Color BadColor => Colors.Red;
    public Color MiddleColor => Colors.Yellow;
    public Color GoodColor => Colors.Green;
    public Color OnSurfaceColor => Colors.Blue;

    /// <summary>
    /// With these defaults, and following ColorOf, 0.3 is above 0.1 and below 0.5, so it is middle.
    /// Exactly 0.5 is bad, 1.2 is ignored, and 0 is on the object.
    /// </summary>
    double m_ignore = 1.0, m_bad = 0.5, m_good = 0.1, m_angle = 10, m_hair_scale = 1;
    public double IgnoreDistance { get => m_ignore; set => SetProperty(value, ref m_ignore); }
    public double BadDistance { get => m_bad; set => SetProperty(value, ref m_bad); }
    public double GoodDistance { get => m_good; set => SetProperty(value, ref m_good); }
    public double ProximityAngle { get => m_angle; set => SetProperty(value, ref m_angle); }
    public double HairScale { get => m_hair_scale; set => SetProperty(value, ref m_hair_scale); }

    bool m_enabled, m_show_hair = true, m_create_lines, m_auto_update = true;
    public bool Enabled { get => m_enabled; set => SetProperty(value, ref m_enabled); }
    public bool ShowHair { get => m_show_hair; set => SetProperty(value, ref m_show_hair); }
    public bool CreateLines { get => m_create_lines; set => SetProperty(value, ref m_create_lines); }
    public bool AutoUpdate { get => m_auto_update; set => SetProperty(value, ref m_auto_update); }

    /// <summary>The measured points within the ignore distance.</summary>
    IEnumerable<double> Counted => m_results.Select(r => r.distance).Where(d => d <= IgnoreDistance);
    public int PointCount => Counted.Count();

    string Format(Func<double[], double> stat)
    {
      // Sorting once lets the median, maximum and minimum index straight into the array. An empty
      // set formats as an empty string.
      var d = Counted.OrderBy(x => x).ToArray();
      return d.Length == 0 ? "" : stat(d).ToString("0.####", CultureInfo.InvariantCulture);
    }
    public string PointCountString => PointCount.ToString(CultureInfo.InvariantCulture);
    public string MeanDistanceString => Format(d => d.Average());
    /// <summary>
    /// For example, the distances 0.1, 0.2, 0.4 and 0.9 have an even count of 4, so the median is
    /// (0.2 + 0.4) / 2 = 0.3.
    /// </summary>
    public string MedianDistanceString => Format(d => d.Length % 2 == 1 ? d[d.Length / 2] : (d[d.Length / 2 - 1] + d[d.Length / 2]) / 2);
    /// <summary>
    /// This is the population deviation: the sum of squares is divided by the count, not by the
    /// count minus one.
    /// </summary>
    public string StandardDeviationString => Format(d => { var m = d.Average(); return Math.Sqrt(d.Sum(x => (x - m) * (x - m)) / d.Length); });
    public string MaxDistanceString => Format(d => d.Last());
    public string MinDistanceString => Format(d => d[0]);

    /// <summary>Measures each point against the closest of the test objects.</summary>
    public void Measure(IEnumerable<GeometryBase> testObjects, IEnumerable<Point3d> points)
    {
      var tests = testObjects.Where(g => g != null).ToList();
      m_results.Clear();
      foreach (var p in points)
      {
        // Every test object is tried and the nearest valid point is kept. When no test object
        // gives one, Unset results and the point is dropped.
        var closest = tests.Select(g => ClosestPoint(g, p)).Where(c => c.IsValid).OrderBy(c => c.DistanceTo(p)).DefaultIfEmpty(Point3d.Unset).First();
        if (closest.IsValid)
          m_results.Add((p, closest, closest.DistanceTo(p)));
      }
      UpdateValues();
    }

    static Point3d ClosestPoint(GeometryBase geometry, Point3d p)
    {
      switch (geometry)
      {
        // Curves and surfaces report failure through their bool, which is mapped to Unset;
        // geometry of any other type also gives Unset.
        case Curve c: return c.ClosestPoint(p, out var t) ? c.PointAt(t) : Point3d.Unset;
        case Mesh m: return m.ClosestPoint(p);
        case Brep b: return b.ClosestPoint(p);
        case Surface s: return s.ClosestPoint(p, out var u, out var v) ? s.PointAt(u, v) : Point3d.Unset;
        default: return Point3d.Unset;
      }
    }

    /// <summary>The colour of a distance: on the object, good, between, bad, or ignored.</summary>
    public Color ColorOf(double distance) =>
      distance > IgnoreDistance ? IgnoreColor : distance >= BadDistance ? BadColor : distance > GoodDistance ? MiddleColor : distance > RhinoMath.ZeroTolerance ? GoodColor : OnSurfaceColor;

    public IEnumerable<(Point3d point, Point3d closest, double distance)> Results => m_results;

    /// <summary>Tells the panel and the views that the thresholds or results changed.</summary>
    public void UpdateValues()
    {
      // Only the derived statistics are raised here; the threshold properties raise their own
      // events through SetProperty.
      foreach (var name in new[] { nameof(PointCount), nameof(PointCountString), nameof(MeanDistanceString), nameof(MedianDistanceString), nameof(StandardDeviationString), nameof(MaxDistanceString), nameof(MinDistanceString) })
        RaisePropertyChanged(name);
      Document?.Views.Redraw();
    }

    /// <summary>Ends the measurement; the hairs are added to the document when they were made permanent.</summary>
    public void Finish(bool onCloseDocument, string caller)
    {
      var doc = Document;
      if (onCloseDocument || doc == null || !CreateLines || m_results.Count == 0)
        return;
      // All lines share one undo record, so a single undo removes them. Each line runs from the
      // point toward its closest point, scaled by HairScale, so a scale of 2 gives a line twice
      // the distance long.
      using (new RhinoDocUndoRecord(doc, Localization.LocalizeString("Point Deviation", 271)))
        foreach (var r in m_results.Where(r => r.distance <= IgnoreDistance && r.distance > RhinoMath.ZeroTolerance))
          doc.Objects.AddLine(r.point, r.point + (r.closest - r.point) * HairScale);
      doc.Views.Redraw();
    }

    public void Reset()
    {
      // With no results, the count reads 0 and the other statistics read as empty strings.
      m_results.Clear();
      UpdateValues();
    }

    public string FormatResults()
    {
      var sb = new StringBuilder();
      sb.AppendLine($"{Localization.LocalizeString("Point count:", 261)} {PointCountString}");
      sb.AppendLine($"{Localization.LocalizeString("Average distance:", 262)} {MeanDistanceString}");
      sb.AppendLine($"{Localization.LocalizeString("Median distance:", 263)} {MedianDistanceString}");
      sb.AppendLine($"{Localization.LocalizeString("Standard deviation:", 264)} {StandardDeviationString}");
      sb.AppendLine($"{Localization.LocalizeString("Maximum distance:", 1950)} {MaxDistanceString}");
      sb.Append($"{Localization.LocalizeString("Minimum distance:", 1951)} {MinDistanceString}");
      return sb.ToString();
    }
  }

  /// <summary>Draws the measured points in their colours and, when asked, the hairs to the closest points.</summary>
  public class PointDeviationConduit : DisplayConduit
  {
    readonly PointDeviationViewModel m_view_model;
    public PointDeviationConduit(PointDeviationViewModel viewModel) { m_view_model = viewModel; }
    public int DrawCount { get; private set; }

    protected override void DrawForeground(DrawEventArgs e)
    {
      // Each view model creates its own conduit, so a conduit skips views of other documents.
      if (e.RhinoDoc?.RuntimeSerialNumber != m_view_model.DocumentSerialNumber)
        return;
      DrawCount++;
      foreach (var r in m_view_model.Results)
      {
        var c = m_view_model.ColorOf(r.distance);
        // The Eto colour is converted to a System.Drawing colour through its ARGB value for the
        // display pipeline.
        var color = System.Drawing.Color.FromArgb(c.ToArgb());
        e.Display.DrawPoint(r.point, PointStyle.RoundControlPoint, 3, color);
        // Points beyond the ignore distance are still drawn, in the ignore colour, but get no
        // hair.
        if (m_view_model.ShowHair && r.distance <= m_view_model.IgnoreDistance)
          e.Display.DrawLine(r.point, r.point + (r.closest - r.point) * m_view_model.HairScale, color);
      }
    }
  }
}
