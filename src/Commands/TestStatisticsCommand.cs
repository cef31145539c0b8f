/*
 * Counts document opens in this command's settings on each BeginOpenDocument event and sends the
 * total to analytics when the application closes. Running the hidden command prints every stored
 * settings key with its string value.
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
  [CommandStyle(Style.Hidden)]
  public class TestStatisticsCommand : Command
  {
    public TestStatisticsCommand()
    {
      // Subscribed in the constructor, so counting starts once the command object exists, whether
      // or not the command ever runs.
      RhinoDoc.BeginOpenDocument += RhinoDoc_BeginOpenDocument;
      RhinoApp.Closing += RhinoApp_Closing;
    }

    private void RhinoApp_Closing(object sender, EventArgs e)
    {
      int count;
      // Nothing is sent if no document was opened, because the key is then never written.
      if (Settings.TryGetInteger("DocumentOpenCount", out count))
      {
        Rhino.Runtime.Analytics.Send("app", "file", "lifetime_opened", (uint)count);
      }
    }

    private void RhinoDoc_BeginOpenDocument(object sender, DocumentOpenEventArgs e)
    {
      int count = Settings.GetInteger("DocumentOpenCount", 0);
      count++;
      Settings.SetInteger("DocumentOpenCount", count);
    }

    public override string EnglishName => LOC.COMMANDNAME("TestStatistics");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      foreach (string k in Settings.Keys)
      {
        RhinoApp.WriteLine("{0}: {1}", k, Settings.GetString(k));
      }
      return Result.Success;
    }
  }
}
