/*
 * Base view model for the annotation-style dialogs. It keeps the native window handle that parents
 * its message boxes, and resolves an Eto window from that handle lazily. It shows task-modal
 * warning and yes/no prompts, and it tracks a modified flag that raises its own event. RunScript
 * returns Result.Nothing here, so derived view models override it to do their command work.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.UI.Runtime;
using Eto.Forms;

namespace Commands.UI.AnnotationStyles
{
  class BaseViewModel : ViewModel
  {
    IntPtr m_window_handle;
    public IntPtr WindowHandle {
      get => m_window_handle;
      set => SetProperty(value, ref m_window_handle, nameof(WindowHandle));
    }

    Window m_eto_window;
    /// <summary>
    /// Resolved on first read and cached. While WindowHandle is zero it returns null and caches
    /// nothing, so a handle set later still resolves. Once a window is cached, later changes to
    /// WindowHandle do not replace it.
    /// </summary>
    public Window EtoParentWindow {
      get {
        if (null == m_eto_window && WindowHandle != IntPtr.Zero)
          m_eto_window = PlatformServiceProvider.Service.GetEtoWindow(m_window_handle);
        return m_eto_window;
      }
      // Lets internal callers supply the window directly, which skips the lookup from the handle.
      internal set => m_eto_window = value;
    }

    /// <summary>
    /// A null or empty title falls back to the localized default. The box is task-modal to the
    /// window behind WindowHandle.
    /// </summary>
    public void ErrorMessage(string message, string title = null)
    {
      Dialogs.ShowMessage(WindowHandle, message,
        string.IsNullOrEmpty(title) ? Localization.LocalizeString("Annotation Style Error", this, 751) : title,
        ShowMessageButton.OK, ShowMessageIcon.Warning, ShowMessageDefaultButton.Button1, ShowMessageOptions.None, ShowMessageMode.TaskModal);
    }

    /// <summary>
    /// Returns true only when Yes is clicked. defaultToYes picks which button is the default:
    /// Button1 is Yes and Button2 is No.
    /// </summary>
    public bool QuestionMessageBox(bool defaultToYes, string message, string title = null) {
      var result = Dialogs.ShowMessage(WindowHandle, message,
        string.IsNullOrEmpty(title) ? Localization.LocalizeString("Annotation Style", this, 1108) : title,
        ShowMessageButton.YesNo, ShowMessageIcon.Question, defaultToYes ? ShowMessageDefaultButton.Button1 : ShowMessageDefaultButton.Button2,
        ShowMessageOptions.None, ShowMessageMode.TaskModal);
      return result == ShowMessageResult.Yes;
    }
    public event EventHandler<EventArgs> ModifiedChanged;
    bool m_modified;
    public bool Modified {
      get => m_modified;
      set {
        // The event fires only when SetProperty reports a change, so assigning the same value
        // again raises nothing.
        if (SetProperty(value, ref m_modified, nameof(Modified)))
          ModifiedChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public virtual Result RunScript(RhinoDoc doc, RunMode mode)
    {
      // Derived classes need to override this
      return Result.Nothing;
    }
  }
}
