/*
 * Toggles the section fill rule on each selected object's own custom section style, creating a
 * style if none exists. It also sets a fixed hatch pattern and scale, and commits the result to
 * the object's attributes.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestSectionsV8 : Command
  {
    public override string EnglishName => "TestSectionsV8";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      var rc = RhinoGet.GetMultipleObjects("Select objects", false,
        ObjectType.Brep | ObjectType.Extrusion | ObjectType.Mesh | ObjectType.SubD | ObjectType.ClipPlane, out var result);
      if(rc==Result.Success)
      {
        foreach (var objref in result)
        {
          var rhinoObject = objref.Object();
          // The attributes source is set to FromObject before the style is read and assigned, so
          // the object's own style is the one this command changes.
          rhinoObject.Attributes.SectionAttributesSource = ObjectSectionAttributesSource.FromObject;
          var section_style = rhinoObject.Attributes.GetCustomSectionStyle();
          if (section_style == null)
            section_style = new SectionStyle();
          // ClosedCurves switches to SolidObjects, and every other rule switches to ClosedCurves.
          if (section_style.SectionFillRule == ObjectSectionFillRule.ClosedCurves)
            section_style.SectionFillRule = ObjectSectionFillRule.SolidObjects;
          else
            section_style.SectionFillRule = ObjectSectionFillRule.ClosedCurves;
          section_style.HatchIndex = HatchPattern.Defaults.Hatch1.Index;
          section_style.HatchScale = 3.0;
          rhinoObject.Attributes.SetCustomSectionStyle(section_style);
          rhinoObject.CommitChanges();
        }
        doc.Objects.UnselectAll();

        doc.Views.Redraw();
      }
      // A failed or cancelled selection skips all changes, but the command still reports Success.
      return Result.Success;
    }
  }
}
