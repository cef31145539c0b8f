/*
 * Holds display data for one Rhino plug-in as a bindable view model. Name, Id, Type, Info and the
 * icon images are plain settable data. The command and file-type lists, organization and version
 * text and the large icon are computed from Info on each read, so Info must be set before they are
 * bound. Setting Enabled writes the plug-in's load protection through PlugIn and reloads Info.
 * Update copies another instance's fields into this one and finishes by setting Enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Rhino;
using Rhino.PlugIns;
using Rhino.Resources;
using Rhino.UI;

namespace Commands.UI
{
    public class PluginInformation : ViewModel
    {
        /// <summary>
        /// Checkmark icon loaded once in the constructor and returned by CheckIcon while enabled.
        /// </summary>
        private readonly Icon m_check_image;
        private bool m_enabled;
        private bool m_is_package_manager_plugin;

        public PluginInformation()
        {
            m_check_image = Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(ResourceIds.CheckmarkPng, new Size(16, 16));
        }

        private PlugInLoadTime LoadTime { get; set; }

        public string Name { get; set; } = string.Empty;
        public bool IsPackageManagerPlugin
        {
            get => m_is_package_manager_plugin;
            set
            {
                // When SetProperty reports no change, the dependent PackageManagerText is not
                // re-announced.
                if (!SetProperty(value, ref m_is_package_manager_plugin))
                    return;
                RaisePropertyChanged(nameof(PackageManagerText));
            }
        }

        /// <summary>
        /// Returns two spaces rather than empty text when the plug-in did not come from the package
        /// manager.
        /// </summary>
        public string PackageManagerText => IsPackageManagerPlugin ? Localization.LocalizeString("Installed by Package Manager", 2200) : "  ";

        public List<string> Commands { get; set; }
        public List<string> CommandList
        {
            get
            {
                // Builds a new sorted copy from Info on every read, so Info must not be null here.
                var commandList = Info.CommandNames.ToList();
                commandList.Sort();
                return commandList;
            }
        }

        public bool Enabled
        {
            get => m_enabled;
            set
            {
                m_enabled = value;
                // Writes the protection setting for this Id, then rereads Info so later reads
                // reflect the new state.
                PlugIn.SetLoadProtection(Id, value);
                Info = PlugIn.GetPlugInInfo(Id);
                Info.IsLoadProtected(out var protected_value);
                YesNoString(!protected_value);
                // CheckIcon depends on m_enabled, so bound views are told to refresh it.
                RaisePropertyChanged(nameof(CheckIcon));
            }
        }

        public List<string> FileTypeDescriptionsList
        {
            get
            {
                var fileTypeDescList = Info.FileTypeDescriptions.ToList();
                fileTypeDescList.Sort();
                return fileTypeDescList;
            }
        }

        public Image IconImage2X
        {
            get
            {
                // Falls back to scale 1 when there is no main window.
                var scale = RhinoEtoApp.MainWindow?.LogicalPixelSize ?? 1;
                // Targets 32 logical pixels capped at 64: scale 1.5 gives 48, while scale 2.5
                // gives 80, which is cut to 64.
                var size = (int)Math.Round(32 * scale);
                if (size > 64) { size = 64; }

                var bitmap = Info.Icon(new System.Drawing.Size(size, size));
                // Without a bitmap from the plug-in the type-based icon is used, and if that
                // lookup also yields null an empty Icon is returned instead.
                var image = bitmap != null ? new Icon(scale, bitmap.ToEto()) : PluginTypeIcon2X(Type);

                return image ?? new Icon(Array.Empty<IconFrame>());
            }
        }

        public Image CheckIcon => m_enabled ? m_check_image : null;

        public Image IconTypeImage { get; set; }

        public Image IconImage { get; set; }

        public Guid Id { get; set; }

        public PlugInInfo Info { get; set; }

        public bool Loaded { get; set; }

        public string LoadedString { get; set; }

        /// <summary>
        /// Ampersands are doubled so labels show them literally rather than as mnemonic markers; a
        /// null organization becomes empty text.
        /// </summary>
        public string Organization => Info.Organization?.Replace("&", "&&") ?? string.Empty;

        public PlugInType Type { get; set; }

        // Build a string that tells the version number.
        public string Version => Localization.LocalizeString("Version: ", 1349) + Info.Version;

        /// <summary>
        /// Render, import, export and digitizer plug-ins get their own 32x32 icon; every other
        /// type, including both display types, gets the utility icon.
        /// </summary>
        private Icon PluginTypeIcon2X(PlugInType pluginType)
        {
            switch (pluginType)
            {
                case PlugInType.Render:
                    return Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(Rhino.Resources.ResourceIds.PluginRenderPng, new Eto.Drawing.Size(32, 32));
                case PlugInType.FileImport:
                    return Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(Rhino.Resources.ResourceIds.PluginImportPng, new Eto.Drawing.Size(32, 32));
                case PlugInType.FileExport:
                    return Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(Rhino.Resources.ResourceIds.PluginExportPng, new Eto.Drawing.Size(32, 32));
                case PlugInType.Digitizer:
                    return Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(Rhino.Resources.ResourceIds.PluginDigitizePng, new Eto.Drawing.Size(32, 32));
                case PlugInType.Utility:
                    return Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(Rhino.Resources.ResourceIds.PluginUtilityPng, new Eto.Drawing.Size(32, 32));
                case PlugInType.DisplayPipeline:
                    return Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(Rhino.Resources.ResourceIds.PluginUtilityPng, new Eto.Drawing.Size(32, 32));
                case PlugInType.DisplayEngine:
                    return Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(Rhino.Resources.ResourceIds.PluginUtilityPng, new Eto.Drawing.Size(32, 32));
                default:
                    return Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(Rhino.Resources.ResourceIds.PluginUtilityPng, new Eto.Drawing.Size(32, 32));
            }
        }

        /// <summary>
        /// Returns "Yes" or an empty string, never "No".
        /// </summary>
        private static string YesNoString(bool value)
        {
            return value ? "Yes" : string.Empty;
        }

        public void Update(PluginInformation update)
        {
            // These queries use the Id this object holds before it is replaced from update further
            // down.
            PlugIn.PlugInExists(Id, out var exists, out var deleted);
            PlugIn.GetLoadProtection(Id, out var protect);

            Name = update.Name;
            Type = update.Type;
            Info = update.Info;
            Loaded = exists;
            LoadedString = YesNoString(exists);
            YesNoString(!protect);
            IconImage = update.IconImage;
            LoadTime = update.LoadTime;
            Id = update.Id;
            Commands = update.Commands;
            // Assigned last, after Id and Info, because the setter writes load protection for the
            // new Id and replaces Info with a fresh lookup.
            Enabled = !deleted;
        }
    }
}
