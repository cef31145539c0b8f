/*
 * Exports a chosen toolbar file's macros as help pages, once for a light theme and once for a dark
 * theme. RunCommand asks for a file alias and an output folder and deletes existing .png and .htm
 * files. It then renders each macro's 96x96 icon into image/Command_Icons and writes one HTML page
 * per left-click macro found on the toolbar buttons. For each page it collects the buttons using
 * that macro into m_lr and m_rl. WriteNewHandler reads these maps along with m_macro and
 * m_bitmap_dictionary, so they must be set before each WriteNew call.
 */
using Rhino.UI.Forms; 
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;
using Rhino.Input.Custom;
using Rhino.UI.Internal.TabPanels;
using Eto.Forms;

using Rhino.UI;

namespace Commands.Commands.TabPanels
{
  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.Hidden)]
  public class DocumentToolBarButtonsCommand : Rhino.Commands.Command
  {
    // The default folder when running the DocumentToolBarButtons command
    private string m_sDefaultFolder = null;
    // These are used to pass information from RunCommand to the WriteNewHandler.
    private Rhino.UI.Internal.TabPanels.MacroController m_macro = null;
    /// <summary>
    /// Maps each macro id to the full path of the PNG written for it in the current color mode; it
    /// is rebuilt for each mode so that mode's pages link that mode's icons.
    /// </summary>
    private System.Collections.Generic.Dictionary<Guid, string> m_bitmap_dictionary = null;
    /// <summary>
    /// Buttons whose left macro is the macro being documented, keyed "leftId;rightId" so buttons
    /// with the same left and right pair are grouped together.
    /// </summary>
    private Dictionary<string, List<ToolBarItemController>> m_lr = null;
    /// <summary>
    /// Buttons whose right macro is the macro being documented, keyed by the right macro id
    /// followed by the documented macro id.
    /// </summary>
    private Dictionary<string, List<ToolBarItemController>> m_rl = null;

    public override string EnglishName
    {
      get { return "DocumentToolBarButtons"; }
    }

    /// <summary>
    /// Replaces has invalid characters in string <paramref name="s"/> by "_"
    /// </summary>
    static string MakeValidFileName(string s)
    {
      // Path.GetInvalidFileNameChars depends on the platform, so the same macro text can produce
      // different names on Windows and other systems; for example "A|B" becomes "A_B" on Windows.
      char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
      foreach (char invalidFileNameChar in invalidFileNameChars)
        s = s.Replace(invalidFileNameChar, '_');
      return s;
    }

    /// <summary>
    /// Makes "directory\baseName.fileExtension" invalid file name characters
    /// and then adds a number to it to make it unique.
    /// </summary>
    string GenerateFileName(string directory, string macroTextString, string fileExtension)
    {
      // directory must already end with a separator because the name is appended directly;
      // RunCommand adds one before calling.
      string baseName = directory + MakeValidFileName(macroTextString);

      string result = baseName + fileExtension;
      int i = 0;
      // Numbers are appended until the name is free: if "Box.png" exists, "Box1.png" is tried,
      // then "Box2.png", and so on.
      while (File.Exists(result))
        result = baseName + (++i).ToString() + fileExtension;
      return result;
    }

    protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      // The folder is kept on the command instance between runs and starts at the user's personal
      // documents folder the first time.
      if (System.String.IsNullOrWhiteSpace(m_sDefaultFolder))
        m_sDefaultFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

      // The result remains Cancel unless the user confirms the folder dialog.
      Rhino.Commands.Result result = Rhino.Commands.Result.Cancel;
      using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
      {
        Rhino.Input.Custom.GetOption go = new GetOption();
        go.SetCommandPrompt("File to process");
        // Offers one command-line option for each toolbar file, named by its alias.
        foreach (var c in ToolBarFileController.GetControllerList())
        {
          go.AddOption(c.File.Alias);
        }
        go.Get();
        if (go.CommandResult() != Rhino.Commands.Result.Success) 
          return go.CommandResult();
        CommandLineOption clo = go.Option();
        if (clo == null)
          return Rhino.Commands.Result.Cancel;

        
        Rhino.RhinoApp.WriteLine("Option: Name(" + clo.EnglishName + ")");

        // The chosen option's English name is the alias, and it is mapped back to its file
        // controller; an alias with no match makes the command fail.
        ToolBarFileController @file = ToolBarFileController.FromFileAlias(clo.EnglishName);       

        if (@file == null)
          return Rhino.Commands.Result.Failure;

        dlg.Description = "Output Folder";
        dlg.SelectedPath = this.m_sDefaultFolder;
        if ( dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK )
        {
          System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
          this.m_sDefaultFolder = dlg.SelectedPath;
          result = Rhino.Commands.Result.Success;

          // Pass 0 writes light output into the chosen folder, and pass 1 writes dark output into
          // a sibling folder with "_dark" appended, e.g. C:\Docs\Help and C:\Docs\Help_dark.
          for (int iColorMode = 0; iColorMode < 2; ++iColorMode)
          {
            string sFolder = dlg.SelectedPath;
            if (1 == iColorMode)
              sFolder += "_dark";
            string sBitmapOutputFolder = sFolder + System.IO.Path.DirectorySeparatorChar + "image" + System.IO.Path.DirectorySeparatorChar + "Command_Icons";

            if (!System.IO.Directory.Exists(sBitmapOutputFolder))
              System.IO.Directory.CreateDirectory(sBitmapOutputFolder);
            // Existing PNGs are removed so GenerateFileName starts numbering from the plain name
            // again and no old icons remain.
            string[] files = System.IO.Directory.GetFiles(sBitmapOutputFolder, "*.png");
            // Delete the old toolbar bitmap files
            if (files.Length> 0)
            {
              for (int i = 0; i < files.Length; ++i)
              {
                System.IO.File.Delete(files[i]);
              }
            }
            // The trailing separator is required because GenerateFileName concatenates the file
            // name directly onto this folder.
            sBitmapOutputFolder += System.IO.Path.DirectorySeparatorChar;

            m_bitmap_dictionary = new Dictionary<Guid, string>();
            // Macros whose icon cannot be rendered (null) get no dictionary entry, and their pages
            // are written without an icon image.
            @file.Macros.Iterate(true, (id, macro) => 
            {
              var pi = new PreviewImage(macro);
              bool darkTheme = (1 == iColorMode);
              using (var icon = pi.CreateImage(@file, 96, 96, darkTheme))
              {
                if (icon != null)
                {
                  // Names come from the macro text and are numbered on collision, so two macros
                  // named Box produce Box.png and Box1.png.
                  string sFileName = GenerateFileName(sBitmapOutputFolder, macro.TextString, ".png");
                  icon.GetFrame(1.0f).Bitmap.Save(sFileName, Eto.Drawing.ImageFormat.Png);
                  m_bitmap_dictionary.Add(macro.Id, sFileName);
                }
              }
            });

            string sHtmlOutputFolder = sFolder + System.IO.Path.DirectorySeparatorChar + "HTML";

            if (!System.IO.Directory.Exists(sHtmlOutputFolder))
              System.IO.Directory.CreateDirectory(sHtmlOutputFolder);

            if (!System.IO.Directory.Exists(sHtmlOutputFolder))
              System.IO.Directory.CreateDirectory(sHtmlOutputFolder);
            files = System.IO.Directory.GetFiles(sHtmlOutputFolder, "*.htm");
            // Delete the old toolbar HTML files
            if (files.Length > 0)
            {
              for (int i = 0; i < files.Length; ++i)
              {
                System.IO.File.Delete(files[i]);
              }
            }
            sHtmlOutputFolder += System.IO.Path.DirectorySeparatorChar;

            Dictionary<Guid, ToolBarItemController> documented_macros = new Dictionary<Guid, ToolBarItemController>();
            @file.ToolBars.IterateToolBars(true, (id, tb) => {});
            @file.ToolBars.IterateToolBars(true, (id, tb) =>
            {
              tb.Iterate((tbiid, tbi) => 
              {
                MacroController macro = tbi.LeftMacro.Macro;
                // Buttons with no left macro produce no page.
                if ((null != macro) && !documented_macros.ContainsKey(macro.Id))
                {
                  Dictionary<string, List<ToolBarItemController>> lr = new Dictionary<string, List<ToolBarItemController>>(), rl = new Dictionary<string, List<ToolBarItemController>>();
                  List<ToolBarItemController> ltbs = new List<ToolBarItemController>();
                  ltbs.Add(tbi);
                  // The button being visited seeds the left-side map under its own
                  // "leftId;rightId" key.
                  lr.Add(macro.Id.ToString() + ";" + tbi.RightMacro.Id.ToString(), ltbs);

                  string sFileName = sHtmlOutputFolder + MakeValidFileName(macro.TextString);
                  // The name is numbered on collision in the same way as GenerateFileName, but
                  // with an .html extension.
                  string sFileName2 = sFileName + ".html";
                  int i = 0;
                  while (File.Exists(sFileName2))
                    sFileName2 = sFileName + (++i).ToString() + ".html";
                  // Locate toolbar buttons that have the same button macro
                  @file.ToolBars.IterateToolBars(true, (_id, _tb) => 
                  {
                    for (int iTBI = 0; iTBI < _tb.Count; ++iTBI)
                    {
                      ToolBarItemController _tbi = _tb.ItemAt(iTBI);
                      if ((tb.Id == _tbi.Id) && (_tb.Id == tb.Id))
                        continue;
                      // A left match is checked first, so an item whose left and right macros are
                      // both this macro is recorded only in lr.
                      if (macro.Id == _tbi.LeftMacro.Id)
                      {
                        string toolbar_key = macro.Id.ToString() + ";" + _tbi.RightMacro.Id.ToString();
                        if (lr.ContainsKey(toolbar_key))
                        {
                          lr[toolbar_key].Add(_tbi);
                        }
                        else
                        {
                          List<ToolBarItemController> items = new List<ToolBarItemController>();
                          items.Add(_tbi);
                          lr.Add(toolbar_key, items);
                        }
                      }
                      else if (macro.Id == _tbi.RightMacro.Id)
                      {
                        // Because of the match, the right id equals this macro's id, so every
                        // right-side button for this macro falls under the same key.
                        string toolbar_key = _tbi.RightMacro.Id.ToString() + ";" + macro.Id.ToString();
                        if (rl.ContainsKey(toolbar_key))
                        {
                          rl[toolbar_key].Add(_tbi);
                        }
                        else
                        {
                          List<ToolBarItemController> items = new List<ToolBarItemController>();
                          items.Add(_tbi);
                          rl.Add(toolbar_key, items);
                        }
                      }
                    }
                  });
                  // Setup member variables and write the HTML file
                  m_macro = macro;
                  m_lr = lr;
                  m_rl = rl;
                  // WriteNew passes only the XmlWriter to its callback, so WriteNewHandler takes
                  // its data from these fields.
                  WriteNew(sFileName2, System.Text.Encoding.UTF8, WriteNewHandler);
                  // Reset member variables
                  m_macro = null;
                  m_lr = null;
                  m_rl = null;
                }
              });
            });
          }
        }
      }
      // Restores the normal cursor on this path, including when the folder dialog is cancelled.
      System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
      // C# garbage collection will clean this up
      m_bitmap_dictionary = null;
      // Reset member variables
      m_macro = null;
      m_lr = null;
      m_rl = null;
      return result;
    }

    /// <summary>
    /// Creates or overwrites the file and wraps the callback's output between a document start and
    /// end. It returns true on success. On failure it logs to the command line and returns false;
    /// an access-denied error is only logged, while other errors are also reported.
    /// </summary>
    public static bool WriteNew(string sFileName, System.Text.Encoding encoding, Action<XmlWriter> write)
    {
      // An empty name also raises ArgumentNullException, not only a null one.
      if (string.IsNullOrEmpty(sFileName))
      {
        throw new ArgumentNullException(nameof(sFileName));
      }
      if (write == null)
      {
        throw new ArgumentNullException(nameof(write));
      }
      try
      {
        // The writer settings come from the RUI I/O helper and always use UTF-8.
        var settings = Rhino.UI.Internal.RuiIo.XmlWriterExtension.WriterSettings(System.Text.Encoding.UTF8);
        using (var stream = new System.IO.FileStream(sFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write))
        {
          using (var writer = System.Xml.XmlWriter.Create(stream, settings))
          {
            writer.WriteStartDocument();
            write(writer);
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
            stream.Flush();
            stream.Close();
            return true;
          }
        }
      }
      catch (System.UnauthorizedAccessException e)
      {
        Rhino.RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString("Unable to open file \"{0}\" for writing, access was denied.\nException message: {1}", 284), sFileName, e.Message));
      }
      catch (Exception ex)
      {
        Rhino.RhinoApp.WriteLine(string.Format(Rhino.UI.Localization.LocalizeString("Error writing file \"{0}\".\nException message: {1}", 286), sFileName, ex.Message));
        // Errors other than access denial are also sent to the host's exception reporting.
        Rhino.Runtime.HostUtils.ExceptionReport(ex);
      }
      return false;
    }

    /// <summary>
    /// Writes the toolbar macro HTML using the member variables set in RunCommand.
    /// </summary>
    void WriteNewHandler(XmlWriter writer)
    {
      // Page layout: the macro text, then a Toolbars heading, then for each button group a line of
      // toolbar links, the icon, and the left and right click macro texts.
      writer.WriteStartElement("html");
      writer.WriteStartElement("body");

      writer.WriteElementString("p", m_macro.TextString);
      writer.WriteStartElement("p");
      writer.WriteAttributeString("class", "Option-Head");
      writer.WriteString("Toolbars");
      writer.WriteEndElement();
      for (int i = 0; i < 2; ++i)
      {
        // Pass 0 writes the left-click groups from m_lr, and pass 1 writes the right-click groups
        // from m_rl.
        Dictionary<string, List<ToolBarItemController>> lr = 0 < i ? m_rl : m_lr;
        if (null != lr)
        {
          foreach (var kvp in lr)
          {
            writer.WriteStartElement("p");
            writer.WriteAttributeString("class", "Option-Title");
            writer.WriteEndElement();

            // The distinct toolbars holding this group's buttons, in the order they are first
            // seen.
            List<ToolBarController> tools = new List<ToolBarController>();
            foreach (var tbi in kvp.Value)
            {
              if (!tools.Contains(tbi.ToolBar))
              {
                tools.Add(tbi.ToolBar);
              }
            }
            writer.WriteStartElement("p");
            writer.WriteAttributeString("class", "Option-Title");
            // Every name after the first is preceded by a separator: "and " before the last name
            // and ", " before the others.
            for (int j = 0; j < tools.Count; ++j)
            {
              if (0 < j)
              {
                writer.WriteStartElement("span");
                writer.WriteAttributeString("style", "font-weight: normal;");
                writer.WriteString((j == tools.Count - 1) ? "and " : ", ");
                writer.WriteEndElement();
              }
              // ToolbarMap folder has links to toolbars in MacroStandardToolbarGenerator.
              writer.WriteStartElement("a");
              writer.WriteAttributeString("href", "../ToolbarMap/" + tools[j].TextString + "_Toolbar.htm");
              writer.WriteAttributeString("style", "font-weight: bold; position: relative;");
              writer.WriteString(tools[j].TextString);
              writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("p");
            writer.WriteAttributeString("class", "Option-Description");
            // The icon is looked up by the group's first button's left macro; if there is no
            // entry, the paragraph is left empty.
            if (null != m_bitmap_dictionary && m_bitmap_dictionary.ContainsKey(kvp.Value[0].LeftMacro.Id))
            {
              writer.WriteStartElement("img");
              // Only the file name is kept because the page sits in the HTML folder, a sibling of
              // image.
              writer.WriteAttributeString("src", "../image/Command_Icons/" + System.IO.Path.GetFileName(m_bitmap_dictionary[kvp.Value[0].LeftMacro.Id]));
              writer.WriteAttributeString("alt", "");
              writer.WriteAttributeString("style", "border: none;");
              writer.WriteAttributeString("width", "24");
              writer.WriteAttributeString("height", "24");
              // Internet Explorer 8 does not interpret this attribute and it shows a little button border. Using "border: none;" in the "style" attribute above fixes that problem.
              writer.WriteAttributeString("border", "0");
              writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Show the mouse image
            for (int j = 0; j < 2; ++j)
            {
              // j = 0 shows the left mouse picture with the left macro text and j = 1 the right; a
              // side with no macro is skipped.
              MacroController macro = (0 < j) ? kvp.Value[0].RightMacro.Macro : kvp.Value[0].LeftMacro.Macro;
              if (null != macro)
              {
                writer.WriteStartElement("p");
                writer.WriteAttributeString("class", "Option-Description-2");
                writer.WriteStartElement("img");
                writer.WriteAttributeString("src", (0 < j) ? "../image/Keys_Mice/tooltipmouseright.png" : "../image/Keys_Mice/tooltipmouseleft.png");
                writer.WriteAttributeString("alt", "");
                writer.WriteAttributeString("style", "border: none;");
                writer.WriteAttributeString("width", "13");
                writer.WriteAttributeString("height", "11");
                // Internet Explorer 8 does not interpret this attribute and it shows a little button border. Using "border: none;" in the "style" attribute above fixes that problem.
                writer.WriteAttributeString("border", "0");
                writer.WriteEndElement();
                writer.WriteString(macro.TextString);
                writer.WriteEndElement();
              }
            }
          }
        }
      }
      // Closes body, then html.
      writer.WriteEndElement();
      writer.WriteEndElement();
    }
  }
}
