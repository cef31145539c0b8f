// Stand-in for the host application's SDK: the command line prompts. Every getter prints its
// prompt and options and reads the next typed line (see HostSdk.StandInHost.Input).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.UI;

namespace Rhino.Input
{
  public enum GetResult { NoResult = 0, Cancel = 1, Nothing = 2, Option = 3, Number = 4, Color = 5, Undo = 6, Miss = 7, Point = 8, Point2d = 9, Line2d = 10, Rectangle2d = 11, Object = 12, String = 13, CustomMessage = 14, Timeout = 15, Circle = 16, Plane = 17, Cylinder = 18, Sphere = 19, Angle = 20, Distance = 21, Direction = 22, Frame = 23, ExitRhino = 0x0fffffff }

  public static partial class RhinoGet
  {
    public static Result GetOneObject(string prompt, bool acceptNothing, ObjectType filter, out ObjRef rhObject)
    {
      var go = new Custom.GetObject();
      go.SetCommandPrompt(prompt);
      go.AcceptNothing(acceptNothing);
      go.GeometryFilter = filter;
      go.Get();
      rhObject = go.CommandResult() == Result.Success && go.ObjectCount > 0 ? go.Object(0) : null;
      return go.CommandResult();
    }
    public static Result GetMultipleObjects(string prompt, bool acceptNothing, ObjectType filter, out ObjRef[] rhObjects)
    {
      var go = new Custom.GetObject();
      go.SetCommandPrompt(prompt);
      go.AcceptNothing(acceptNothing);
      go.GeometryFilter = filter;
      go.GetMultiple(1, 0);
      rhObjects = go.CommandResult() == Result.Success ? go.Objects() : null;
      return go.CommandResult();
    }
    public static Result GetMultipleObjects(string prompt, bool acceptNothing, Custom.GetObjectGeometryFilter filter, out ObjRef[] rhObjects)
    {
      var go = new Custom.GetObject();
      go.SetCommandPrompt(prompt);
      go.AcceptNothing(acceptNothing);
      go.SetCustomGeometryFilter(filter);
      go.GetMultiple(1, 0);
      rhObjects = go.CommandResult() == Result.Success ? go.Objects() : null;
      return go.CommandResult();
    }
    public static Result GetString(string prompt, bool acceptNothing, ref string outputString)
    {
      var gs = new Custom.GetString();
      gs.SetCommandPrompt(prompt);
      if (!string.IsNullOrEmpty(outputString)) gs.SetDefaultString(outputString);
      gs.AcceptNothing(acceptNothing);
      gs.Get();
      if (gs.CommandResult() == Result.Success)
        outputString = gs.StringResult();
      return gs.CommandResult();
    }
    public static Result GetNumber(string prompt, bool acceptNothing, ref double outputNumber) => GetNumber(prompt, acceptNothing, ref outputNumber, double.MinValue, double.MaxValue);
    public static Result GetNumber(string prompt, bool acceptNothing, ref double outputNumber, double lowerLimit, double upperLimit)
    {
      var gn = new Custom.GetNumber();
      gn.SetCommandPrompt(prompt);
      gn.SetDefaultNumber(outputNumber);
      gn.AcceptNothing(acceptNothing);
      gn.SetLowerLimit(lowerLimit, false);
      gn.SetUpperLimit(upperLimit, false);
      gn.Get();
      if (gn.CommandResult() == Result.Success)
        outputNumber = gn.Number();
      return gn.CommandResult();
    }
    public static Result GetInteger(string prompt, bool acceptNothing, ref int outputNumber) => GetInteger(prompt, acceptNothing, ref outputNumber, int.MinValue, int.MaxValue);
    public static Result GetInteger(string prompt, bool acceptNothing, ref int outputNumber, int lowerLimit, int upperLimit)
    {
      var gi = new Custom.GetInteger();
      gi.SetCommandPrompt(prompt);
      gi.SetDefaultInteger(outputNumber);
      gi.AcceptNothing(acceptNothing);
      gi.SetLowerLimit(lowerLimit, false);
      gi.SetUpperLimit(upperLimit, false);
      gi.Get();
      if (gi.CommandResult() == Result.Success)
        outputNumber = gi.Number();
      return gi.CommandResult();
    }
    public static Result GetBool(string prompt, bool acceptNothing, string offPrompt, string onPrompt, ref bool boolValue)
    {
      var go = new Custom.GetOption();
      go.SetCommandPrompt(prompt);
      go.AcceptNothing(acceptNothing);
      var off = go.AddOption(offPrompt);
      var on = go.AddOption(onPrompt);
      var rc = go.Get();
      if (rc == GetResult.Option)
      {
        boolValue = go.OptionIndex() == on;
        return Result.Success;
      }
      return go.CommandResult();
    }
    public static Result GetPoint(string prompt, bool acceptNothing, out Point3d point)
    {
      var gp = new Custom.GetPoint();
      gp.SetCommandPrompt(prompt);
      gp.AcceptNothing(acceptNothing);
      gp.Get();
      point = gp.CommandResult() == Result.Success && gp.Result() == GetResult.Point ? gp.Point() : Point3d.Unset;
      return gp.CommandResult();
    }
    public static string StringToCommandOptionName(string stringToConvert)
    {
      var sb = new StringBuilder();
      foreach (var c in stringToConvert ?? "")
        if (char.IsLetterOrDigit(c) || c == '_') sb.Append(c);
      return sb.Length == 0 || char.IsDigit(sb[0]) ? null : sb.ToString();
    }
    public static bool InGetPoint(RhinoDoc doc) => Custom.GetBaseClass.Active is Custom.GetPoint;
    public static bool InGetObject(RhinoDoc doc) => Custom.GetBaseClass.Active is Custom.GetObject;
  }
}

namespace Rhino.Input.Custom
{
  public class OptionToggle
  {
    public OptionToggle(bool initialValue, string offValue, string onValue) { CurrentValue = initialValue; OffValue = offValue; OnValue = onValue; }
    public bool CurrentValue { get; set; }
    internal string OffValue, OnValue;
    internal string Text => CurrentValue ? OnValue : OffValue;
  }
  public class OptionDouble
  {
    public OptionDouble(double initialValue) { CurrentValue = initialValue; }
    // An unset limit (RhinoMath.UnsetValue) is no limit.
    public OptionDouble(double initialValue, double lowerLimit, double upperLimit) : this(initialValue) { if (lowerLimit > -1e308) Lower = lowerLimit; if (upperLimit > -1e308) Upper = upperLimit; }
    public OptionDouble(double initialValue, bool setLowerLimit, double limit) : this(initialValue) { if (setLowerLimit) Lower = limit; else Upper = limit; }
    public double CurrentValue { get; set; }
    internal double Lower = double.MinValue, Upper = double.MaxValue;
  }
  public class OptionInteger
  {
    public OptionInteger(int initialValue) { CurrentValue = initialValue; }
    public OptionInteger(int initialValue, int lowerLimit, int upperLimit) : this(initialValue) { Lower = lowerLimit; Upper = upperLimit; }
    public OptionInteger(int initialValue, bool setLowerLimit, int limit) : this(initialValue) { if (setLowerLimit) Lower = limit; else Upper = limit; }
    public int CurrentValue { get; set; }
    internal int Lower = int.MinValue, Upper = int.MaxValue;
  }

  public enum CommandLineOptionType { Simple, Toggle, Double, Integer, List, Value }

  public partial class CommandLineOption
  {
    internal OptionToggle Toggle;
    internal OptionDouble Double;
    internal OptionInteger Integer;
    internal string[] ListValues;
    internal string Value;
    public int Index { get; internal set; }
    public string EnglishName { get; internal set; }
    /// <summary>
    /// LocalName is always the English name here, where the real option gives the localized name.
    /// </summary>
    public string LocalName => EnglishName;
    public int CurrentListOptionIndex { get; internal set; }
    public string StringOptionValue => Value;
    public double NumericOptionValue => Double?.CurrentValue ?? Integer?.CurrentValue ?? double.NaN;
    internal string Text => Toggle != null ? $"{EnglishName}={Toggle.Text}"
      : Double != null ? $"{EnglishName}={Double.CurrentValue.ToString(CultureInfo.InvariantCulture)}"
      : Integer != null ? $"{EnglishName}={Integer.CurrentValue}"
      : ListValues != null ? $"{EnglishName}={ListValues.ElementAtOrDefault(CurrentListOptionIndex)}"
      : Value != null ? $"{EnglishName}={Value}" : EnglishName;
  }

  /// <summary>
  /// Base of every prompt. Reads the next token: pending script answers first, then a line of
  /// the typed input. Empty is Enter, Escape or the end of input cancels, an option's name picks
  /// the option (Name=value sets its value), anything else is parsed by the getter.
  /// </summary>
  public abstract partial class GetBaseClass : IDisposable
  {
    internal static readonly Queue<string> PendingTokens = new Queue<string>();
    internal static int ScriptDepth;
    internal static GetBaseClass Active;
    readonly List<CommandLineOption> m_options = new List<CommandLineOption>();
    string m_prompt = "", m_prompt_default;
    protected bool m_accept_nothing, m_accept_number, m_accept_string, m_accept_undo;
    protected GetResult m_result = GetResult.NoResult;
    CommandLineOption m_option;
    protected double m_number = double.NaN;
    protected string m_string;
    protected Point3d m_point = Point3d.Unset;
    protected double? m_default_number;
    protected string m_default_string;

    internal static List<string> Tokenize(string script)
    {
      var list = new List<string>();
      var sb = new StringBuilder();
      bool quoted = false;
      foreach (var c in script ?? "")
      {
        if (c == '"') { quoted = !quoted; continue; }
        if (!quoted && char.IsWhiteSpace(c)) { if (sb.Length > 0) { list.Add(sb.ToString()); sb.Clear(); } continue; }
        sb.Append(c);
      }
      if (sb.Length > 0) list.Add(sb.ToString());
      // An _Enter token in a script stands for pressing Enter.
      return list.Select(t => t.TrimStart('_', '-').Equals("Enter", StringComparison.OrdinalIgnoreCase) ? "" : t).ToList();
    }

    internal static string ReadToken()
    {
      if (PendingTokens.Count > 0)
        return PendingTokens.Dequeue();
      var line = HostSdk.StandInHost.Input.ReadLine();
      if (line != null)
        RhinoApp.WriteLine(line);
      return line;
    }

    public void SetCommandPrompt(string prompt) => m_prompt = prompt ?? "";
    public void SetCommandPromptDefault(string defaultValue) => m_prompt_default = defaultValue;
    public void AcceptNothing(bool enable) => m_accept_nothing = enable;
    /// <summary>
    /// acceptZero is ignored here, so with numbers on a typed zero is accepted like any other
    /// number. The real getter rejects zero when acceptZero is false.
    /// </summary>
    public void AcceptNumber(bool enable, bool acceptZero) => m_accept_number = enable;
    public void AcceptString(bool enable) => m_accept_string = enable;
    public void AcceptUndo(bool enable) => m_accept_undo = enable;
    /// <summary>
    /// AcceptCustomMessage and EnableTransparentCommands do nothing in this stub. GetCore never
    /// returns CustomMessage and never runs another command in the middle of a prompt.
    /// </summary>
    public void AcceptCustomMessage(bool enable) { }
    public void AcceptEnterWhenDone(bool enable) => m_accept_nothing = enable;
    public void EnableTransparentCommands(bool enable) { }
    public void SetDefaultNumber(double defaultNumber) => m_default_number = defaultNumber;
    public void SetDefaultInteger(int defaultValue) => m_default_number = defaultValue;
    public void SetDefaultString(string defaultValue) => m_default_string = defaultValue;
    public void ClearDefault() { m_default_number = null; m_default_string = null; }
    public void ClearCommandOptions() => m_options.Clear();

    CommandLineOption AddOptionCore(string name, CommandLineOption option)
    {
      option.EnglishName = name;
      option.Index = m_options.Count + 1;
      m_options.Add(option);
      return option;
    }
    public int AddOption(string englishOption) => AddOptionCore(englishOption, new CommandLineOption()).Index;
    public int AddOption(string englishOption, string englishOptionValue) => AddOptionCore(englishOption, new CommandLineOption { Value = englishOptionValue }).Index;
    /// <summary>
    /// hiddenOption is ignored here, so the option is listed in the prompt like any other. The real
    /// getter leaves a hidden option out of the prompt while still accepting its name.
    /// </summary>
    public int AddOption(string englishOption, string englishOptionValue, bool hiddenOption) => AddOption(englishOption, englishOptionValue);
    public int AddOption(LocalizeStringPair optionName) => AddOption(optionName.English);
    public int AddOption(LocalizeStringPair optionName, LocalizeStringPair optionValue) => AddOption(optionName.English, optionValue.English);
    public int AddOptionToggle(string englishName, ref OptionToggle toggleValue) => AddOptionCore(englishName, new CommandLineOption { Toggle = toggleValue }).Index;
    public int AddOptionToggle(LocalizeStringPair optionName, ref OptionToggle toggleValue) => AddOptionToggle(optionName.English, ref toggleValue);
    public int AddOptionDouble(string englishName, ref OptionDouble numberValue) => AddOptionCore(englishName, new CommandLineOption { Double = numberValue }).Index;
    /// <summary>
    /// The prompt argument is dropped here. When the option is picked without a value, TryOption
    /// asks with the option's name and current value instead of the given prompt.
    /// </summary>
    public int AddOptionDouble(string englishName, ref OptionDouble numberValue, string prompt) => AddOptionDouble(englishName, ref numberValue);
    public int AddOptionDouble(LocalizeStringPair optionName, ref OptionDouble numberValue) => AddOptionDouble(optionName.English, ref numberValue);
    public int AddOptionDouble(LocalizeStringPair optionName, ref OptionDouble numberValue, string prompt) => AddOptionDouble(optionName.English, ref numberValue);
    public int AddOptionInteger(string englishName, ref OptionInteger intValue) => AddOptionCore(englishName, new CommandLineOption { Integer = intValue }).Index;
    public int AddOptionInteger(string englishName, ref OptionInteger intValue, string prompt) => AddOptionInteger(englishName, ref intValue);
    public int AddOptionInteger(LocalizeStringPair optionName, ref OptionInteger intValue) => AddOptionInteger(optionName.English, ref intValue);
    public int AddOptionInteger(LocalizeStringPair optionName, ref OptionInteger intValue, string prompt) => AddOptionInteger(optionName.English, ref intValue);
    public int AddOptionList(string englishOptionName, IEnumerable<string> listValues, int listCurrentIndex) => AddOptionCore(englishOptionName, new CommandLineOption { ListValues = listValues.ToArray(), CurrentListOptionIndex = listCurrentIndex }).Index;
    public int AddOptionList(LocalizeStringPair optionName, IEnumerable<LocalizeStringPair> listValues, int listCurrentIndex) => AddOptionList(optionName.English, listValues.Select(v => v.English), listCurrentIndex);
    public int AddOptionList(LocalizeStringPair optionName, IEnumerable<string> listValues, int listCurrentIndex) => AddOptionList(optionName.English, listValues, listCurrentIndex);
    public int AddOptionEnumList<T>(string englishOptionName, T defaultValue) where T : struct, IConvertible
    {
      var names = Enum.GetNames(typeof(T));
      return AddOptionList(englishOptionName, names, Array.IndexOf(names, defaultValue.ToString()));
    }
    public int AddOptionEnumList<T>(string englishOptionName, T defaultValue, T[] include) where T : struct, IConvertible
    {
      var names = include.Select(v => v.ToString()).ToArray();
      return AddOptionList(englishOptionName, names, Array.IndexOf(names, defaultValue.ToString()));
    }
    public T GetSelectedEnumValue<T>() where T : struct, IConvertible => (T)Enum.Parse(typeof(T), m_option.ListValues[m_option.CurrentListOptionIndex]);
    public CommandLineOption Option() => m_option;
    public int OptionIndex() => m_option?.Index ?? -1;
    public CommandLineOption[] Options => m_options.ToArray();
    public GetResult Result() => m_result;
    public Result CommandResult()
    {
      switch (m_result)
      {
        case GetResult.Cancel:
        case GetResult.NoResult: return Commands.Result.Cancel;
        case GetResult.Nothing: return Commands.Result.Nothing;
        default: return Commands.Result.Success;
      }
    }
    public double Number() => m_number;
    public string StringResult() => m_string;
    public Point3d Point() => m_point;
    /// <summary>
    /// View is always the active view of the active document here, not the view in which the answer
    /// was given.
    /// </summary>
    public RhinoView View() => RhinoDoc.ActiveDoc?.Views.ActiveView;

    protected void WritePrompt(string extra = null)
    {
      var sb = new StringBuilder(m_prompt);
      var def = m_prompt_default ?? m_default_string ?? (m_default_number.HasValue ? m_default_number.Value.ToString(CultureInfo.InvariantCulture) : null);
      if (def != null) sb.Append($" <{def}>");
      if (extra != null) sb.Append(" " + extra);
      if (m_options.Count > 0)
        sb.Append(" ( " + string.Join(" ", m_options.Select(o => o.Text)) + " )");
      RhinoApp.WriteLine(sb + ":");
    }

    /// <summary>Gets one answer; ParseToken is the getter's own reading of a typed token.</summary>
    protected GetResult GetCore()
    {
      var outer = Active;
      Active = this;
      try
      {
        while (true)
        {
          m_option = null;
          WritePrompt();
          var token = ReadToken();
          if (token == null || token.Trim().Equals("Escape", StringComparison.OrdinalIgnoreCase))
            return m_result = GetResult.Cancel;
          token = token.Trim();
          if (token.Length == 0)
          {
            var enter = OnEnter();
            if (enter != GetResult.NoResult) return m_result = enter;
            if (m_accept_nothing) return m_result = GetResult.Nothing;
            if (m_default_number.HasValue) { m_number = m_default_number.Value; return m_result = GetResult.Number; }
            if (m_default_string != null) { m_string = m_default_string; return m_result = GetResult.String; }
            return m_result = GetResult.Cancel;
          }
          if (m_accept_undo && token.Equals("Undo", StringComparison.OrdinalIgnoreCase))
            return m_result = GetResult.Undo;
          if (TryOption(token, out var bad))
            return m_result = GetResult.Option;
          if (bad) continue;
          var parsed = ParseToken(token);
          if (parsed != GetResult.NoResult)
            return m_result = parsed;
          if (m_accept_number && double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var n))
          { m_number = n; return m_result = GetResult.Number; }
          if (m_accept_string) { m_string = token; return m_result = GetResult.String; }
          RhinoApp.WriteLine($"Unknown command option or value: {token}");
        }
      }
      finally { Active = outer; }
    }

    bool TryOption(string token, out bool bad)
    {
      bad = false;
      var eq = token.IndexOf('=');
      var name = (eq < 0 ? token : token.Substring(0, eq)).TrimStart('_', '-');
      var value = eq < 0 ? null : token.Substring(eq + 1);
      var option = m_options.FirstOrDefault(o => o.EnglishName.Equals(name, StringComparison.OrdinalIgnoreCase));
      if (option == null)
        return false;
      m_option = option;
      if (option.Toggle != null)
      {
        var t = option.Toggle;
        if (value == null) t.CurrentValue = !t.CurrentValue;
        else t.CurrentValue = value.Equals(t.OnValue, StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("on", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase);
      }
      else if (option.Double != null || option.Integer != null)
      {
        if (value == null)
        {
          RhinoApp.WriteLine($"{option.EnglishName} <{option.Text.Substring(option.EnglishName.Length + 1)}>:");
          value = ReadToken();
          if (value == null || value.Trim() == "") return true;
        }
        if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
        { RhinoApp.WriteLine($"Not a number: {value}"); bad = true; return false; }
        if (option.Double != null)
        {
          if (v < option.Double.Lower || v > option.Double.Upper) { RhinoApp.WriteLine("Value out of range."); bad = true; return false; }
          option.Double.CurrentValue = v;
        }
        else
        {
          if (v < option.Integer.Lower || v > option.Integer.Upper) { RhinoApp.WriteLine("Value out of range."); bad = true; return false; }
          option.Integer.CurrentValue = (int)v;
        }
      }
      else if (option.ListValues != null)
      {
        if (value == null)
        {
          RhinoApp.WriteLine($"{option.EnglishName} <{option.ListValues.ElementAtOrDefault(option.CurrentListOptionIndex)}> ( {string.Join(" ", option.ListValues)} ):");
          value = ReadToken();
          if (value == null || value.Trim() == "") return true;
        }
        var index = Array.FindIndex(option.ListValues, s => s.Equals(value.Trim(), StringComparison.OrdinalIgnoreCase));
        if (index < 0 && int.TryParse(value, out var i) && i >= 0 && i < option.ListValues.Length) index = i;
        if (index < 0) { RhinoApp.WriteLine($"Unknown value: {value}"); bad = true; return false; }
        option.CurrentListOptionIndex = index;
      }
      else if (option.Value != null && value != null)
        option.Value = value;
      return true;
    }

    /// <summary>What Enter means for this getter, or NoResult to use the common rules.</summary>
    protected virtual GetResult OnEnter() => GetResult.NoResult;
    /// <summary>The getter's own reading of a typed token, or NoResult.</summary>
    protected virtual GetResult ParseToken(string token) => GetResult.NoResult;

    /// <summary>
    /// Dispose does nothing in this stub because no native getter stands behind the class. The real
    /// GetBaseClass frees its native getter here.
    /// </summary>
    public void Dispose() { }
  }

  public partial class GetOption : GetBaseClass
  {
    public GetResult Get() => GetCore();
  }

  public partial class GetString : GetBaseClass
  {
    bool m_literal;
    protected override GetResult ParseToken(string token) { m_string = token; return GetResult.String; }
    public GetResult Get() => GetCore();
    public GetResult GetLiteralString()
    {
      m_literal = true;
      WritePrompt();
      var line = ReadToken();
      if (line == null) return m_result = GetResult.Cancel;
      if (line.Length == 0)
      {
        if (m_default_string != null) { m_string = m_default_string; return m_result = GetResult.String; }
        return m_result = m_accept_nothing ? GetResult.Nothing : GetResult.Cancel;
      }
      m_string = line;
      return m_result = GetResult.String;
    }
  }

  public partial class GetNumber : GetBaseClass
  {
    double m_lower = double.MinValue, m_upper = double.MaxValue;
    /// <summary>
    /// strictlyGreaterThan and strictlyLessThan are ignored here, so a number equal to a limit is
    /// accepted even where the real getter would refuse it. For example, with SetLowerLimit(0,
    /// true) a typed 0 still passes. GetInteger below honors the flags by moving the limit by one.
    /// </summary>
    public void SetLowerLimit(double lowerLimit, bool strictlyGreaterThan) => m_lower = lowerLimit;
    public void SetUpperLimit(double upperLimit, bool strictlyLessThan) => m_upper = upperLimit;
    protected override GetResult ParseToken(string token)
    {
      if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var n))
        return GetResult.NoResult;
      if (n < m_lower || n > m_upper)
      {
        RhinoApp.WriteLine(n < m_lower ? $"Value must be at least {m_lower.ToString(CultureInfo.InvariantCulture)}." : $"Value must be at most {m_upper.ToString(CultureInfo.InvariantCulture)}.");
        return GetResult.NoResult;
      }
      m_number = n;
      return GetResult.Number;
    }
    public GetResult Get() => GetCore();
  }

  public partial class GetInteger : GetBaseClass
  {
    int m_lower = int.MinValue, m_upper = int.MaxValue;
    public void SetLowerLimit(int lowerLimit, bool strictlyGreaterThan) => m_lower = strictlyGreaterThan ? lowerLimit + 1 : lowerLimit;
    public void SetUpperLimit(int upperLimit, bool strictlyLessThan) => m_upper = strictlyLessThan ? upperLimit - 1 : upperLimit;
    protected override GetResult ParseToken(string token)
    {
      if (!int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
        return GetResult.NoResult;
      if (n < m_lower || n > m_upper)
      {
        RhinoApp.WriteLine(n < m_lower ? $"Value must be at least {m_lower}." : $"Value must be at most {m_upper}.");
        return GetResult.NoResult;
      }
      m_number = n;
      return GetResult.Number;
    }
    public GetResult Get() => GetCore();
    public new int Number() => (int)m_number;
  }
}
