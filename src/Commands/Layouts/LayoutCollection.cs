using System.Collections.Specialized;
using Eto.Forms;

namespace Commands.Commands.Layouts
{
  /// <summary>
  /// The layouts panel's rows: a filtered and sorted collection of layouts that can also tell its
  /// grid to redraw when a row's look changed without the rows changing (the active layout).
  /// </summary>
  class LayoutCollection : FilterCollection<Layout>
  {
    public void SetCollectionChanged()
    {
      OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
  }
}
