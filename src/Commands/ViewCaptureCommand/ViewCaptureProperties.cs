/*
 * Holds the settings of a view capture dialog and keeps a preview image in step with them. The
 * settings are the output size in a chosen unit, DPI or pixel scale, the grid, axes and
 * transparency flags, the file name and the format. FromSettings runs the constructor, which
 * collects the view names and raytrace flags, then pushes each stored value through the property
 * setters, and SaveToSettings writes the same keys back. Setters raise change events for bound
 * controls; while m_update is set they also drop the cached preview, so the next read of
 * ViewBitmap rebuilds it. ConvertSize rescales the stored size when the unit changes, and
 * ConvertToPixels derives the pixel size that every capture uses.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Rhino.UI;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Bitmap = Eto.Drawing.Bitmap;
using Color = Eto.Drawing.Color;
using Graphics = Eto.Drawing.Graphics;
using Icon = Eto.Drawing.Icon;
using Point = Eto.Drawing.Point;
using Size = Eto.Drawing.Size;
using Image = Eto.Drawing.Image;

namespace Commands.Commands.ViewCaptureCommand
{
    class ViewCaptureProperties : ViewModel
    {
        #region members

        /// <summary>
        /// Views passed in by the caller and indexed by ViewIndex; entries may be null and are
        /// skipped when names are collected.
        /// </summary>
        RhinoView[] Views { get; set; }

        public string[] ViewsNames { get; set; }

        /// <summary>
        /// One flag per non-null view, true when its display pipeline has a realtime display id,
        /// which is what IsRaytrace reads.
        /// </summary>
        public bool[] ViewsIsRaytrace { get; set; }

        SizeUnit m_unit;
        int m_view_index = 0;

        double m_width;
        double m_height;
        /// <summary>
        /// Width divided by height, taken by UpdateRatio, and used to keep the other side in step
        /// while LockAspectRatio is on with a custom resolution.
        /// </summary>
        double m_ratio;
        /// <summary>
        /// Gates preview regeneration: UpdatePreview does nothing while this is false.
        /// </summary>
        bool m_update;
        double m_dpi;
        double m_resolution_scale;
        string m_dpi_scale_label;
        int m_passes;
        string m_res_in_pixels;
        bool m_scale_dpi;
        bool m_draw_grid; 
        bool m_draw_axes; 
        bool m_draw_grid_axes; 
        private bool _forceTransparent = false;
        string m_extension;
        string mfilename;
        bool m_lock_aspect_ratio = false;
        Resolutions m_resolution_source = Resolutions.Custom;

        /// <summary>
        /// Size of the dialog area showing the preview; the checker backdrop is fitted to it.
        /// </summary>
        Size m_dialog_bitmap_size;
        /// <summary>
        /// Cached preview image; null means the next read of ViewBitmap must generate a new one.
        /// </summary>
        Image m_view_bitmap;

        /// <summary>
        /// Localized display label for each size unit.
        /// </summary>
        public static Dictionary<SizeUnit, string> units = new Dictionary<SizeUnit, string>
                        {
                            {SizeUnit.Pixels, Localization.LocalizeString("pixels", 900)},
                            {SizeUnit.Inches, Localization.LocalizeString("inches", 901)},
                            {SizeUnit.Millimeters, Localization.LocalizeString("millimeters", 902)},
                            {SizeUnit.Centimeters, Localization.LocalizeString("centimeters", 903)},

                        };

        /// <summary>
        /// The same four unit labels in the pair form used for command line options.
        /// </summary>
        public static List<LocalizeStringPair> localized_units = new List<LocalizeStringPair>(4)
                                                                 {
                                                                     Localization.LocalizeCommandOptionValue("pixels", 900),
                                                                     Localization.LocalizeCommandOptionValue("inches", 901),
                                                                     Localization.LocalizeCommandOptionValue("millimeters", 902),
                                                                     Localization.LocalizeCommandOptionValue("centimeters", 903),
                                                                 };

        /// <summary>
        /// Localized label for each resolution preset; the preset sizes themselves are set in
        /// CalculateSize.
        /// </summary>
        public static Dictionary<Resolutions, string> resolutions = new Dictionary<Resolutions, string>
                        {
                            { Resolutions.Viewport, Localization.LocalizeString("Viewport", 936) },
                            { Resolutions.Custom, Localization.LocalizeString("Custom", 940) },
                            { Resolutions.R640X480, Localization.LocalizeString("640 x 480", 945) },
                            { Resolutions.R800X600, Localization.LocalizeString("800 x 600", 946) },
                            { Resolutions.R1024X768, Localization.LocalizeString("1024 x 768", 947) },
                            { Resolutions.R1280X960, Localization.LocalizeString("1280 x 960", 948) },
                            { Resolutions.R1600X1200, Localization.LocalizeString("1600 x 1200", 949) },
                            { Resolutions.R2048X1536, Localization.LocalizeString("2048 x 1536", 950) },
                            { Resolutions.R2560X1920, Localization.LocalizeString("2560 x 1920", 951) },
                            { Resolutions.R3200X2400, Localization.LocalizeString("3200 x 2400", 952) },
                            { Resolutions.R852X480, Localization.LocalizeString("852 x 480", 953) },
                            { Resolutions.R1280X720, Localization.LocalizeString("1280 x 720", 954) },
                            { Resolutions.R1366X768, Localization.LocalizeString("1366 x 768", 955) },
                            { Resolutions.R1920X1080, Localization.LocalizeString("1920 x 1080", 956) },
                        };

        #endregion
        #region constructor
        /// <summary>
        /// When a preview image is given, the size starts as its pixel dimensions and the dialog
        /// bitmap size starts as the converted image's size. Otherwise width and height stay 0.
        /// </summary>
        ViewCaptureProperties(RhinoView[] inViews, System.Drawing.Bitmap previewImage, bool update)
        {
            m_update = update;

            if (previewImage != null)
            {
                m_width = previewImage.Width;
                m_height = previewImage.Height;
                m_view_bitmap = previewImage.ToEto();
                m_dialog_bitmap_size = m_view_bitmap.Size;
            }

            Views = inViews;

            var views_names = new List<string>();
            var views_is_Raytrace = new List<bool>();

            foreach (var v in this.Views)
            {
                // Null views are skipped, so the name and raytrace arrays only hold entries for
                // non-null views.
                if (v == null) continue;

                views_names.Add(v.ActiveViewport.Name);

                // A view counts as raytraced when its pipeline names a realtime display id, that
                // is, one other than Guid.Empty.
                var is_raytrace = v.DisplayPipeline.DisplayPipelineAttributes.RealtimeDisplayId != Guid.Empty;
                views_is_Raytrace.Add(is_raytrace);
            }

            ViewsNames = views_names.ToArray();
            ViewsIsRaytrace = views_is_Raytrace.ToArray();
        }

        /// <summary>
        /// Unit is assigned before Dpi in the initializer, so when the Unit setter calls
        /// ConvertSize, Dpi is still 0 and the loaded Width and Height are kept as saved rather
        /// than rescaled. A loaded ResolutionSource other than Custom then replaces them through
        /// CalculateSize.
        /// </summary>
        public static ViewCaptureProperties FromSettings(PersistentSettings settings, RhinoView[] viewsNames, System.Drawing.Bitmap previewImage, bool update)
        {
            var props = new ViewCaptureProperties(viewsNames, previewImage, update)
            {
                Width = settings.GetDouble("Width", 1.0),
                Height = settings.GetDouble("Height", 1.0),
                ScaleDpi = settings.GetBool("ScaleDpi", false),
                DrawGrid = settings.GetBool("DrawGrid", false),
                DrawAxes = settings.GetBool("DrawAxes", false),
                DrawGridAxes = settings.GetBool("DrawGridAxes", false),
                Transparent = settings.GetBool("Transparent", false),
                Extension = settings.GetString("Extension", "png"),
                Unit = settings.GetEnumValue("SizeUnit", SizeUnit.Pixels),
                Dpi = settings.GetDouble("Dpi", 72),
                ResolutionSource = settings.GetEnumValue("ResolutionSource", Resolutions.Viewport),
                LockAspectRatio = settings.GetBool("LockAspectRatio", false),
                ResolutionScale = settings.GetDouble("ResolutionScale", 1.0),
                Passes = settings.GetInteger("Passes", 500),
                Filename = settings.GetString("Filename", "ViewCapture")
            };

            return props;
        }

        /// <summary>
        /// Writes the keys FromSettings reads, with the same names, so a saved dialog state
        /// round-trips.
        /// </summary>
        public void SaveToSettings(PersistentSettings settings)
        {
            settings.SetDouble("Width", Width);
            settings.SetDouble("Height", Height);
            settings.SetBool("ScaleDpi", ScaleDpi);
            settings.SetBool("DrawGrid", DrawGrid);
            settings.SetBool("DrawAxes", DrawAxes);
            settings.SetBool("DrawGridAxes", DrawGridAxes);
            settings.SetBool("Transparent", Transparent);
            settings.SetString("Extension", Extension);
            settings.SetEnumValue("SizeUnit", Unit);
            settings.SetDouble("Dpi", Dpi);
            settings.SetEnumValue("ResolutionSource", ResolutionSource);
            settings.SetBool("LockAspectRatio", LockAspectRatio);
            settings.SetDouble("ResolutionScale", ResolutionScale);
            settings.SetInteger("Passes", Passes);
            settings.SetString("Filename", Filename);
        }

        #endregion
        #region properties

        /// <summary>
        /// Changing the unit converts the stored width and height so they describe the same size.
        /// ConvertSize runs before SetProperty because it needs the old unit still in m_unit.
        /// Example: 144 px at 72 DPI switched to inches becomes 2 x the same factor, so 144 becomes
        /// 2.
        /// </summary>
        public SizeUnit Unit
        {
            get
            {
                return m_unit;
            }
            set
            {
                ConvertSize(m_unit, value);
                SetProperty(value, ref m_unit);
                RaisePropertyChanged(nameof(Width));
                RaisePropertyChanged(nameof(Height));
                RaisePropertyChanged(nameof(IsNotUnitsPixels));
                RaisePropertyChanged(nameof(DpiScaleLabel));
                RaisePropertyChanged(nameof(DpiScale));
                RaisePropertyChanged(nameof(ResolutionInPixels));
            }
        }

        /// <summary>
        /// Selecting another view recomputes the size from that view, unless the resolution is
        /// custom, and then starts a new preview.
        /// </summary>
        public int ViewIndex
        {
            get
            {
                return this.m_view_index;
            }
            set
            {
                if (SetProperty(value, ref m_view_index))
                {
                    RaisePropertyChanged(nameof(IsRaytrace));
                    if (!IsCustomResolution)
                    {
                        // CalculateSize always writes pixel values, so they are converted into the
                        // current unit right after.
                        CalculateSize();
                        ConvertSize(SizeUnit.Pixels, m_unit);
                    }
                    UpdateRatio();
                    RaisePropertyChanged(nameof(Width));
                    RaisePropertyChanged(nameof(Height));
                    RaisePropertyChanged(nameof(TransparentEnabled));
                    RaisePropertyChanged(nameof(Transparent));
                    UpdatePreview();
                }
            }
        }

        /// <summary>
        /// Changes smaller than 0.001 are ignored, which stops a locked pair of Width and Height
        /// from feeding small rounding differences back and forth. With a custom resolution and a
        /// locked ratio, the height follows. Example: ratio 1.5 and width 900 give height 600,
        /// truncated to a whole number in pixel units.
        /// </summary>
        public double Width
        {
            get { return m_width; }
            set
            {
                if (Math.Abs(value - m_width) > 0.001 && SetProperty(value, ref m_width))
                {
                    if (ResolutionSource.Equals(Resolutions.Custom) && LockAspectRatio)
                    {
                        m_height = value / m_ratio;
                        if (m_unit == SizeUnit.Pixels) m_height = (int)m_height;
                        RaisePropertyChanged(nameof(Height));
                    }
                    UpdatePreview();
                    RaisePropertyChanged(nameof(ResolutionInPixels));
                }
            }
        }

        /// <summary>
        /// Mirror of Width: with a custom resolution and a locked ratio, width is height times
        /// m_ratio. Example: ratio 1.5 and height 400 give width 600.
        /// </summary>
        public double Height
        {
            get { return m_height; }
            set
            {
                if (Math.Abs(value - m_height) > 0.001 && SetProperty(value, ref m_height))
                {
                    if (ResolutionSource.Equals(Resolutions.Custom) && LockAspectRatio)
                    {
                        m_width = value * m_ratio;
                        if (m_unit == SizeUnit.Pixels) m_width = (int)m_width;
                        RaisePropertyChanged(nameof(Width));
                    }

                    UpdatePreview();
                    RaisePropertyChanged(nameof(ResolutionInPixels));
                }
            }
        }

        /// <summary>
        /// Skipped when the height is 0 or less, so there is no division by zero; m_ratio then
        /// keeps its previous value.
        /// </summary>
        void UpdateRatio()
        {
            if (m_height > 0)
                m_ratio = m_width / m_height;
        }

        public bool Update
        {
            get { return m_update; }
            set { SetProperty(value, ref m_update); }
        }

        public double Dpi
        {
            get { return m_dpi; }
            set
            {
                SetProperty(value, ref m_dpi);
            }
        }

        /// <summary>
        /// Multiplier that turns a pixel-unit size into output pixels; ConvertToPixels reads it
        /// only when the unit is pixels.
        /// </summary>
        public double ResolutionScale
        {
            get { return m_resolution_scale; }
            set
            {
                SetProperty(value, ref m_resolution_scale);
            }
        }

        /// <summary>
        /// One control edits two values: the resolution scale in pixel units, and DPI in physical
        /// units.
        /// </summary>
        public double DpiScale
        {
            get
            {
                return m_unit == SizeUnit.Pixels ? m_resolution_scale : m_dpi;
            }
            set
            {
                if (m_unit == SizeUnit.Pixels)
                {
                    SetProperty(value, ref m_resolution_scale);
                    RaisePropertyChanged(nameof(ResolutionInPixels));
                    return;
                }

                // Values of 0 or below, and NaN, are ignored.
                if (!(value > 0)) return;
                // The physical size is rescaled so the pixel count stays the same. Example: 2 in
                // at 72 DPI is 144 px; setting 144 DPI makes the width 2 * 72 / 144 = 1 in, still
                // 144 px.
                m_width = m_width * m_dpi / value;
                m_height = m_height * m_dpi / value;
                SetProperty(value, ref m_dpi);
                RaisePropertyChanged(nameof(Width));
                RaisePropertyChanged(nameof(Height));
                RaisePropertyChanged(nameof(ResolutionInPixels));
            }
        }
        /// <summary>
        /// The getter rebuilds the label from the current unit on every read, so a value assigned
        /// through the setter lasts only until the next read.
        /// </summary>
        public string DpiScaleLabel
        {
            get
            {
                m_dpi_scale_label = m_unit == SizeUnit.Pixels ? Localization.LocalizeString("Scale:", 659) : Localization.LocalizeString("DPI:", 726);

                return m_dpi_scale_label;
            }
            set { SetProperty(value, ref m_dpi_scale_label); }
        }

        /// <summary>
        /// Number of render passes; 500 when no value is stored. Previews use a fixed 10 passes
        /// instead.
        /// </summary>
        public int Passes
        {
            get { return m_passes; }
            set { SetProperty(value, ref m_passes); }
        }

        /// <summary>
        /// Source of the token for the pending delayed background capture in ExecuteUpdateImage;
        /// replacing it cancels the earlier request.
        /// </summary>
        CancellationTokenSource m_cancel_source;

        /// <summary>
        /// Built on each read from GetBitmapSize, so any change that can alter the pixel size
        /// raises this property for the display to refresh.
        /// </summary>
        public string ResolutionInPixels
        {
            get
            {
                var bitmapSize = GetBitmapSize();
                
                m_res_in_pixels = string.Format(Localization.LocalizeString("({0} x {1}) pixels", 727), bitmapSize.Width, bitmapSize.Height);
                return m_res_in_pixels;
            }
            set { SetProperty(value, ref m_res_in_pixels); }
        }

        public bool ScaleDpi
        {
            get { return m_scale_dpi; }
            set
            {
                if (!SetProperty(value, ref m_scale_dpi)) return;
                UpdatePreview();
            }
        }

        public bool DrawGrid
        {
            get { return m_draw_grid; }
            set
            {
                if (!SetProperty(value, ref m_draw_grid)) return;

                UpdatePreview();
            }
        }

        public bool DrawAxes
        {
            get { return m_draw_axes; }
            set
            {
                if (!SetProperty(value, ref m_draw_axes)) return;

                UpdatePreview();
            }
        }

        public bool DrawGridAxes
        {
            get { return m_draw_grid_axes; }
            set
            {
                if (!SetProperty(value, ref m_draw_grid_axes)) return;

                UpdatePreview();
            }
        }

        /// <summary>
        /// Reads true when the user forced transparency, or when the selected view's display mode
        /// already fills its background as transparent. In that second case the checkbox is
        /// disabled and the value stays true whatever is stored.
        /// </summary>
        public bool Transparent
        {
            get { return _forceTransparent || !TransparentEnabled; }
            set
            {
                if (SetProperty(value, ref _forceTransparent))
                    UpdatePreview();
            }
        }

        /// <summary>
        /// False only when the view at ViewIndex exists and its display mode's fill mode is
        /// Transparent; an out-of-range index or a null view yields true.
        /// </summary>
        public bool TransparentEnabled
        {
            get
            {
                if (m_view_index >= 0 && m_view_index < this.Views.Length)
                {
                    var curView = this.Views[m_view_index];

                    if (curView?.MainViewport.DisplayMode.DisplayAttributes.FillMode == DisplayPipelineAttributes.FrameBufferFillMode.Transparent)
                        return false;
                }

                return true;
            }
        }

        public string Extension
        {
            get { return m_extension; }
            set
            {
                SetProperty(value, ref m_extension);
            }
        }

        public string Filename
        {
            get { return mfilename; }
            set { SetProperty(value, ref mfilename); }
        }

        /// <summary>
        /// Turning the lock on takes the current width to height ratio as the one to keep.
        /// </summary>
        public bool LockAspectRatio
        {
            get
            {
                return m_lock_aspect_ratio;
            }
            set
            {
                if (SetProperty(value, ref m_lock_aspect_ratio))
                {
                    UpdateRatio();
                }
            }
        }

        /// <summary>
        /// A preset or Viewport source overwrites the size with its pixel dimensions, converts them
        /// into the current unit and takes the ratio from them. Switching to Custom keeps the
        /// current size.
        /// </summary>
        public Resolutions ResolutionSource
        {
            get
            {
                return m_resolution_source;
            }
            set
            {
                if (SetProperty(value, ref m_resolution_source))
                {
                    RaisePropertyChanged(nameof(IsCustomResolution));
                    if (!IsCustomResolution)
                    {
                        CalculateSize();
                        ConvertSize(SizeUnit.Pixels, m_unit);
                        UpdateRatio();
                        RaisePropertyChanged(nameof(Width));
                        RaisePropertyChanged(nameof(Height));
                        UpdatePreview();
                    }
                    RaisePropertyChanged(nameof(ResolutionInPixels));
                }
            }
        }

        /// <summary>
        /// The checker backdrop is sized from this value, so a new dialog size only needs a fresh
        /// preview when transparency is shown.
        /// </summary>
        public Size BitmapSize
        {
            get { return m_dialog_bitmap_size; }
            set
            {
                if (SetProperty(value, ref m_dialog_bitmap_size))
                {
                    if (Transparent)
                        UpdatePreview();
                }
            }

        }

        /// <summary>
        /// Output pixel size used by both the preview and the full-size capture paths.
        /// </summary>
        public Size GetBitmapSize()
        {
            return ConvertToPixels();
        }

        /// <summary>
        /// Lazy: reading it after the cache was cleared generates the preview at once, on the
        /// calling thread. It can still return null when GeneratePreview finds no usable view or a
        /// size under 3 pixels.
        /// </summary>
        public Image ViewBitmap
        {
            get
            {
                if (m_view_bitmap is null)
                    GeneratePreview();

                return m_view_bitmap;
            }
            set
            {
                if (!ReferenceEquals(m_view_bitmap, value))
                {
                    m_view_bitmap = value;
                }
            }
        }

        /// <summary>
        /// Builds the backdrop that shows through transparent areas. With no dialog size it uses
        /// the image size as is; otherwise the image size is fitted into the dialog size and scaled
        /// by the largest logical pixel size among the screens, so the squares stay sharp on
        /// high-DPI displays.
        /// </summary>
        Image GenerateCheckerImage(Size bmpSize)
        {
            var desiredSize = this.BitmapSize.IsEmpty ? bmpSize : Size.Round(bmpSize.FitTo(this.BitmapSize) * Screen.Screens.Max(s => s.LogicalPixelSize));
            var bitmap = new Bitmap(desiredSize, PixelFormat.Format32bppRgba);
            using (var graphics = new Graphics(bitmap))
            {
                var brush = new SolidBrush(Color.FromArgb(100, 100, 100, 50));

                // First pass fills 10 x 10 squares at every 20 pixels from the origin.
                for (var x = 0; x < desiredSize.Width; x += 20)
                {
                    for (var y = 0; y < desiredSize.Height; y += 20)
                    {
                        graphics.FillRectangle(brush, x, y, 10, 10);
                    }
                }
                // Second pass fills the squares offset by 10 in both directions, which together
                // with the first pass makes a checkerboard.
                for (var x = 10; x < desiredSize.Width; x += 20)
                {
                    for (var y = 10; y < desiredSize.Height; y += 20)
                    {
                        graphics.FillRectangle(brush, x, y, 10, 10);
                    }
                }
            }
            return bitmap.WithSize(this.BitmapSize);
        }

        /// <summary>
        /// Debounced background refresh: each call cancels the one before, waits 500 ms, then
        /// captures at full output size on a worker thread. Only the latest call reaches the end,
        /// and each cancelled call adds one to m_canceled_ops.
        /// </summary>
        async void ExecuteUpdateImage()
        {
            CancellationToken ct;
            try
            {
                m_cancel_source?.Cancel();
                m_cancel_source = new CancellationTokenSource();
                ct = m_cancel_source.Token;
                await Task.Delay(500, ct);
                // The same token is checked inside BackgroundUpdate between steps, so a capture
                // superseded mid-way is dropped instead of replacing a newer image.
                var img = await Task.Run(() => BackgroundUpdate(ct), ct);

                if (img != null)
                {
                    m_view_bitmap = img;
                    RaisePropertyChanged(nameof(ViewBitmap));
                }

                m_cancel_source = null;
            }
            catch (OperationCanceledException)
            {
                m_canceled_ops++;
            }
        }

        /// <summary>
        /// Full-size capture with no 320 x 240 limit and no preview flag. It returns null for an
        /// out-of-range index, a null view or a size under 2 pixels on a side.
        /// </summary>
        Image BackgroundUpdate(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            if (ViewIndex >= Views.Length || Views[ViewIndex] == null) return null;

            var size = GetBitmapSize();

            if (size.Width < 2 || size.Height < 2) return null;
            var img = new ViewCapture
            {
                Width = size.Width,
                Height = size.Height,
                DrawAxes = DrawAxes,
                DrawGrid = DrawGrid,
                DrawGridAxes = DrawGridAxes,
                TransparentBackground = Transparent
            }.CaptureToBitmap(Views[ViewIndex]).ToEto();

            if (img == null) return img;
            ct.ThrowIfCancellationRequested();

            // Puts the image over the checker backdrop so transparent regions stay visible in the
            // preview.
            if (Transparent)
            {
                var bmp = AddTransparencyMask(img);
                if (bmp != null)
                    img = bmp;
            }

            ct.ThrowIfCancellationRequested();
            return img;
        }

        /// <summary>
        /// Drops the cached image and raises ViewBitmap, so the bound control reads it again and
        /// GeneratePreview rebuilds it at the new settings.
        /// </summary>
        void UpdatePreview()
        {
            if (!m_update) return;

            m_view_bitmap = null;
            RaisePropertyChanged(nameof(ViewBitmap));
        }

        /// <summary>
        /// Counts the previews generated by GeneratePreview.
        /// </summary>
        int count;
        int m_canceled_ops;

        /// <summary>
        /// Builds a small preview image in place of the full output so the dialog stays responsive.
        /// The size is capped at 320 x 240 with the aspect ratio kept, and the capture uses preview
        /// mode with 10 realtime passes.
        /// </summary>
        void GeneratePreview()
        {
            if (ViewIndex >= Views.Length || Views[ViewIndex] == null) return;

            var size = GetBitmapSize();

            // Sizes under 3 pixels on a side produce no preview, and the cache stays null.
            if (size.Width < 3 || size.Height < 3) return;

            // Both limits are applied in turn, each side being at least 3. Example: 800 x 1200
            // (ratio 0.667) becomes 320 x 480 after the width cap, then 160 x 240 after the height
            // cap. 1920 x 1080 stops at 320 x 180.
            if (size.Width > 320 || size.Height > 240)
            {
                var ratio = (double)size.Width / size.Height;
                if (size.Width > 320)
                {
                    size.Width = 320;
                    size.Height = (int)(320 / ratio);
                    if (size.Height < 3) size.Height = 3;
                }

                if (size.Height > 240)
                {
                    size.Height = 240;
                    size.Width = (int)(240 * ratio);
                    if (size.Width < 3) size.Width = 3;
                }
            }

            var preview = new ViewCapture
            {
                Width = size.Width,
                Height = size.Height,
                DrawAxes = DrawAxes,
                DrawGrid = DrawGrid,
                DrawGridAxes = DrawGridAxes,
                TransparentBackground = Transparent,
                Preview = true,
                RealtimeRenderPasses = 10
            };

            count++;

            // A message is written to the command line only for raytraced views.
            if (IsRaytrace)
                RhinoApp.Write(Localization.LocalizeString("Generating preview\n", 604));

            // Pixels the capture left empty become fully transparent black; the alpha is then
            // un-premultiplied so partly transparent colours are not shown too dark.
            var img = preview.CaptureToBitmap(Views[ViewIndex]).ToEto(Color.FromArgb(0, 0, 0, 0));
            ViewCaptureToClipboard.UndoPremultipliedAlpha(img);

            if (img != null)
            {
                if (Transparent)
                {
                    var bmp = AddTransparencyMask(img);
                    if (bmp != null)
                        img = bmp;
                }

                m_view_bitmap = img;
            }
        }

        /// <summary>
        /// Returns a new bitmap: the checker image stretched to the full size, with the captured
        /// image drawn over it at the origin.
        /// </summary>
        Bitmap AddTransparencyMask(Image bmpImg)
        {
            var bmp = new Bitmap(bmpImg.Width, bmpImg.Height, PixelFormat.Format32bppRgba);
            using (var graphics = new Graphics(bmp))
            {

                graphics.DrawImage(GenerateCheckerImage(bmpImg.Size), 0, 0, bmp.Width, bmp.Height);
                graphics.DrawImage(bmpImg, 0, 0);
            }
            return bmp;
        }

        /// <summary>
        /// Reads the raytrace flag collected in the constructor for the selected view index.
        /// </summary>
        public bool IsRaytrace => ViewsIsRaytrace[ViewIndex];

        public bool IsCustomResolution => m_resolution_source.Equals(Resolutions.Custom);

        /// <summary>
        /// True for any of the three physical units, which need DPI rather than the pixel scale.
        /// </summary>
        public bool IsNotUnitsPixels => m_unit.Equals(SizeUnit.Inches) || m_unit.Equals(SizeUnit.Millimeters) || m_unit.Equals(SizeUnit.Centimeters);

        #endregion
        #region methods
        /// <summary>
        /// Rescales the stored width and height in place. Results in pixels are truncated to whole
        /// numbers, and converting a unit to itself changes nothing. Every branch, even millimetres
        /// to centimetres, does nothing when Dpi &lt;= 0. Example: 144 px at 72 DPI gives 2 in,
        /// which is 50.8 mm here at 25.4 per inch.
        /// </summary>
        void ConvertSize(SizeUnit orgUnit, SizeUnit newUnit)
        {

            switch (orgUnit)
            {
                // There is no inner case for Pixels here, so converting pixels to pixels leaves
                // the size unchanged.
                case SizeUnit.Pixels:
                    switch (newUnit)
                    {
                        case SizeUnit.Inches:
                            if (Dpi <= 0) return;
                            m_height = m_height / Dpi;
                            m_width = m_width / Dpi;
                            break;

                        case SizeUnit.Millimeters:
                            if (Dpi <= 0) return;
                            m_height = 25.4 * (m_height / Dpi);
                            m_width = 25.4 * (m_width / Dpi);
                            break;

                        case SizeUnit.Centimeters:
                            if (Dpi <= 0) return;
                            m_height = 2.54 * (m_height / Dpi);
                            m_width = 2.54 * (m_width / Dpi);
                            break;
                    }
                    break;

                case SizeUnit.Inches:
                    switch (newUnit)
                    {
                        case SizeUnit.Inches:
                            break;

                        case SizeUnit.Pixels:
                            if (Dpi <= 0) return;
                            m_height = (int)(m_height * Dpi);
                            m_width = (int)(m_width * Dpi);
                            break;

                        case SizeUnit.Millimeters:
                            if (Dpi <= 0) return;
                            m_height = 25.4 * m_height;
                            m_width = 25.4 * m_width;
                            break;

                        case SizeUnit.Centimeters:
                            if (Dpi <= 0) return;
                            m_height = 2.54 * m_height;
                            m_width = 2.54 * m_width;
                            break;
                    }
                    break;

                case SizeUnit.Millimeters:
                    switch (newUnit)
                    {
                        case SizeUnit.Millimeters:
                            break;

                        case SizeUnit.Pixels:
                            if (Dpi <= 0) return;
                            m_height = (int)((m_height * Dpi) / 25.4);
                            m_width = (int)((m_width * Dpi) / 25.4);
                            break;

                        case SizeUnit.Inches:
                            if (Dpi <= 0) return;
                            m_height = m_height / 25.4;
                            m_width = m_width / 25.4;
                            break;

                        case SizeUnit.Centimeters:
                            if (Dpi <= 0) return;
                            m_height = m_height / 10;
                            m_width = m_width / 10;
                            break;
                    }
                    break;

                // Likewise, there is no inner case for Centimeters, so centimetres to centimetres
                // changes nothing.
                case SizeUnit.Centimeters:
                    switch (newUnit)
                    {
                        case SizeUnit.Pixels:
                            if (Dpi <= 0) return;
                            m_height = (int)(m_height * Dpi / 2.54);
                            m_width = (int)(m_width * Dpi / 2.54);
                            break;

                        case SizeUnit.Inches:
                            if (Dpi <= 0) return;
                            m_height = m_height / 2.54;
                            m_width = m_width / 2.54;
                            break;

                        case SizeUnit.Millimeters:
                            if (Dpi <= 0) return;
                            m_height = m_height * 10;
                            m_width = m_width * 10;
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Sets the width and height in pixels for the current resolution source. Viewport copies
        /// the active viewport size of the selected view, each preset sets its fixed size, and
        /// Custom leaves the values alone. Callers convert the result into the current unit
        /// afterwards.
        /// </summary>
        void CalculateSize()
        {
            switch (m_resolution_source)
            {
                case Resolutions.Viewport:
                    // When the index is past the end of Views, the size is left as it was.
                    if (Views != null && ViewIndex < Views.Length)
                    {
                        m_width = Views[ViewIndex].ActiveViewport.Size.Width;
                        m_height = Views[ViewIndex].ActiveViewport.Size.Height;
                    }
                    break;
                case Resolutions.R640X480:
                    m_width = 640;
                    m_height = 480;
                    break;
                case Resolutions.R800X600:
                    m_width = 800;
                    m_height = 600;
                    break;
                case Resolutions.R1024X768:
                    m_width = 1024;
                    m_height = 768;
                    break;
                case Resolutions.R1280X960:
                    m_width = 1280;
                    m_height = 960;
                    break;
                case Resolutions.R1600X1200:
                    m_width = 1600;
                    m_height = 1200;
                    break;
                case Resolutions.R2048X1536:
                    m_width = 2048;
                    m_height = 1536;
                    break;
                case Resolutions.R2560X1920:
                    m_width = 2560;
                    m_height = 1920;
                    break;
                case Resolutions.R3200X2400:
                    m_width = 3200;
                    m_height = 2400;
                    break;
                case Resolutions.R852X480:
                    m_width = 852;
                    m_height = 480;
                    break;
                case Resolutions.R1280X720:
                    m_width = 1280;
                    m_height = 720;
                    break;
                case Resolutions.R1366X768:
                    m_width = 1366;
                    m_height = 768;
                    break;
                case Resolutions.R1920X1080:
                    m_width = 1920;
                    m_height = 1080;
                    break;
                case Resolutions.Custom:
                    break;
            }
        }
        
        #endregion

        /// <summary>
        /// Derives the output size in whole pixels. In pixel units the size is multiplied by the
        /// resolution scale, so 800 x 600 at scale 2 gives 1600 x 1200. Physical units use DPI, so
        /// 10 cm at 300 DPI gives 10 * 300 / 2.54 = 1181 px. With DPI &lt;= 0 the result is 0 x 0,
        /// which the capture methods skip as too small.
        /// </summary>
        public Size ConvertToPixels()
        {
            var res = new Size();
            switch (m_unit)
            {
                case SizeUnit.Pixels:
                    // Fractional results are truncated: 333.9 x scale 1 gives 333.
                    res.Width = (int)(m_width * m_resolution_scale);
                    res.Height = (int)(m_height * m_resolution_scale);
                    break;
                case SizeUnit.Inches:
                    if (Dpi > 0)
                    {
                        res.Height = (int)(m_height * Dpi);
                        res.Width = (int)(m_width * Dpi);
                    }
                    break;

                case SizeUnit.Millimeters:
                    if (Dpi > 0)
                    {
                        res.Height = (int)((m_height * Dpi) / 25.4);
                        res.Width = (int)((m_width * Dpi) / 25.4);
                    }
                    break;

                case SizeUnit.Centimeters:
                    if (Dpi > 0)
                    {
                        res.Height = (int)((m_height * Dpi) / 2.54);
                        res.Width = (int)((m_width * Dpi) / 2.54);
                    }
                    break;
            }

            return res;
        }
    }
}
