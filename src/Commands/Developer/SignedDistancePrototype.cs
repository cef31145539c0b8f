/*
 * Lets managed code supply a signed distance function to a native routine through a single shared
 * callback. CallSignedDistancePrototype registers the object under a fresh serial number and
 * passes that serial and the callback pointer to the native function. The callback looks up the
 * object by serial and returns its Distance at the given point. TestSdfCallback runs this with a
 * distance-from-origin function.
 */
using System.Collections.Generic;

using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Runtime;
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace Commands.Commands.Developer
{
  abstract class SignedDistancePrototype
  {
    /// <summary>
    /// Allocated on the first call only. The function pointer taken at the same time is then reused
    /// for all later calls.
    /// </summary>
    static GCHandle _signedDistanceCallbackHandle;

    [DllImport("rhcommon_c", CallingConvention = CallingConvention.Cdecl)]
    static extern double RHC_SignedDistancePrototype(uint callbackSerialNumber, IntPtr callbackProc);

    public abstract double Distance(Point3d point);

    private delegate double SIGNEDDISTANCEEVALUATORPROC(uint serialNumber, double x, double y, double z);
    static readonly SIGNEDDISTANCEEVALUATORPROC g_signed_distance_callback = new SIGNEDDISTANCEEVALUATORPROC(SignedDistanceCallbackHelper);
    static IntPtr _signedDistanceCallbackFunctionPointer = IntPtr.Zero;

    /// <summary>
    /// Maps each serial number to the object for one call in progress. The entry exists only while
    /// the native call runs.
    /// </summary>
    static Dictionary<uint, SignedDistancePrototype> _dict = new Dictionary<uint, SignedDistancePrototype>();
    static uint _nextSerialNumber = 1;

    private static double SignedDistanceCallbackHelper(uint serialNumber, double x, double y, double z)
    {
      try
      {
        // An unknown serial throws KeyNotFoundException here, and it is handled by the catch below
        // like any error from Distance.
        var eval = _dict[serialNumber];
        return eval.Distance(new Point3d(x, y, z));
      }
      catch (Exception ex)
      {
        // Exceptions are reported rather than passed into native code, and the callback then
        // returns 0.0 as the distance.
        HostUtils.ExceptionReport(ex);
      }
      return 0.0;
    }

    public static double CallSignedDistancePrototype(SignedDistancePrototype func)
    {
      if (!_signedDistanceCallbackHandle.IsAllocated)
      {
        _signedDistanceCallbackHandle = GCHandle.Alloc(g_signed_distance_callback);
        _signedDistanceCallbackFunctionPointer = Marshal.GetFunctionPointerForDelegate(g_signed_distance_callback);
      }
      // The increment comes before use, so the first serial issued is 2, then 3, and so on.
      var serial_number = ++_nextSerialNumber;
      _dict[serial_number] = func;
      var rc = RHC_SignedDistancePrototype(serial_number, _signedDistanceCallbackFunctionPointer);
      // The entry is removed once the native call returns, so the callback cannot find this object
      // after that point.
      _dict.Remove(serial_number);
      return rc;
    }
  }

  [CommandStyle(Style.Hidden)]
  public class TestSdfCallback : Command
  {
    public override string EnglishName => "TestSdfCallback";

    class MySdf : SignedDistancePrototype
    {
      public override double Distance(Point3d point)
      {
        // Distance from the origin: the point (3, 4, 0) gives 5.
        return new Vector3d(point).Length;
      }
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode runMode)
    {
      MySdf testObj = new MySdf();
      // The returned distance is discarded, and the command reports Success either way.
      SignedDistancePrototype.CallSignedDistancePrototype(testObj);

      return Result.Success;
    }
  }
}
