/*
 * Holds one user string row: key, value, formula and object id. Value and formula default to a
 * single space and the id to empty.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.Runtime;
using Rhino.UI;

namespace Commands.UI
{
  public class UserStringItem
  {
    public string Key { get; set; }
    public string Value { get; set; } = " ";
    public string Formula { get; set; } = " ";
    public Guid Guid { get; set; } = Guid.Empty;
  }
}
