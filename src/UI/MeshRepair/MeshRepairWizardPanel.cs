using Eto.Drawing;
using Eto.Forms;
using Commands.ViewModels;

namespace Commands.UI.MeshRepair
{
  /// <summary>
  /// One page of the mesh repair wizard; every page shares the document's wizard view model.
  /// </summary>
  abstract class MeshRepairWizardPanel : Panel
  {
    protected MeshRepairWizardPanel(MeshRepairWizardViewModel dataContext)
    {
      ViewModel = dataContext;
      DataContext = dataContext;
    }

    protected MeshRepairWizardViewModel ViewModel { get; }

    protected int Spacing => 8;

    protected Size SpacingSize => new Size(Spacing, Spacing);
  }
}
