/*
 * Stores a block name and an instance Guid as Rhino user data, and copies both values onto the
 * copy when the data is duplicated.
 */
using System;
using System.Runtime.InteropServices;
using Rhino.DocObjects.Custom;

namespace Commands.Commands.Make2DCommand
{
  //A way to track Block for which
  //the Make2D View was created
  [Guid("D2708E71-A70A-4FD1-A364-B289A70C8335")]
  public class Make2DBlockData : UserData
  {
    public string BlockName { get; set; }
    public Guid InstanceGuid { get; set; }

    public Make2DBlockData() { }
    public Make2DBlockData(string bName, Guid iGuid)
    {
      BlockName = bName;
      InstanceGuid = iGuid;
    }

    public override string Description =>  "Make2D User Data about source block";
    public override string ToString()
    {
      // A null BlockName formats as empty text, giving "name=, guid=…".
      return string.Format("name={0}, guid={1}", BlockName, InstanceGuid);
    }
    
    /// <summary>
    /// If the source is not a Make2DBlockData, nothing is copied, so BlockName stays null and
    /// InstanceGuid stays Guid.Empty.
    /// </summary>
    protected override void OnDuplicate(UserData source)
    {
      if (source is Make2DBlockData src)
      {
        BlockName = src.BlockName;
        InstanceGuid = src.InstanceGuid;
      }
    }
  }
}
