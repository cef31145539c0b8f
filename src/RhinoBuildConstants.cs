/*
 * Holds build-time constants: version strings and numbers, the build timestamp, release and
 * license flags, license GUIDs and the registry root derived from the major version.
 */
using System;

namespace Commands
{
  /// <summary>
  /// To change the version number, edit the following variables
  /// </summary>
  internal static class RhinoBuildConstants
  {
    /// <summary>
    /// The version strings and numbers are separate literals, not derived from one another, so a
    /// change to one must be carried into the others by hand.
    /// </summary>
    public const string VERSION_STRING = "8.26.25349.19001";

    public const string MAJOR_MINOR_VERSION_STRING = "8.26";

    public const string MAJOR_VERSION_STRING = "8";
    public const int MAJOR_VERSION = 8;
    public const int MINOR_VERSION = 26;

    /// <summary>
    /// Registry key used for this major version, e.g. "Software\TelteRa\Rhinoceros\8.0".
    /// </summary>
    public static string RegistryRoot => $"Software\\TelteRa\\Rhinoceros\\{MAJOR_VERSION}.0";

    public const int YEAR = 2025;
    public const int MONTH = 12;
    public const int DAY_OF_MONTH = 15;
    public const int HOUR = 19;
    public const int MINUTE = 0;

    public const bool PRE_RELEASE = false;
    public const bool USE_COMMERCIAL_LICENSE = true;

    // primary app ga tracking ID
    public const string GoogleAnalyticsRhinoTrackingID = "YOUR_TRACKING_ID";

    public static readonly Guid LICENSE_GUID_V7_COMMERCIAL = new Guid("59FF75C9-9C71-4EF8-A290-6B590F3FC63A");
    public static readonly Guid LICENSE_GUID_V8_COMMERCIAL = new Guid("868C63F5-3760-4A45-8600-5399CC57B47C");
    public static readonly Guid LICENSE_GUID_V6_WIP = new Guid("06BB1079-5A56-47A1-AD6D-0B45183D894B");
    /// <summary>
    /// Aliases for the version-specific GUIDs; when the major version moves on, both must be
    /// pointed at new entries.
    /// </summary>
    public static readonly Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V8_COMMERCIAL;
    public static readonly Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V7_COMMERCIAL;
  }
}
