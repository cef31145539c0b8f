/*
 * Edits the text of selected text dots from an object properties page while the test panels are
 * switched on. UpdatePage copies the first dot's text into a text area that is created on first
 * use. A user edit runs ApplyText through ModifyPage, which replaces each dot whose text differs
 * with an edited copy.
 */
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Commands.UI
{
  /// <summary>
  /// Test object properties page (shown after TestShowTestPropertiesPanels) that edits the text
  /// of the selected text dots.
  /// </summary>
  class TestTextEditPropertiesPage : ObjectPropertiesPage
  {
    TextArea m_text;
    bool m_updating;

    public override string EnglishPageTitle => nameof(TestTextEditPropertiesPage);
    public override PropertyPageType PageType => PropertyPageType.Text;

    public override object PageControl
    {
      get
      {
        if (m_text != null)
          return m_text;
        m_text = new TextArea();
        // m_updating is set while UpdatePage writes the text, so that programmatic change is not
        // sent back to the objects as an edit.
        m_text.TextChanged += (s, e) => { if (!m_updating) ModifyPage(ApplyText); };
        return m_text;
      }
    }

    public override bool ShouldDisplay(ObjectPropertiesPageEventArgs e)
    {
      return Commands.Developer.TestShowTestPropertiesPanels.Instance?.Show == true && e.IncludesObjectsType(ObjectType.TextDot);
    }

    public override void UpdatePage(ObjectPropertiesPageEventArgs e)
    {
      var dot = e.Objects.Select(o => o.Geometry).OfType<TextDot>().FirstOrDefault();
      if (m_text != null && dot != null && m_text.Text != dot.Text)
      {
        m_updating = true;
        m_text.Text = dot.Text;
        m_updating = false;
      }
      RhinoApp.WriteLine($"{nameof(TestTextEditPropertiesPage)}: {dot?.Text}");
    }

    void ApplyText(ObjectPropertiesPageEventArgs e)
    {
      foreach (var obj in e.Objects)
      {
        // Dots whose text already matches are skipped, so unchanged objects are not replaced.
        if (!(obj.Geometry is TextDot dot) || dot.Text == m_text.Text)
          continue;
        var copy = (TextDot)dot.Duplicate();
        copy.Text = m_text.Text;
        e.Document.Objects.Replace(obj.Id, copy);
      }
    }
  }
}
