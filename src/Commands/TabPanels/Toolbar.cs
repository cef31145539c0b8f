/*
 * Opens the Toolbars options page by running a script in the document's context. Interactive runs
 * use the dialog form, and other runs use the dashed command-line form. The command succeeds only
 * if RunScript reports success.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.UI.Internal.RuiIo;
using Rhino.DocObjects;

namespace Commands.Commands.TabPanels
{
  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.ScriptRunner)]
  public class Toolbar : Command
  {
    public override string EnglishName => LOC.COMMANDNAME("Toolbar");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
 
      if (mode == RunMode.Interactive)
      {
        // doc is dereferenced without a null check, so the command expects a document to be
        // present.
        if (RhinoApp.RunScript(doc.RuntimeSerialNumber, "_NoEcho ! _OptionsPage _Toolbars", true))
          return Result.Success;
      }
      else
      {
        if (RhinoApp.RunScript(doc.RuntimeSerialNumber,"_NoEcho ! _-Options _Toolbars", true))
          return Result.Success;
      }
      return Result.Failure;
  }

  }
}
