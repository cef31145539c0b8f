/*
 * Hidden command that builds an untracked tab panel collection for the active document, puts the
 * Layers panel and the MultiDocPanel panel into it, and floats it.
 */
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using Rhino.UI.Internal.TabPanels;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestNewFloatingPanel : Command
  {
    /// <summary>
    /// Static, so the count is shared across every document and run; the first run names its
    /// collection "Test Floating Panel 1", the next "Test Floating Panel 2".
    /// </summary>
    static int _instanceCount = 0;
    public override string EnglishName => "TestNewFloatingPanel";
    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Runs on every invocation, before the MultiDocPanel GUID is added below.
      TestMultiDocPanel.RegisterPanel();

      var tab_panel_collection = new TabPanelCollection(doc.RuntimeSerialNumber, TabPanelCollecitonType.UnTracked)
      {
        Name = $"Test Floating Panel {++_instanceCount}"
      };
      tab_panel_collection.AddTabPanel(PanelIds.Layers);
      tab_panel_collection.AddTabPanel(typeof(MultiDocPanel).GUID);
      tab_panel_collection.Float(doc.RuntimeSerialNumber);

      return Result.Success;
    }
  }
}
