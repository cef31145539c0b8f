/*
 * Runs the text commands' shared flow: it asks for a start point with a Height option, then for a
 * literal string. It builds a text entity on the active view's construction plane at that point.
 * Depending on the subclass's flag, it adds either the text itself or its outline curves. The
 * chosen height stays in a field and carries over to later runs of the same command instance.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Commands.Commands
{
  /// <summary>
  /// Shared base of the text commands: asks for the start point, the height and the text, then
  /// adds a text object in the current annotation style, or, for TextObject, the outline curves
  /// of the text.
  /// </summary>
  public abstract class RTextBaseCommand : Command
  {
    readonly bool m_text_object;
    /// <summary>
    /// -1 means no height has been chosen yet, so the first run takes one from the annotation
    /// style.
    /// </summary>
    double m_height = -1;

    protected RTextBaseCommand(bool textObject)
    {
      m_text_object = textObject;
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var style = doc.DimStyles.Current;
      // For example, a style text height of 2.5 with dimension scale 10 gives a starting height of
      // 25.
      if (m_height <= 0)
        m_height = style.TextHeight * style.DimensionScale;

      // The lower limit 1e-8 keeps the height above zero.
      var height = new OptionDouble(m_height, true, 1e-8);
      var gp = new GetPoint();
      gp.SetCommandPrompt(Localization.LocalizeString("Start point of text", 1159));
      gp.AddOptionDouble("Height", ref height);
      while (true)
      {
        var res = gp.Get();
        // Picking Height stores the new value in the option and asks for the point again.
        if (res == GetResult.Option)
          continue;
        if (res != GetResult.Point)
          return Result.Cancel;
        break;
      }
      m_height = height.CurrentValue;

      var gs = new GetString();
      gs.SetCommandPrompt(Localization.LocalizeString("Text", 1160));
      gs.AcceptNothing(true);
      var rc = gs.GetLiteralString();
      if (rc != GetResult.String && rc != GetResult.Nothing)
        return Result.Cancel;
      // Text of only whitespace trims to empty and is handled like no text at all.
      var text = rc == GetResult.String ? gs.StringResult()?.Trim() : null;
      if (string.IsNullOrEmpty(text))
      {
        RhinoApp.WriteLine(Localization.LocalizeString("No text entered.", 1161));
        return Result.Nothing;
      }

      // Without a view the world XY plane is used; either way the origin moves to the picked
      // point.
      var plane = gp.View()?.ActiveViewport.ConstructionPlane() ?? Plane.WorldXY;
      plane.Origin = gp.Point();
      var entity = TextEntity.Create(text, plane, style, false, 0, 0);
      if (entity == null)
        return Result.Failure;
      // Set after creation so the chosen height replaces the one from the style.
      entity.TextHeight = m_height;

      if (!m_text_object)
      {
        if (doc.Objects.AddText(entity) == Guid.Empty)
          return Result.Failure;
      }
      else
      {
        var curves = entity.CreateCurves(style, false);
        var count = 0;
        foreach (var curve in curves)
          if (doc.Objects.AddCurve(curve) != Guid.Empty)
            count++;
        RhinoApp.WriteLine(string.Format(Localization.LocalizeString("{0} curves added.", 1162), count));
        // No curves added means nothing changed, so the redraw is skipped.
        if (count == 0)
          return Result.Nothing;
      }
      doc.Views.Redraw();
      return Result.Success;
    }
  }
}
