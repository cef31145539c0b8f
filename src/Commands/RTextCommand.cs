/*
 * Exposes the shared text command base under the localized name Text, passing false to the base
 * constructor.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace Commands.Commands
{
  public class RTextCommand : RTextBaseCommand
  {
    public RTextCommand()
      : base(false)
    {
    }

    public override string EnglishName => LOC.COMMANDNAME("Text");
  }
}
