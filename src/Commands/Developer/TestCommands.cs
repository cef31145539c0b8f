/*
 * Hidden developer test commands, plus a helper class that queries objects through a named host
 * callback. Four commands follow one pattern: they offer on/off/toggle options for a boolean
 * application setting and write the chosen value back. The rest exercise geometry calls (ribbon
 * offset, shrink wrap), open a mesh properties dialog, translate selected objects to a center
 * point, or reselect clipping planes listed by a view model. Each SectionToolsCall method puts a
 * mode number and the object's runtime serial number into an argument bag, runs the "SectionTools"
 * callback and reads one named value back. It falls back to false, -1 or Point3d.Unset when the
 * value is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using static Rhino.PersistentSettings;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.DialogPanels;
using Rhino.UI.ViewModels;
using static Rhino.UI.Localization;
using Task = System.Threading.Tasks.Task;

namespace Commands.Commands.Developer
{
  /// <summary>
  /// Static query wrappers for the "SectionTools" named callback. Every method differs only in the
  /// mode number it sends, the result key it reads and the fallback it returns, so a new query
  /// follows the same three steps: set "mode" and "sn", execute the callback, then read the key.
  /// </summary>
  class SectionToolsCall
  {
    /// <summary>
    /// Sends mode 123 and returns the boolean the callback stores under "result", or false when
    /// that key is absent, for example when nothing answers the callback.
    /// </summary>
    public static bool IsSectionObject(Rhino.DocObjects.ObjRef obj)
    {
      // The callback writes its answers into this same args object, so every read must happen
      // inside the using block, before the object is disposed.
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 123);
        // The object is passed by runtime serial number rather than as an ObjRef, so the callback
        // receives only a plain value through the named-parameter bag.
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("result", out bool result)) return result;
      }
      return false;
    }

    /// <summary>
    /// Mode 2 reads "ArrowSize" as a double. The -1 fallback marks "no value returned", so callers
    /// should test for it before using the size.
    /// </summary>
    public static double GetArrowSize(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 2);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetDouble("ArrowSize", out double arrow_size)) return arrow_size; // arrow size
      }
      return -1;
    }

    /// <summary>
    /// Mode 3 reads "OutputSurface". Like the other boolean queries, a missing key yields false, so
    /// "absent" and "false" cannot be told apart by the caller.
    /// </summary>
    public static bool IsOutputSurface(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 3);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("OutputSurface", out bool result)) return result;
      }
      return false;
    }

    /// <summary>
    /// Mode 4 reads "OutputHatch". It falls back to false when the key is not set.
    /// </summary>
    public static bool IsOutputHatch(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 4);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("OutputHatch", out bool result)) return result;
      }
      return false;
    }

    /// <summary>
    /// Mode 5 reads "AllVisible". It falls back to false.
    /// </summary>
    public static bool IsAllVisible(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 5);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("AllVisible", out bool result)) return result;
      }
      return false;
    }

    /// <summary>
    /// Mode 6 reads "AttBySource". It falls back to false.
    /// </summary>
    public static bool IsAttBySource(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 6);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("AttBySource", out bool result)) return result;
      }
      return false;
    }

    /// <summary>
    /// Mode 7 reads "AttByLayer". It falls back to false.
    /// </summary>
    public static bool IsAttByLayer(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 7);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("AttByLayer", out bool result)) return result;
      }
      return false;
    }

    /// <summary>
    /// Mode 10 reads "LayoutSurface". It falls back to false.
    /// </summary>
    public static bool IsLayoutSurface(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 10);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("LayoutSurface", out bool result)) return result;
      }
      return false;
    }

    /// <summary>
    /// Mode 11 reads "LayoutHatch". It falls back to false.
    /// </summary>
    public static bool IsLayoutHatch(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 11);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("LayoutHatch", out bool result)) return result;
      }
      return false;
    }

    /// <summary>
    /// Mode 12 reads "LayoutBackground". It falls back to false.
    /// </summary>
    public static bool IsLayoutBackground(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 12);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("LayoutBackground", out bool result)) return result;
      }
      return false;
    }

    /// <summary>
    /// Mode 13 reads the integer stored under "GripState", not a key named after the method. It
    /// returns -1 when the key is not set.
    /// </summary>
    public static int GetGripLocation(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 13);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetInt("GripState", out int state)) return state;
      }
      return -1;
    }

    /// <summary>
    /// Mode 14 reads "Angle" as a double. It returns -1 when the key is absent.
    /// </summary>
    public static double GetAngle(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 14);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetDouble("Angle", out double angle)) return angle;
      }
      return -1;
    }

    /// <summary>
    /// Mode 15 reads the key "LayoutLabel", whose name differs from the method name. It falls back
    /// to false.
    /// </summary>
    public static bool IsShowLabel(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 15);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("LayoutLabel", out bool result)) return result;
      }
      return false;
    }

    /// <summary>
    /// Mode 16 reads "ParallelProjection". It falls back to false.
    /// </summary>
    public static bool IsParallelProjection(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 16);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("ParallelProjection", out bool result)) return result;
      }
      return false;
    }

    /// <summary>
    /// Mode 17 reads "PerspectiveProjection". It falls back to false.
    /// </summary>
    public static bool IsPerspectiveProjection(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 17);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("PerspectiveProjection", out bool result)) return result;
      }
      return false;
    }

    /// <summary>
    /// Mode 18 reads "LayoutPlacementPoint". It returns Point3d.Unset when the key is absent, so
    /// callers should check IsValid before using the point.
    /// </summary>
    public static Point3d GetPlacementPoint(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 18);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetPoint("LayoutPlacementPoint", out Point3d point)) return point;
      }
      return Point3d.Unset;
    }

    /// <summary>
    /// Mode 19 reads "LayoutTargetPoint". Like the placement point, it falls back to Point3d.Unset.
    /// </summary>
    public static Point3d GetTargetPoint(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 19);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetPoint("LayoutTargetPoint", out Point3d point)) return point;
      }
      return Point3d.Unset;
    }

    /// <summary>
    /// Mode 20 reads "LayoutExists". It falls back to false.
    /// </summary>
    public static bool IsLayout(Rhino.DocObjects.ObjRef obj)
    {
      using (var args = new NamedParametersEventArgs())
      {
        args.Set("mode", 20);
        args.Set("sn", obj.RuntimeSerialNumber);
        HostUtils.ExecuteNamedCallback("SectionTools", args);
        if (args.TryGetBool("LayoutExists", out bool result)) return result;
      }
      return false;
    }
  }

  [CommandStyle(Style.Hidden)]
  public class TestCopyUserTextSeparator : Command
  {
    public override string EnglishName => "TestUserTextCopySeparator";

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      // In the "UserTextCopySeparator" setting, true means comma and false means tab. The current
      // value is read here only to show it in the prompt.
      var currentChoice = RhinoAppSettings.GetBool("UserTextCopySeparator", false);
      var current = LocalizeString("Tab", 2640);
      if (currentChoice)
        current = LocalizeString("Comma", 2641);

      var go = new GetOption();
      go.SetCommandPrompt(string.Format(LocalizeString("Set User Text Copy Separator - ({0})", 2642), current));
      int idxComma = go.AddOption(LocalizeString("Comma", 2643));
      int idxTab = go.AddOption(LocalizeString("Tab", 2644));
      // The Toggle option's index is not stored, because any option that is neither Comma nor Tab
      // reaches the final else branch and flips the setting.
      go.AddOption(LocalizeString("Toggle", 1799));

      go.Get();

      // A cancelled prompt (Escape) returns before the setting changes, so the stored value stays
      // as it was.
      if (go.CommandResult() != Result.Success)
        return go.CommandResult();

      var useCommaCopyUserTexts = RhinoAppSettings.GetBool("UserTextCopySeparator", false);

      // For example, if the setting is false (Tab) and the user picks Toggle, the else branch
      // stores !false, which is true (Comma). Picking Comma or Tab stores that value regardless of
      // the current one.
      if (go.OptionIndex() == idxComma)
        RhinoAppSettings.SetBool("UserTextCopySeparator", true);
      else if (go.OptionIndex() == idxTab)
        RhinoAppSettings.SetBool("UserTextCopySeparator", false);
      else
        RhinoAppSettings.SetBool("UserTextCopySeparator", !useCommaCopyUserTexts);

      return Result.Success;
    }
  }

  [CommandStyle(Style.Hidden)]
  public class TestSavePdfTo3dmPath : Command
  {
    public override string EnglishName => "TestSavePdfTo3dmPath";

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      var go = new GetOption();
      go.SetCommandPrompt(LocalizeString("Default PDF save dialog to 3dm Path?", 1795));
      int idxOn = go.AddOption(LocalizeString("On", 1796));
      int idxOff = go.AddOption(LocalizeString("Off", 1797));
      go.AddOption(LocalizeString("Toggle", 1799));

      go.Get();

      if (go.CommandResult() != Result.Success)
        return go.CommandResult();
      // "CustomPdfSavePath" is read after the prompt, and only the Toggle branch below uses it,
      // storing its inverse.
      bool useCustomPdfSavePath = RhinoAppSettings.GetBool("CustomPdfSavePath", false);

      if (go.OptionIndex() == idxOn)
        RhinoAppSettings.SetBool("CustomPdfSavePath", true);
      else if (go.OptionIndex() == idxOff)
        RhinoAppSettings.SetBool("CustomPdfSavePath", false);
      else
        RhinoAppSettings.SetBool("CustomPdfSavePath", !useCustomPdfSavePath);

      return Result.Success;
    }
  }

  [CommandStyle(Style.Hidden)]
  public class TestUseHatchDropDown : Command
  {
    public override string EnglishName => "TestUseHatchDropDown";

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      var go = new GetOption();
      go.SetCommandPrompt("Hatch Drop Down Method");
      int idxOn = go.AddOption(LocalizeCommandOptionName("Show", 666));
      int idxOff = go.AddOption(LocalizeCommandOptionName("Hide", 669));
      go.AddOption(LocalizeCommandOptionName("Toggle", 670));

      go.Get();

      if (go.CommandResult() != Result.Success)
        return go.CommandResult();
      // The same on/off/toggle pattern, applied to "UseHatchDropDown". Show stores true, Hide
      // stores false, and Toggle inverts the current value.
      bool val = RhinoAppSettings.GetBool("UseHatchDropDown", false);

      if (go.OptionIndex() == idxOn)
        RhinoAppSettings.SetBool("UseHatchDropDown", true);
      else if (go.OptionIndex() == idxOff)
        RhinoAppSettings.SetBool("UseHatchDropDown", false);
      else
        RhinoAppSettings.SetBool("UseHatchDropDown", !val);

      return Result.Success;
    }
  }

  [CommandStyle(Style.Hidden)]
  public class TestRibbonOffsetSdk : Command
  {
    public override string EnglishName => "TestRibbonOffsetSDK";

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      // Uses the first preselected curve, ignoring every other selected object. With no curve
      // selected, the command returns Cancel and adds nothing.
      var curveToOffset = doc.Objects.GetSelectedObjects(false, false).FirstOrDefault(c => c.ObjectType == Rhino.DocObjects.ObjectType.Curve)?.Geometry as Curve;
      if (curveToOffset == null)
        return Result.Cancel;
      // Fixed test inputs, with distance 6, blend radius 1 and location (50,0,0) in world units.
      // Only the tolerance comes from the document.
      var parameters = new RibbonOffsetParameters
      {
        AlignCrossSections = false,
        BlendRadius = 1.0,
        OffsetTolerance = doc.ModelAbsoluteTolerance,
        OffsetDistance = 6.0,
        OffsetLocation = new Point3d(50,0,0),
        RibbonSurfaceGenerationMethod = RibbonOffsetSurfaceMethod.Blend
      };
      // Each out list is checked for null and emptiness before use. Results are added to the
      // document in this order: surfaces, then blend cross sections, offset cross sections and
      // finally the offset curve.
      var offsetCurve = curveToOffset.RibbonOffset(parameters, out var blendCrossSections, out var offsetCrossSections, out var surfaces);
      if (surfaces != null && surfaces.Any())
      {
        foreach (var s in surfaces)
        {
          doc.Objects.AddBrep(s);
        }
      }
      if (blendCrossSections != null && blendCrossSections.Any())
      {
        foreach (var c in blendCrossSections)
        {
          doc.Objects.AddCurve(c);
        }
      }  
      if (offsetCrossSections != null && offsetCrossSections.Any())
      {
        foreach (var c in offsetCrossSections)
        {
          doc.Objects.AddCurve(c);
        }
      }
      if (offsetCurve != null)
      {
        doc.Objects.AddCurve(offsetCurve);
      }  

      return Result.Success;
    }
  }

  [CommandStyle(Style.Hidden)]
  public class TestShrinkWrap : Command
  {
    public override string EnglishName => "TestShrinkWrapGeometry";

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      // Holds the geometry of every selected object. Only the else branch uses this list. The
      // point-cloud branch uses just the first selected object.
      var selected = doc.Objects.GetSelectedObjects(false, false).Select(go => go.Geometry).ToList();
      var fromObject = doc.Objects.GetSelectedObjects(false, false).FirstOrDefault();
    
      // The mesh edge length scales with the whole document, not the selection. For example, a
      // document box from (0,0,0) to (100,100,0) has a diagonal of about 141.4, which gives a
      // target edge length of about 1.414.
      var boxBoundingBox = doc.Objects.BoundingBox;
      double meshTargetEdgeLength = boxBoundingBox.Diagonal.Length / 100;
      
      var sw_params = new ShrinkWrapParameters
      {
        TargetEdgeLength = meshTargetEdgeLength,
        Offset = 0.0,
        SmoothingIterations = 0,
        InflateVerticesAndPoints = true,
        FillHolesInInputObjects = true,
        PolygonOptimization = 10
      };

      // With nothing selected, fromObject and geometry are null, so control takes the else branch
      // with an empty geometry list.
      var geometry = fromObject?.Geometry;
      if (geometry is PointCloud ptc)
      {

        var gc = new GetCancel();
        // The same cancel token goes to both Task.Run and ShrinkWrap, so a cancel can stop the
        // task before it starts or while it runs.
        var task = Task.Run(() => Mesh.ShrinkWrap(ptc, sw_params, gc.Token), gc.Token);
        // Waits on the background task while GetCancel watches for the user's cancel request. Only
        // after this returns is the result read.
        gc.Wait(task, doc);
        var mesh = task.Result;
        if(mesh!=null)
          doc.Objects.AddMesh(mesh);
      }
      else
      {
        var gc = new GetCancel();
        // Non-point-cloud inputs use the overload that takes a geometry list, with render-mesh
        // quality meshing parameters passed to it.
        var task = Task.Run(() => Mesh.ShrinkWrap(selected, sw_params, MeshingParameters.QualityRenderMesh, gc.Token), gc.Token);
        gc.Wait(task, doc);
        var mesh = task.Result;
        if (mesh != null)
          doc.Objects.AddMesh(mesh);
      }
      
      // A redraw is needed so the added mesh appears. The command returns Success whether or not a
      // mesh was produced.
      doc.Views.Redraw();
      return Result.Success;
    }
  }

  [CommandStyle(Style.Hidden)]
  public class TestLinetypeUsage : Command
  {
    public override string EnglishName => "TestLinetypeUsage";

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      var go = new GetOption();
      go.SetCommandPrompt("Linetype usage visibility");
      int idxOn = go.AddOption(LocalizeCommandOptionName("Show", 666));
      int idxOff = go.AddOption(LocalizeCommandOptionName("Hide", 669));
      go.AddOption(LocalizeCommandOptionName("Toggle", 670));

      go.Get();

      if (go.CommandResult() != Result.Success)
        return go.CommandResult();
      // The same on/off/toggle pattern, applied to "LinetypeUsage". Toggle stores the inverse of
      // the value read here.
      bool val = RhinoAppSettings.GetBool("LinetypeUsage", false);

      if (go.OptionIndex() == idxOn)
        RhinoAppSettings.SetBool("LinetypeUsage", true);
      else if (go.OptionIndex() == idxOff)
        RhinoAppSettings.SetBool("LinetypeUsage", false);
      else
        RhinoAppSettings.SetBool("LinetypeUsage", !val);

      return Result.Success;
    }
  }

  [CommandStyle(Style.Hidden)]
  public class TestMeshDialog : Command
  {
    public override string EnglishName => "TestMeshDialog";

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      var dialog = new DetailedMeshPropertiesDialog(doc);
      // Shows the detailed mesh properties dialog semi-modally, with the main Rhino window as its
      // owner.
      dialog.ShowSemiModal(doc, RhinoEtoApp.MainWindow);
      return Result.Success;
    }
  }

  [CommandStyle(Style.Hidden)]
  public class TestCenterObjects : Command
  {
    public override string EnglishName => "TestCenterObjects";

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      // CPlane centering uses the CPlane origin.  It does not use the CPlane plane.
      var optionToggleCPlane = new OptionToggle(true, "No", "Yes");
      // When PerObject is off, all objects move by one shared vector taken from their combined
      // bounding box, so their relative placement is kept.
      var optionTogglePerObject = new OptionToggle(false, "No", "Yes");

      var go = new GetObject();
      go.SetCommandPrompt("Select Objects To Center");
      go.EnablePreSelect(true, true);
      go.EnablePressEnterWhenDonePrompt(true);
      go.AcceptNothing(false);
      go.GroupSelect = true;

      // Requires at least one object. The 0 means there is no upper limit, and the earlier setup
      // allows preselected objects and group selection.
      go.GetMultiple(1, 0);
      if (go.Result() != Rhino.Input.GetResult.Object)
        return Result.Cancel;

      if (go.Objects() == null)
        return Result.Cancel;

      GetOption goCenteringChoices = new GetOption();
      goCenteringChoices.SetCommandPrompt("Select Centering Method");
      goCenteringChoices.AddOptionToggle("CPlane", ref optionToggleCPlane);
      goCenteringChoices.AddOptionToggle("PerObject", ref optionTogglePerObject);

      // Each click on an option flips that toggle and prompts again. Any other result, including
      // Enter or cancel, ends the loop, and centering proceeds with the current toggle values.
      while (true)
      {
        goCenteringChoices.Get();
        if (goCenteringChoices.Result() != Rhino.Input.GetResult.Option)
          break;
      }

      // Starts unset, so the first Union call takes the first object's box as the starting value.
      BoundingBox totalObjectsBoundingBox = BoundingBox.Unset;
      // The target is the active viewport's CPlane origin, or the world origin (0,0,0) when the
      // CPlane toggle is off.
      var center = doc.Views.ActiveView.ActiveViewport.ConstructionPlane().Origin;
      if (!optionToggleCPlane.CurrentValue)
        center = Point3d.Origin;

      // Accurate bounding boxes (the true argument) are merged into one box around every selected
      // object.
      foreach (BoundingBox objBoundingBox in go.Objects().Select(ro => ro.Geometry().GetBoundingBox(true)))
      {
        totalObjectsBoundingBox.Union(objBoundingBox);
      }

      // Transform each object individually.
      foreach (Rhino.DocObjects.ObjRef objRef in go.Objects())
      {
        // init per object coordinates:
        if (optionTogglePerObject.CurrentValue)
          totalObjectsBoundingBox = objRef.Geometry().GetBoundingBox(true);

        // Moves each object by target minus box center. For example, a box centered at (10,5,0)
        // with the world origin as target moves by (-10,-5,0). The final true replaces the
        // original object with the transformed one.
        doc.Objects.Transform(objRef.ObjectId, Transform.Translation(new Vector3d(center - totalObjectsBoundingBox.Center)), true);
      }

      doc.Views.Redraw();

      return Result.Success;
    }
  }


  /// <summary>
  /// A selection command: the SelCommand base runs the selection and calls SelFilter for each
  /// candidate object to decide whether to select it.
  /// </summary>
  [CommandStyle(Style.Hidden)]
  public class SelectClippingPlanes : SelCommand
  {
    public override string EnglishName => "TestReselectClippingPlanes";

    List<System.Guid> SelectedClippingPlaneIds { get; set; }

    protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
    {
      // Adds no behavior of its own. All the work happens in the base class and SelFilter.
      return base.RunCommand(doc, mode);
    }

    /// <summary>
    /// Selects exactly the objects whose ids appear in the view model's static
    /// SelectedClippingPlaneIds. If that list is null, nothing is selected.
    /// </summary>
    protected override bool SelFilter(Rhino.DocObjects.RhinoObject rhObj)
    {
      if (ClippingPlaneObjectPropertiesViewModel.SelectedClippingPlaneIds == null)
        return false;
      return ClippingPlaneObjectPropertiesViewModel.SelectedClippingPlaneIds.Contains(rhObj.Id);
    }
  }
}
