/*
 * Captures one of the document's views to an image file, at a size derived from stored settings
 * and from the active viewport's pixel size. RunCommand loads the options from the command
 * settings and can reset the width and height from the active viewport. It then gathers settings
 * and a file name in one of two ways: interactively through a modal settings dialog followed by a
 * save dialog, or in a script through a command-line option loop. Next it renders the chosen view
 * at the computed pixel size, copies the result into a new bitmap stamped with the document's
 * image DPI, and saves it in the format given by the file extension. The m_options object is
 * shared by every step and is written back to settings only after the file has been saved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects.Custom;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using Rhino.UI.Forms;

using Eto.Forms;
using SaveFileDialog = Eto.Forms.SaveFileDialog;

namespace Commands.Commands.ViewCaptureCommand
{
  [CommandStyle(Style.DoNotRepeat)]
  public class ViewCaptureCommand : Rhino.Commands.Command
  {
    /// <summary>
    /// Options shared by RunCommand, the settings dialog (as its data context), the command-line
    /// loop and the save dialog. RunCommand rebuilds them from settings at the start of every run.
    /// </summary>
    private ViewCaptureProperties m_options;
    /// <summary>
    /// Kept on the command instance, so in scripts the viewport-based size reset below happens only
    /// on the first scripted run. Later scripted runs keep the stored size unless the resolution
    /// source is Default.
    /// </summary>
    private bool scripted_res_set = false;

    public override string EnglishName => LOC.COMMANDNAME("ViewCaptureToFile");

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // The default capture size is read from this view's main viewport, so without it the command
      // cannot continue.
      var active_view = doc.Views.ActiveView;
      if (null == active_view?.MainViewport)
        return Result.Failure;

      // The active view goes first, so index 0 is always the active view. Views with no active
      // viewport are skipped, and m_options.ViewIndex later indexes into this list.
      var all_views = new List<RhinoView>();
      foreach (var v in doc.Views.GetViewList(ViewTypeFilter.All))
      {
        if (v.ActiveViewport == null)
          continue;

        if (v.Equals(active_view))
          all_views.Insert(0, v);
        else
          all_views.Add(v);
      }
      
      m_options = ViewCaptureProperties.FromSettings(Settings, all_views.ToArray(), null, false);

      // A non-empty realtime display id makes the document's render settings the source of
      // transparency; the chosen value is written back to them before the capture.
      bool capture_to_texture = doc.Views.ActiveView.DisplayPipeline.DisplayPipelineAttributes.RealtimeDisplayId != Guid.Empty;
      
      if (capture_to_texture)
        m_options.Transparent = doc.RenderSettings.TransparentBackground;

      // Example in inches: a viewport of 1000 x 500 px at 100 dpi gives a width of 10 and a height
      // of 5. A dpi of zero or less leaves the stored inch size as it was.
      if (m_options.ResolutionSource == Resolutions.Default
          || (mode == Rhino.Commands.RunMode.Script && scripted_res_set == false))
      {
        if (mode == Rhino.Commands.RunMode.Script)
          scripted_res_set = true;

        switch (m_options.Unit)
        {
          case SizeUnit.Inches:
            if (m_options.Dpi > 0)
            {
              m_options.Height = active_view.MainViewport.Size.Height / m_options.Dpi;
              m_options.Width = active_view.MainViewport.Size.Width / m_options.Dpi;
            }
            break;
          case SizeUnit.Millimeters:
            if (m_options.Dpi > 0)
            {
              // Millimeters use 25.4 per inch, so 1000 px at 100 dpi gives 254. A dpi of zero
              // or less leaves the stored size untouched.
              m_options.Height = 25.4 * (active_view.MainViewport.Size.Height / m_options.Dpi);
              m_options.Width = 25.4 * (active_view.MainViewport.Size.Width / m_options.Dpi);
            }
            break;
          case SizeUnit.Centimeters:
            if (m_options.Dpi > 0)
            {
              // Centimeters use 2.54 per inch, so 1000 px at 100 dpi gives 25.4.
              m_options.Height = 2.54 * (active_view.MainViewport.Size.Height / m_options.Dpi);
              m_options.Width = 2.54 * (active_view.MainViewport.Size.Width / m_options.Dpi);
            }
            break;
          // Pixel units take the viewport size directly, and dpi plays no part.
          case SizeUnit.Pixels:
            m_options.Width = active_view.MainViewport.Size.Width;
            m_options.Height = active_view.MainViewport.Size.Height;
            break;
        }
      }

      // The stored extension seeds the filter, is appended to typed names in scripts, and may be
      // replaced by the save dialog's choice.
      var ext = m_options.Extension;
      string fileName = null;
      var filter = GetFilterString(ext);

      // Run the script or interactive code
      var result = mode == RunMode.Script ? RunScript(ref fileName, ref ext, filter) : RunInteractive();

      // On success (an for the interactive version), prompt user for file name
      if (result != Result.Success)
        return result;

      // The default name is the stored prefix followed by a timestamp in the pattern
      // year-month-day_hour-minute-second.
      if (mode == RunMode.Interactive)
      {
        var default_filename = m_options.Filename + DateTime.Now.ToString("yyyyMMdd_HHmmss");

        if (!GetCaptureFileEto(out fileName, ref ext, default_filename))
          return Result.Failure;
      }

      // Only the exact lowercase strings "png" and "tif" keep transparency on; any other extension
      // turns it off before the capture.
      if (m_options.Transparent && !string.Equals(ext, "png") && !string.Equals(ext, "tif"))
      {
        m_options.Transparent = false;
      }

      // This case arises when the command-line loop ends with Success but never produced a name.
      if (fileName == null)
      {
        RhinoApp.Write(Localization.LocalizeString("Failed: no file name was supplied\n", 500));
        return Result.Failure;
      }

      // A missing parent folder is created. If creation fails the message is printed and the run
      // goes on, so the save below then fails and returns Failure.
      if (!Directory.Exists(Path.GetDirectoryName(fileName)))
      {
        var parent = Path.GetDirectoryName(fileName);
        if (parent != null)
        {
          try
          {
            Directory.CreateDirectory(parent);
          }
          catch (Exception ex)
          {
            RhinoApp.WriteLine(ex.Message);
            RhinoApp.WriteLine(Localization.LocalizeString("Unable to create directory named \"" + parent + "\"", 170));
          }
        }
      }

      try
      {
        Directory.Exists(Path.GetDirectoryName(fileName));
      }
      catch (Exception)
      {
        RhinoApp.Write(Localization.LocalizeString("Failed: cannot write to {0}\n", 915), fileName);
      }
      
      if (capture_to_texture)
        doc.RenderSettings.TransparentBackground = m_options.Transparent;
      
      // The true and false calls bracket CaptureToBitmap, so the registration is on only during
      // the capture.
      UnsafeNativeMethods.RHC_RegisterAutosaveForTiledCapture(true);
      // Converts the stored size, in the current unit, into the pixel width and height handed to
      // ViewCapture.
      var res = m_options.ConvertToPixels();
      // The cast drops any fraction of the document's image DPI. The value only stamps resolution
      // metadata on the saved bitmap and does not change its pixel size.
      var dpi = (int) doc.RenderSettings.ImageDpi;
      var vc = new ViewCapture
      {
        Width = res.Width, Height = res.Height, ScaleScreenItems = false, DrawAxes = m_options.DrawAxes,
        DrawGrid = m_options.DrawGrid, DrawGridAxes = m_options.DrawGridAxes, TransparentBackground = m_options.Transparent,
        RealtimeRenderPasses = m_options.Passes
      };
      
      // ViewIndex selects from the ordered list built above, where 0 is the active view.
      var bitmap = vc.CaptureToBitmap(all_views[m_options.ViewIndex]);
      UnsafeNativeMethods.RHC_RegisterAutosaveForTiledCapture(false);

      try
      {
        // An unknown extension throws here; the catch below turns that into Failure without a
        // message.
        var file_format = GetImageFormat(fileName);
        if (m_options.Transparent == false)
        {
          // Drawing into a 24-bit RGB bitmap leaves out the alpha channel, so opaque captures are
          // saved without one.
          using (var bmp = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format24bppRgb) { })
          {
            // set resolution
            bmp.SetResolution(dpi, dpi);
            using (var graphics = Graphics.FromImage(bmp))
            {
              graphics.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
              bmp.Save(fileName, file_format);
            }
          }
        }
        else
        {
          // A bitmap made with no pixel format argument is 32-bit ARGB, so the capture's alpha is
          // kept.
          using (var bmp = new Bitmap(bitmap.Width, bitmap.Height))
          {
            // set resolution
            bmp.SetResolution(dpi, dpi);
            using (var graphics = Graphics.FromImage(bmp))
            {
              graphics.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
              // A transparent capture named, for example, "shot.jpg" is saved as PNG under the
              // name "shot.png", and the success message reports that new name.
              if (!file_format.Equals(ImageFormat.Png) && !file_format.Equals(ImageFormat.Tiff))
              {
                RhinoApp.Write(
                  Localization.LocalizeString("The {0} format does not support transparency. Set to Png format\n", 421),
                  file_format.ToString());
                file_format = ImageFormat.Png;
                fileName = Path.ChangeExtension(fileName, ".png");
                                
              }
              bmp?.Save(fileName, file_format);
            }
          }
        }
      }
      catch
      {
        return Result.Failure;
      }

      RhinoApp.Write(Localization.LocalizeString("Image successfully saved as {0}\n", 979), fileName);

      // Stores the extension chosen in the dialog or the script, not the one that may have been
      // swapped to .png above.
      m_options.Extension = ext;
      m_options.SaveToSettings(Settings);
      return Result.Success;
    }

    /// <summary>
    /// Saves through the JPEG codec with the quality parameter set to 99 out of 100.
    /// </summary>
    void SaveJpeg(string fileName, Bitmap bitmap)
    {
    ImageCodecInfo jpegEncoder = GetEncoder(ImageFormat.Jpeg);
      System.Drawing.Imaging.Encoder quality = System.Drawing.Imaging.Encoder.Quality;
      EncoderParameters encoder = new EncoderParameters(1);
      encoder.Param[0] = new EncoderParameter(quality, 99L);
      bitmap?.Save(fileName, jpegEncoder, encoder);
    }

    // Returns the image codec for the given image format
    private static ImageCodecInfo GetEncoder(ImageFormat format)
    {
      // Returns the first codec whose FormatID equals the format's Guid, or null if no codec
      // matches.
      foreach (var codec in ImageCodecInfo.GetImageDecoders())
      {
        if (codec.FormatID == format.Guid)
        {
          return codec;
        }
      }
      return null;
    }

    /// <summary>
    /// Matches the extension without regard to case, so "Shot.JPEG" gives Jpeg. An empty or
    /// whitespace name throws ArgumentNullException, and an extension such as ".gif" throws a
    /// general Exception.
    /// </summary>
    static ImageFormat GetImageFormat(string fileName)
    {
      if (string.IsNullOrWhiteSpace(fileName))
        throw new ArgumentNullException(nameof(fileName));

      var ext = Path.GetExtension(fileName).TrimStart('.').ToLower(CultureInfo.InvariantCulture);

      switch (ext)
      {
        case "png":
          return ImageFormat.Png;
        case "jpg":
        case "jpeg":
          return ImageFormat.Jpeg;
        case "bmp":
          return ImageFormat.Bmp;
        case "tiff":
        case "tif":
          return ImageFormat.Tiff;
        default:
          throw new Exception(Localization.LocalizeString("Invalid bitmap file extension", 917));
      }
    }

    /// <summary>
    /// Builds a pipe-separated filter and moves the first entry containing defaultExtension to the
    /// front. With "bmp" the result starts with the bitmap entry and ends with "||". The match is a
    /// substring test, so an empty string matches PNG and leaves the order unchanged.
    /// </summary>
    static string GetFilterString(string defaultExtension)
    {
      var extensions = new List<string>
      {
        "PNG (*.png)|*.png",
        "JPEG (*.jpg,*.jpeg)|*.jpg;*.jpeg",
        "Windows Bitmap (*.bmp)|*.bmp"
      };

      for (int i = 0; i < extensions.Count; i++)
      {
        if (extensions[i].Contains(defaultExtension))
        {
          string ext = extensions[i];
          extensions.RemoveAt(i);
          extensions.Insert(0, ext);
          break;
        }
      }

      return extensions.Aggregate(string.Empty, (current, ext) => current + ext + "|") + "|";
    }

    /// <summary>
    /// Offers four filters when opaque and two when transparent, and remembers the chosen filter
    /// index separately for each mode. Returns false if the dialog is not confirmed, leaving
    /// fileName empty.
    /// </summary>
    bool GetCaptureFileEto(out string fileName, ref string extension, string default_filename)
    {
      fileName = string.Empty;

      FileFilter ff_png = new FileFilter
      {
        Name = Localization.LocalizeString("PNG (*.png)", 2593),
        Extensions = new[] { Localization.LocalizeString("*.png", 2594) }
      };
      FileFilter ff_tiff = new FileFilter
      {
        Name = Localization.LocalizeString("TIFF (*.tif, *.tiff)", 2595),
        Extensions = new[] {
          Localization.LocalizeString("*.tif", 2596),
          Localization.LocalizeString("*.tiff", 2597)
        }
      };
      FileFilter ff_bmp = new FileFilter
      {
        Name = Localization.LocalizeString("Bitmap (*.BMP)", 2598),
        Extensions = new[] { Localization.LocalizeString("*.bmp", 2599) }
      };
      FileFilter ff_jpeg = new FileFilter
      {
        Name = Localization.LocalizeString("JPG (*.JPG, *.JPEG)", 2600),
        Extensions = new[] { Localization.LocalizeString("*.jpg", 2601), Localization.LocalizeString("*.jpeg", 2602) }
      };
      SaveFileDialog saveFileDialog = new SaveFileDialog
      {
        FileName = default_filename,
        Title = Localization.LocalizeString("View Capture File", 641)
      };

      bool transparentBG = m_options.Transparent;
      if (transparentBG == false)
      {
        saveFileDialog.Filters.Add(ff_png);
        saveFileDialog.Filters.Add(ff_jpeg);
        saveFileDialog.Filters.Add(ff_bmp);
        saveFileDialog.Filters.Add(ff_tiff);
        saveFileDialog.CurrentFilterIndex = Settings.GetInteger("CurrentFilterIndex", 0);
      }
      else
      {
        saveFileDialog.Filters.Add(ff_png);
        saveFileDialog.Filters.Add(ff_tiff);
        saveFileDialog.CurrentFilterIndex = Settings.GetInteger("CurrentFilterIndexTransparent", 0);
      }

      if (saveFileDialog.ShowDialog(RhinoEtoApp.MainWindowForOwner) != Eto.Forms.DialogResult.Ok)
        return false;

      // save the selected filter index so that it is retained
      Settings.SetInteger(transparentBG == false ? "CurrentFilterIndex" : "CurrentFilterIndexTransparent", saveFileDialog.CurrentFilterIndex);

      // This list must keep the same order as the Filters.Add calls above. For example, opaque
      // index 2 gives "bmp" and transparent index 1 gives "tif".
      List<string> ext_list = new List<string>();

      if (transparentBG)
      {
        ext_list.Add("png");
        ext_list.Add("tif");
      }
      else
      {
        ext_list.Add("png");
        ext_list.Add("jpg");
        ext_list.Add("bmp");
        ext_list.Add("tif");
      } 
      // ElementAtOrDefault returns null for an index outside the list, such as -1.
      extension = ext_list.ElementAtOrDefault(saveFileDialog.CurrentFilterIndex);
      fileName = saveFileDialog.FileName;
      return true;
    }

    private Result RunInteractive()
    {
      // The dialog's Result starts as Cancel, so closing it without confirming makes RunCommand
      // stop before it asks for a file.
      m_options.Update = true;
      var win = new CommandDialog
      {
        Title = Localization.LocalizeString("View Capture Settings", 639),
        Resizable = true,
        DataContext = m_options,
        Content = new ViewCapturePanel(false),
        ClientSize = new Eto.Drawing.Size(380, 580),
        MinimumSize = new Eto.Drawing.Size(340, 560),
        Result = Result.Cancel,
        ShowHelpButton = true,
      };
      win.HelpButtonClick += WinOnHelpButtonClick;
      return win.ShowModal(RhinoEtoApp.MainWindow);
    }

    static void WinOnHelpButtonClick(object sender, EventArgs eventArgs)
    {
      RhinoHelp.Show("commands/viewcapturetofile.htm");
    }

    /// <summary>
    /// Command line
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="extension"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    private Result RunScript(ref string fileName, ref string extension, string filter)
    {
      // Each pass of the loop rebuilds every option from m_options so the prompt shows current
      // values. Option picks that end in continue re-prompt; a name, an empty entry, a cancel or a
      // failure ends the loop.
      if (filter == null)
        throw new ArgumentNullException(nameof(filter));
      var rc = Result.Success;

      var localized_units = ViewCaptureProperties.localized_units;

      GetString path = new GetString();
      path.SetCommandPrompt(Localization.LocalizeString("Save file name", 980));
      path.AcceptNothing(true);
      while (rc == Result.Success)
      {
        path.ClearCommandOptions();

        // unit
        var unit_index = path.AddOptionList(
          Localization.LocalizeCommandOptionName("Unit", 1121), 
          localized_units, 
          (int) m_options.Unit);
        // width and height
        var width = new OptionDouble(m_options.Width, true, 0.01);
        var width_index = path.AddOptionDouble(
          Localization.LocalizeCommandOptionName("Width", 918), 
          ref width);

        var height = new OptionDouble(m_options.Height, true, .01);
        var height_index = path.AddOptionDouble(
          Localization.LocalizeCommandOptionName("Height", 919),  
          ref height);

        // scale or dpi
        var res_scale = new OptionDouble(m_options.ResolutionScale);
        var dpi_value = new OptionDouble(m_options.Dpi, true, 1.0);
        int scale_index = -1;
        int dpi_index = -1;
        // When Unit is the zero enum value, Scale is offered instead of Dpi. The index of the
        // option not offered stays -1 and never matches a picked option.
        if (m_options.Unit == 0)
        {
          scale_index = path.AddOptionDouble(
            Localization.LocalizeCommandOptionName("Scale", 653),
            ref res_scale);
        }
        else
        {
          dpi_index = path.AddOptionDouble(
            Localization.LocalizeCommandOptionName("Dpi", 654),
            ref dpi_value);
        }

        // aspect ratio lock
        var aspect = new OptionToggle(m_options.LockAspectRatio, Localization.LocalizeCommandOptionValue("No", 967), Localization.LocalizeCommandOptionValue("Yes", 968));
        var aspect_index = path.AddOptionToggle(
          Localization.LocalizeCommandOptionName("LockAspectRatio", 692),
          ref aspect);

        // draw grid and axes
        var draw_grid = new OptionToggle(m_options.DrawGrid, Localization.LocalizeCommandOptionValue("No", 926), Localization.LocalizeCommandOptionValue("Yes", 927)); 
        var draw_grid_index = path.AddOptionToggle(
          Localization.LocalizeCommandOptionName("DrawGrid", 921), 
          ref draw_grid);

        var draw_world = new OptionToggle(m_options.DrawAxes, Localization.LocalizeCommandOptionValue("No", 928), Localization.LocalizeCommandOptionValue("Yes", 929));
        var draw_world_index = path.AddOptionToggle(
          Localization.LocalizeCommandOptionName("DrawWorldAxes", 922), 
          ref draw_world);

        var draw_cplane = new OptionToggle(m_options.DrawGridAxes, Localization.LocalizeCommandOptionValue("No", 930), Localization.LocalizeCommandOptionValue("Yes", 931));
        var draw_cplane_index = path.AddOptionToggle(
          Localization.LocalizeCommandOptionName("DrawCPlaneAxes", 923),
          ref draw_cplane);

        // scale screen items
        var scale_screen_option_value = Localization.LocalizeCommandOptionValue("False", 1236);
        // The index of ScaleDrawing is not kept, so picking it matches no branch and only
        // re-prompts; the capture always uses ScaleScreenItems false.
        path.AddOption(
          Localization.LocalizeCommandOptionName("ScaleDrawing", 920),
          scale_screen_option_value, true);

        // transparent
        var trans_bg = new OptionToggle(m_options.Transparent, Localization.LocalizeCommandOptionValue("No", 932), Localization.LocalizeCommandOptionValue("Yes", 933));
        var trans_bg_index = path.AddOptionToggle(
          Localization.LocalizeCommandOptionName("TransparentBackground", 925), 
          ref trans_bg);

        // render passes
        var passes = new OptionInteger(m_options.Passes, true, 1);
        var passes_index = path.AddOptionInteger(
          Localization.LocalizeCommandOptionName("NumberOfPasses", 693),
          ref passes);

        // auto-save file name
        var autoname = m_options.Filename;
        var autoname_index = path.AddOption(Localization.LocalizeCommandOptionName("Autoname", 2172), autoname);
        var browse_index = path.AddOption(Localization.LocalizeCommandOptionName("Browse", 981));

        var res = path.Get();

        // A result other than Success, such as a cancel, ends the loop, and RunCommand returns
        // that result.
        rc = path.CommandResult();
        if (rc != Result.Success)
          break;

        // Default path
        if (res == GetResult.Nothing)
        {
          // Pressing Enter builds the name from the prefix, a timestamp and the extension. It goes
          // in the document's folder, or on the desktop if the document has never been saved. On
          // entry fileName is null, so GetFileName adds nothing.
          var parent = RhinoDoc.ActiveDoc.Path;
          if (string.IsNullOrEmpty(parent))
          {
            parent = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (string.IsNullOrEmpty(parent))
            {
              rc = Result.Failure;
              break;
            }
          }
          else
          {
            parent = System.IO.Path.GetDirectoryName(parent);
          }

          fileName = m_options.Filename + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetFileName(fileName) + "." + extension;
          fileName = Path.Combine(parent, fileName);

          break;
        }
        // Command line string entry
        if (res == GetResult.String)
        {
          // A typed name without an extension gets the stored one appended. If the name's folder
          // exists it is used as typed. A bare "shot" becomes "shot.png", whose folder is empty
          // and so not found, and it is renamed to prefix + timestamp + "shot.png" in the
          // document's folder or on the desktop.
          fileName = path.StringResult();
          if (Path.GetExtension(fileName).Length == 0)
            fileName = fileName + "." + extension;

          if (Directory.Exists(Path.GetDirectoryName(fileName)))
          {
            break;
          }

          var parent = RhinoDoc.ActiveDoc.Path;
          if (string.IsNullOrEmpty(parent))
          {
            parent = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (string.IsNullOrEmpty(parent))
            {
              rc = Result.Failure;
              break;
            }
          }
          else
          {
            parent = System.IO.Path.GetDirectoryName(parent);
          }

          fileName = m_options.Filename + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetFileName(fileName);
          fileName = Path.Combine(parent, fileName);

          break;
        }
        // Option
        else if (res == GetResult.Option)
        {
          if (path.Option() == null)
            break;

          int opt_index = path.Option().Index;

          // unit
          if (unit_index == opt_index)
          {
            // A unit change does not continue. It matches none of the later branches and
            // re-prompts, now offering Scale or Dpi to suit the new unit.
            m_options.Unit = (SizeUnit)path.Option().CurrentListOptionIndex;
          }
          // aspect lock
          if (aspect_index == opt_index)
          {
            m_options.LockAspectRatio = aspect.CurrentValue;
            continue;
          }
          // width
          if (width_index == opt_index)
          {
            // Marking the source Custom stops the Default-based reset at the top of RunCommand
            // from overwriting the size typed here on later runs.
            m_options.ResolutionSource = Resolutions.Custom;
            m_options.Width = width.CurrentValue;
            continue;
          }
          // height
          if (height_index == opt_index)
          {
            m_options.ResolutionSource = Resolutions.Custom;
            m_options.Height = height.CurrentValue;
            continue;
          }
          // grid and axes
          if (draw_grid_index == opt_index)
          {
            m_options.DrawGrid = draw_grid.CurrentValue;
            continue;
          }
          if (draw_world_index == opt_index)
          {
            m_options.DrawAxes = draw_world.CurrentValue;
            continue;
          }
          if (draw_cplane_index == opt_index)
          {
            m_options.DrawGridAxes = draw_cplane.CurrentValue;
            continue;
          }
          if (trans_bg_index == opt_index)
          {
            m_options.Transparent = trans_bg.CurrentValue;
            continue;
          }
          if (scale_index == opt_index)
          {
            m_options.ResolutionScale = res_scale.CurrentValue;
            continue;
          }

          if (dpi_index == opt_index)
          {
            m_options.Dpi = dpi_value.CurrentValue;
          }

          if (passes_index == opt_index)
          {
            m_options.Passes = passes.CurrentValue;
            continue;
          }

          // browse
          if (opt_index == browse_index)
          {
            // Browse opens the same save dialog as interactive mode, and cancelling it makes the
            // command fail.
            filter = GetFilterString(extension);
            var default_filename = m_options.Filename + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            if (GetCaptureFileEto(out fileName, ref extension, default_filename))
              break;

            rc = Result.Failure;
            break;
          }

          // autosave
          if (opt_index == autoname_index)
          {
            // Only a typed string replaces the prefix. The prefix starts every generated default
            // name.
            GetString gs = new GetString();
            gs.SetCommandPrompt(Localization.LocalizeString("Prefix", 2171));
            gs.Get();
            if (gs.Result() == GetResult.String)
              m_options.Filename = gs.StringResult();
            continue;
          }
        }
        else
        {
          // Any other get result ends the loop with Success and possibly no name; RunCommand then
          // reports the missing name.
          break;
        }
      }
      return rc;
    }
  }
}
