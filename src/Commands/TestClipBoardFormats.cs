/*
 * A hidden diagnostic command that prints every format name the Windows Forms clipboard data
 * object reports, one per command-line line, then returns Success.
 */
using System;
using System.Windows.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Commands.Commands
{
  [System.Runtime.InteropServices.Guid("688B2C59-9A1F-4053-A184-B821ED6DB6F7")]
  [CommandStyle(Style.Hidden)]
  public class TestClipBoardFormats : Command
  {
    public TestClipBoardFormats()
    {
      _instance = this;
    }

    private static TestClipBoardFormats _instance;

    ///<summary>The only instance of the TestClipBoardFormats command.</summary>
    public static TestClipBoardFormats Instance => _instance;

    public override string EnglishName => nameof(TestClipBoardFormats);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var data = Clipboard.GetDataObject();
      // Only the format names are listed. None of the clipboard content is read or converted here.
      foreach (var format in data.GetFormats())
      {
        RhinoApp.WriteLine(format);
      }

      return Result.Success;
    }
  }
}
