/*
 * Creates a package manager UI bound to this command's persistent settings.
 */
using Rhino.Commands;
using Rhino;

namespace Commands.Commands.TestCommands
{

  [System.Runtime.InteropServices.Guid("9e18897a-f029-4e2c-bcee-4168a7838555")]
  [CommandStyle(Style.Hidden)]
  public class TestPackageManager : Command
  {
    public TestPackageManager()
    {
      _instance = this;
    }

    private static TestPackageManager _instance;
    public static TestPackageManager Instance => _instance;

    public override string EnglishName => "TestPackageManager";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The created object is not kept. Any window it opens is handled inside its constructor.
      new UI.PackageManager(Settings);
      return Result.Success;
    }
  }
}
