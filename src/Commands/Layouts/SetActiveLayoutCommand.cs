using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.UI;

namespace Commands.Commands.Layouts
{
  /// <summary>
  /// Makes the page view given by PageViewRuntimeSerialNumber the active view. The layouts panel
  /// sets the number and runs the command, since a script line carries no arguments.
  /// </summary>
  [System.Runtime.InteropServices.Guid("3B0E6C51-8E7B-4B8A-9C41-6F2D6A9E1C27")]
  [CommandStyle(Style.Hidden | Style.Transparent | Style.DoNotRepeat)]
  public class SetActiveLayoutCommand : Rhino.Commands.Command
  {
    public SetActiveLayoutCommand()
    {
      Instance = this;
    }

    public static SetActiveLayoutCommand Instance { get; private set; }

    public uint PageViewRuntimeSerialNumber { get; set; }

    public override string EnglishName => "SetActiveLayout";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var serial_number = PageViewRuntimeSerialNumber;
      PageViewRuntimeSerialNumber = 0;
      if (!(RhinoView.FromRuntimeSerialNumber(serial_number) is RhinoPageView page_view) || page_view.Document != doc)
        return Result.Nothing;

      if (doc.Views.ActiveView != page_view)
        doc.Views.ActiveView = page_view;
      RhinoApp.WriteLine(string.Format(Localization.LocalizeString("Layout \"{0}\" is active.", 2349), page_view.PageName));
      return Result.Success;
    }
  }
}
