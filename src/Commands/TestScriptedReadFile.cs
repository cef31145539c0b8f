/*
 * A hidden test command that imports one file from a fixed path when it exists, and otherwise does
 * nothing. It returns Success either way.
 */
using System;
using System.IO;
using Rhino;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.Input.Custom;

namespace Commands.Commands
{
  [System.Runtime.InteropServices.Guid("93942283-A86C-4E4D-A6B9-01078C3419C8")]
  [CommandStyle(Style.Hidden)]
  public class TestScriptedReadFile : Command
  {
    public TestScriptedReadFile()
    {
      _instance = this;
    }

    private static TestScriptedReadFile _instance;

    ///<summary>The only instance of the TestScriptedReadFile command.</summary>
    public static TestScriptedReadFile Instance => _instance;

    public override string EnglishName => nameof(TestScriptedReadFile);

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var filename = @"C:\Users\jdoe\Desktop\untitled.fbx";
      if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
      {
        var options = new FileReadOptions();
        // ImportMode merges the file into the current document instead of opening it. BatchMode
        // runs the read without interactive prompts.
        options.ImportMode = true;
        options.BatchMode = true;

        // The read's return value is not checked, so a failed import still reports Success.
        RhinoDoc.ReadFile(filename, options);
      }

      return Result.Success;
    }
  }
}
