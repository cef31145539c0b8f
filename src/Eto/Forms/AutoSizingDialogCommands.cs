/*
 * A dialog that sizes itself to its content until the user resizes it. The caller's content sits
 * in an inner panel inside a borderless scrollable. Each change in the panel's size is copied to
 * the dialog's client area. The isResizing flag lets OnSizeChanged tell these programmatic resizes
 * apart from user drags. After the first user drag, hasCustomSize stops auto-sizing, and the
 * scrollable stretches the content instead.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino.UI;

namespace Eto.Forms
{
  public class AutoSizingDialogCommands<T> : Dialog<T>
  {
    Panel contentPanel;
    Scrollable scrollable;
    /// <summary>
    /// Set just before the dialog's client size is assigned, so the SizeChanged that follows is not
    /// taken as a user resize.
    /// </summary>
    bool isResizing;
    bool hasCustomSize;
    bool hasShown;
    Size? lastContentSize;

    public AutoSizingDialogCommands() 
    {
      contentPanel = new Panel();
      contentPanel.SizeChanged += contentPanel_SizeChanged;

      scrollable = new Scrollable
      {
        Border = BorderType.None,
        ExpandContentWidth = false,
        ExpandContentHeight = false,
        Content = contentPanel
      };

      base.Content = scrollable;
      this.UseRhinoStyle();
    }

    public new Size ClientSize
    {
      get => contentPanel.Size;
      set => contentPanel.Size = value;
    }

    public new Control Content
    {
      get => contentPanel.Content;
      set => contentPanel.Content = value;
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      hasShown = true;
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      // A resize counts as the user's only after the dialog has been shown, when it was not caused
      // by contentPanel_SizeChanged, and when the dialog is resizable.
      if (hasShown && !isResizing && Resizable)
      {
        hasCustomSize = true;
        scrollable.ExpandContentWidth = true;
        scrollable.ExpandContentHeight = true;
      }
      isResizing = false;
    }
    
    void contentPanel_SizeChanged(object sender, EventArgs e)
    {
      if (!Loaded || hasCustomSize)
        return;
      var contentSize = scrollable.Content.Size;

      // Compares with the last size applied, so an unchanged content size does not resize the
      // dialog again.
      if (contentSize != lastContentSize)
      {
        isResizing = true;
        base.ClientSize = contentSize;
        lastContentSize = contentSize;
      }
    }
  }
}
