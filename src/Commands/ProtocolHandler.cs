/*
 * Answers a URL passed in through named parameters. It parses the URL's query into a dictionary
 * with lower-cased keys. For host "package" with path "/search", it runs the package manager's
 * search with the "name" value. It then writes the outcome back as the "handled" parameter.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Runtime;

namespace Commands.Commands
{
  /// <summary>
  /// Handles the URLs that web pages open in the application; a "package/search?name=..." URL
  /// opens the package manager searching for that name.
  /// </summary>
  static class ProtocolHandler
  {
    public static void HandleProtocolUrl(object sender, NamedParametersEventArgs args)
    {
      var handled = false;
      if (args.TryGetString("url", out var url) && Uri.TryCreate(url, UriKind.Absolute, out var uri))
      {
        // For example, "a=1&b=x+y" gives a → "1" and b → "x y": '+' becomes a space before
        // unescaping, and a pair without '=' maps to an empty string.
        var query = uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
          .Select(p => p.Split(new[] { '=' }, 2))
          .ToDictionary(p => Uri.UnescapeDataString(p[0]).ToLowerInvariant(), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : string.Empty);
        if (uri.Host.Equals("package", StringComparison.OrdinalIgnoreCase) && uri.AbsolutePath.TrimEnd('/').Equals("/search", StringComparison.OrdinalIgnoreCase))
        {
          query.TryGetValue("name", out var name);
          // Double quotes are removed so the name stays a single quoted argument; a missing name
          // gives an empty search "".
          handled = RhinoApp.RunScript($"_-PackageManager _Search \"{name?.Replace("\"", string.Empty)}\"", false);
        }
      }
      if (!handled)
        RhinoApp.WriteLine("Unable to handle URL: {0}", url ?? string.Empty);
      // Set on failure too, so the caller always gets an answer.
      args.Set("handled", handled);
    }
  }
}
