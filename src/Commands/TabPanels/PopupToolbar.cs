/*
 * Asks for a toolbar name and passes it, together with the document's serial number, to a named
 * host callback that pops up that toolbar. The command is transparent, so it can run while another
 * command is active. When that command is picking a point or an object, toolbar focus is flagged
 * before the callback runs.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;
using Rhino.UI.Internal.RuiIo;
using Rhino.Input.Custom;

namespace Commands.Commands.TabPanels
{
  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Transparent)]
  public class PopupToolbar : Command
  {
    public override string EnglishName => LOC.COMMANDNAME("PopupToolbar");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      string toolbar_name = string.Empty;
      Result ru = RhinoGet.GetString(Rhino.UI.Localization.LocalizeString("Name of toolbar to open", this, 2559), true, ref toolbar_name);
      if (ru != Result.Success)
        return ru;

      // An empty or blank name ends quietly with Nothing instead of Failure.
      if (string.IsNullOrWhiteSpace(toolbar_name))
        return Result.Nothing;
      if (RhinoGet.InGetPoint(doc) || RhinoGet.InGetObject(doc))
      {
        UnsafeNativeMethods.RHC_RhSetToolbarHasFocusInGet();
      }
      using (var argsP = new Rhino.Runtime.NamedParametersEventArgs())
      {
        argsP.Set("toolBarName", toolbar_name);
        // A null document sends serial number 0.
        argsP.Set("docSN", doc?.RuntimeSerialNumber ?? 0);
        Rhino.Runtime.HostUtils.ExecuteNamedCallback("Rhino.UI.Internal.NamedCallbacks.PopUpToolBar", argsP);
      }
      return Result.Success;

    }

  }
}
