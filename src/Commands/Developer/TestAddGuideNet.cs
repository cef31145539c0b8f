/*
 * Hidden command that switches smart tracking on if needed, then repeatedly asks for a line and
 * stores each one as a guide tagged with the document's active space. The guides list is loaded
 * from a document string before the loop and written back after every addition. A display conduit
 * shares that same list and draws the guides for the current space as dashed inference lines. The
 * stored text holds, for each guide, its from point, its to point and its space as an integer.
 * FromDoc reads that text back in the same order.
 */
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestAddGuideNet : Command
  {
    public override string EnglishName { get { return "TestAddGuideNet"; } }
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Smart tracking is changed through a state snapshot: read the current state, set the flag,
      // then write the whole state back.
      if (!SmartTrackSettings.UseSmartTrack)
      {
        SmartTrackSettingsState state = SmartTrackSettings.GetCurrentState();
        state.UseSmartTrack = true;
        SmartTrackSettings.UpdateFromState(state);
      }
      Result rc = Result.Nothing;
      GetLine gline = new GetLine();
      gline.FirstPointPrompt = "Guide base point";
      gline.SecondPointPrompt = "Guide direction";

      // Guides are loaded before the conduit is enabled, so existing guides draw at once. The
      // conduit keeps a reference to this same list, so each guide added later shows on the next
      // redraw.
      CGuides guides = new CGuides();
      guides.FromDoc(doc);
      DrawGuidesConduit conduit = new DrawGuidesConduit(guides);
      conduit.Enabled = true;

      while (true)
      {
        Rhino.Geometry.Line line;
        // Any result other than Success, such as Enter or Escape, ends the loop, and that result
        // is what the command returns.
        rc = gline.Get(out line);
        if (rc != Result.Success)
          break;

        Guide guide = new Guide();
        guide.line = line;
        guide.activeSpace = doc.ActiveSpace;

        guides.Add(guide);
        // The whole list is re-serialized after each addition, so the document string stays
        // current even if the user cancels on a later pass.
        guides.ToDoc(doc);

        gline.FirstPointPrompt = "Guide base point. Press Enter when done.";
      }

      return rc;
    }
  }

  class DrawGuidesConduit : Rhino.Display.DisplayConduit
  {
    private CGuides m_guides;
    public DrawGuidesConduit(CGuides guides)
    {
      m_guides = guides;
    }
    protected override void DrawOverlay(Rhino.Display.DrawEventArgs e)
    {
      base.DrawOverlay(e);
      RhinoViewport viewport = e.Display.Viewport;
      if (null == viewport)
        return;
      // Iterates over the shared list, so it reflects guides added after the conduit was created.
      for (int i = 0; i < m_guides.Count(); i++)
      {
        // Only guides whose stored space matches the document's active space are drawn.
        if (m_guides[i].activeSpace == e.RhinoDoc.ActiveSpace)
          e.Display.DrawInferenceLine(m_guides[i].line.m_from, m_guides[i].line.m_to, SmartTrackSettings.GuideColor, DisplayPipeline.InferenceLineType.Dash);
      }
    }
  }

  class Guide
  {
    public Rhino.Geometry.Line line;
    public ActiveSpace activeSpace;
  }

  class CGuides : List<Guide>
  {
    public CGuides()
    {
      // Only when _key has no stored value is _oldkey read. Its value is then deleted and stored
      // again under _key.
      _key = ".RhinoGuides";
      _oldkey = "RhinoGuides";
    }
    public string _key;
    public string _oldkey;

    public bool ToDoc(RhinoDoc doc)
    {
      if (null == doc)
        return false;
      string s = string.Empty;

      // Example: guides A and B give "A.from A.to spaceA B.from B.to spaceB". Points use G17 so
      // the coordinates parse back with full double precision.
      for (int i = 0; i < this.Count; i++)
      {
        Guide guide = this[i];
        if (null == guide)
          continue;

        // The separator goes only before guides after the first, so the string never starts with a
        // space.
        if (i > 0)
          s += " ";

        s += string.Format("{0} {1} {2}",
          guide.line.From.ToString("G17", null),
          guide.line.To.ToString("G17", null),
          (int)guide.activeSpace);
      }
      doc.Strings.SetString(_key, s);
      return true;

    }

    private static int ParsePoint(string input, out Point3d result)
    {
      result = Point3d.Unset;
      // FromDoc treats the returned value as the number of characters consumed, with zero meaning
      // no point was read.
      return UnsafeNativeMethods.RHC_RhinoParsePoint2(input, ref result);
    }


    public bool FromDoc(RhinoDoc doc)
    {
      if (null == doc)
        return false;

      string s = doc.Strings.GetValue(_key);
      // A null value means the key is absent, which triggers the lookup of the other key.
      if (null == s)
      {
        s = doc.Strings.GetValue(_oldkey);
        if (null == doc.Strings.GetValue(_oldkey))
          return false;
        doc.Strings.Delete(_oldkey);
        doc.Strings.SetString(_key, s);
      }

      // The list is cleared first, so loading replaces its contents rather than appending to them.
      Clear();
      int count;
      int index = 0;
      for (; ; )
      {
        // Each pass consumes a from point, a to point and a space number in that order, advancing
        // index past each one. A zero count at any step stops parsing and drops the partial guide.
        // An empty string stops at the first point.
        count = ParsePoint(s.Substring(index), out Point3d pt0);
        if (0 == count)
          break;

        index += count;

        count = ParsePoint(s.Substring(index), out Point3d pt1);
        if (0 == count)
          break;
        var line = new Rhino.Geometry.Line(pt0, pt1);

        index += count;

        double spaceValue;
        var settings = new StringParserSettings();
        count = StringParser.ParseNumber(s.Substring(index), s.Length - index, StringParserSettings.DefaultParseSettings, ref settings, out spaceValue);
        if (0 == count)
          break;

        index += count;

        Guide guide = new Guide
        {
          line = line,
          activeSpace = (ActiveSpace)((int)spaceValue)
        };
        Add(guide);
      }
      return false;
    }
  }
}
