/*
 * Asks the user for a font family name, then lists that family's installed faces as a command
 * option and applies the chosen face to a picked text entity. Choosing no face keeps the family's
 * first face. Picks that are not text entities leave the object unchanged, but the command still
 * reports Success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Input.Custom;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;

namespace Commands.Commands.Developer.Galrivel
{
  [CommandStyle(Style.Hidden)]
  public class TestChangeFontCommand : Command
  {
    public override string EnglishName { get { return "TestSetFont"; } }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      GetObject go = new GetObject();
      go.SetCommandPrompt("Pick some text");
      go.GeometryFilter = ObjectType.Annotation;
      GetResult rc = go.Get();
      if (rc != GetResult.Object)
        return Result.Failure;
      ObjRef objref = go.Object(0);

      RhinoObject rhinoObj = objref.Object();
      // An annotation that is not a TextEntity gives null here; the null check near the end then
      // skips the change.
      TextEntity text = rhinoObj.Geometry as TextEntity;

      var faceName = "Arial";
      GetString familygs = new GetString();
      familygs.SetCommandPrompt("Font family name <" + faceName + ">");
      // With AcceptNothing, pressing Enter keeps "Arial" as the family.
      familygs.AcceptNothing(true);
      GetResult rs = familygs.Get();
      if (rs == GetResult.String)
        faceName = familygs.StringResult();

      // InstalledFonts returns every face of the family; the command fails if none match the name
      // entered.
      var installedFonts = Rhino.DocObjects.Font.InstalledFonts(faceName);

      List<LocalizeStringPair> fontpair = new List<LocalizeStringPair>();
      var i = 0;
      // The first face is the default. Because the loop compares against it, indexof ends up 0;
      // for example, faces [Regular, Bold, Italic] give three pairs with Regular preselected.
      Font currentfont = installedFonts.FirstOrDefault();
      if (currentfont == null)
        return Result.Failure;
      var indexof = -1;
      foreach(Font fontface in installedFonts)
      {
        fontpair.Add(new LocalizeStringPair(fontface.FaceName, fontface.FaceName));
        if(fontface == currentfont)
          indexof = i;
        i++;
      }
      GetOption go2 = new GetOption();
      go2.SetCommandPrompt("Facename");
      go2.SetCommandPromptDefault(currentfont.FaceName);
      go2.AddOptionList(new LocalizeStringPair("Facename", Localization.LocalizeString("Facename", 834)), fontpair, indexof);
      go2.Get();

      if (go2.Result() == GetResult.Option && go2.Option() != null)
        currentfont = installedFonts[go2.Option().CurrentListOptionIndex];
      
      if(currentfont!= null && text != null)
      {
        text.Font = currentfont;
        rhinoObj.CommitChanges();
      }
      doc.Views.Redraw();
      return Result.Success;
    }
  }
}
