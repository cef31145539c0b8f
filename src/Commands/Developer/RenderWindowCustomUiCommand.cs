/*
 * A hidden command, TestBlockPreview, that asks for a block instance, renders a 100×100
 * perspective preview of its definition, and saves it as a bitmap in a fixed folder on the
 * desktop. The constructor stores the newest command object in the static Instance.
 * OpenCustomRenderUi shows CustomUiDlg modally. That dialog creates a test rendering back end
 * through native calls and turns its main side-pane tabs into Eto tab pages. It lays out the tabs,
 * the extra side panes, two bordered label panels and an empty cell side by side in a single table
 * row.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.UI;
using System;
using Rhino.UI.Runtime;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using System.IO;
using Rhino.UI.Controls;
using System.Linq;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class RenderWindowCustomUiCommand : Rhino.Commands.Command
  {
    /// <summary>
    /// Set by the constructor, so the most recently created command object can be reached
    /// statically.
    /// </summary>
    public static RenderWindowCustomUiCommand Instance { get; private set; }

    /// <summary>
    /// The value returned by ShowModal is discarded.
    /// </summary>
    void OpenCustomRenderUi(RhinoDoc doc)
    {
      var dlg = new CustomUiDlg(doc);
      dlg.ShowModal(RhinoEtoApp.MainWindow);
    }

    public RenderWindowCustomUiCommand()
    {
      Instance = this;
    }

    public override string EnglishName
    {
      get { return "TestBlockPreview"; }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var res = Rhino.Input.RhinoGet.GetOneObject("Select block instance", false, Rhino.DocObjects.ObjectType.InstanceReference, out var objref);
      if (res != Result.Success)
      {
        return res;
      }

      var instance = objref.Object() as Rhino.DocObjects.InstanceObject;
      if (instance == null)
      { return Result.Failure;  }

      var definition = instance.InstanceDefinition;
      if (instance == null)
      { return Result.Failure; }

      var bitmap = definition.CreatePreviewBitmap(Rhino.Display.DefinedViewportProjection.Perspective, new System.Drawing.Size(100, 100), true);
      // A null bitmap means no preview was produced; the command fails before touching the file
      // system.
      if (bitmap == null)
      { return Result.Failure; }
      var filepath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      filepath = System.IO.Path.Combine(filepath, "RH-71649");
      // CreateDirectory does nothing if the folder already exists, so repeat runs write to the
      // same path.
      System.IO.Directory.CreateDirectory(filepath);
      filepath = System.IO.Path.Combine(filepath, "BlockDefinitionPreview.bmp");
      bitmap.Save(filepath);

      return Result.Success;
    }

    /// <summary>
    /// Dialog that hosts the side-pane UI a test render back end supplies, alongside locally built
    /// Eto controls.
    /// </summary>
    public class CustomUiDlg : Dialog<Result>
    {
      public CustomUiDlg(RhinoDoc doc)
      {
        WindowState = WindowState.Normal;
        this.Title = "Custom UI provided by the RDK";
        this.Resizable = true;
        // Result starts as Cancel, and no control in this dialog changes it.
        Result = Result.Cancel;
        this.Size = new Size(1000, 700);
        this.MinimumSize = new Size(400, 400);

        // Cells in this row sit side by side, in this order: tab control, extra panes, the two
        // label panels, then an empty cell.
        TableRow main_layout = new TableRow();
        TabControl tabs = new TabControl { Width = 300, Height = 600 };
        main_layout.Cells.Add(tabs);
        
        var local_test = new TabPage
        {
          Text = "Local Test Page",
          Content = new TableLayout
          {
            Padding = 5,
            Spacing = new Size(5, 5),
            Rows =
            {
              new TableRow(
                new Button { Text = "Click me" }
              )
            }
          }
        };
        var guid_for_testing = Guid.Parse("BBBBBBAD-BBAD-BBAD-BBAD-BADBADBADBAD");
        // testing_key is the native handle that every later side-pane query uses; the fixed Guid
        // is passed as the back end's id.
        var testing_key = UnsafeNativeMethods.RdkRenderWindowSidePaneUI_CreateTestRenderingBackEnd(doc.RuntimeSerialNumber, guid_for_testing);

        // Get tabs
        using (var tabGuids = new Rhino.Runtime.InteropWrappers.SimpleArrayGuid())
        {
          // For each tab id, the caption and page handle are fetched, and the platform service
          // converts the native page into an Eto control.
          UnsafeNativeMethods.RdkRenderWindowSidePaneUI_GetMainSidePaneTabIds(testing_key, IntPtr.Zero, tabGuids.NonConstPointer());
          for (int i = 0; i < tabGuids.Count; i++)
          {
            var id = tabGuids[i];
            // The holder is disposed after each tab; ToString has already produced the managed
            // caption text.
            using (var caption = new Rhino.Runtime.InteropWrappers.StringHolder())
            {
              UnsafeNativeMethods.RdkRenderWindowSidePaneUI_GetMainSidePaneTabCaption(testing_key, id, caption.NonConstPointer());
              var page = UnsafeNativeMethods.RdkRenderWindowSidePaneUI_GetMainSidePanePageHandle(testing_key, id, IntPtr.Zero);
              var tabPage = new TabPage
              {
                Text = caption.ToString(),
                Content = PlatformServiceProvider.Service.ToEtoControl(page)
              };
              tabs.Pages.Add(tabPage);
            }
          }
        }
        // Added after the native tabs, so it is always the last page.
        tabs.Pages.Add(local_test);


        // Get 'custom extra' page
        using (var handles = new Rhino.Runtime.InteropWrappers.SimpleArrayIntPtr())
        {
          UnsafeNativeMethods.RdkRenderWindowSidePaneUI_GetExtraSidePaneHandles(testing_key, handles.NonConstPointer());
          // The handles are copied into a managed array before the loop.
          var enraged_monkeys = handles.ToArray();
          for (int i = 0; i < enraged_monkeys.Length; i++)
          {
            var handle = enraged_monkeys[i];
            var extrause = UnsafeNativeMethods.RdkRenderWindowSidePaneUI_GetExtraSidePanePosition(testing_key, handle);
            // Each extra pane becomes a bordered cell 200 wide, appended to the right of the tabs
            // in array order.
            var panel = new PanelWithBorder
            {
              Width = 200,
              Content = PlatformServiceProvider.Service.ToEtoControl(handle)
            };
            main_layout.Cells.Add(panel);
          }
        }

        var panel1 = new PanelWithBorder
        {
          Content = new Label { Text = "Dr. Zoidberg" }
        };
        var panel2 = new PanelWithBorder
        {
          Content = new Label { Text = "Invader Zim" }
        };
        main_layout.Cells.Add(panel1);
        main_layout.Cells.Add(panel2);

        // Add an empty cell to check that it doesn't break on nulls
        main_layout.Cells.Add(null);

        // The second row is null, which leaves an empty row below main_layout.
        this.Content = new TableLayout
        {
          Padding = 5,
          Spacing = new Size(5, 5),
          Rows = { main_layout, null }
        };
      }
    }
  }
}
