/*
 * Opens the macro browser with no owner and empty ids, returns its result as the command result,
 * and discards the out value.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.DocObjects;
using Rhino.UI;
using Rhino.UI.Internal.TabPanels;
using Rhino.UI.Internal.TabPanels.Controls;

namespace Commands.Commands.TabPanels
{
  public class MacrosCommand : Rhino.Commands.Command
  {
    public override string EnglishName => LOC.COMMANDNAME("Macros");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      return MacroBrowser.Show(null, Guid.Empty, Guid.Empty, false, true, out var _);
    }    
  }
}
