/*
 * Stores or clears a splash-settings file override in the persistent settings of a fixed plug-in
 * id. The user picks a .json file in an open-file dialog, and the chosen path is written under one
 * key; cancelling the dialog deletes that key instead.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using System.Windows.Forms;

namespace Commands.Commands.Developer
{
  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.ScriptRunner)]
  public class TestOverrideSplashSettings : Rhino.Commands.Command
  {
    protected 
      static System.Guid s_id = new System.Guid("22b59a32-7fa8-45a9-940c-8e04d58cb3a9");

    protected 
      const string SPLASH_SETTINGS_OVERRIDE_KEY = "Rhino.Splash.SettingsOverride";

    public TestOverrideSplashSettings()
    {
    }

    public override string EnglishName => "TestOverrideSplashSettings";

    protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      using (OpenFileDialog dialog = new OpenFileDialog())
      {
        dialog.InitialDirectory = "C:\\" ;
        dialog.Filter = "Splash Settings (*.json)|*.json" ;
        dialog.FilterIndex = 0;
        dialog.RestoreDirectory = true ;
        // Settings are fetched before the dialog opens. If none exist for this id, the dialog is
        // never shown and the command still returns Success.
        Rhino.PersistentSettings plugin_settings = Rhino.PersistentSettings.FromPlugInId(s_id);
        if (null != plugin_settings)
        {
          if (DialogResult.OK == dialog.ShowDialog())
          {
            string filename = dialog.FileName;
            if (!String.IsNullOrEmpty(filename))
              plugin_settings.SetString(SPLASH_SETTINGS_OVERRIDE_KEY, filename);
          }
          else
          {
            // Any dialog result other than OK removes the stored override rather than keeping the
            // previous path.
            plugin_settings.DeleteItem(SPLASH_SETTINGS_OVERRIDE_KEY);
          }
        }
      }
      return Rhino.Commands.Result.Success;
    }
  }
}
