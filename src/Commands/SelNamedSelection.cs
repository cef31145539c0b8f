using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using System.Collections.Generic;
using Rhino.Geometry;
using System.Linq;
using Commands.ViewModels;

namespace Commands.Commands
{
	[CommandStyle(Style.Hidden | Style.Transparent | Style.DoNotRepeat)]
	public class SelNamedSelection : SelCommand
	{
		public SelNamedSelection()
		{
			// Rhino only creates one instance of each command class defined in a
			// plug-in, so it is safe to store a refence in a static property.
			Instance = this;
		}

		///<summary>The only instance of this command.</summary>
		public static SelNamedSelection Instance
		{
			get; private set;
		}

		public NamedSelection SelectionSetItem { get; set; }

		///<returns>The command name as it appears on the Rhino command line.</returns>
		public override string EnglishName => "SelNamedSelection";

		protected override Result RunCommand(RhinoDoc doc, RunMode mode)
		{
			// Selection itself is done by the base class through the two filters below.
			TestLights = true;
			return Result.Success;
		}

		protected override bool SelFilter(RhinoObject rhObj)
		{
			// An object matches if its Id appears among any of the stored standard objects of the
			// selection.
			return SelectionSetItem.StandardObjectTypes.Select(so => so.Objects.Any(c => c.Id == rhObj.Id)).Any(found => found);
		}

		protected override bool SelSubObjectFilter(RhinoObject rhObj, List<ComponentIndex> indicesToSelect)
		{
			if (rhObj == null) return false;
			// Collects the stored component indices for this object; it is selected only when at
			// least one index is found.
			foreach (var c in SelectionSetItem.SubObjects.Select(so => so.SubObjectChildren.Where(c => c.Id == rhObj.Id).Select(c => c.ComponentIndex).ToList()).Where(a => a.Any())) indicesToSelect.AddRange(c);

			return indicesToSelect.Count > 0;
		}
	}
}
