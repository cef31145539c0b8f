/*
 * A hidden command that shows a status-bar progress meter and advances it on a worker thread until
 * the loop ends or Escape is pressed. The worker reports through Progress<int>, whose callback
 * updates the meter. A shared flag set by the Escape handler stops the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Rhino;
using Rhino.Commands;
using Rhino.UI;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestStatusBarProgressMeter : Command
  {
    public override string EnglishName => nameof(TestStatusBarProgressMeter);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Run is async void, so the command returns success while the loop is still running.
      Run();
      return Result.Success;
    }

    async void Run()
    {
      StatusBar.ShowProgressMeter(0, 30, "test progress", true, true);
      RhinoApp.EscapeKeyPressed += OnEscapePressed;
      _escapePressed = false;

      // Kick our Task off on a new (non-UI) thread.
      Progress<int> progress = new Progress<int>(value => { StatusBar.UpdateProgressMeter(value, true); });
      await Task.Run(() => { 
        RunLoop(progress); 
      });
    }

    void RunLoop(IProgress<int> progress)
    {
      // Do the actual work
      for(int i=0; !_escapePressed && i<30; i++)
      {
        progress?.Report(i);
        Thread.Sleep(500);
      }

      // Hiding the meter and unsubscribing run on the worker thread after the loop ends.
      StatusBar.HideProgressMeter();
      RhinoApp.EscapeKeyPressed -= OnEscapePressed;
    }

    void OnEscapePressed(object sender, EventArgs e)
    {
      _escapePressed = true;
    }

    bool _escapePressed;
  }
}
