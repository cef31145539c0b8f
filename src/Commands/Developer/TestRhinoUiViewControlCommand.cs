/*
 * Embeds a native Rhino view inside an Eto panel. Construct sends the document's serial number and
 * an optional runtime class name through the "CreateCRhinoViewHook" named callback. It reads back
 * a window handle and a view serial number, then wraps the handle as an Eto control. Destroy
 * closes the view and removes the command's entry from the document's runtime data; it runs on
 * both unload and dispose. The command keeps one floating form per document, stored in RuntimeData
 * under the command's type.
 */
using Rhino;
using Rhino.Runtime;
using Rhino.Commands;
using Rhino.UI;
using Rhino.Display;
using Eto.Forms;
using System;
using Command = Rhino.Commands.Command;

namespace Commands.Commands.Developer
{
  class ViewControl : Panel
  {
    /// <summary>
    /// Constructors without a document use the active document.
    /// </summary>
    public ViewControl() { Construct(RhinoDoc.ActiveDoc, null); }

    public ViewControl(RhinoDoc doc) { Construct(doc, null); }
    internal ViewControl(string runtimeClassName) { Construct(RhinoDoc.ActiveDoc, runtimeClassName); }
    internal ViewControl(RhinoDoc doc, string runtimeClassName) { Construct(doc, runtimeClassName); }

    void Construct(RhinoDoc doc, string runtimeClassName)
    {
      using (var args = new NamedParametersEventArgs())
      {
        Document = doc;
        args.Set("docSerialNumber", doc.RuntimeSerialNumber);
        if (!string.IsNullOrWhiteSpace(runtimeClassName))
          args.Set("runtimeClassName", runtimeClassName);
        HostUtils.ExecuteNamedCallback("CreateCRhinoViewHook", args);
        // Return values are not checked: a missing handle or serial number leaves zero.
        args.TryGetWindowHandle("window", out IntPtr handle);
        WindowHandle = handle;
        args.TryGetUnsignedInt("runtimeSerialNumber", out uint runtimeSerialNumber);
        ViewRuntimeSerialNumber = runtimeSerialNumber;
      }

      this.Content = Rhino.UI.Runtime.PlatformServiceProvider.Service.ToEtoControl(WindowHandle);
    }

    public IntPtr WindowHandle { get; private set; } = IntPtr.Zero;
    public Rhino.RhinoDoc Document { get; private set; }

    /// <summary>
    /// The view is looked up by serial number on every access, so the property follows the view's
    /// current state rather than a cached object.
    /// </summary>
    public RhinoView RhinoView { get { return RhinoView.FromRuntimeSerialNumber(ViewRuntimeSerialNumber); } }
    uint ViewRuntimeSerialNumber { get; set; }

    void Destroy()
    {
      var view = RhinoView;
      if (null != view)
        view.Close();
      // Clears both identifiers once the view has been closed.
      ViewRuntimeSerialNumber = 0;
      WindowHandle = IntPtr.Zero;
      // Removing the stored form lets the next command run build a new one.
      if (Document.RuntimeData.TryGetValue(typeof(TestRhinoUiViewControlCommand), out var obj))
        Document.RuntimeData.Remove(typeof(TestRhinoUiViewControlCommand));
    }

    protected override void Dispose(bool disposing)
    {
      Destroy();
      base.Dispose(disposing);
    }

    protected override void OnUnLoad(EventArgs e)
    {
      base.OnUnLoad(e);
      Destroy();
    }
  }


  /// <summary>
  /// Test to see if the RhinoUI view control works.
  /// </summary>
  [CommandStyle(Style.Hidden)]
  public class TestRhinoUiViewControlCommand : Command
  {
    public override string EnglishName => "TestRhinoUiViewControl";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The sample code will only allow one instance of the floating form.
      doc.RuntimeData.TryGetValue(GetType(), out var obj);
      // The form is built when nothing is stored yet or when the stored object is not a
      // FloatingForm.
      if (!(obj is FloatingForm form))
      {
        form = new FloatingForm
        {
          Title = EnglishName,
          Size = new Eto.Drawing.Size(600, 400),
          Resizable = true,
          Minimizable = false,
          Maximizable = false,
          ShowInTaskbar = false,
          ShowActivated = false,
          Content = new ViewControl(doc, "CRhUVEditorView")
        };

        doc.RuntimeData[GetType()] = form;
      }

      // An existing form is shown again only if it is not loaded or not visible.
      if (!form.Loaded || !form.Visible)
        form.Show(doc);
      return Result.Success;
    }
  }
}
