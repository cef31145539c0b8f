/*
 * A hidden command that toggles a persistent Yes/No setting, stored under the command's English
 * name, for showing the test annotation edit page in object properties. The constructor publishes
 * the instance through a static property so other code can read Use. The prompt starts at the
 * current value, and the setting is written only when the answer differs.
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
    public class TestShowTestAnnotationPropertiesPanel : Command
    {
        public TestShowTestAnnotationPropertiesPanel()
        {
            Instance = this;
        }

        public static TestShowTestAnnotationPropertiesPanel Instance { get; private set; }

        public override string EnglishName => nameof(TestShowTestAnnotationPropertiesPanel);

        public bool Use
        {
            get => Settings.GetBool(EnglishName, false);
            private set => Settings.SetBool(EnglishName, value);
        }

        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            bool use = Use;

            // The current setting is passed in as the default, and the prompt updates it in place.
            var rc = RhinoGet.GetBool(
              $"Show the test annotation edit page in object properties",
              true, "No", "Yes", ref use);
            if (rc != Result.Success)
                return rc;
            // Reports Nothing when the user kept the current value, so nothing is written.
            if (use == Use)
                return Result.Nothing;
            Use = use;

            return Result.Success;
        }
    }
}
