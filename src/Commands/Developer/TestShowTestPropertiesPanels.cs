/*
 * A hidden command that toggles the persistent "Show" setting controlling the test properties
 * panels. The constructor exposes the instance through a static property so other code can read
 * Show. The prompt starts at the stored value, writes it only if it changed, and then asks for a
 * restart.
 */
using System.Net.Configuration;
using System.Runtime.Remoting.Messaging;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.PlugIns;
using Rhino.UI;
using Rhino.UI.ObjectProperties;

namespace Commands.Commands.Developer
{
    [CommandStyle(Rhino.Commands.Style.Hidden)]
    public class TestShowTestPropertiesPanels : Command
    {
        public static TestShowTestPropertiesPanels Instance { get; private set; }

        public TestShowTestPropertiesPanels()
        {
            Instance = this;
        }

        public override string EnglishName => nameof(TestShowTestPropertiesPanels);

        public bool Show
        {
            get => Settings.GetBool("Show", false);
            private set => Settings.SetBool("Show", value);
        }

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            bool show = Show;

            // The stored value is the prompt's default, and the answer is written back into show.
            var rc = RhinoGet.GetBool(
              $"Show test properties panels",
              true, "Hide", "Show", ref show);
            if (rc != Result.Success)
                return rc;
            // Reports Nothing without writing when the answer matches the stored value.
            if (show == Show)
                return Result.Nothing;
            Show = show;

            // The new value only takes effect after Rhino restarts.
            RhinoApp.WriteLine("You must restart Rhino to apply these changes.");

            return Result.Success;
        }

    }
}
