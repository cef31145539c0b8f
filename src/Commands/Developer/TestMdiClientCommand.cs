/*
 * A hidden command that shows the MDI floating form test for the current document and always
 * reports success.
 */
using Commands.Commands.Developer;
using Rhino.Commands;
using Rhino.UI.Internal.TabPanels.Controls;
using Rhino;
using Eto.Forms;
using Eto.Drawing;
using Rhino.UI;
using Command = Rhino.Commands.Command;

namespace Commands.Commands.Developer
{
  /// <summary>
  /// Test basic functionality of the MDIFloatingForm
  /// </summary>
  [CommandStyle(Style.Hidden)]
  public class TestMdiClientCommand : Command
  {
    public override string EnglishName => "TestMdiClient";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Shows the test form for the document passed in.
      MDIFloatingFormTest.ShowForDocument(doc);
      return Result.Success;
    }
  }
}
