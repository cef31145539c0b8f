/*
 * Asks one yes/no question per style that is about to be deleted. Styles still referenced by
 * annotation objects come first, then unreferenced ones, and both lists are walked as one index
 * sequence. Each Yes adds that style to stylesToDelete, and the to-all answers end the loop early.
 * The return value says whether anything ended up chosen.
 */
using Eto.Forms;
using System.Collections.Generic;

namespace Commands.UI.AnnotationStyles
{
  static class ConfirmDeleteDialog
  {
    public static bool Show(Control parent, List<StyleViewModel> referenced, List<StyleViewModel> unreferenced, out List<StyleViewModel> stylesToDelete)
    {
      stylesToDelete = new List<StyleViewModel>();
      var count = referenced.Count + unreferenced.Count;

      var assm = typeof(ConfirmDeleteDialog).Assembly;

      for (var i = 0; i < count; i++)
      {
        // Maps the combined index onto the two lists. With 2 referenced and 3 unreferenced styles,
        // i = 3 gives unreferenced[3 - 2] = unreferenced[1].
        var styleViewModel = i < referenced.Count ? referenced[i] : unreferenced[i-referenced.Count];
        var referencedByObjects = i < referenced.Count;

        // True while at least one more style follows, so only the last prompt gets false. With 5
        // styles, i = 4 gives 5 - 4 = 1, which is not greater than 1.
        var multiple = count - i > 1;
        var name = styleViewModel.Name;
        if (string.IsNullOrWhiteSpace(name))
          name = Rhino.UI.Localization.LocalizeString("Unknown style name", assm, 1104);
        var space = System.Environment.NewLine;

        // Referenced styles get a message warning that the objects will be deleted too. A blank
        // name shows the localized placeholder.
        var msg = referencedByObjects
          ? string.Format(Rhino.UI.Localization.LocalizeString("There are annotation objects referencing style \"{0}\".{1}Do you want to delete the objects and annotation style?{1}{1}To delete the objects and annotation style, click Yes.{1}To cancel the request, click No.", assm, 1105), name, space)
          : string.Format(Rhino.UI.Localization.LocalizeString("Are you sure you want to delete the annotation{1}style {0}?", assm, 1106), name, space);

        var title = referencedByObjects
          ? Rhino.UI.Localization.LocalizeString("Objects Referencing Annotation Style", assm, 1107)
          : Rhino.UI.Localization.LocalizeString("Confirm Delete", assm, 1109);

        // apply2ndButtonToAll is passed true only for unreferenced styles.
        using (var dlg = new YesNoDialog(msg, title, multiple, showCancel: false, apply2ndButtonToAll: !referencedByObjects))
        {
          dlg.ShowModal(parent);
          switch (dlg.Result)
          {
            case YesNoResult.Yes:
              stylesToDelete.Add(styleViewModel);
              break;
            case YesNoResult.YesToAll:
              // Adds the current style and every remaining one from both lists, then returns true
              // at once.
              while (i < count)
              {
                styleViewModel = i < referenced.Count ? referenced[i] : unreferenced[i-referenced.Count];
                stylesToDelete.Add(styleViewModel);
                ++i;
              }
              return true;
            case YesNoResult.NoToAll:
              // Keeps the Yes answers given so far and skips the rest.
              return stylesToDelete.Count > 0;
            case YesNoResult.Cancel:
              // Returns false even when earlier answers already added styles to the list.
              return false;
            case YesNoResult.No:
              break;
          }
        }
      }

      return stylesToDelete.Count > 0;
    }
  }
}
