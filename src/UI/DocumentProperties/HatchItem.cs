using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Rhino.DocObjects;
using Rhino.UI;

namespace Commands.UI.DocumentProperties
{
  /// <summary>One row of the hatch pattern list: the pattern, its shown name and what may be done to it.</summary>
  class HatchItem : ViewModel
  {
    string m_name;
    public string Name
    {
      get => m_name;
      set => SetProperty(value, ref m_name);
    }

    public HatchPattern HatchPattern { get; set; }
    public bool CanDelete { get; set; }
    public bool CanRename { get; set; }
  }

  /// <summary>Draws the preview of a hatch pattern: its lines, or a filled box for a solid fill.</summary>
  class DrawHatchPattern : Drawable
  {
    readonly HatchPattern m_pattern;

    public DrawHatchPattern(HatchPattern pattern)
    {
      m_pattern = pattern;
      Paint += (sender, e) => Draw(e.Graphics, new RectangleF(0, 0, Width, Height));
    }

    public HatchPattern HatchPattern => m_pattern;

    void Draw(Graphics graphics, RectangleF bounds)
    {
      if (m_pattern == null || !m_pattern.IsValid || bounds.Width < 1 || bounds.Height < 1)
        return;
      var color = ThemeSettings.Content.Text.Enabled;
      var preview = m_pattern.CreatePreviewGeometry((int)bounds.Width, (int)bounds.Height, 0.0);
      if (preview.Length == 0)
        graphics.FillRectangle(color, bounds);
      // The preview's y axis points up, the screen's down.
      foreach (var line in preview)
        graphics.DrawLine(color, (float)line.From.X, (float)-line.From.Y, (float)line.To.X, (float)-line.To.Y);
    }
  }
}
