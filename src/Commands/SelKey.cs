/*
 * Selects objects by a user-string key typed by the user. RunCommand prompts for the key, stores
 * it in Key, and hands off to the base SelCommand. The base then calls SelFilter for each
 * candidate object. The key may hold wildcards: * for any run, ? for one character, and ~? or ~*
 * for a literal ? or *. Matching ignores case. The constructor stores the newest instance for the
 * static Instance property.
 */
using System;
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
    public class SelKey : SelCommand
    {
        static SelKey g_instance;
        string Key { get; set; }
        public SelKey()
        {
            g_instance = this;
        }
        public static SelKey Instance => g_instance;
        public override string EnglishName => LOC.COMMANDNAME(nameof(SelKey));

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Key is cleared first so a cancelled prompt leaves no pattern from an earlier run.
            Key = null;
            var gs = new GetString();
            gs.SetCommandPrompt(Localization.LocalizeString("Enter text key", 1313));
            gs.Get();
            if (gs.CommandResult() != Result.Success)
                return gs.CommandResult();

            Key = gs.StringResult();

            // An empty key ends the command before the base selection runs.
            if (string.IsNullOrEmpty(Key))
                return Result.Nothing;

            return base.RunCommand(doc, mode);
        }

        protected override bool SelFilter(RhinoObject rhObj)
        {
            if (rhObj is null)
                return false;

            string regex_pattern;
            // Handle wildcard patterns
            if (Key.Contains("*") || Key.Contains("?") || Key.Contains("~"))
            {
                switch (Key)
                {
                    // Exactly ~? or ~* gives an unanchored pattern, so it matches any key that
                    // contains a literal ? or *.
                    case "~?":
                        regex_pattern = ".*\\?.*";
                        break;
                    case "~*":
                        regex_pattern = ".*\\*.*";
                        break;
                    default:
                        // Escaped pairs are swapped for placeholder characters before escaping,
                        // and any other tilde is dropped. The escaped * and ? then become .* and
                        // ., and the placeholders become literal \? and \*. For example, a*~?
                        // becomes ^a.*\?$, which matches abc?.
                        regex_pattern = System.Text.RegularExpressions.Regex.Escape(Key
                            .Replace("~?", "\uE001") // use specific unused chars as placeholders
                            .Replace("~*", "\uE002") // use specific unused chars as placeholders
                            .Replace("~", ""))
                            .Replace("\\*", ".*")
                            .Replace("\\?", ".")
                            .Replace("\uE001", "\\?") // replace with regex
                            .Replace("\uE002", "\\*"); // replace with regex

                        regex_pattern = "^" + regex_pattern + "$";
                        break;
                }
            }
            else
            {
                // Without wildcard characters the key must equal a stored key, ignoring case,
                // because the pattern is escaped and anchored at both ends.
                regex_pattern = "^" + System.Text.RegularExpressions.Regex.Escape(Key) + "$";
            }

            // The object is selected when any of its user-string keys matches. An object with no
            // user strings never matches.
            return rhObj.Attributes.GetUserStrings().AllKeys
                .Any(key => System.Text.RegularExpressions.Regex.IsMatch(key, regex_pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase));
        }
    }
}
