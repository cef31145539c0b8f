/*
 * Records the document's stored animation as numbered image files and writes an HTML page that
 * plays them back. RunCommand checks that the frame count matches the stored camera and target
 * points and gathers the output folder, pass count and run-afterwards choice. It then calls
 * RenderAnimation and, only if that succeeds, WriteHtml. RenderAnimation may recompute points from
 * path curves and changes display mode, curve visibility and lighting for the run. It calls
 * RecordFrame once per frame, then restores those changes. The shared AnimationProperties object
 * has its points, FileExtension, CurrentFrame, LightIndex and Images rewritten along the way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Render;

namespace Commands.Commands.Developer
{
  /// <summary>
  /// ScriptRunner style lets this command run other commands through RhinoApp.RunScript, as
  /// RecordFrame and RunCommand do for rendering and for opening the page.
  /// </summary>
  [CommandStyle(Style.ScriptRunner)]
  public class RecordAnimation : Command
  {
    public override string EnglishName => "RecordAnimation";
    public override string LocalName => Rhino.UI.LOC.COMMANDNAME(nameof(RecordAnimation));

    /// <summary>
    /// Appends points sampled from path, evenly spaced in curve parameter rather than in length.
    /// Camera and target lists both come from here, and fly and isCamera choose which samples are
    /// kept so the two lists line up. Nothing is added for a null path or a frameCount below 1, and
    /// points is never cleared first.
    /// </summary>
    private void GetPathPoints(Curve path, int frameCount, List<Point3d> points, bool fly, bool isCamera)
    {
      if (path == null)
        return;

      if (frameCount < 1)
        return;

      if (frameCount == 1)
      {
        points.Add(path.PointAtStart);
        return;
      }

      var start = 0;
      var count = frameCount;
      // Open paths give frameCount samples that include both ends. Closed or fly paths get one
      // extra interval and skip the start, e.g. frameCount 4 on a closed curve takes samples 1..4
      // of 4 intervals, so the start point (equal to the end) is not used twice.
      if (fly || path.IsClosed)
      {
        count++;
        start = 1;
      }

      var domain = path.Domain;
      // count-1 is at least 1 here because frameCount is at least 2. Example: domain 0..12 with
      // count 4 gives step 4 and samples at 0, 4, 8, 12.
      var step = Math.Abs(domain.Max - domain.Min) / (count - 1);
      // Skip the last point for Fly (first last point == first point)
      if (fly && isCamera)
      {
        // A fly camera drops back to samples 0..n-1 while a fly target keeps 1..n. For example,
        // frameCount 4 on domain 0..8 gives camera parameters 0, 2, 4, 6 and targets 2, 4, 6, 8,
        // keeping each target one step ahead along the path.
        count--;
        start = 0;
      }

      for (var i = start; i < count; i++)
      {
        var pt = path.PointAt(domain.Min + i * step);
        // Invalid evaluations are dropped, so the list can hold fewer than frameCount points.
        if (pt.IsValid)
          points.Add(pt);
      }
    }

    /// <summary>
    /// Resolves the curve behind pathRef and fills points from it. Returns true when the list holds
    /// any point; callers replace the stored camera or target array only on true, otherwise the
    /// previous array stays.
    /// </summary>
    private bool HandlePath(AnimationProperties animationProperties, ObjRef pathRef, List<Point3d> points, bool fly, bool isCamera)
    {
      var path = pathRef.Curve();
      if (path != null)
      {
        if (animationProperties.FrameCount == 1)
          points.Add(path.PointAtStart);
        else
          GetPathPoints(path, animationProperties.FrameCount, points, fly, isCamera);
      }

      return points.Count > 0;
    }


    /// <summary>
    /// Rebuilds CameraPoints and TargetPoints from the referenced path curves for path and
    /// flythrough captures; other capture types pass through unchanged and return true.
    /// </summary>
    private bool RecalculateAnimation(RhinoDoc doc, AnimationProperties animationProperties)
    {
      switch (animationProperties.CaptureType)
      {
        // Path capture uses separate camera and target curves, each sampled in non-fly mode with
        // the same frame count, and each array is replaced independently.
        case AnimationProperties.CaptureTypes.path:
          {
            var cameraPoints = new List<Point3d>();
            var targetPoints = new List<Point3d>();
            var cameraRef = new ObjRef(doc, animationProperties.CameraPathId);
            if (HandlePath(animationProperties, cameraRef, cameraPoints, false, true))
              animationProperties.CameraPoints = cameraPoints.ToArray();

            var targetRef = new ObjRef(doc, animationProperties.TargetPathId);
            if (HandlePath(animationProperties, targetRef, targetPoints, false, false))
              animationProperties.TargetPoints = targetPoints.ToArray();
          }
          break;
        case AnimationProperties.CaptureTypes.flythrough:
          {
            var cameraPoints = new List<Point3d>();
            var targetPoints = new List<Point3d>();
            var cameraRef = new ObjRef(doc, animationProperties.CameraPathId);
            if (animationProperties.FrameCount == 1)
            {
              // With one frame the camera sits at the curve start and looks at its end.
              var curve = cameraRef.Curve();
              if (curve != null)
              {
                cameraPoints.Add(curve.PointAtStart);
                targetPoints.Add(curve.PointAtEnd);
                animationProperties.CameraPoints = cameraPoints.ToArray();
                animationProperties.TargetPoints = targetPoints.ToArray();
                break;
              }
              if (HandlePath(animationProperties, cameraRef, cameraPoints, true, true) &&
                  HandlePath(animationProperties, cameraRef, targetPoints, true, false))
              {
                animationProperties.CameraPoints = cameraPoints.ToArray();
                animationProperties.TargetPoints = targetPoints.ToArray();
                break;
              }
              return false;
            }
          }
          break;
      }

      return true;
    }

    /// <summary>
    /// Saves one frame into FolderName as AnimationName_NNNNN.FileExtension and appends the saved
    /// name to Images; e.g. name walk, frame 7, extension jpg gives walk_00007.jpg. Frames go
    /// through the renderer when RenderFull or RenderPreview is set, or for day and sun captures
    /// shown in Raytraced mode. All other frames are a viewport capture. A false return stops the
    /// recording loop.
    /// </summary>
    private bool RecordFrame(RhinoDoc doc, AnimationProperties animationProperties, Rhino.Display.RhinoView view, int currentFrame, int numberOfPassesForRealtimeMode)
    {
      var fileName = $"{animationProperties.AnimationName}_{currentFrame:00000}.{animationProperties.FileExtension}";
      var filepath = Path.Combine(animationProperties.FolderName, fileName);
      if (string.IsNullOrWhiteSpace(animationProperties.FolderName) || string.IsNullOrWhiteSpace(filepath))
        return false;
      var useRaytraced = animationProperties.CaptureType == AnimationProperties.CaptureTypes.day_animation ||
                         animationProperties.CaptureType == AnimationProperties.CaptureTypes.sun_animation;
      var render = animationProperties.RenderFull ||
                   (animationProperties.DisplayMode == Rhino.Display.DisplayModeDescription.RaytracedId && useRaytraced);

      if (render || animationProperties.RenderPreview)
      {
        // The path is placed inside double quotes in a script command, so a path containing a
        // quote is refused.
        if (filepath.Contains("\""))
          return false;
        // The window produced by _Render or _RenderPreview is saved under filepath and then closed
        // before the next frame.
        if (RhinoApp.RunScript(doc.RuntimeSerialNumber, render ? "_Render" : "_RenderPreview", false))
        {
          // A transparent background is saved as .png, and Images records the saved name.
          if (doc.RenderSettings.TransparentBackground)
            filepath = Path.ChangeExtension(filepath, ".png");
          var script = "_-SaveRenderWindowAs \"" + filepath + "\"";
          RhinoApp.RunScript(doc.RuntimeSerialNumber, script, false);
          RhinoApp.RunScript(doc.RuntimeSerialNumber, "_CloseRenderWindow", false);
          // Here the recorded name comes from filepath, so it carries .png when the background is
          // transparent.
          animationProperties.Images = animationProperties.Images.Append(Path.GetFileName(filepath)).ToArray();
          return true;
        }
        return false;
      }
      // Viewport capture needs the view and uses its active viewport size with axes, grid and
      // transparency turned off; numberOfPassesForRealtimeMode sets the passes given to a realtime
      // display mode.
      if (view == null)
        return false;

      var capture = new Rhino.Display.ViewCapture
      {
        Width = view.ActiveViewport.Size.Width,
        Height = view.ActiveViewport.Size.Height,
        ScaleScreenItems = false,
        DrawAxes = false,
        DrawGrid = false,
        DrawGridAxes = false,
        TransparentBackground = false,
         RealtimeRenderPasses = numberOfPassesForRealtimeMode
      };
      // pause OpenGL rendering, so we can change the camera as we wish without it
      // doing weird stuff in parallel!
      var realtimeDisplayMode = view.RealtimeDisplayMode;
      if (realtimeDisplayMode != null)
        realtimeDisplayMode.Paused = true;


      // Force Rhino autorsave to tile autosaves so each tile doesn't overwrite previous tiles
      UnsafeNativeMethods.RHC_RegisterAutosaveForTiledCapture(true);
      var bmp = capture.CaptureToBitmap(view);
      System.Drawing.Imaging.ImageFormat format;
      // Only the exact strings jpg, bmp and tiff pick those encoders; any other extension, png
      // included, is written as PNG under the requested extension. RenderAnimation lowers the case
      // and strips dots first, so .JPG arrives here as jpg.
      switch (animationProperties.FileExtension)
      {
        case "jpg":
          format = System.Drawing.Imaging.ImageFormat.Jpeg;
          break;
        case "bmp":
          format = System.Drawing.Imaging.ImageFormat.Bmp;
          break;
        case "tiff":
          format = System.Drawing.Imaging.ImageFormat.Tiff;
          break;
        default:
          format = System.Drawing.Imaging.ImageFormat.Png;
          break;
      }
      bmp.Save(filepath, format);
      // get rid of system bitmap object
      bmp.Dispose();
      UnsafeNativeMethods.RHC_RegisterAutosaveForTiledCapture(false);
      // The bare file name is recorded rather than the full path, so the HTML page refers to
      // images by name.
      animationProperties.Images = animationProperties.Images.Append(fileName).ToArray();

      // Unpause realtime display
      var realtimeDisplayMode1 = view.RealtimeDisplayMode;
      if (realtimeDisplayMode1 != null)
        realtimeDisplayMode1.Paused = false;

      return true;
    }


    /// <summary>
    /// Keeps one light for the whole recording. The first call adds it and stores its table index
    /// in LightIndex, and later calls modify that same entry. RenderAnimation deletes it afterwards
    /// and resets LightIndex to -1, so the next recording adds a fresh light.
    /// </summary>
    private void ReplaceLight(RhinoDoc doc, AnimationProperties animationProperties, Light light)
    {
      var index = animationProperties.LightIndex;
      if (index >= 0)
      {
        doc.Lights.Modify(index, light);
      }
      else
      {
        index = doc.Lights.Add(light);
        animationProperties.LightIndex = index;
      }
    }

    /// <summary>
    /// Hides the curve only if it exists and is visible, and reports whether it did, so the caller
    /// shows again only curves this command hid.
    /// </summary>
    private bool HidePathCurve(RhinoDoc doc, Guid curveGuid)
    {
      ObjRef refcurve = new ObjRef(doc, curveGuid);
      if (refcurve.Object() != null && refcurve.Object().IsHidden == false)
      {
        doc.Objects.Hide(refcurve, true);
        return true;
      }
      return false;
    }

    private void ShowPathCurve(RhinoDoc doc, Guid curveGuid)
    {
      ObjRef refcurve = new ObjRef(doc, curveGuid);
      if (refcurve.Object() != null)
      {
        doc.Objects.Show(refcurve, true);
      }
    }


    /// <summary>
    /// Validates the view and path ids, prepares the scene, records FrameCount frames, then undoes
    /// its changes. It returns Failure before any scene change when the viewport name is blank or
    /// unknown, or a required path id is empty. A failed frame ends the loop, but the cleanup below
    /// still runs.
    /// </summary>
    private Result RenderAnimation(RhinoDoc doc, AnimationProperties animationProperties, int numberOfPassesForRealtimeDisplay)
    {
      // show the user where the animation is being rendered..
      Rhino.UI.StatusBar.ShowProgressMeter(doc.RuntimeSerialNumber, 0, animationProperties.FrameCount, string.Format("0 / {0}", animationProperties.FrameCount), false, true);

      // find the view...
      var viewName = animationProperties.ViewportName.Trim();
      if (string.IsNullOrWhiteSpace(viewName))
        return Result.Failure;

      var view = doc.Views.Find(viewName, false);
      if (view == null)
         return Result.Failure;

      var rval = true;
      //Recalculate camera points and target points, so FlyThrough can parameter change at any time,
      //no need to manually click "Recalculate" button on the command line
      var restorePathCurveVisibility = false;
      var restoreTargetPathCurveVisibility = false;
      // Path captures need both curves and flythrough needs the camera curve. Points are
      // recomputed from them so edited curves take effect, and the curves are hidden during
      // recording. Other capture types use the stored points as they are.
      if (animationProperties.CaptureType == AnimationProperties.CaptureTypes.path)
      {
        if (!animationProperties.CameraPathId.Equals(Guid.Empty))
          if (!animationProperties.TargetPathId.Equals(Guid.Empty))
          {
            RecalculateAnimation(doc, animationProperties);
            restorePathCurveVisibility |= HidePathCurve(doc, animationProperties.CameraPathId);
            restoreTargetPathCurveVisibility |= HidePathCurve(doc, animationProperties.TargetPathId);
          }
          else
            return Result.Failure;
        else
          return Result.Failure;
      }
      else if (animationProperties.CaptureType == AnimationProperties.CaptureTypes.flythrough)
      {
        if (!animationProperties.CameraPathId.Equals(Guid.Empty))
        {
          RecalculateAnimation(doc, animationProperties);
          restorePathCurveVisibility |= HidePathCurve(doc, animationProperties.CameraPathId);
        }
        else
          return Result.Failure;
      }

      // Normalized to lower case without dots, e.g. .JPG becomes jpg, to match RecordFrame's
      // format switch and file names.
      animationProperties.FileExtension = animationProperties.FileExtension.Replace(".", "");
      animationProperties.FileExtension = animationProperties.FileExtension.ToLowerInvariant();

      // Day and sun captures animate a directional light instead of the camera. The sun is turned
      // off for them, and sunWasOn remembers whether to turn it back on.
      var usesLights = animationProperties.CaptureType == AnimationProperties.CaptureTypes.day_animation |
                       animationProperties.CaptureType == AnimationProperties.CaptureTypes.sun_animation;
      // Turn OFF sun light for day and sun animations..
      var sunWasOn = doc.Lights.Sun.Enabled;
      if (usesLights)
      {
        if (sunWasOn)
        {
          doc.Lights.Sun.BeginChange(Rhino.Render.RenderContent.ChangeContexts.Program);
          doc.Lights.Sun.Enabled = false;
          doc.Lights.Sun.EndChange();
        }
      }
      // Switch viewport display mode as well..
      var saveDisplayMode = view.ActiveViewport.DisplayMode;
      // Day and sun captures set to Raytraced are shown in Rendered mode in the viewport, while
      // RecordFrame still sends those frames through the renderer.
      var displayMode = Rhino.Display.DisplayModeDescription.GetDisplayMode(
        animationProperties.DisplayMode == Rhino.Display.DisplayModeDescription.RaytracedId && usesLights ?
        Rhino.Display.DisplayModeDescription.RenderedId :
        animationProperties.DisplayMode);

      view.ActiveViewport.DisplayMode = displayMode;


      // Frame i reads CameraPoints[i] and TargetPoints[i], so both arrays must hold at least
      // FrameCount points; RunCommand checks their lengths before any recalculation.
      for (var i = 0; i < animationProperties.FrameCount; i++)
      {
        animationProperties.CurrentFrame = i;
        var camPoint = animationProperties.CameraPoints[i];
        var targetPoint = animationProperties.TargetPoints[i];

        // For day and sun captures the two points set the light position and a direction from
        // camera point toward target point; otherwise they place and aim the viewport camera.
        if (usesLights)
        {
          var newLight = new Light
          {
            LightStyle = LightStyle.WorldDirectional,
            Location = camPoint,
            Direction = targetPoint - camPoint,
            ShadowIntensity = 1
          };
          ReplaceLight(doc, animationProperties, newLight);
        }
        else
        {
          view.ActiveViewport.SetCameraLocation(camPoint, false);
          view.ActiveViewport.SetCameraDirection(targetPoint - camPoint, false);
          view.ActiveViewport.SetCameraTarget(targetPoint, false);
        }

        // RhinoApp.Wait lets Rhino process pending work before and after the redraw, so the new
        // camera or light is drawn before the frame is saved.
        RhinoApp.Wait();
        view.Redraw();
        RhinoApp.Wait();

        if (!RecordFrame(doc, animationProperties, view, i, numberOfPassesForRealtimeDisplay))
        {
          rval = false;
          break;
        }

        // show the user how things are progressing
        Rhino.UI.StatusBar.ShowProgressMeter(doc.RuntimeSerialNumber, 0, animationProperties.FrameCount, string.Format("0 / {0}", animationProperties.FrameCount), false, true);
        // The counter shows the zero-based index, e.g. 9/10 for the last of ten frames.
        Rhino.UI.StatusBar.UpdateProgressMeter(doc.RuntimeSerialNumber, string.Format("{0}/{1}", i, animationProperties.FrameCount), i, true);

        RhinoApp.Wait();
        view.Redraw();
        RhinoApp.Wait();
      }

      // Cleanup restores the display mode, removes the per-recording light, re-enables the sun if
      // it was on before, and shows curves hidden at the start.
      view.ActiveViewport.DisplayMode = saveDisplayMode;
      view.Redraw();
      RhinoApp.Wait();

      // Clean up...

      if (usesLights && animationProperties.LightIndex >= 0)
      {
        doc.Lights.Delete(animationProperties.LightIndex, true);
        animationProperties.LightIndex = -1;
      }

      if (sunWasOn)
      {
        doc.Lights.Sun.BeginChange(Rhino.Render.RenderContent.ChangeContexts.Program);
        doc.Lights.Sun.Enabled = true;
        doc.Lights.Sun.EndChange();
      }
      if (restorePathCurveVisibility)
        ShowPathCurve(doc, animationProperties.CameraPathId);

      if (restoreTargetPathCurveVisibility)
        ShowPathCurve(doc, animationProperties.TargetPathId);

      Rhino.UI.StatusBar.HideProgressMeter(doc.RuntimeSerialNumber);
      doc.Views.Redraw();

      return rval ? Result.Success : Result.Failure;
    }

    /// <summary>
    /// Writes an HTML page with inline JavaScript that steps through Images every FRAME_DELAY (75
    /// ms). The page has start/stop and step buttons, a loop checkbox and a frame caption, and it
    /// is saved to HtmlFullPath.
    /// </summary>
    private bool WriteHtml(AnimationProperties animationProperties)
    {
      string fs = "<HTML>\n <HEAD>\n  <TITLE>" + animationProperties.HtmlFileName + "</TITLE>\n </HEAD>\n <BODY onLoad=\"Load()\">\n <FONT FACE=VERDANA SIZE=2><B>";
      fs += animationProperties.HtmlFileName;
      fs += "</B><BR>\n\t<IMG BORDER=1 STYLE=\"border-color:black\" ID=\"animated_image\"><BR>\n";
      fs += "<FONT FACE=COURIER SIZE=2>\n";
      fs += "<SPAN ID=\"frame_title\" STYLE=\"position:relative;left:0;top:-15;color:black;background-color:white;padding:1px;border-width:1px;border-style:solid;border-color:black;display:inline;\"></SPAN>\n";
      fs += "&nbsp;</FONT><BR>\n";
      fs += "  <BUTTON ID=\"btnToggle\" onClick=\"start_stop()\" onDblClick=\"start_stop()\">";
      fs += Rhino.UI.Localization.LocalizeString("Stop", 420);
      fs += "</BUTTON>&nbsp;\n";
      fs += "<BUTTON ID=\"btnFirst\" onClick=\"firstFrame()\" onDblClick=\"firstFrame()\" STYLE=\"width:35\">&lt;&lt;</BUTTON>&nbsp;\n";
      fs += "  <BUTTON ID=\"btnPrev\" onClick=\"prevFrame()\" onDblClick=\"prevFrame()\" STYLE=\"width:35\">&lt;</BUTTON>&nbsp;\n";
      fs += "  <BUTTON ID=\"btnNext\" onClick=\"nextFrame()\" onDblClick=\"nextFrame()\" STYLE=\"width:35\">&gt;</BUTTON>&nbsp;\n";
      fs += "  <BUTTON ID=\"btnLast\" onClick=\"lastFrame()\" onDblClick=\"lastFrame()\" STYLE=\"width:35\">&gt;&gt;</BUTTON>\n";
      fs += "  <FONT SIZE=1>\n  <BR><BR>&nbsp;&nbsp;&nbsp;<INPUT ID=\"checkLoop\"";
      fs += "\" TYPE=\"checkbox\" style=\"width:13;height:13;\">";
      fs += Rhino.UI.Localization.LocalizeString("Loop continuously", 1897);
      fs += "\n  <BR>&nbsp;&nbsp;&nbsp;<INPUT ID=\"checkCounter\" TYPE=\"checkbox\" CHECKED onClick=\"showCounter(this.checked)\" style=\"width:13;height:13;\">";
      fs += Rhino.UI.Localization.LocalizeString("Show frame counter", 2242);
      fs += "\n  </FONT>\n  <P>\n  <FONT COLOR=888888 SIZE=1>";
      fs += Rhino.UI.Localization.LocalizeString("Animation created in", 2243);
      fs += " <A TARGET=_blank HREF=\"http://www.cad-vendor.example\"><FONT COLOR=7777ff SIZE=1>Rhino</FONT></A>.</FONT>\n";
      fs += " </BODY>\n</HTML>\n\n";
      fs += "<STYLE>\n";
      fs += "  button {width:75;height:25;font-family:mssansserif;font-size:8pt}\n";
      fs += "</STYLE>\n";
      fs += "<SCRIPT LANGUAGE=\"JavaScript\">\n";
      fs += "  var FRAME_DELAY = 75;\n";
      fs += "  var timeoutID;\n";
      // ImageCount and the Images[i].src lines come from Images, one entry per saved frame.
      fs += "  var ImageCount = " + $"{animationProperties.Images.Length}" + ";\n";
      fs += "  var Images = new Array();\n";
      fs += "  for( i=0; i < ImageCount; i++ )\n  \tImages[i] = new Image();\n";
      fs += "\n";
      fs += "  var currentImageIndex = 0;\n";
      fs += "  var bDisplayDate = ";
      // bDisplayDate is 1 for day and sun captures, making the caption show Dates[n] instead of
      // the frame number.
      int v = 0;
      if (animationProperties.CaptureType == AnimationProperties.CaptureTypes.day_animation || animationProperties.CaptureType == AnimationProperties.CaptureTypes.sun_animation)
        v = 1;
      fs += $"{v};\n";
      fs += $"  var Dates = new Array({animationProperties.Dates.Length});\n";
      for (int i = 0; i < animationProperties.Images.Length; i++)
      {
        fs += $"Images[{i}].src = \"";
        fs += animationProperties.Images[i];
        fs += "\";\n";
      }
      fs += "\n";
      for (int i = 0; i < animationProperties.Dates.Length; i++)
      {
        // Each date becomes a one-line JavaScript string literal, so it is trimmed and its
        // newlines removed.
        fs += $"Dates[{i}] = \"{animationProperties.Dates[i].Trim().Replace("\n", "")}\";\n";
      }
      fs += "\n";
      fs += "\n";
      fs += "  function Load() {\n";
      fs += "    begin_animation();\n";
      fs += "  }\n\n";
      fs += "  function begin_animation() {\n";
      fs += "    stop_animation();\n";
      fs += "  \tEnableCtrls(\"stop\");\n";
      fs += "  \trun();\n";
      fs += "        bRunning = true;\n";
      fs += "  }\n\n";
      fs += "  function stop_animation() {\n";
      fs += "  \tEnableCtrls(\"start\");\n";
      fs += "  \tclearTimeout( timeoutID );\n";
      fs += "        bRunning = false;\n";
      fs += "  }\n\n";
      fs += "  function start_stop() {\n";
      fs += "    if (bRunning) {\n";
      fs += "      stop_animation();\n";
      fs += "    }\n";
      fs += "    else {\n";
      fs += "      begin_animation();\n";
      fs += "    }\n";
      fs += "  }\n\n";
      // run re-arms the timer only while nextFrame returns true. Reaching the end without Loop
      // checked stops the animation and rewinds to the first frame.
      fs += "  function run() {\n";
      fs += "  \tif (nextFrame())\n";
      fs += "    \ttimeoutID = setTimeout( \"run()\", FRAME_DELAY );\n";
      fs += "  }\n\n";
      fs += "  function firstFrame() {\n";
      fs += "\tcurrentImageIndex = 0;\n";
      fs += "  \tdocument.all.animated_image.src = Images[currentImageIndex].src;\n";
      fs += "  \tDisplayCaption(currentImageIndex)\n";
      fs += "  }\n\n";
      fs += "  function prevFrame() {\n";
      fs += "  \tcurrentImageIndex--;\n";
      fs += "  \tif( currentImageIndex < 0 )\n";
      fs += "  \t\tcurrentImageIndex= Images.length - 1;\n";
      fs += "  \tdocument.all.animated_image.src = Images[currentImageIndex].src;\n";
      fs += "  \tDisplayCaption(currentImageIndex)\n";
      fs += "  }\n\n";
      fs += "  function nextFrame() {\n";
      fs += "  \tcurrentImageIndex++;\n";
      fs += "  \tbRetVal = true;\n";
      fs += "  \tif( currentImageIndex >= Images.length ) {\n";
      fs += "  \t  if (document.all('checkLoop').checked) {\n";
      fs += "    \t\tcurrentImageIndex = 0;\n";
      fs += "  \t  }\n";
      fs += "  \t  else {\n";
      fs += "  \t    stop_animation();\n";
      fs += "  \t    currentImageIndex = 0;\n";
      fs += "  \t    bRetVal = false;\n";
      fs += "        return bRetVal;\n";
      fs += "  \t  }\n";
      fs += "  \t}\n";
      fs += "  \tdocument.all.animated_image.src = Images[currentImageIndex].src;\n";
      fs += "  \tDisplayCaption(currentImageIndex)\n";
      fs += "  \treturn bRetVal;\n";
      fs += "  }\n\n";
      fs += "  function lastFrame() {\n";
      fs += "\tcurrentImageIndex = Images.length - 1;\n";
      fs += "  \tdocument.all.animated_image.src = Images[currentImageIndex].src;\n";
      fs += "  \tDisplayCaption(currentImageIndex)\n";
      fs += "  }\n\n";
      fs += " function DisplayCaption(nFrameNumber) {\n";
      // The caption counts frames from 1 and is replaced by the date when bDisplayDate is set.
      fs += "\t  document.all.frame_title.innerHTML =  (nFrameNumber + 1)\n";
      fs += " if (bDisplayDate) {\n";
      fs += "    \tdocument.all.frame_title.innerHTML = Dates[nFrameNumber];\n";
      fs += " }\n";
      fs += "  }\n\n\n";
      // While playing, the four step buttons are disabled and the toggle reads Stop; stopping
      // enables them and relabels it Start.
      fs += "  function EnableCtrls(sCtl) {\n";
      fs += "\tif (sCtl == \"stop\") {\n";
      fs += "\t\t//document.all(\"btnStop\").disabled = false;\n";
      fs += "\t\t//document.all(\"btnStart\").disabled = true;\n\n";
      fs += "\t\tdocument.all(\"btnFirst\").disabled = true; \n";
      fs += "\t\tdocument.all(\"btnPrev\").disabled = true; \n";
      fs += "\t\tdocument.all(\"btnNext\").disabled = true; \n";
      fs += "\t\tdocument.all(\"btnLast\").disabled = true; \n";
      fs += "                document.all(\"btnToggle\").innerText = \"";
      fs += Rhino.UI.Localization.LocalizeString("Stop", 2244);
      fs += "\";\n\t}\n";
      fs += "\tif (sCtl == \"start\") {\n";
      fs += "\t\t//document.all(\"btnStop\").disabled = true; \n";
      fs += "\t\t//document.all(\"btnStart\").disabled = false;\n\n";
      fs += "\t\tdocument.all(\"btnFirst\").disabled = false;\n";
      fs += "\t\tdocument.all(\"btnPrev\").disabled = false;\n";
      fs += "\t\tdocument.all(\"btnNext\").disabled = false;\n";
      fs += "\t\tdocument.all(\"btnLast\").disabled = false;\n";
      fs += "                document.all(\"btnToggle\").innerText = \"";
      fs += Rhino.UI.Localization.LocalizeString("Start", 2245);
      fs += "\";\n\t}\n  }\n\n";
      fs += "  function showCounter(bShow) {\n";
      fs += "    if (bShow) {\n";
      fs += "      document.all('frame_title').style.display = \"inline\";\n";
      fs += "    }\n";
      fs += "    else {\n";
      fs += "      document.all('frame_title').style.display = \"none\";\n";
      fs += "    }\n";
      fs += "  }\n";

      fs += "</SCRIPT>\n";


      // The page is written in one piece once the whole string is built, and the method returns
      // true after writing.
      var sw = File.CreateText(animationProperties.HtmlFullPath);
      sw.Write(fs);
      sw.Flush();
      sw.Close();
      return true;
    }

    /// <summary>
    /// The folder defaults to FolderName, then to the DefaultOutputFolder advanced setting, then to
    /// the user's Personal folder.
    /// </summary>
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var runAnimation = false;

      // Get default settings from the document for things to show the user
      var animationProperties = doc.AnimationProperties;
      
      var folder = animationProperties.FolderName;

      // Try Rhino.FileSystem.DefaultFolder... fall back to the user's home folder if that's not set.
      if (string.IsNullOrEmpty(folder))
      {
        using (var s = new Rhino.Runtime.InteropWrappers.StringHolder())
        {
          UnsafeNativeMethods.CRhAdvancedSettings_GetString(Rhino.Runtime.AdvancedSetting.DefaultOutputFolder, s.NonConstPointer());
          folder = s.ToStringSafe();
        }

        if (folder == "")
          folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
      }

      // Validate that animation properties are set correctly so we can use them as the default values for
      // the recording options.
      if (animationProperties.FrameCount < 1 || animationProperties.FrameCount != animationProperties.CameraPoints.Length || animationProperties.FrameCount != animationProperties.TargetPoints.Length)
      {
        // Reached when no animation is stored or the point arrays don't match FrameCount, e.g.
        // FrameCount 30 with 29 target points.
        RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("No animation is currently set. There is nothing to record", 2246));
        return Result.Failure;
      }

      var runAnimationOpt = new OptionToggle(runAnimation, Rhino.UI.Localization.LocalizeCommandOptionValue("No", 2256), Rhino.UI.Localization.LocalizeCommandOptionValue("Yes", 2257));
      // Realtime passes default to 50 and are limited to 1..100000.
      var numberOfPassesForRealtimeDisplayOpt = new OptionInteger(50, 1, 100000);


      var go = new GetOption();
      go.SetCommandPrompt(Rhino.UI.Localization.LocalizeString("Press Enter to start recording", 2247));
      go.AcceptNothing(true);
      // Options are cleared and re-added on each pass so TargetFolder shows the folder just
      // chosen. Enter (Nothing) ends the loop and starts recording, and a cancelled get fails the
      // command.
      while (true)
      {
        go.ClearCommandOptions();
        var idx1_foldername = go.AddOption(Rhino.UI.Localization.LocalizeCommandOptionName("TargetFolder", 2253), new Rhino.UI.LocalizeStringPair(folder, folder));
        go.AddOptionToggle(Rhino.UI.Localization.LocalizeCommandOptionName("RunAnimation", 2254), ref runAnimationOpt);
        go.AddOptionInteger(Rhino.UI.Localization.LocalizeCommandOptionName("NumberOfPassesForRealtimeDisplay", 2255), ref numberOfPassesForRealtimeDisplayOpt);

        var res = go.Get();
        if (go.CommandResult() != Result.Success)
          return Result.Failure;
        if (go.Result() == GetResult.Nothing)
          break;

        if (res == GetResult.Option)
        {
          if (go.Option().Index == idx1_foldername)
          {
            // Interactive runs browse with a folder dialog and keep the old folder if it is
            // cancelled; scripted runs read the folder as a string.
            if (mode == RunMode.Interactive)
            {
              Eto.Forms.SelectFolderDialog dlg = new Eto.Forms.SelectFolderDialog();
              var localized = Rhino.UI.Localization.LocalizeString("Rhino Animation - Browse for Folder", 2248);
              dlg.Title = localized;
              if (dlg.ShowDialog(Rhino.UI.RhinoEtoApp.MainWindow) == Eto.Forms.DialogResult.Ok)
                folder = dlg.Directory;
            }
            else
            {
              var gs = RhinoGet.GetString(Rhino.UI.Localization.LocalizeString("Enter target folder", 2249), false, ref folder);
              if (gs != Result.Success)
                return gs;
            }
          }
        }
      }

      if (string.IsNullOrWhiteSpace(folder))
      {
        RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("Target folder for animation incorrect", 2250));
        return Result.Failure;
      }

      // The chosen folder is written back to the document's settings before rendering, and the
      // folder is created if missing.
      animationProperties.FolderName = folder;
      doc.AnimationProperties = animationProperties;

      // create the animation folder if it doesn't exist
      Directory.CreateDirectory(animationProperties.FolderName);

      // render
      var rc = RenderAnimation(doc, animationProperties, numberOfPassesForRealtimeDisplayOpt.CurrentValue);
      // HTML is written only after every frame recorded successfully.
      if (rc != Result.Success)
        return rc;

      // write out html...
      var result = WriteHtml(animationProperties);
      if (!result)
      {
        RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("Problem writing HTML file", 2251));
        return Result.Failure;
      }

      RhinoApp.WriteLine(Rhino.UI.Localization.LocalizeString("HTML file written to:", 2252));
      RhinoApp.WriteLine(animationProperties.HtmlFullPath);

      // The page is opened through a quoted _Run argument, so this is skipped when the toggle is
      // off or the path contains a quote.
      if (runAnimationOpt.CurrentValue && !animationProperties.HtmlFullPath.Contains("\""))
        RhinoApp.RunScript(doc.RuntimeSerialNumber, "! _Run \"" + animationProperties.HtmlFullPath + "\"", false);

      return Result.Success;
    }
  }
}
