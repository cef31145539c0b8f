// Stand-in for the host application's SDK: named layer states of a document. Each state keeps
// the layers' settings by layer name; restoring puts the chosen settings back. The states are
// saved in the stand-in's document file, and can be imported from another one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino.DocObjects.Tables
{
  [Flags]
  public enum RestoreLayerProperties : uint
  {
    None = 0, CurrentLayer = 1, Visibility = 2, Locked = 4, Color = 8, LinetypeIndex = 16, PlotColor = 32, PlotWeight = 64, Material = 128,
    VpVisibility = 256, VpColor = 512, VpPlotColor = 1024, VpPlotWeight = 2048, SectionStyle = 4096, NewDetailVisible = 8192, Expanded = 16384,
    All = 0xFFFFFFFF
  }

  public partial class NamedLayerStateTable
  {
    internal class State
    {
      public string Name;
      public string CurrentLayer;
      public List<Layer> Layers = new List<Layer>();
    }

    readonly RhinoDoc m_doc;
    internal readonly List<State> States = new List<State>();
    internal NamedLayerStateTable(RhinoDoc doc) { m_doc = doc; }
    public int Count => States.Count;
    public string[] Names => States.Select(s => s.Name).ToArray();
    public int FindName(string name) => States.FindIndex(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

    void Changed() { m_doc.Modified = true; RhinoDoc.RaiseDocumentPropertiesChanged(m_doc); }

    /// <summary>Saves the layers' current settings under the name, replacing a state of that name.</summary>
    public int Save(string name, Guid viewportId)
    {
      if (string.IsNullOrEmpty(name)) return -1;
      var state = new State { Name = name, CurrentLayer = m_doc.Layers.CurrentLayer.Name, Layers = m_doc.Layers.Select(l => l.Duplicate()).ToList() };
      var index = FindName(name);
      if (index >= 0) States[index] = state; else { States.Add(state); index = States.Count - 1; }
      Changed();
      return index;
    }

    /// <summary>
    /// This stub ignores the viewport id and the Vp, SectionStyle and NewDetailVisible flags, and
    /// it skips a saved layer whose name no longer matches a layer. The host applies the Vp flags
    /// to the per-viewport layer settings of the viewport given.
    /// </summary>
    public bool Restore(string name, RestoreLayerProperties properties, Guid viewportId)
    {
      var index = FindName(name);
      if (index < 0) return false;
      var state = States[index];
      foreach (var saved in state.Layers)
      {
        var layer = m_doc.Layers.FindName(saved.Name);
        if (layer == null) continue;
        var l = layer.Duplicate();
        if (properties.HasFlag(RestoreLayerProperties.Visibility)) l.IsVisible = saved.IsVisible;
        if (properties.HasFlag(RestoreLayerProperties.Locked)) l.IsLocked = saved.IsLocked;
        if (properties.HasFlag(RestoreLayerProperties.Color)) l.Color = saved.Color;
        if (properties.HasFlag(RestoreLayerProperties.LinetypeIndex)) l.LinetypeIndex = saved.LinetypeIndex;
        if (properties.HasFlag(RestoreLayerProperties.PlotColor)) l.PlotColor = saved.PlotColor;
        if (properties.HasFlag(RestoreLayerProperties.PlotWeight)) l.PlotWeight = saved.PlotWeight;
        if (properties.HasFlag(RestoreLayerProperties.Material)) l.RenderMaterialIndex = saved.RenderMaterialIndex;
        if (properties.HasFlag(RestoreLayerProperties.Expanded)) l.IsExpanded = saved.IsExpanded;
        m_doc.Layers.Modify(l, layer.Index, true);
      }
      if (properties.HasFlag(RestoreLayerProperties.CurrentLayer) && m_doc.Layers.FindName(state.CurrentLayer) is Layer current)
        m_doc.Layers.SetCurrentLayerIndex(current.Index, true);
      return true;
    }

    public bool Delete(string name)
    {
      var index = FindName(name);
      if (index < 0) return false;
      States.RemoveAt(index);
      Changed();
      return true;
    }

    public bool Rename(string oldName, string newName)
    {
      var index = FindName(oldName);
      if (index < 0 || string.IsNullOrEmpty(newName) || (FindName(newName) >= 0 && FindName(newName) != index)) return false;
      States[index].Name = newName;
      Changed();
      return true;
    }

    /// <summary>Imports the states saved in a stand-in document file; returns how many.</summary>
    public int Import(string filename)
    {
      // This stub can import only from its own document file. The host imports layer states from
      // its .3dm model files.
      var states = HostSdk.LayerStatesFile.ReadFrom(filename);
      if (states == null) return -1;
      foreach (var s in states)
      {
        var index = FindName(s.Name);
        if (index >= 0) States[index] = s; else States.Add(s);
      }
      if (states.Count > 0) Changed();
      return states.Count;
    }
  }
}

namespace Rhino
{
  public partial class RhinoDoc
  {
    NamedLayerStateTable m_named_layer_states;
    public NamedLayerStateTable NamedLayerStates => m_named_layer_states ??= new NamedLayerStateTable(this);
  }
}

namespace HostSdk
{
  /// <summary>The named layer states part of the stand-in's document file.</summary>
  static class LayerStatesFile
  {
    internal static void Write(Rhino.RhinoDoc doc, BinaryWriter w)
    {
      var states = doc.NamedLayerStates.States;
      w.Write(states.Count);
      foreach (var s in states)
      {
        w.Write(s.Name);
        w.Write(s.CurrentLayer ?? "");
        w.Write(s.Layers.Count);
        foreach (var l in s.Layers)
        {
          w.Write(l.Name); w.Write(l.IsVisible); w.Write(l.IsLocked); w.Write(l.Color.ToArgb()); w.Write(l.LinetypeIndex);
          w.Write(l.PlotColor.ToArgb()); w.Write(l.PlotWeight); w.Write(l.RenderMaterialIndex); w.Write(l.IsExpanded);
        }
      }
    }

    internal static List<NamedLayerStateTable.State> Read(BinaryReader r)
    {
      var list = new List<NamedLayerStateTable.State>();
      var count = r.ReadInt32();
      for (var i = 0; i < count; i++)
      {
        var s = new NamedLayerStateTable.State { Name = r.ReadString(), CurrentLayer = r.ReadString() };
        var layers = r.ReadInt32();
        for (var j = 0; j < layers; j++)
          s.Layers.Add(new Layer
          {
            Name = r.ReadString(), IsVisible = r.ReadBoolean(), IsLocked = r.ReadBoolean(), Color = System.Drawing.Color.FromArgb(r.ReadInt32()), LinetypeIndex = r.ReadInt32(),
            PlotColor = System.Drawing.Color.FromArgb(r.ReadInt32()), PlotWeight = r.ReadDouble(), RenderMaterialIndex = r.ReadInt32(), IsExpanded = r.ReadBoolean()
          });
        list.Add(s);
      }
      return list;
    }

    /// <summary>The states of a saved document file, or null when it is not one.</summary>
    internal static List<NamedLayerStateTable.State> ReadFrom(string path)
    {
      try
      {
        using var stream = File.OpenRead(path);
        using var r = new BinaryReader(stream);
        return DocumentFile.SkipToLayerStates(r) ? Read(r) : null;
      }
      catch (Exception) { return null; }
    }
  }
}
