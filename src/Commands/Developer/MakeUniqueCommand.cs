/*
 * Gives the selected block instances their own copy of a shared block definition under a new name.
 * RunCommand requires all picked instances to share one definition. It gets the name from a modal
 * dialog when run interactively, or from the command line otherwise. It then copies the
 * definition's geometry and attributes into a new definition based at the origin, and repoints
 * each picked instance to it through a native helper. In the dialog path, BlockDefinitionViewModel
 * proposes a free name and refuses to close while the typed name already exists.
 * BlockDefinitionNamePanel writes every edit back to the view model so that check sees the current
 * text.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.UI;
using Rhino.UI.Forms;
using Rhino.UI.Controls;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Eto.Drawing;
using Eto.Forms;

namespace Commands.Commands.Developer
{
  public class MakeUniqueCommand : Rhino.Commands.Command
  {
    #region Private Members

    /// <summary>
    /// View model behind the name dialog; it keeps the document so OkToClose can check names
    /// against its definitions.
    /// </summary>
    class BlockDefinitionViewModel : ViewModel
    {
      RhinoDoc m_doc;

      public BlockDefinitionViewModel(RhinoDoc doc, InstanceDefinition blockDefinition)
      {
        m_doc = doc;
        var copy_text = Localization.LocalizeString(" copy", 2010);
        BlockDefinitionName = blockDefinition.Name + copy_text;
        // Appends the localized suffix until no definition has the name. For "Door" when "Door
        // copy" exists, the proposal becomes "Door copy copy".
        while (doc.InstanceDefinitions.Find(BlockDefinitionName) != null)
          BlockDefinitionName = BlockDefinitionName + copy_text;
      }

      /// <summary>
      /// Shows a message and keeps the dialog open while BlockDefinitionName matches an existing
      /// definition; otherwise it defers to the base rule.
      /// </summary>
      public override bool OkToClose(object parent)
      {
        if (m_doc.InstanceDefinitions.Find(BlockDefinitionName) != null)
        {
          MessageBox.Show(Localization.LocalizeString("Invalid name. A block definition with that name already exists.", 2011), MessageBoxType.Information);
          return false;
        }
        return base.OkToClose(parent);
      }

      public string BlockDefinitionName { get; set; }
    }

    /// <summary>
    /// One-row layout holding a label and a text box, bound to the view model through DataContext.
    /// </summary>
    class BlockDefinitionNamePanel : Panel
    {
      TextBox m_textBox = new TextBox();

      public BlockDefinitionNamePanel(BlockDefinitionViewModel vm)
      { 
        DataContext = vm;

        Content = new TableLayout
        {
          Rows =
          {
            new TableRow(new Label { Text = Localization.LocalizeString("Name:", 2012) }, m_textBox)
          }
        };

        m_textBox.Text = vm.BlockDefinitionName;
        // Syncs the view model on every change, so OkToClose tests the current text rather than
        // the first proposal.
        m_textBox.TextChanged += (sender, e) =>
        {
          vm.BlockDefinitionName = m_textBox.Text;
        };
      }

      /// <summary>
      /// Read by RunCommand after the dialog returns Success.
      /// </summary>
      public string Name { get {return m_textBox.Text; } }
    }

    #endregion

    public override string EnglishName
    {
      get { return LOC.COMMANDNAME("CreateUniqueBlock"); }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      //  Ask for a block instance
      GetObject go = new GetObject();
      go.SetCommandPrompt(Localization.LocalizeString("Select block instances", 2013));
      go.GeometryFilter = ObjectType.InstanceReference;
      // Instances selected before the command runs are accepted.
      go.EnablePreSelect(true, false);
      go.AcceptNothing(false);
      // At least one instance is required and there is no upper limit; any result other than an
      // object pick cancels.
      GetResult rc = go.GetMultiple(1, 0);
      if (rc != GetResult.Object)
        return Result.Cancel;

      if (go.ObjectCount <= 0)
        return Result.Failure;

      var instance = go.Object(0).Object() as InstanceObject;
      if (instance == null)
        return Result.Failure;

      var idef_index = instance.InstanceDefinition.Index;
      // Starts at 1 because object 0 set idef_index. One instance with a different definition
      // aborts the command before anything changes.
      for (int i = 1; i < go.ObjectCount; i++)
      {
        var obj = go.Object(i).Object() as InstanceObject;
        if (obj == null)
          return Result.Failure;

        if (obj.InstanceDefinition.Index != idef_index)
        {
          RhinoApp.WriteLine(Localization.LocalizeString("The selected block instances have to have the same block definition.", 2120));
          return Result.Failure;
        }
      }

      var name = "";
      if (mode == RunMode.Interactive)
      {
        var vm = new BlockDefinitionViewModel(doc, instance.InstanceDefinition);
        var panel = new BlockDefinitionNamePanel(vm);

        var dlg = new CommandDialog
        {
          Title = Localization.LocalizeString("New Block Definition Name", 2121),
          Content = panel,
          Result = Result.Nothing,
          DataContext = vm
        };

        // Any outcome other than Success cancels, including the starting Result.Nothing.
        if (dlg.ShowModal(RhinoEtoApp.MainWindow) != Result.Success)
          return Result.Cancel;

        name = panel.Name;
      }
      else
      {
        var gs = new GetString();
        gs.SetCommandPrompt(Localization.LocalizeString("Enter new name for block definition", 2122));
        gs.AcceptNothing(true);
        if (gs.Get() != Rhino.Input.GetResult.String)
          return Result.Cancel;

        var temp_name = gs.StringResult();
        // An empty name fails rather than creating an unnamed definition.
        if (string.IsNullOrEmpty(temp_name))
          return Result.Failure;

        // Applies the same uniqueness rule as OkToClose, because this path has no view model.
        var existing = doc.InstanceDefinitions.Find(temp_name);
        if (existing != null)
        {
          RhinoApp.WriteLine(Localization.LocalizeString("Invalid name. A block definition with that name already exists.", 2124));
          return Result.Failure;
        }

        name = temp_name;
      }

      var geom = new List<GeometryBase>();
      var attributes = new List<ObjectAttributes>();
      var rhobjects = instance.InstanceDefinition.GetObjects();
      foreach (var rhobject in rhobjects)
      {
        geom.Add(rhobject.Geometry);
        attributes.Add(rhobject.Attributes);
      }

      // A definition with no objects has nothing to copy, so no new definition is made.
      if (geom.Count <= 0)
        return Result.Failure;

      var new_idef_index = doc.InstanceDefinitions.Add(name, string.Empty, Point3d.Origin, geom, attributes);
      // A negative index means the add failed; the instances are then left on their old
      // definition.
      if( new_idef_index >= 0 )
      {
        var new_idef = doc.InstanceDefinitions[new_idef_index];
        // Every picked instance moves to the new definition; the old definition stays in place for
        // any instances not picked.
        foreach( var objref in go.Objects() )
        {
          var obj = objref.Object() as InstanceObject;
          if (obj == null)
            continue;
          UnsafeNativeMethods.RhinoObjectManager_Helper_SetInstanceDefinition( doc.RuntimeSerialNumber, obj.Id, new_idef.Id );
        }
        doc.Views.Redraw();
      }

      return Result.Success;
    }
  }
}
