using Eto.Forms;
using Rhino;
using Rhino.Runtime;

namespace Commands.Commands
{
  /// <summary>
  /// Puts the SVG text that the copy command made on the clipboard, as SVG and as plain text.
  /// </summary>
  static class CopyToClipboardSvgCommand
  {
    public const string SvgFormat = "image/svg+xml";

    public static void SvgToClipboard(object sender, NamedParametersEventArgs args)
    {
      if (!args.TryGetString("svg", out var svg) || string.IsNullOrWhiteSpace(svg))
      {
        RhinoApp.WriteLine("No SVG to copy.");
        args.Set("result", false);
        return;
      }
      var clipboard = new Clipboard();
      clipboard.Clear();
      clipboard.SetString(svg, SvgFormat);
      clipboard.Text = svg;
      RhinoApp.WriteLine("SVG copied to the clipboard ({0} characters).", svg.Length);
      args.Set("result", true);
    }
  }
}
