using System;
using System.IO;
using HostSdk;
using Rhino;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Commands.Tests
{
  /// <summary>
  /// One plug-in for the test run, loaded as the start program loads it; each test types its
  /// command lines and reads what the command line printed.
  /// </summary>
  public static class Session
  {
    static bool g_loaded;

    public static void EnsureLoaded()
    {
      if (g_loaded) return;
      StandInHost.DataFolder = Path.Combine(Path.GetTempPath(), "commands-tests-" + Guid.NewGuid().ToString("N"));
      StandInHost.Start(new StringReader(""), new StringWriter());
      Assert.True(Host.Program.LoadPlugIn(out var error), error);
      g_loaded = true;
    }

    /// <summary>Runs the typed lines (command names and prompt answers) and returns the output.</summary>
    public static string Run(params string[] lines)
    {
      EnsureLoaded();
      var output = new StringWriter();
      RhinoApp.Out = output;
      StandInHost.Input = new StringReader(string.Join("\n", lines) + "\n");
      StandInHost.RunCommandLine();
      return output.ToString();
    }

    /// <summary>A new, empty active document.</summary>
    public static RhinoDoc NewDocument()
    {
      EnsureLoaded();
      return RhinoDoc.Create(null);
    }
  }
}
