/*
 * Reads a 3dm file from a fixed path, edits its render content and render settings in memory, and
 * writes the result to a second path. The Green material's diffuse colour is set to orange and
 * read back to the command line. The command also walks the file's environments and textures, and
 * it finds the last environment that converts to a native one. It then changes ground plane,
 * dithering, safe frame, skylight, gamma, render channel, sun and environment settings, and shows
 * every post effect.
 */
using System;
using Rhino;
using Rhino.Display;
using Rhino.Render;
using Rhino.Commands;
using Rhino.FileIO;

[CommandStyle(Style.Hidden)]
public class VelnefenTestFile3dm : Command
{
  public override string EnglishName => "VelnefenTestFile3dm";

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    File3dm file = File3dm.Read("C:/Users/designer/Desktop/ONX-IN.3dm");
    // A failed read ends the command before anything is changed.
    if (file == null) return Result.Failure;

    // Change diffuse parameter of Green render mat
    foreach (var renderMat in file.RenderMaterials)
      if (renderMat.Name == "Green")
      {
        var col = new Color4f(1.0f, 0.5f, 0.0f, 1.0f);
        renderMat.SetParameter("diffuse", new Variant(col));

        // Reads the parameter back so the printed RGBA values show what the material actually
        // stored.
        var c = renderMat.GetParameter("diffuse") as Variant;
        var c2 = c.ToColor4f();
        RhinoApp.Write("{0},", c2.R);
        RhinoApp.WriteLine("{0},{1},{2}", c2.G, c2.B, c2.A);
      }

    var envid = new Guid();
    // render environments
    foreach (var env in file.RenderEnvironments)
    {
      var id = env.Id;
      var name = env.Name;

      var native = env.ToEnvironment();
      if (native != null)
      {
        var p1 = native.BackgroundColor;
        var p2 = native.BackgroundImage;
        var p3 = native.BackgroundProjection;
        // Keeps the id of the last environment that converts, for the lookups below.
        envid = env.Id;
      }
    }

    file.RenderMaterials.Find(envid);
    file.RenderEnvironments.Find(envid);
    file.RenderTextures.Find(envid);

    foreach (var renTex in file.RenderTextures)
    {
      var id = renTex.Id;
      var name = renTex.Name;
      var fileName = renTex.Filename;

      var tex = renTex.ToTexture();
    }

    // render settings
    var rs = file.Settings.RenderSettings;
    var gp = rs.GroundPlane;
    gp.Enabled = true;
    gp.AutoAltitude = false;
    gp.Altitude = 9.0;
    var dth = rs.Dithering;
    dth.Enabled = true;
    dth.Method = Rhino.Render.Dithering.Methods.SimpleNoise;
    var prn = rs.SafeFrame;
    prn.Enabled = true;
    prn.FieldsOn = true;
    var skl = rs.Skylight;
    skl.Enabled = false;
    var lwf = rs.LinearWorkflow;
    lwf.PostProcessGamma = 1.9f;
    lwf.PostProcessGammaOn = false;
    var rch = rs.RenderChannels;
    rch.Mode = RenderChannels.Modes.Custom;
    var sun = rs.Sun;
    sun.Enabled = true;
    sun.Latitude = 51.0;
    rs.SetRenderEnvironmentId(RenderSettings.EnvironmentUsage.Background, Guid.Empty);
    // Turns off the reflection and skylighting environment overrides.
    rs.SetRenderEnvironmentOverride(RenderSettings.EnvironmentUsage.Reflection, false);
    rs.SetRenderEnvironmentOverride(RenderSettings.EnvironmentUsage.Skylighting, false);

    // post effect
    foreach (var pfd in rs.PostEffects) pfd.Shown = true;

    // Version 0 writes the archive in the current file version.
    file.Write("C:/Users/designer/Desktop/ONX-OUT.3dm", 0);

    return Result.Success;
  }
}
