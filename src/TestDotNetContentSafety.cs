/*
 * Renames the default material's render content and its top-level parent. It then forces a garbage
 * collection, waits for finalizers and pumps the application 100 times before printing the
 * parent's name.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;

[CommandStyle(Style.Hidden)]
public class TestDotNetContentSafety : Command
{
  public override string EnglishName => "TestDotNetContentSafety";

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    var renderMao = Material.DefaultMaterial.RenderMaterial;
    renderMao.Name = "Named";
    var material = renderMao.TopLevelParent;
    material.Name = "Renamed";
    GC.Collect();
    GC.WaitForPendingFinalizers();
    for (var i = 0; i < 100; i++) RhinoApp.Wait();
    RhinoApp.WriteLine("Default content name =" + material.Name);

    return Result.Success;
  }
}
