/*
 * Copies the document's render settings and changes many of them on the copy: background, the
 * reflection environment override, ground plane, skylight, dithering, linear workflow, render
 * channels and sun. The copy is then assigned back to the document. The sun section also builds
 * several DateTime values of UTC and local kind, then sets and reads the sun's date and time in
 * both kinds.
 */
using System;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.Render.CustomRenderMeshes;

namespace Commands.Commands.Developer
{
  [CommandStyle(Style.Hidden)]
  public class TestDocRsSetters : Command
  {
    public override string EnglishName => "TestDocRsSetters";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      // Edits go to a duplicate, so the document sees none of them until rs is assigned to
      // doc.RenderSettings at the end.
      var rs = doc.RenderSettings.Duplicate();

      // Background color.
      rs.BackgroundColorTop = System.Drawing.Color.Red;
      rs.BackgroundStyle = BackgroundStyle.Gradient;

      // Overrides.
      bool o = rs.RenderEnvironmentOverride( RenderSettings.EnvironmentUsage.Reflection );
      rs.SetRenderEnvironmentOverride( RenderSettings.EnvironmentUsage.Reflection, !o );
      
      // Ground plane.
      rs.GroundPlane.Enabled = true;
      rs.GroundPlane.ShowUnderside = true;
      rs.GroundPlane.AutoAltitude = false;
      rs.GroundPlane.Altitude = 77.3;
      rs.GroundPlane.ShadowOnly = false;
      rs.GroundPlane.TextureOffsetLocked = true;
      rs.GroundPlane.TextureOffset = new Vector2d( 1.2, 3.4 );
      rs.GroundPlane.TextureSizeLocked = false;
      rs.GroundPlane.TextureSize = new Vector2d( 5.6, 7.8 );
      rs.GroundPlane.TextureRotation = 45;

      // Skylight.
      rs.Skylight.Enabled = false;
      rs.Skylight.ShadowIntensity = 4.5;

      // Dithering.
      rs.Dithering.Enabled = true;
      rs.Dithering.Method = Dithering.Methods.FloydSteinberg;
      
      // Linear workflow.
      rs.LinearWorkflow.PreProcessColors = true;
      rs.LinearWorkflow.PostProcessFrameBuffer = true;
      rs.LinearWorkflow.PostProcessGammaOn = true;
      rs.LinearWorkflow.PostProcessGamma = 1.9f;

      // Render channels.

      rs.RenderChannels.Mode = RenderChannels.Modes.Custom;

      // In Custom mode the channels come from CustomList, which here holds only the id of the
      // standard Z channel.
      var list = new System.Collections.Generic.List<Guid>
      {
        RenderWindow.ChannelId(RenderWindow.StandardChannels.Z)
      };
      rs.RenderChannels.CustomList = list.ToArray();

      // Sun.
      
      var sunAccuracy = rs.Sun.Accuracy;
      rs.Sun.Accuracy = Sun.Accuracies.Maximum;

      var dt0 = new DateTime(2023, 6, 14, 12, 0, 0, DateTimeKind.Utc);
      var dt0h = dt0.Hour;

      // Zero ticks gives the earliest DateTime value, at midnight, so its Hour is 0; ToLocalTime
      // then shifts that hour by the machine's UTC offset.
      var dt1_n = new DateTime(0, DateTimeKind.Utc);
      var dt1_h = dt1_n.Hour;
      
      var dt2 = dt1_n.ToLocalTime();
      var dt2_h = dt2.Hour;

      var dt3 = new DateTime(0, DateTimeKind.Local);
      var dt3_h = dt3.Hour;

      var dt4 = dt3.ToUniversalTime();
      var dt4_h = dt4.Hour;

      var dt5 = new DateTime(2023, 6, 14, 12, 0, 0, DateTimeKind.Local);
      var dt5_h = dt5.Hour;
      var dt6 = dt5.ToUniversalTime();
      var dt6_h = dt6.Hour;

      var dt7 = new DateTime(2023, 6, 14, 12, 0, 0, DateTimeKind.Utc);
      var dt7_h = dt7.Hour;
      var dt8 = dt7.ToLocalTime();
      var dt8_h = dt8.Hour;
      
      var sun = rs.Sun;

      sun.DaylightSavingOn = false;
      sun.TimeZone = 2;
      sun.Latitude = 61;
      sun.Longitude = 22;
      // dt7 is set once as local time and once as UTC. After each set the sun's date is read back
      // in both kinds, so the two readings of the same value can be compared.
      sun.SetDateTime(dt7, DateTimeKind.Local);
      var sun_dt0 = sun.GetDateTime(DateTimeKind.Local);
      var sun_dt1 = sun.GetDateTime(DateTimeKind.Utc);

      sun.SetDateTime(dt7, DateTimeKind.Utc);
      var sun_dt2 = sun.GetDateTime(DateTimeKind.Utc);
      var sun_dt3 = sun.GetDateTime(DateTimeKind.Local);

      sun.Enabled = true;

      // Apply changes.

      doc.RenderSettings = rs;

      return Result.Success;
    }
  }
}
