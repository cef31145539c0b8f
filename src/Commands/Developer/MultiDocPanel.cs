using Eto.Forms;
using Rhino.UI;

namespace Commands.Commands.Developer
{
  /// <summary>
  /// The panel that TestMultiDocPanel registers per document: two text boxes and the message list
  /// of the document's own model.
  /// </summary>
  [System.Runtime.InteropServices.Guid("5D4E8C9A-2B7F-4C61-9E3D-7A1B0C2D3E4F")]
  class MultiDocPanel : Panel
  {
    public MultiDocPanel(uint documentSerialNumber)
    {
      var model = new MulitDocPanelModel(documentSerialNumber);
      DataContext = model;
      var text1 = new TextBox();
      text1.TextBinding.BindDataContext<MulitDocPanelModel>(m => m.Text1);
      text1.TextChanged += (s, e) => model.Message = $"Text1 changed to {text1.Text}";
      var text2 = new TextBox();
      text2.TextBinding.BindDataContext<MulitDocPanelModel>(m => m.Text2);
      var message = new TextArea { ReadOnly = true };
      message.TextBinding.BindDataContext<MulitDocPanelModel>(m => m.Message);
      Content = new TableLayout { Rows = { new Label { Text = $"Document {documentSerialNumber}" }, text1, text2, new TableRow(message) { ScaleHeight = true } } };
    }
  }
}
