/*
 * A hidden Rhino command whose static handler shows the print dialog for a document given by
 * serial number, then sends the chosen pages to one of three outputs: PDF export, a native
 * print-to-image path or a system printer. The constructor stores the instance in a static field
 * so that the static handler can read the command's persistent settings, which means an instance
 * must exist before ShowPrintDialog runs. The view model held in PrintInterfaceTable carries the
 * user's choices from the dialog into the output steps. The handler writes an integer "result"
 * back into the named parameters, overwriting the initial value on most exits.
 */
using Eto.Forms;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.FileIO;
using Rhino.PlugIns;
using Rhino.Runtime;
using Rhino.UI;
using Rhino.UI.Forms;
using Rhino.UI.Forms.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using static Rhino.UI.Localization;

namespace Commands.Commands
{
    [CommandStyle(Style.Hidden)]
    public class PrintDialogCallback : Rhino.Commands.Command
    {
        /// <summary>
        /// Set by the constructor and read by ShowPrintDialog for its Settings; it stays null until
        /// the command object has been constructed.
        /// </summary>
        static PrintDialogCallback m_instance;

        /// <summary>
        /// Shows the Print interface same as called by command.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void ShowPrintDialog(object sender, NamedParametersEventArgs args)
        {
            // Default returned to script as 3 = Failure.
            args.Set("result", 3);

            // When no "doc" serial number is supplied, the handler returns with "result" still at
            // its initial value.
            if (!args.TryGetUnsignedInt("doc", out uint sn))
                return;

            PersistentSettings settings = m_instance.Settings;
            string savedMessage = LocalizeString("File saved successfully", 1067);// "File saved successfully";
            string failMessage = LocalizeString("Failed to save", 2564);// "Failed to save";

            var res = PrintDialogUi.ShowPrintDialog(LocalizeString("Print", 2557), sn, settings, false, true);
            // Any non-success dialog result is reported as its integer value. Only Cancel also
            // clears the shared view model, so other outcomes leave it in place.
            if (res != Result.Success)
            {
                if (res == Result.Cancel)
                    PrintInterfaceTable.ViewModel = null;
                args.Set("result", (int)res);
                return;
            }
            // Settings are saved before any output is attempted, so the user's choices persist
            // even if export or printing later fails.
            PrintInterfaceTable.ViewModel.SaveSettings(settings);
            var listOfPrintFiles = new List<PrintFileOptions>();
            // With multiple layouts the view model supplies one PrintFileOptions per page.
            // Otherwise a single entry is built that carries only the capture settings, so its
            // naming fields keep their defaults.
            if (PrintInterfaceTable.ViewModel.MultipleLayouts)
            {
                var li = PrintInterfaceTable.ViewModel.GetPrintFileOptions();
                listOfPrintFiles.AddRange(li);
            }
            else
            {
                listOfPrintFiles.Add(new PrintFileOptions { Vcs = PrintInterfaceTable.ViewModel.BuildViewCaptureSettings() });
            }

            // Output the results
            // "PDF's saved successfully";
            string pdfsSaved = LocalizeString("PDF's saved successfully", 1721);
            // "PDF's did not save successfully";
            string pdfsNotSaved = LocalizeString("PDF's did not save successfully", 2577);
            // "Printing page";
            string printPageString = LocalizeString("Printing page", 2569);

            // Index 0 selects PDF export, index 1 the native print-to-image path, and any other
            // index a system printer named by SelectedPrinter.
            var selectedPrinterIdx = PrintInterfaceTable.ViewModel.PrinterSelectedIndex;
            bool success = true;

            switch (selectedPrinterIdx)
            {
                //  New PDF Exporter
                case 0:
                   
                    var filePath = string.Empty;

                    // Default name to print doc name.
                    string name = LocalizeString("Untitled", 2645);// "Untitled";
                    bool multiple = false;
                    // The suggested file name falls back to "Untitled" when the document cannot be
                    // found or its name has no file-name part.
                    var doc = RhinoDoc.FromRuntimeSerialNumber(PrintInterfaceTable.ViewModel.DocumentSerialNumber);
                    if(doc != null)
                    {
                        var docName = Path.GetFileNameWithoutExtension(doc.Name);
                        if (!string.IsNullOrEmpty(docName))
                            name = docName;
                    }

                    // When the custom PDF save path setting is on, a single selected layout's name
                    // does not replace the document-based name.
                    bool useCustomPath = PersistentSettings.RhinoAppSettings.GetBool("CustomPdfSavePath", false);

                    if (PrintInterfaceTable.ViewModel != null && !useCustomPath)
                    {
                        if (PrintInterfaceTable.ViewModel.UseSingleLayoutNameForPrint(out string layoutName))
                            name = layoutName;
                    }

                    uint serialNumber = PrintInterfaceTable.ViewModel.DocumentSerialNumber;

                    // Cancelling the save dialog sets the result to Cancel and skips all PDF
                    // output. In multi-file mode the returned filename is later combined with page
                    // file names, so it serves as a folder.
                    if (PrintDialogUi.ShowSavePdfFileDialog(name, serialNumber, out string filename) != DialogResult.Ok)
                    {
                        res = Result.Cancel;
                    }
                    else
                    {
                        // new pdf file export
                        if (PrintInterfaceTable.ViewModel.MultipleLayouts)
                        {
                            if (PrintInterfaceTable.ViewModel.MultiFileExportEnabled)
                            {
                                // A one-based running counter, used as the file name when neither
                                // page name nor page number is chosen.
                                var num = 1;
                               
                                foreach (var item in listOfPrintFiles)
                                {
                                    // A new FilePdf is created for each page, so each written file
                                    // holds exactly one page.
                                    FilePdf pdf = GetPdf();
                                    if (pdf == null)
                                    {
                                        res = Result.Failure;
                                        break;
                                    }

                                    RhinoApp.WriteLine(LocalizeString(printPageString + " " + item.PageName + "...", 2570));
                                    pdf.AddPage(item.Vcs);
                                    var str = filename;
                                    var preText = string.Empty;

                                    if(item.IncludeFilePrefix)
                                    {
                                        preText = item.PrefixString + "_";
                                    }

                                    // Example with the prefix enabled, PrefixString "A",
                                    // PageNumber 3 and PageName "Plan": both flags give
                                    // "A_3_Plan.pdf", number only gives "A_3.pdf", and neither
                                    // flag gives "A_1.pdf" for the first page.
                                    if (!item.UsePageName && !item.UsePageNumber)
                                    {
                                        str = $"{preText}{num}.pdf";
                                    }
                                    else if (item.UsePageNumber && !item.UsePageName)
                                    {
                                        str = $"{preText}{item.PageNumber}.pdf";
                                    }
                                    else if (!item.UsePageNumber && item.UsePageName)
                                    {
                                        str = $"{preText}{item.PageName}.pdf";
                                    }
                                    else if (item.UsePageNumber && item.UsePageName)
                                    {
                                        str = $"{preText}{item.PageNumber}_{item.PageName}.pdf";
                                    }

                                    if (!str.EndsWith(".pdf"))
                                        str += ".pdf";

                                    // A null filename prints a message and returns at once, so
                                    // "result" keeps its initial value.
                                    if (filename != null)
                                    {
                                        string combine = Path.Combine(filename, str);

                                        // check if it is in use.
                                        if (PrintDialogUi.IsPdfInUse(combine))
                                        {
                                            success = false;
                                            res = Result.Failure;
                                            break;
                                        }

                                        pdf.Write(combine);

                                        // check if it was successfull
                                        if (File.Exists(combine))
                                        {
                                            // Only the first confirmed file is remembered; it is
                                            // the one opened or revealed after saving.
                                            if (string.IsNullOrEmpty(filePath))
                                                filePath = combine;
                                            RhinoApp.WriteLine(savedMessage + " " + combine);
                                        }
                                        else
                                        {
                                            // If the file is missing after Write, the handler
                                            // returns immediately, skipping the summary message
                                            // and leaving "result" at its initial value.
                                            RhinoApp.WriteLine(failMessage + " " + combine);
                                            return;
                                        }

                                        // With more than one page, OpenPdf reveals the file in its
                                        // folder instead of opening a single document.
                                        if (listOfPrintFiles.Count > 1)
                                            multiple = true;
                                    }
                                    else
                                    {
                                        RhinoApp.WriteLine(LocalizeString("Failed to save to path", 3147));
                                        return;
                                    }
                                    num++;
                                }

                                // did everything save?
                                RhinoApp.WriteLine(success ? pdfsSaved : pdfsNotSaved);

                            }
                            else
                            {
                                // Multiple layouts to single pdf file
                                FilePdf pdf = GetPdf();
                                // This break leaves the switch statement, not a loop, so the
                                // handler goes straight to reporting Failure.
                                if (pdf == null)
                                {
                                    res = Result.Failure;
                                    break;
                                }

                                foreach (var item in listOfPrintFiles)
                                {
                                    RhinoApp.WriteLine(LocalizeString(printPageString + " " + item.PageName + "...", 2571));
                                    
                                    pdf.AddPage(item.Vcs);
                                }

                                // Unlike the multi-file branch, here filename is the full path of
                                // the single output file holding every page.
                                pdf.Write(filename);
                                // check if it was successfull
                                var result = File.Exists(filename) ? savedMessage + " " + filename : failMessage + " " + filename;

                                RhinoApp.WriteLine(result);

                                if (File.Exists(filename) && string.IsNullOrEmpty(filePath))
                                    filePath = filename;
                            }
                        }
                        else
                        {
                            // Single file single layout
                            FilePdf pdf = GetPdf();
                            if (pdf == null)
                            {
                                res = Result.Failure;
                                break;
                            }
                            
                            pdf.AddPage(PrintInterfaceTable.ViewModel.BuildViewCaptureSettings());
                            
                            pdf.Write(filename);
                            // check if it was successfull
                            var result = File.Exists(filename) ? savedMessage + " " + filename : failMessage + " " + filename;

                            RhinoApp.WriteLine(result);

                            if (File.Exists(filename) && string.IsNullOrEmpty(filePath))
                                filePath = filename;
                        }

                        // The PDF is opened only when the user asked for it and at least one file
                        // was confirmed on disk.
                        if (PrintInterfaceTable.ViewModel.SelectedPrinter.OpenAfterSave && !string.IsNullOrEmpty(filePath))
                            OpenPdf(filePath, multiple);
                    }
                    break;
                // plug-in printing handling
                case 1:
                    // The native array must be deleted after the send call; it is filled with
                    // const pointers to each non-null capture setting.
                    IntPtr print_info_array = UnsafeNativeMethods.CRhinoPrintInfoArray_New();
                    // An empty page list still prints one page, built from the view model's
                    // current settings.
                    if (listOfPrintFiles.Count == 0)
                    {
                        // Add one page using the current settings
                        var vcs = PrintInterfaceTable.ViewModel.BuildViewCaptureSettings();
                        if (vcs != null)
                        {
                            var ptr = vcs.ConstPointer();
                            UnsafeNativeMethods.CRhinoPrintInfoArray_AddItem(print_info_array, ptr);
                        }
                    }
                    else
                    {
                        foreach (var item in listOfPrintFiles)
                        {
                            var vcs = item.Vcs;
                            if (vcs != null)
                            {
                                IntPtr ptr = vcs.ConstPointer();
                                UnsafeNativeMethods.CRhinoPrintInfoArray_AddItem(print_info_array, ptr);
                            }
                        }
                    }

                    // The native call returns a boolean, which is mapped to Success or Failure for
                    // the reported result.
                    res = UnsafeNativeMethods.RHC_SendPrintToImage(print_info_array) ? Result.Success : Result.Failure;

                    UnsafeNativeMethods.CRhinoPrintInfoArray_Delete(print_info_array);

                    break;
                
                // system printer
                default:
                    // Pages are sent to the printer in list order with the selected copy count.
                    // The return value is not checked, so res stays the Success result returned by
                    // the dialog.
                    var captures = listOfPrintFiles.Select(pfo => pfo.Vcs).ToArray();
                    ViewCapture.SendToPrinter(PrintInterfaceTable.ViewModel.SelectedPrinter.Name,
                    captures, PrintInterfaceTable.ViewModel.Copies);
                    break;
            }

            // Set the return info
            args.Set("result", (int)res);
        }

        /// <summary>
        /// Registers this instance so that the static ShowPrintDialog can reach its Settings.
        /// </summary>
        public PrintDialogCallback()
        {
            m_instance = this;
        }

        public override string EnglishName => "TestPrintDialogCallback";

        /// <summary>
        /// Running the command by name does nothing and reports Success; the printing work happens
        /// only through ShowPrintDialog.
        /// </summary>
        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            return Result.Success;
        }

        /// <summary>
        /// Returns a new PDF writer, or prints a message and returns null when FilePdf.Create
        /// yields null, so callers must check for null.
        /// </summary>
        private static FilePdf GetPdf()
        {
            FilePdf pdf = FilePdf.Create();
            if (pdf != null)
                return pdf;
            RhinoApp.WriteLine(LocalizeString("Failed to load PDF Export plug-in", 2558));
            return null;
        }
        /// <summary>
        /// For a single file the path is opened with the system's default handler via shell
        /// execute. For multiple files the file is selected in Explorer on Windows or revealed in
        /// Finder on macOS, and other platforms do nothing. All exceptions are swallowed, so a
        /// failure to open never affects the print result.
        /// </summary>
        private static void OpenPdf(string filePath, bool multiples)
        {
            try
            {

                if (!File.Exists(filePath)) return;
                if (!multiples)
                {
                    var myUrl = new Process { StartInfo = new ProcessStartInfo(filePath) { UseShellExecute = true } };
                    myUrl.Start();
                }
                else
                {
                    if (HostUtils.RunningOnWindows)
                    {
                        Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
                    }
                    else if (HostUtils.RunningOnOSX)
                    {
                        Process.Start("/usr/bin/open", "-R \"" + filePath + "\"");
                    }
                }

            }
            catch
            {
                // ignored
            }
        }


        /// <summary>
        /// Returns the page name of the first selected layout index. It returns an empty string
        /// when no layout is selected or when the index has no matching entry in PageViewItems.
        /// </summary>
        static string FindLayoutName()
        {

            // Get the cratei for the user selected layout to display since it can be multiple and we are only using one
            var layoutCrateiIndex = PrintInterfaceTable.ViewModel.SelectedLayouts?.FirstOrDefault();

            if (!layoutCrateiIndex.HasValue)
                return string.Empty;

            var layout = PrintInterfaceTable.ViewModel.PageViewItems.ElementAtOrDefault(layoutCrateiIndex.Value);
            if (layout == null)
                return string.Empty;

            return layout.PageName;
        }
    }
}
