using Eto.Forms;
using Rhino.UI;

namespace Rhino.Ui.Internal.DockBars
{
  /// <summary>
  /// The drag strength panel that TestETODragStrength shows and hides: a slider for the drag
  /// strength percentage, kept in the command's settings.
  /// </summary>
  [System.Runtime.InteropServices.Guid("8C0E3B52-6A1D-4F7E-9B24-1D5C7E3A9F60")]
  public class DragStrengthPanel : Panel
  {
    public static System.Guid DockBarId => typeof(DragStrengthPanel).GUID;

    public DragStrengthPanel()
    {
      var settings = global::Commands.Commands.Developer.TestDragStrength.Instance.Settings;
      var slider = new Slider { MinValue = 1, MaxValue = 100, Value = settings.GetInteger("DragStrength", 100) };
      var label = new Label { Text = $"{slider.Value}%" };
      slider.ValueChanged += (s, e) =>
      {
        settings.SetInteger("DragStrength", slider.Value);
        label.Text = $"{slider.Value}%";
      };
      Content = new TableLayout { Rows = { new TableRow(new Label { Text = Localization.LocalizeString("Drag strength", 0) }, slider, label) } };
    }
  }
}
