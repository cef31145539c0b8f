/*
 * Asks native code to close the render window; only when that call returns true does it force a
 * collection of every GC generation and wait for pending finalizers before returning Success,
 * otherwise it returns Nothing.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;

namespace Commands.Commands
{ 
  public class CloseRenderWindowCommand : Command
  {
    public override string EnglishName
    {
      get { return "CloseRenderWindow"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if ( UnsafeNativeMethods.RHC_CloseRenderWindow() )
      {
        GC.Collect(Int32.MaxValue, GCCollectionMode.Forced);
        GC.WaitForPendingFinalizers();

        return Result.Success;  
      }
      else return Result.Nothing;
    }
  }
}
