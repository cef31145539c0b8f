// Stand-in for the host application's SDK: the host's own few commands that reach the plug-in's
// pages and hooks (Options, DocumentProperties, Properties, Save, Open, Callback, TextField), and
// the native hooks that the plug-in hands to the host's core, kept as plain managed members.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI;

/// <summary>The host's native core: the hooks handed to it are kept and called by host commands.</summary>
public static partial class CommandsUnsafeNativeMethods
{
  internal static Delegate[] Hooks = new Delegate[0];
  public static void CRhCmnCommandsCallbacks_SetHooks(Delegate showBlockProperties, Delegate dropFile, Delegate getBlockAttributeValues, Delegate setBlockAttributeValues, Delegate getTextField, Delegate isAnnotationStylePage)
    => Hooks = new[] { showBlockProperties, dropFile, getBlockAttributeValues, setBlockAttributeValues, getTextField, isAnnotationStylePage };
  internal static Delegate GetTextFieldHook => Hooks.ElementAtOrDefault(4);
}

namespace Rhino.Runtime
{
  [AttributeUsage(AttributeTargets.Method)]
  public sealed class MonoPInvokeCallbackAttribute : Attribute
  {
    public MonoPInvokeCallbackAttribute(Type t) { }
  }
}

namespace Rhino.Runtime.InteropWrappers
{
  /// <summary>A string that native code fills through a pointer: the pointer is a handle to it.</summary>
  public partial class StringWrapper : IDisposable
  {
    /// <summary>
    /// The real RhinoCommon StringWrapper owns a native ON_wString, and its pointers point at that
    /// native string; here both NonConstPointer and ConstPointer are the same GCHandle to this
    /// managed object. Only SetStringOnPointer and GetStringFromPointer below can read or fill the
    /// string through that handle, and Dispose frees the handle instead of deleting a native
    /// string.
    /// </summary>
    GCHandle m_handle;
    public StringWrapper() { m_handle = GCHandle.Alloc(this); }
    public StringWrapper(string s) : this() { Text = s; }
    public string Text { get; set; }
    public IntPtr NonConstPointer => GCHandle.ToIntPtr(m_handle);
    public IntPtr ConstPointer => NonConstPointer;
    public static void SetStringOnPointer(IntPtr pStringHolder, string s)
    {
      if (pStringHolder != IntPtr.Zero && GCHandle.FromIntPtr(pStringHolder).Target is StringWrapper w) w.Text = s;
    }
    public static string GetStringFromPointer(IntPtr pConstON_wString) => pConstON_wString == IntPtr.Zero ? null : (GCHandle.FromIntPtr(pConstON_wString).Target as StringWrapper)?.Text;
    public override string ToString() => Text;
    public void Dispose() { if (m_handle.IsAllocated) m_handle.Free(); }
  }
}

namespace HostSdk
{
  static class HostCommands
  {
    internal static void Register()
    {
      StandInHost.AddHostCommand("Options", mode => ShowPages("Options", mode, p => StandInHost.PlugIn.CallOptionsDialogPages(p)));
      StandInHost.AddHostCommand("DocumentProperties", mode => ShowPages("Document Properties", mode, p => StandInHost.PlugIn.CallDocumentPropertiesDialogPages(RhinoDoc.ActiveDoc, p)));
      StandInHost.AddHostCommand("Properties", mode => Properties());
      StandInHost.AddHostCommand("Save", mode => Save());
      StandInHost.AddHostCommand("Open", mode => Open());
      StandInHost.AddHostCommand("Callback", mode => Callback());
      StandInHost.AddHostCommand("TextField", mode => TextField());
      LayoutAndViewCommands.Register();
      PanelCommands.Register();
      BlockCommands.Register();
      CircleCommand.Register();
      GeometryCommands.Register();
      GeometryCommands.RegisterInput();
      DialogAnswers.Register();
      Rhino.UI.Internal.TabPanels.ToolBarFileController.RegisterHostParts();
    }

    static Result ShowPages(string dialog, RunMode mode, Action<List<OptionsDialogPage>> fill)
    {
      var pages = new List<OptionsDialogPage>();
      fill(pages);
      if (mode == RunMode.Scripted)
        return RunPageScript(pages);
      // Unlike the host's dialog, the interactive form shows no window. It creates and activates
      // each page and its children and lists them on the command line, indented two spaces per
      // level.
      RhinoApp.WriteLine($"{dialog}: {pages.Count} page(s) from the plug-in");
      foreach (var page in pages)
        ShowPage(page, 1);
      return Result.Success;
    }

    /// <summary>The scripted form (-Options, -DocumentProperties): pick a page by title, then its RunScript asks the rest.</summary>
    static Result RunPageScript(List<OptionsDialogPage> pages)
    {
      var gs = new GetString();
      gs.SetCommandPrompt("Page ( " + string.Join(" ", pages.Select(p => p.EnglishPageTitle.Replace(" ", ""))) + " )");
      if (gs.Get() != Rhino.Input.GetResult.String) return Result.Cancel;
      var name = gs.StringResult().Replace(" ", "");
      var page = pages.FirstOrDefault(p => string.Equals(p.EnglishPageTitle.Replace(" ", ""), name, StringComparison.OrdinalIgnoreCase));
      if (page == null) { RhinoApp.WriteLine($"No page named {gs.StringResult()}"); return Result.Failure; }
      return page.RunScript(RhinoDoc.ActiveDoc, RunMode.Scripted);
    }

    static void ShowPage(StackedDialogPage page, int depth)
    {
      var control = page.PageControl;
      (control as Eto.Forms.Control)?.AttachNative(); // Load and LoadComplete, as when the page is shown
      PanelInput.PageShown(page, control);
      page.OnActivate(true);
      RhinoApp.WriteLine($"{new string(' ', depth * 2)}{page.EnglishPageTitle}: {control?.GetType().Name ?? "no control"}");
      foreach (var child in page.Children)
        ShowPage(child, depth + 1);
    }

    static Result Properties()
    {
      var doc = RhinoDoc.ActiveDoc;
      var collection = new ObjectPropertiesPageCollection();
      StandInHost.PlugIn.CallObjectPropertiesPages(collection);
      var selected = doc.Objects.GetSelectedObjects(false, false).ToArray();
      var viewport = doc.Views.ActiveView?.ActiveViewport;
      RhinoApp.WriteLine($"Properties: {collection.Count} page(s) from the plug-in, {selected.Length} object(s) selected");
      foreach (var page in collection.Pages)
      {
        var e = new ObjectPropertiesPageEventArgs(page, doc, selected, page.PageType == PropertyPageType.View ? viewport : null);
        if (!page.ShouldDisplay(e))
        {
          RhinoApp.WriteLine($"  {page.EnglishPageTitle}: not shown");
          continue;
        }
        page.CurrentObjects = selected;
        var control = page.PageControl;
        (control as Eto.Forms.Control)?.AttachNative(); // Load and LoadComplete, as when the page is shown
        PanelInput.PageShown(page, control);
        page.OnActivate(true);
        page.UpdatePage(e);
        RhinoApp.WriteLine($"  {page.EnglishPageTitle}: {control?.GetType().Name ?? "no control"}");
      }
      return Result.Success;
    }

    static string GetPath(string prompt)
    {
      var gs = new GetString();
      gs.SetCommandPrompt(prompt);
      return gs.GetLiteralString() == Rhino.Input.GetResult.String ? gs.StringResult().Trim().Trim('"') : null;
    }

    static Result Save()
    {
      var path = GetPath("File name to save");
      if (string.IsNullOrEmpty(path)) return Result.Cancel;
      if (!RhinoDoc.ActiveDoc.SaveAs(path)) return Result.Failure;
      RhinoApp.WriteLine($"Saved {path}");
      return Result.Success;
    }

    static Result Open()
    {
      var path = GetPath("File name to open");
      if (string.IsNullOrEmpty(path)) return Result.Cancel;
      var doc = RhinoDoc.Open(path, out _);
      if (doc == null) { RhinoApp.WriteLine($"Unable to open {path}"); return Result.Failure; }
      RhinoApp.WriteLine($"Opened {path}: {doc.Objects.Count} object(s)");
      return Result.Success;
    }

    static Result Callback()
    {
      var gs = new GetString();
      gs.SetCommandPrompt("Named callback ( " + string.Join(" ", HostUtils.NamedCallbacks.Keys) + " )");
      if (gs.Get() != Rhino.Input.GetResult.String) return Result.Cancel;
      var args = new NamedParametersEventArgs();
      // Further name=value answers are handed to the callback as its parameters.
      var gp = new GetString();
      gp.SetCommandPrompt("Parameter name=value, Enter when done");
      gp.AcceptNothing(true);
      while (gp.Get() == Rhino.Input.GetResult.String)
      {
        var kv = gp.StringResult().Split(new[] { '=' }, 2);
        if (kv.Length != 2) continue;
        if (int.TryParse(kv[1], out var i)) args.Set(kv[0], i);
        else if (double.TryParse(kv[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d)) args.Set(kv[0], d);
        else if (bool.TryParse(kv[1], out var b)) args.Set(kv[0], b);
        else args.Set(kv[0], kv[1]);
      }
      if (!HostUtils.ExecuteNamedCallback(gs.StringResult(), args))
      {
        RhinoApp.WriteLine($"No callback named {gs.StringResult()}");
        return Result.Failure;
      }
      foreach (var name in args.Names)
        RhinoApp.WriteLine($"{name}={args.Get(name)}");
      return Result.Success;
    }

    /// <summary>Calls the plug-in's text-field hook as the host's text editor does.</summary>
    static Result TextField()
    {
      var hook = CommandsUnsafeNativeMethods.GetTextFieldHook;
      if (hook == null) return Result.Failure;
      using var holder = new StringWrapper();
      // The hook is called straight from managed code with the GCHandle standing in for the native
      // string pointer. Its text therefore comes back through StringWrapper.SetStringOnPointer
      // into holder.Text.
      var ok = (bool)hook.DynamicInvoke(holder.NonConstPointer, -1, -1);
      RhinoApp.WriteLine(ok ? $"Text field: {holder.Text}" : "Text field: cancelled");
      return ok ? Result.Success : Result.Cancel;
    }
  }
}
