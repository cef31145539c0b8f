using System.Collections.Generic;

namespace Commands.Commands.Layouts
{
  /// <summary>
  /// The page order of a document's layouts at one undo step: page view runtime serial number to
  /// page number.
  /// </summary>
  class UndoRedoRecord : Dictionary<uint, int>
  {
  }
}
