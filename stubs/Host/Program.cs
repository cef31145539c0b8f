// The start: does the host program's part. Starts the headless UI platform, opens a document,
// loads the plug-in through the host's load sequence and reads the command line from standard
// input until its end or Exit.
using System;
using HostSdk;
using Rhino;

namespace Host
{
  public static class Program
  {
    /// <summary>The plug-in class that the host creates.</summary>
    public const string PlugInTypeName = "Commands.CommandsPlugIn, Commands";

    public static int Main()
    {
      StandInHost.Start(Console.In, Console.Out);
      if (!LoadPlugIn(out var error))
      {
        Console.Error.WriteLine("The plug-in did not load: " + error);
        return 1;
      }
      StandInHost.RunCommandLine();
      return 0;
    }

    /// <summary>Creates the plug-in, runs its load sequence and says what loaded.</summary>
    public static bool LoadPlugIn(out string error)
    {
      error = null;
      try
      {
        var type = Type.GetType(PlugInTypeName, true);
        var plugin = StandInHost.Load(type);
        RhinoApp.WriteLine($"Loaded plug-in {plugin.Name}: {StandInHost.Commands.Count} commands registered.");
        return true;
      }
      catch (Exception ex)
      {
        error = ex.ToString();
        return false;
      }
    }
  }
}
