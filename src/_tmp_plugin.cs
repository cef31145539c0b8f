namespace Commands { public class CommandsPlugIn : Rhino.PlugIns.PlugIn { public static CommandsPlugIn Instance; public static bool PackageManagerApplicationRestartRequired { get; set; } } }
