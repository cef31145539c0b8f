/*
 * Saves the current window arrangement under a name, through a dialog when interactive or a
 * command-line prompt when scripted. The dialog pre-fills a unique name and checks it in its
 * Closing handler. It stays open with a new suggestion when the name is blank, is a default layout
 * name, or matches an existing layout the user declines to overwrite. Both paths end in
 * CreateWindowLayout, which rejects default names, rewrites an existing layout with the current
 * arrangement, or creates a new one.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Input.Custom;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;
using Rhino.UI.Internal.TabPanels;
using Rhino.UI.Internal.TabPanels.Controls;

namespace Commands.Commands.TabPanels
{
  public class SaveWindowLayoutCommand : Rhino.Commands.Command
  {
    public override string EnglishName { get { return LOC.COMMANDNAME("SaveWindowLayout"); } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (mode == RunMode.Scripted)
        return RunCommandScripted(doc);

      string windowLayoutName = WindowLayouts.GetUniqueName();
      var text = new TextBox { Text = windowLayoutName, AutoSelectMode = AutoSelectMode.Always };
      var dialog = new CommandDialog
      {
        Title = Localization.LocalizeString("Save Window Layout", 2407),
        Resizable = true,
        MinimumSize = new Size(400, 130),
        Content = new RhinoDialogTableLayout(false)
        {
          Rows = {
            RhinoLayout.LabelRow(Localization.LocalizeString("Window layout name:", this, 2408), text, true),
            null
          }
        }
      };
      // Focus and selection are applied once the dialog is shown, so the suggested name can be
      // typed over straight away.
      dialog.Shown += (s, e) =>
      {
        text.Focus();
        text.SelectAll();
      };
      // Checks run only when the dialog is closing with Success. Setting e.Cancel keeps the dialog
      // open for another try, while choosing Cancel in a message box turns the dialog's result
      // into Cancel.
      dialog.Closing += (s, e) =>
      {
        var sender = s as CommandDialog;
        if (sender?.Result == Result.Success)
        {
          // The closure writes to the outer windowLayoutName, so the trimmed text is what
          // CreateWindowLayout receives after ShowModal returns.
          windowLayoutName = text.Text.Trim();
          if (string.IsNullOrWhiteSpace(windowLayoutName))
          {
            string message = Localization.LocalizeString("Window layout name cannot be blank", dialog, 2409);
            var dr = MessageBox.Show(sender, message, dialog.Title, MessageBoxButtons.OKCancel, MessageBoxType.Error, MessageBoxDefaultButton.Default);
            if (dr == DialogResult.Cancel)
              sender.Result = Result.Cancel;
            else
            {
              // reset title and start over
              text.Text = WindowLayouts.GetUniqueName();
              text.Focus();
              text.SelectAll();
              e.Cancel = true;
            }
          }
          else if (WindowLayouts.IsDefaultName(null, windowLayoutName))
          {
            string message = string.Format(Localization.LocalizeString("Window layout \"{0}\" is a default layout.\nPlease specify a different window layout name.", dialog, 2410), windowLayoutName);
            var dr = MessageBox.Show(sender, message, dialog.Title, MessageBoxButtons.OKCancel, MessageBoxType.Error, MessageBoxDefaultButton.Default);
            if (dr == DialogResult.Cancel)
              sender.Result = Result.Cancel;
            else
            {
              // reset title and start over
              text.Text = WindowLayouts.GetUniqueName(windowLayoutName);
              text.Focus();
              text.SelectAll();
              e.Cancel = true;
            }
          }
          else if (WindowLayouts.NameInUse(null, windowLayoutName))
          {
            string message = string.Format(Localization.LocalizeString("Window layout \"{0}\" already exists.\nDo you want to update it using the current layout?", dialog, 2411), windowLayoutName);
            var dr = MessageBox.Show(sender, message, dialog.Title, MessageBoxButtons.YesNo, MessageBoxType.Question, MessageBoxDefaultButton.Default);
            // Yes keeps Success. CreateWindowLayout will then find the name in use and rewrite
            // that layout instead of creating a new one.
            if (dr == DialogResult.Yes)
              sender.Result = Result.Success;
            else
            {
              // reset title and start over
              text.Text = WindowLayouts.GetUniqueName(windowLayoutName);
              text.Focus();
              text.SelectAll();
              e.Cancel = true;
            }

          }
        }
      };
      Result rc = dialog.ShowModal(RhinoEtoApp.MainWindow);
      if (rc == Result.Success && !string.IsNullOrWhiteSpace(windowLayoutName))
      {
        // quiet is true because the dialog has already reported any default-name conflict to the
        // user.
        rc = CreateWindowLayout(doc, windowLayoutName, true);
      }
      return rc;
    }

    /// <summary>
    /// The scripted path skips the dialog's checks. A reply that is empty after trimming returns
    /// Nothing. Any other reply goes to CreateWindowLayout with quiet false, so a default name is
    /// reported on the command line.
    /// </summary>
    Result RunCommandScripted(RhinoDoc doc)
    {
      string defaultName = WindowLayouts.GetUniqueName();

      var gs = new GetString();
      gs.SetCommandPrompt(Localization.LocalizeString("Save window layout name", 2412));
      gs.SetDefaultString(defaultName);
      gs.Get();
      if (gs.CommandResult() != Result.Success)
        return gs.CommandResult();
      defaultName = gs.StringResult().Trim();

      if (string.IsNullOrEmpty(defaultName))
        return Result.Nothing;

      return CreateWindowLayout(doc, defaultName, false);
    }

    /// <summary>
    /// Returns Nothing for an empty or default name. Returns Success when an existing layout is
    /// rewritten or a new one is created. Returns Failure when the existing layout cannot be
    /// fetched or written, or when Create returns null.
    /// </summary>
    private Result CreateWindowLayout(RhinoDoc doc, string name, bool quiet)
    {
      if (string.IsNullOrEmpty(name))
        return Result.Nothing;
      if (WindowLayouts.IsDefaultName(null, name))
      {
        if(!quiet)
          RhinoApp.WriteLine(Localization.LocalizeString("Window layout \"{0}\" is a default layout.", 2578), name);
        return Result.Nothing;
      }

      if (WindowLayouts.NameInUse(null, name))
      {
        var existing_layout = WindowLayouts.FromName(name);
        if (existing_layout != null && existing_layout.WriteCurrentLayout(doc))
          return Result.Success;
        else
          return Result.Failure;
      }
      else
      {
        WindowLayout layout = WindowLayouts.Create(doc, name);
        if (layout == null)
          return Result.Failure;
      }
      return Result.Success;
    }
  }
}
