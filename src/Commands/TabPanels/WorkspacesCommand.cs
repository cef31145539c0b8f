/*
 * Manages window layouts. Interactively it opens the window layouts dialog, and when scripted it
 * prompts for the name of a layout to restore. The prompt also offers List, Default and Import
 * options. After List or a successful Import the prompt repeats, while a typed name or Default
 * restores a layout and ends the command. ListWindowLayouts prints default and user layouts as
 * separate sorted groups. ImportWindowLayouts takes a typed or browsed path and hands it to
 * WindowLayouts.Import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.FileIO;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.Runtime.InteropWrappers;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Forms;
using Rhino.UI.Internal;
using Rhino.UI.Internal.TabPanels;
using Rhino.UI.Internal.TabPanels.Controls;

namespace Commands.Commands.TabPanels
{
  public class WorkspacesCommand : Rhino.Commands.Command
  {
    public override string EnglishName { get { return LOC.COMMANDNAME("WindowLayout"); } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      if (mode == RunMode.Scripted)
        return RunScriptCommand(doc);

      return WindowLayoutsDialog.Show(doc);
    }

    Result RunScriptCommand(RhinoDoc doc)
    {
      var gs = new GetString();
      gs.SetCommandPrompt(Localization.LocalizeString("Window layout to restore", this, 2345));
      gs.AcceptNothing(true);
      // AddOption returns each option's index, which is kept so the chosen option can be
      // identified after Get.
      int globalWindowLayoutListOption = gs.AddOption(Localization.LocalizeCommandOptionName("List", 2349));
      int globalWindowLayoutDefaultOption = gs.AddOption(Localization.LocalizeCommandOptionName("Default", 2350));
      int globalWindowLayoutImportOption = gs.AddOption(Localization.LocalizeCommandOptionName("Import", 2606));
      // The prompt repeats after List or a successful Import. Pressing Enter with nothing,
      // cancelling, or an unmatched option index leaves the loop with Result.Nothing.
      while (true)
      {
        Rhino.Input.GetResult rc = gs.Get();
        if (rc == Rhino.Input.GetResult.String)
        {
          string windowLayoutName = gs.StringResult();
          var existing_layout = WindowLayouts.FromName(windowLayoutName);
          // An unknown name fails the command at once instead of prompting again.
          if (existing_layout == null)
          {
            RhinoApp.WriteLine(Localization.LocalizeString("Window layout \"{0}\" not found.", this, 1849), windowLayoutName);
            return Result.Failure;
          }
          existing_layout.Restore(doc);
          return Result.Success;
        }

        if (rc != Rhino.Input.GetResult.Option)
          break;

        CommandLineOption option = gs.Option();
        if (null == option)
          return Result.Failure;

        if (globalWindowLayoutListOption == option.Index)
          ListWindowLayouts();
        else if (globalWindowLayoutDefaultOption == option.Index)
        {
          // Restore is skipped when WindowLayouts.Default is null, and Success is returned either
          // way.
          WindowLayouts.Default?.Restore(doc);
          return Result.Success;
        }
        else if (globalWindowLayoutImportOption == option.Index)
        {
          // Only an import result other than Success ends the command, and that result becomes the
          // command's result.
          Result importResult = ImportWindowLayouts(doc);
          if (importResult != Result.Success)
            return importResult;
        }
        else
          break;
      }

      return Result.Nothing;
    }

    /// <summary>
    /// A group header is printed only when its group has entries. Names are sorted within each
    /// group and printed tab-indented.
    /// </summary>
    private Result ListWindowLayouts()
    {
      if (WindowLayouts.Defaults.Count > 0)
      {
        RhinoApp.WriteLine(Localization.LocalizeString("Default window layouts", this, 2579));
        List<string> names = new List<string>();
        foreach (var layout in WindowLayouts.Defaults)
          names.Add(layout.Value.Name);
        names.Sort();
        foreach (var name in names)
          RhinoApp.WriteLine("\t" + name);
      }
      if (WindowLayouts.Items.Count > 0)
      {
        RhinoApp.WriteLine(Localization.LocalizeString("User window layouts", this, 2581));
        List<string> names = new List<string>();
        foreach (var layout in WindowLayouts.Items)
          names.Add(layout.Value.Name);
        names.Sort();
        foreach (var name in names)
          RhinoApp.WriteLine("\t" + name);
      }
      return Result.Success;
    }

    /// <summary>
    /// Returns Success after an empty reply, an empty path, a missing file or a failed import,
    /// reporting the last two on the command line. Only cancelling the prompt or the file dialog
    /// returns Cancel, which makes the caller end the command.
    /// </summary>
    Result ImportWindowLayouts(RhinoDoc doc)
    {
      string path;
      var gs = new GetString();
      gs.SetCommandPrompt(Localization.LocalizeString("Window layout file to import", 1850));
      gs.AddOption(Localization.LocalizeCommandOptionName("Browse", 2607));
      gs.AcceptNothing(true);
      Rhino.Input.GetResult rc = gs.Get();
      if (rc == Rhino.Input.GetResult.String)
      {
        path = gs.StringResult().Trim();
      }
      else if (rc == Rhino.Input.GetResult.Option)
      {
        var ofd = new Eto.Forms.OpenFileDialog()
        {
          Title = Localization.LocalizeString("Import", 2390),
          Filters = { new FileFilter(Localization.LocalizeString("Rhino Window Layouts", 2346), ".rhw") },
        };
        // The filter list holds one entry, so this selects the .rhw filter.
        ofd.CurrentFilter = ofd.Filters[ofd.Filters.Count - 1];
        var rd_rc = ofd.ShowDialog(RhinoEtoApp.MainWindow);
        if (rd_rc != DialogResult.Ok)
          return Result.Cancel;
        path = ofd.FileName;
      }
      else if (rc == Rhino.Input.GetResult.Nothing)
      {
        return Result.Success;
      }
      else
      {
        return Result.Cancel;
      }

      if (string.IsNullOrEmpty(path))
        return Result.Success;

      if (!File.Exists(path))
      {
        RhinoApp.WriteLine(Localization.LocalizeString("Window layout file \"{0}\" not found.", 2427), path);
        return Result.Success;
      }

      var import_layout = WindowLayouts.Import(path, doc);
      if (import_layout == null)
        RhinoApp.WriteLine(Localization.LocalizeString("Unable to import window layout file \"{0}\".", 2604), path);
      else
        RhinoApp.WriteLine(Localization.LocalizeString("Window layout \"{0}\" imported.", 2605), import_layout.Name);
      return Result.Success;
    }
  }
}
