/*
 * Registers a command whose localized name is TextObject and passes true to the shared base
 * constructor.
 */
using Rhino.Commands;

namespace Commands.Commands
{
    public class RTextObjectCommand : RTextBaseCommand
    {
        public RTextObjectCommand()
            : base(true)
        {
        }

        public override string EnglishName
        {
            get { return Rhino.UI.LOC.COMMANDNAME("TextObject"); }
        }
    }
}
