/*
 * Hidden command that registers a Drag Strength system panel when the command object is built and
 * stores that object in a static Instance. When run, it asks on the command line whether to show,
 * hide or toggle the panel. The prompt states whether the panel is currently visible or hidden.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.Ui.Internal.DockBars;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestDragStrength : Command
  {
    public TestDragStrength()
    {
      // Instance is reassigned by every construction, so it refers to the command object built
      // most recently.
      Instance = this;
      Panels.RegisterPanel(PlugIn, typeof(DragStrengthPanel), Localization.LocalizeString("Drag Strength", 0), null, PanelType.System);
    }

    public static TestDragStrength Instance { get; private set; }

    public override string EnglishName => "TestETODragStrength";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Visibility is read once, before the prompt. Toggle acts on that reading, so a visible
      // panel is closed and a hidden one is opened.
      return RunCommandLine(Panels.IsPanelVisible(DragStrengthPanel.DockBarId));
    }

    private Result RunCommandLine(bool bVisible)
    {
      string prompt = string.Format(Localization.LocalizeString("{0} window is {1}. New value", 178), (object) Localization.LocalizeCommandName(EnglishName), (object) (!bVisible ? Localization.LocalizeString("hidden", 180) : Localization.LocalizeString("visible", 179)));
      var go = new GetOption();
      go.SetCommandPrompt(prompt);
      var show= go.AddOption(Localization.LocalizeCommandOptionName("Show", 666));
      var hide= go.AddOption(Localization.LocalizeCommandOptionName("Hide", 669));
      var toggle= go.AddOption(Localization.LocalizeCommandOptionName("Toggle", 670));
      go.Get();
      // Any result from the prompt other than Success, such as a cancel, is returned unchanged.
      if (go.CommandResult() != Result.Success)
        return go.CommandResult();
      CommandLineOption commandLineOption = go.Option();

      // The chosen option is matched by index against the three options added above; any other
      // index returns Failure.
      if (commandLineOption.Index == show)
        Panels.OpenPanel(DragStrengthPanel.DockBarId);
      else if (commandLineOption.Index == hide)
        Panels.ClosePanel(DragStrengthPanel.DockBarId);
      else if (commandLineOption.Index == toggle)
      {
        if (bVisible)
          Panels.ClosePanel(DragStrengthPanel.DockBarId);
        else
          Panels.OpenPanel(DragStrengthPanel.DockBarId);
      }
      else
        return Result.Failure;
      return Result.Success;
    }
  }
}
