/*
 * Selects objects whose user string under a matching key has a matching value. RunCommand prompts
 * for a key and then a value and stores both. It then hands off to the base SelCommand, which
 * calls SelFilter for each object. Keys and values use the same wildcard syntax: * any run, ? one
 * character, ~? and ~* for literal ones. Values written as %<...>% text fields are evaluated
 * before they are compared. The constructor stores the newest instance for Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input.Custom;
using Rhino.Input;
using Rhino.UI;

namespace Commands.Commands
{
    public class SelKeyValue : SelCommand
    {
        static SelKeyValue _instance;
        string Key { get; set; }
        string Value { get; set; }

        public SelKeyValue()
        {
            _instance = this;
        }
        public static SelKeyValue Instance => _instance;

        public override string EnglishName => LOC.COMMANDNAME(nameof(SelKeyValue));

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Key and Value are cleared before each prompt so a cancelled run keeps nothing from
            // an earlier one.
            Key = null;
            var gs = new GetString();
            gs.SetCommandPrompt(Localization.LocalizeString("Enter text key", 1324));
            gs.Get();
            if (gs.CommandResult() != Result.Success)
                return gs.CommandResult();

            Key = gs.StringResult();

            if (string.IsNullOrEmpty(Key))
                return Result.Nothing;

            Value = null;
            gs.SetCommandPrompt(Localization.LocalizeString("Enter text value", 1343));
            gs.Get();
            if (gs.CommandResult() != Result.Success)
                return gs.CommandResult();

            Value = gs.StringResult();

            // Unlike an empty key, an empty value does not stop the command. It then matches only
            // keys whose stored value is an empty string.
            if (string.IsNullOrEmpty(Value))
                Value = string.Empty;

            return base.RunCommand(doc, mode);
        }

        protected override bool SelFilter(RhinoObject rhObj)
        {
            // Exit early if no object is present
            if (rhObj is null)
                return false;

            // Create the regex pattern based on the Key
            string CreateRegexPattern(string pattern)
            {
                switch (pattern)
                {
                    case "~?":
                        return ".*\\?.*";
                    case "~*":
                        return ".*\\*.*";
                    default:
                        return "^" + System.Text.RegularExpressions.Regex.Escape(pattern
                            .Replace("~?", "\uE001") // use specific unused chars as placeholders
                            .Replace("~*", "\uE002") // use specific unused chars as placeholders
                            .Replace("~", ""))
                            .Replace("\\*", ".*")
                            .Replace("\\?", ".")
                            .Replace("\uE001", "\\?") // replace with regex
                            .Replace("\uE002", "\\*") // replace with regex
                            + "$";
                }
            }

            string key_pattern = CreateRegexPattern(Key);

            // Filter the keys based on the regex pattern
            List<string> filteredKeys = (!Key.Contains("*") && !Key.Contains("?") && !Key.Contains("~"))
                ? new List<string> { Key }
                : rhObj.Attributes.GetUserStrings().AllKeys
                    .Where(k => System.Text.RegularExpressions.Regex.IsMatch(k, key_pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    .ToList();

            // The first key whose value matches selects the object. With key Mat* and value steel,
            // a stored Material=Steel fails, because a value without wildcards is compared exactly
            // and case-sensitively.
            foreach (var key in filteredKeys)
            {
                string val = rhObj.Attributes.GetUserString(key);

                if (val != null)
                {
                    // Only values that both start with %< and end with >% go through
                    // ParseTextField for this object, so the comparison sees the computed text.
                    string parsedValue = val.StartsWith("%<") && val.EndsWith(">%")
                        ? RhinoApp.ParseTextField(val, rhObj, null)
                        : val;

                    // Handle wildcard patterns for Value
                    if (Value.Contains("*") || Value.Contains("?") || Value.Contains("~"))
                    {
                        // Wildcard values are matched ignoring case. The exact branch below uses
                        // ordinal, case-sensitive string equality.
                        string value_pattern = CreateRegexPattern(Value);
                        if (System.Text.RegularExpressions.Regex.IsMatch(parsedValue, value_pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Exact match for Value when no wildcard
                        if (parsedValue == Value)
                        {
                            return true;
                        }
                    }
                }
            }

            // This is reached when no candidate key exists or none has a matching value.
            return false;

        }
    }
}
