/*
 * Hidden test command that opens, closes or navigates the web browser panel. An interactive run
 * only opens the panel. A scripted run loops over a command-line prompt offering Navigate and a
 * Yes/No/Toggle Visible list, and it re-reads panel visibility on each pass. Navigating stores the
 * trimmed address in the shared view model instance and opens the panel if it is hidden. Pressing
 * Enter ends the command with success, and any other input cancels it.
 */
using Rhino.Commands;

namespace Commands.Commands
{
    [CommandStyle(Style.Hidden)]
    public class WebBrowserCommand : Command
    {
        public override string EnglishName => "TestWebBrowser";
        protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
        {
            // Registers the panel before its id is opened or queried below.
            Rhino.UI.DialogPanels.WebBrowserPanel.Register();

            var id = Rhino.UI.DialogPanels.WebBrowserPanel.PanelId;

            // Interactive mode skips the prompt entirely.
            if( mode == RunMode.Interactive )
            {
                Rhino.UI.Panels.OpenPanel(id);
                return Result.Success;
            }

            while( true )
            {
                var visible = Rhino.UI.Panels.IsPanelVisible(id);
                // Maps visibility to the list default, so a visible panel selects Yes (0) and a
                // hidden one selects No (1).
                var visibleIndex = visible ? 0 : 1;

                var go = new Rhino.Input.Custom.GetOption();
                go.SetCommandPrompt("Choose web browser option");
                // Accepting nothing lets Enter return GetResult.Nothing, which breaks the loop
                // with success.
                go.AcceptNothing(true);

                string[] onOff = { "Yes", "No", "Toggle" };

                int index_navigate = go.AddOption("Navigate");
                int index_visible = go.AddOptionList("Visible", onOff, visibleIndex);

                var get = go.Get();

                if( get == Rhino.Input.GetResult.Option )
                {
                    var option = go.Option();

                    if( option == null )
                        return Result.Failure;

                    var index = option.Index;

                    if( index == index_navigate )
                    {
                        var gs = new Rhino.Input.Custom.GetString();
                        gs.SetCommandPrompt("Web address or URL");
                        // Offers the current address as the default so that Enter keeps it.
                        gs.SetDefaultString(Rhino.UI.DialogPanels.WebBrowserViewModel.Instance.Address);

                        gs.Get();

                        if( gs.CommandResult() != Result.Success )
                            return gs.CommandResult();

                        var str = gs.StringResult();
                        str = str?.Trim();

                        // An entry of only spaces, such as "  ", trims to empty and ends the
                        // command with Nothing.
                        if( string.IsNullOrEmpty(str) )
                            return Result.Nothing;


                        Rhino.UI.DialogPanels.WebBrowserViewModel.Instance.Address = str;

                        if( !visible )
                        {
                            Rhino.UI.Panels.OpenPanel(id);
                        }
                    }
                    else if( index == index_visible )
                    {
                        // Clamps the list index to the three entries, 0 to 2.
                        visibleIndex = Rhino.RhinoMath.Clamp(option.CurrentListOptionIndex, 0, 2);

                        if( visibleIndex == 0 )
                        {
                            if( !visible )
                            {
                                Rhino.UI.Panels.OpenPanel(id);
                            }
                        }
                        else if( 1 == visibleIndex )
                        {
                            if( visible )
                            {
                                Rhino.UI.Panels.ClosePanel(id);
                            }
                        }
                        else if( 2 == visibleIndex )
                        {
                            if( visible )
                            {
                                Rhino.UI.Panels.ClosePanel(id);
                            }
                            else
                            {
                                Rhino.UI.Panels.OpenPanel(id);
                            }
                        }
                    }
                    else
                    {
                        return Result.Cancel;
                    }
                    // Prompts again so the list default shows the new visibility.
                    continue;
                }
                else if( get == Rhino.Input.GetResult.Nothing )
                {
                    break;
                }
                // Any other result, such as pressing Escape, cancels the command.
                return Result.Cancel;
            }
            return Result.Success;
        }
    }
}
