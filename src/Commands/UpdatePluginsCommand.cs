/*
 * Finds plug-ins registered under the 5.0 registry trees that have no entry under the 6.0 trees
 * and sends their details to an update web page. GetPlugins reads each plug-in subkey into a
 * PluginEntry keyed by its lower-cased id, merging fields when an id appears in several trees.
 * GetPluginsThatNeedToUpdate builds the old and new sets, pre-seeds the new set with fixed ids,
 * and keeps old entries absent from it that have a website, update URL or phone. If any remain,
 * OpenUpdatePluginsPage writes an auto-submitting HTML form to a temp file and opens it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using Eto.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;
using Rhino;
using Rhino.Commands;
using Command = Rhino.Commands.Command;
using Rhino.Runtime;
using Rhino.UI;

namespace Commands.Commands
{
  public class UpdatePluginsCommand : Command
  {
    static UpdatePluginsCommand self;
    public override string EnglishName => LOC.COMMANDNAME("UpdatePlugins");

    public UpdatePluginsCommand()
    {
      self = this;
    }

    internal static UpdatePluginsCommand TheUpdatePluginsCommand => self;

    /// <summary>
    /// Merge rule: the first tree listing an id wins, and later trees fill only keys whose value is
    /// null, empty or whitespace. If an earlier tree gives Website "" and a later one gives a site,
    /// the site is kept, but a later non-empty Name never replaces an earlier one. Seeded entries
    /// have no keys, so nothing is merged into them.
    /// </summary>
    static void GetPlugins(ref Dictionary<string, PluginEntry> list, RegistryKey root, string registryPath)
    {
      RegistryKey pluginsKey = root.OpenSubKey(registryPath);
      if (pluginsKey == null)
        return;
      foreach (string pluginId in pluginsKey.GetSubKeyNames())
      {
        RegistryKey pluginKey = pluginsKey.OpenSubKey(pluginId);
        if (pluginKey == null)
          continue;
        PluginEntry plugin = new PluginEntry();
        // Ids are lower-cased so the same plug-in matches across trees whatever its case; the
        // seeded ids are already lower-case.
        string lcid = pluginId.ToLowerInvariant();
        plugin.Add("ID", lcid);
        // A value missing from the registry is stored as null, and a value that is not a string
        // makes the cast throw.
        plugin.Add("Name", (string)pluginKey.GetValue("Name"));
        plugin.Add("UpdateUrl", (string)pluginKey.GetValue("UpdateUrl"));
        plugin.Add("Organization", (string)pluginKey.GetValue("Organization"));
        plugin.Add("Email", (string)pluginKey.GetValue("Email"));
        plugin.Add("Phone", (string)pluginKey.GetValue("Phone"));
        // The registry value "WebSite" is stored under "Website", the key that the link check
        // reads.
        plugin.Add("Website", (string)pluginKey.GetValue("WebSite"));
        plugin.Add("Country", (string)pluginKey.GetValue("Country"));
        if (!list.ContainsKey(lcid))
          list.Add(lcid, plugin);
        else
        {
          PluginEntry existingPlugin = list[lcid];
          foreach (string k in plugin.Keys)
          {
            if (existingPlugin.ContainsKey(k))
            {
              string value = existingPlugin[k];
              if (string.IsNullOrWhiteSpace(value))
              {
                value = plugin[k];
                if (!string.IsNullOrWhiteSpace(value))
                  existingPlugin[k] = value;
              }
            }
          }
        }
      }
    }

    public static List<PluginEntry> GetPluginsThatNeedToUpdate()
    {
      Dictionary<string, PluginEntry> allPlugins = new Dictionary<string, PluginEntry>();
      Dictionary<string, PluginEntry> updatedPlugins = new Dictionary<string, PluginEntry>();
      // Seeded ids count as already updated, so they are never reported even without a 6.0
      // registry entry.
      updatedPlugins.Add("04a29790-cf0f-470e-a4ce-8ce7bc0065e5", new PluginEntry());
      updatedPlugins.Add("25df0d20-8083-42ff-84ff-0a40b3526ea9", new PluginEntry());
      updatedPlugins.Add("3322ef67-8146-4866-b609-2d953845c6a3", new PluginEntry());
      updatedPlugins.Add("4abd7c30-7fd8-48ec-9a40-58e2c6a3c3a9", new PluginEntry());
      updatedPlugins.Add("6cf42118-3658-4ce0-a510-a87c2e902040", new PluginEntry());
      updatedPlugins.Add("8825f355-bb7e-49af-8dc5-6eca8bc2f47a", new PluginEntry());
      updatedPlugins.Add("88d20d72-dd57-4a57-8e07-0b38693b4d65", new PluginEntry());
      updatedPlugins.Add("a4a8dd30-0e15-4de5-89e6-6a08ac99c894", new PluginEntry());
      updatedPlugins.Add("ac301a89-07c7-4605-98b8-3770406c5de5", new PluginEntry());
      updatedPlugins.Add("b4edcc7a-89c5-4c72-a499-1e96a5d4e630", new PluginEntry());
      updatedPlugins.Add("c99ca4f2-b59d-4e2a-9c39-8cc8db8f68ad", new PluginEntry());
      updatedPlugins.Add("e3b81849-2819-4ad2-8440-f8d93ece995e", new PluginEntry());
      updatedPlugins.Add("f4a6db6b-2a3b-4956-8c01-d53cb419e873", new PluginEntry());
      updatedPlugins.Add("f636ee7c-e0f0-4a21-a3a9-d458b2a28a9f", new PluginEntry());
      updatedPlugins.Add("f96394e9-8b7a-4224-a18f-7dff5bfba268", new PluginEntry());
      updatedPlugins.Add("bd60abe5-e68c-42d2-a8ef-4291f802928b", new PluginEntry());

      // Order matters for the merge: the 64-bit current-user tree is read first, so its non-empty
      // values win over later trees.
      GetPlugins(ref allPlugins, Registry.CurrentUser, @"Software\TelteRa\Rhinoceros\5.0x64\Plug-ins");
      GetPlugins(ref allPlugins, Registry.LocalMachine, @"Software\TelteRa\Rhinoceros\5.0\Plug-ins");
      GetPlugins(ref allPlugins, Registry.CurrentUser, @"Software\TelteRa\Rhinoceros\5.0\Plug-ins");
      GetPlugins(ref allPlugins, Registry.LocalMachine, @"Software\Wow6432Node\TelteRa\Rhinoceros\5.0\Plug-ins");

      // These trees feed the presence check only; their field values never reach the result.
      GetPlugins(ref updatedPlugins, Registry.CurrentUser, @"Software\TelteRa\Rhinoceros\6.0\Plug-ins");
      GetPlugins(ref updatedPlugins, Registry.LocalMachine, @"Software\TelteRa\Rhinoceros\6.0\Plug-ins");

      List<PluginEntry> missingPlugins = new List<PluginEntry>();
      foreach (string pluginId in allPlugins.Keys)
      {
        if (!updatedPlugins.ContainsKey(pluginId))
        {
          PluginEntry pluginEntry = allPlugins[pluginId];
          // Entries with no website, update URL or phone are left out of the result.
          bool hasLink = pluginEntry.ValueExistsAndIsNotEmpty("Website") 
            || pluginEntry.ValueExistsAndIsNotEmpty("UpdateUrl")
            || pluginEntry.ValueExistsAndIsNotEmpty("Phone");
          if (hasLink)
            missingPlugins.Add(pluginEntry);
        }
      }
      return missingPlugins;
    }

    internal static void OpenUpdatePluginsPage(List<PluginEntry> missingPlugins)
    {
      Dictionary<string, object> jsonobj = new Dictionary<string, object>
      {
        { "plugins", missingPlugins },
        { "userId", Rhino.Runtime.Analytics.UserId }
      };

      var json = JsonConvert.SerializeObject(jsonobj);
      // HTML-encoding stops quotes and angle brackets in the JSON from ending the single-quoted
      // value attribute; the browser decodes it back to the original JSON when posting.
      string encoded = WebUtility.HtmlEncode(json);

      // The inline script submits the form on load, and the button stays for browsers with
      // scripting turned off.
      string html = string.Format("<html><head><meta charset='utf-8'></head><body>" +
                      "<form id='update-form' method='post' action='https://www.rhino3d.com/6/update-plugins'>" +
                          "<input type='hidden' name='pluginData' value='{0}'></input>" +
                          "<input type='submit' name='submit_button' value='Check now for updated plug-ins...'/>" +
                      "</form>" +
                      "<script language='javascript'>document.getElementById('update-form').submit();</script>" +
                  "</body></html>", encoded);

      // GetTempFileName creates an empty file. It is deleted and the name is reused with .html
      // appended, so the shell opens the file in the default browser.
      string filename = Path.GetTempFileName();
      File.Delete(filename);
      filename += ".html";
      File.WriteAllText(filename, html);
      Process.Start(filename);
    }

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      List<PluginEntry> missingPlugins = GetPluginsThatNeedToUpdate();
      // With nothing to report, interactive runs show a message box and scripted runs write to the
      // command line instead.
      if (missingPlugins.Count == 0)
      {
        string msg = Localization.LocalizeString("All plug-ins are up-to-date.", 1552);
        if (mode == RunMode.Interactive)
          MessageBox.Show(msg, Localization.LocalizeString("Plug-in Updates", 1562), MessageBoxType.Information);
        else
          RhinoApp.WriteLine(msg);
        return Result.Success;
      }

      OpenUpdatePluginsPage(missingPlugins);
      return Result.Success;
    }

  }

  /// <summary>
  /// A basic wrapper around dictionary so we can easily see which plug-ins need updates.
  /// </summary>
  public class PluginEntry : Dictionary<string, string>
  {
    /// <summary>
    /// A missing key and a null, empty or whitespace value all count as absent.
    /// </summary>
    public bool ValueExistsAndIsNotEmpty(string name)
    {
      if (!ContainsKey(name))
        return false;
      if (string.IsNullOrWhiteSpace(base[name]))
        return false;
      return true;
    }
  }
}
