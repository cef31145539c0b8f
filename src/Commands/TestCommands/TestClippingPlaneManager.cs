/*
 * A hidden command registers a per-document clipping planes panel and shows or hides it.
 * Interactive runs simply open the panel. Scripted runs prompt for Hide, Show or Toggle and then
 * close or open the panel to match the chosen option.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.UI;
using System;
using Commands.UI;
using DocumentProperties = Rhino.DocObjects.DocumentProperties;

namespace Commands.Commands.TestCommands
{
    [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden)]
    public class TestClippingPlaneManager : Command
    {
        public TestClippingPlaneManager()
        {
            // Each construction overwrites the static Instance with the newest object.
            Instance = this;
        }

        public static TestClippingPlaneManager Instance { get; private set; }

        public override string EnglishName => nameof(TestClippingPlaneManager);

        protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // The panel is registered on every run, before its PanelId is used to open, close or
            // query it.
            Rhino.UI.Panels.RegisterPanel(PlugIn, typeof(ClippingPlaneManagerPanel), Localization.LocalizeString("Clipping Planes", 2373), null, Rhino.Resources.ResourceIds.Tabs_TabClippingPlaneSvg, PanelType.PerDoc);

            Guid panel_id = ClippingPlaneManagerPanel.PanelId;

            // An interactive run skips the prompt and always opens the panel.
            if (mode == RunMode.Interactive)
            {
                Rhino.UI.Panels.OpenPanel(panel_id);
                return Result.Success;
            }

            // Visibility is read before the prompt, so the prompt text and Toggle both act on that
            // state.
            bool is_visible = Rhino.UI.Panels.IsPanelVisible(panel_id);
            string prompt = is_visible ? Localization.LocalizeString("Clipping Plane panel is visible. New value", 2374) :
                Localization.LocalizeString("Clipping Plane panel is hidden. New value", 2375);

            var go = new GetOption();
            go.SetCommandPrompt(prompt);
            int idx_hide = go.AddOption(Localization.LocalizeCommandOptionName("Hide", 2140));
            int idx_show = go.AddOption(Localization.LocalizeCommandOptionName("Show", 2141));
            int idx_toggle = go.AddOption(Localization.LocalizeCommandOptionName("Toggle", 2142));

            go.Get();
            if (go.CommandResult() != Result.Success) return go.CommandResult();

            var option = go.Option();
            // A successful get with no option chosen counts as Failure.
            if (option == null) return Result.Failure;

            int opt_idx = option.Index;

            if (opt_idx == idx_hide) Rhino.UI.Panels.ClosePanel(panel_id);

            else if (opt_idx == idx_show) Rhino.UI.Panels.OpenPanel(panel_id);

            else if (opt_idx == idx_toggle)
            {
                // Toggle inverts the visibility read earlier, so a visible panel closes and a
                // hidden one opens.
                if (is_visible) Rhino.UI.Panels.ClosePanel(panel_id);
                else Rhino.UI.Panels.OpenPanel(panel_id);
            }

            return Result.Success;
        }
    }
}
