/*
 * Dialog that lists annotation style names in a drop-down with the current style preselected.
 * After the dialog closes, the caller reads the chosen name from SelectedDimstyleName.
 */
using Eto.Forms;
using Rhino.UI;
using Rhino.UI.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Commands.UI
{
    public class DimstyleSelectorDialog : BaseDialog
    {
        private readonly DropDown m_dimstyles_dropdown;

        public string SelectedDimstyleName
        {
            get
            {
                return m_dimstyles_dropdown.SelectedKey;
            }
        }

        public DimstyleSelectorDialog(IEnumerable<string> dimStyleNames, string currentDimstyleName)
        {
            Title = Localization.LocalizeString("Select Annotation Style", 753);

            // Combo box
            m_dimstyles_dropdown = new DropDown
            {
                DataStore = dimStyleNames
            };

            // Single throws unless currentDimstyleName appears exactly once in dimStyleNames; for
            // names A, B, C and current B, the index is 1.
            m_dimstyles_dropdown.SelectedIndex = dimStyleNames.Select((n, i) => new { n, i })
                .Single(ao => ao.n == currentDimstyleName).i;

            // The null row takes up the extra height, so the drop-down stays at the top.
            Content = new TableLayout
            {
                Rows =
                {
                    m_dimstyles_dropdown,
                    null,
                }
            };
        }
    }
}
