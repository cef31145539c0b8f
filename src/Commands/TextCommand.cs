/*
 * Registers a command whose localized name is Text and passes false to the shared base
 * constructor. That argument is its only difference from TextObject.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Commands.Commands
{
    public class TextCommand : RTextBaseCommand
    {
        public TextCommand()
          : base(false)
        { }

        public override string EnglishName
        {
            get { return Rhino.UI.LOC.COMMANDNAME("Text"); }
        }
    }
}
