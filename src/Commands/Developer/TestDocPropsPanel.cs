/*
 * Provides a test page for the document-properties window. NewHost builds a host with the page
 * name, icon and help path, plus a factory that creates this panel for that host. The panel shows
 * one button that switches the host to the "Render" page. Its interface methods accept activation
 * and apply, do nothing on cancel, and report success for scripted runs.
 */
using Eto.Forms;
using Rhino.Commands;
using Rhino.UI;
using Commands.UI.DocumentProperties;
using Rhino.Runtime;
using Rhino.Input;
using Rhino;

namespace Commands.Commands.Developer
{
    class TestDocPropsPanel : Panel, IDocumentPropertiesPage
    {
        public static DocumentPropertiesHost NewHost(RhinoDoc doc)
        {
            return new DocumentPropertiesHost(doc, "TestPage", "TestPage",
                iconPath: "doc_props_linetypes.png",
                helpPath: "documentproperties/linetypes.htm",
                createFunc: (host) => new TestDocPropsPanel(host));
        }

        DocumentPropertiesHost Host { get; }

        public TestDocPropsPanel(DocumentPropertiesHost host)
        {
          Host = host;
          var btn = new Button {Text = "Test"};
          // The button is made taller when running on macOS.
          if(HostUtils.RunningOnOSX)
            btn.Height = 200;

          btn.Click += (s, e) =>
          {
            // Asks the host that owns this page to make the "Render" page active.
            Host.SetActivePageTo("Render", true);
          };
          Content = btn;
        }

        public bool OnActivate(bool active)
        {
            return true;
        }

        public bool OnApply()
        {
            return true;
        }

        public void OnCancel()
        {
        }

        public Result RunScript(RhinoDoc doc, RunMode mode)
        {
            return Result.Success;
        }
    }
}
