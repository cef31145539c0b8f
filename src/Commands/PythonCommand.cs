using System.IO;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;

namespace Commands.Commands
{
  /// <summary>
  /// A command made from a Python script embedded in the plug-in's assembly.
  /// </summary>
  class PythonCommand : Command
  {
    readonly string m_name;

    public PythonCommand(string commandName, string resourceName)
    {
      m_name = commandName;
      ResourceName = resourceName;
    }

    public override string EnglishName => m_name;
    public string ResourceName { get; }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      string script;
      using (var stream = GetType().Assembly.GetManifestResourceStream(ResourceName))
      {
        if (stream == null)
          return Result.Failure;
        using (var reader = new StreamReader(stream))
          script = reader.ReadToEnd();
      }
      var python = PythonScript.Create();
      if (python == null)
      {
        RhinoApp.WriteLine("Unable to run {0}: Python is not available.", EnglishName);
        return Result.Failure;
      }
      return python.ExecuteScript(script) ? Result.Success : Result.Failure;
    }
  }

  /// <summary>
  /// A Python command whose name starts with Test: hidden like the other test commands.
  /// </summary>
  [CommandStyle(Style.Hidden)]
  class PythonTestCommand : PythonCommand
  {
    public PythonTestCommand(string commandName, string resourceName) : base(commandName, resourceName)
    {
    }
  }
}
