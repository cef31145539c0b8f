/*
 * Wraps a duplicate of one DimensionStyle so the style panels can bind to it property by property.
 * Each setter validates or clamps its value and routes the edit through Change. Change refuses
 * edits while bindings refresh or when the style is a reference; otherwise it applies the edit,
 * marks the model modified, raises the property notification and redraws the preview once a
 * preview width is known. Name is first checked against the parent's other styles before it
 * reaches Change.
 */
using System;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using Rhino.DocObjects;
using Font = Rhino.DocObjects.Font;
using Rhino.UI;
using Rhino.UI.Forms;

namespace Commands.UI.AnnotationStyles
{
  /// <summary>
  /// One annotation style being edited: a working copy of the document's style that
  /// StylesViewModel.OnApply writes back to the document.
  /// </summary>
  class StyleViewModel : BaseViewModel
  {
    readonly DimensionStyle m_style;

    public StyleViewModel(StylesViewModel parent, DimensionStyle style, bool isNew = false)
    {
      Parent = parent;
      // All edits go to this duplicate, and the style passed in is not changed here.
      m_style = style.Duplicate();
      IsNew = isNew;
      WindowHandle = parent.WindowHandle;
    }

    public StylesViewModel Parent { get; }
    /// <summary>True until the style has been added to the document.</summary>
    public bool IsNew { get; internal set; }
    public Guid Id => m_style.Id;
    public DimensionStyle DimensionStyleGet => m_style;
    /// <summary>
    /// Reference styles are read-only, and Change ignores every edit to them.
    /// </summary>
    public bool AllowPanelEdit => !m_style.IsReference;
    /// <summary>
    /// True only when the parent's Current is this very instance.
    /// </summary>
    public bool IsCurrentStyle => Parent.Current == this;
    public event EventHandler IsCurrentStyleChanged;
    internal void RaiseIsCurrentStyleChanged()
    {
      RaisePropertyChanged(nameof(IsCurrentStyle));
      IsCurrentStyleChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Set while bindings are refreshed from the view model: control changes then are not edits.</summary>
    public bool DataContextIsChaning { get; set; }
    /// <summary>Set just before a typed name is committed, so that a rejected name is reported once.</summary>
    public bool DisplaySameNameError { get; set; }

    public string Name
    {
      get => m_style.Name;
      set
      {
        // The flag is read and cleared first, so it lasts for one assignment even when the setter
        // returns early.
        var show_error = DisplaySameNameError;
        DisplaySameNameError = false;
        // Trimmed before comparing, so " Dim " typed over a style named Dim changes nothing.
        var name = value?.Trim();
        if (name == m_style.Name || DataContextIsChaning)
          return;
        string error = null;
        if (string.IsNullOrWhiteSpace(name))
          error = Localization.LocalizeString("Annotation style name can not be blank.", 1088);
        else if (Parent.ContainsStyleNamed(name, this))
          error = Localization.LocalizeString("Annotation style name is already in use.", 1089);
        if (error != null)
        {
          if (show_error)
            ErrorMessage(error);
          // Notifying without a change makes the bound text box read the old name back.
          RaisePropertyChanged(nameof(Name));
          return;
        }
        Change(() => m_style.Name = name);
        // The parent is told only after the new name is stored.
        Parent.RaiseNameChanged(this);
      }
    }

    /// <summary>Applies an edit to the working copy, marks the style modified and refreshes the preview.</summary>
    void Change(Action edit, [CallerMemberName] string propertyName = null)
    {
      // Without this check, control updates during a refresh would be taken as user edits.
      if (DataContextIsChaning || !AllowPanelEdit)
        return;
      edit();
      Modified = true;
      RaisePropertyChanged(propertyName);
      // The preview is redrawn only after CreatePreviewBitmap has set a width, and at that width.
      if (PreviewWidth > 0)
      {
        CreatePreviewBitmap(PreviewWidth);
        RaisePreviewBitmapChangedEvent();
      }
    }

    public double ModelSpaceScale
    {
      get => m_style.DimensionScale;
      // Non-positive scales are ignored, but ScaledTextHeight is notified either way, so its
      // display re-reads the stored values.
      set { if (value > 0) Change(() => m_style.DimensionScale = value); RaisePropertyChanged(nameof(ScaledTextHeight)); }
    }
    /// <summary>
    /// For example, a text height of 2.5 at scale 10 shows "25"; up to four decimals are shown,
    /// with trailing zeros dropped.
    /// </summary>
    public string ScaledTextHeight => (m_style.TextHeight * m_style.DimensionScale).ToString("0.####");

    double m_length_scale = 1.0;
    /// <summary>The factor that "Scale all sizes" multiplies the style's lengths by.</summary>
    public double LengthScale
    {
      get => m_length_scale;
      set => SetProperty(value, ref m_length_scale);
    }

    /// <summary>Asks for a factor and multiplies every length of the style by it.</summary>
    public void ScaleCurrentStyle(Control parent)
    {
      // Reset so the dialog, which edits LengthScale through its data context, starts at 1.
      LengthScale = 1.0;
      using (var dialog = new CommandDialog { Title = Localization.LocalizeString("Scale all sizes", 101), Content = new ScaleLengthsDlg { DataContext = this } })
      {
        if (dialog.ShowModal(parent) != Rhino.Commands.Result.Success)
          return;
      }
      // Runs after the dialog is disposed, and only when it returned Success.
      ScaleLengths(LengthScale);
    }

    public void ScaleLengths(double factor)
    {
      // Zero, negative values and 1 change nothing, so no edit is recorded.
      if (factor <= 0 || factor == 1.0)
        return;
      // Passing null keeps the caller's member name from being sent as a property name.
      Change(() => m_style.ScaleLengthValues(factor), null);
    }

    // Font
    public string FontName
    {
      get => m_style.Font?.QuartetName;
      // The font is rebuilt from the new face with the current Bold and Italic; the Bold and
      // Italic setters in turn rebuild it from FontName.
      set { if (!string.IsNullOrEmpty(value)) Change(() => m_style.Font = Font.FromQuartetProperties(value, Bold, Italic)); }
    }
    public bool Bold
    {
      get => m_style.Font?.Bold ?? false;
      set => Change(() => m_style.Font = Font.FromQuartetProperties(FontName, value, Italic));
    }
    public bool Italic
    {
      get => m_style.Font?.Italic ?? false;
      set => Change(() => m_style.Font = Font.FromQuartetProperties(FontName, Bold, value));
    }
    public bool Underlined { get => m_style.TextUnderlined; set => Change(() => m_style.TextUnderlined = value); }

    // Text
    public double TextHeight
    {
      get => m_style.TextHeight;
      set { if (value > 0) Change(() => m_style.TextHeight = value); RaisePropertyChanged(nameof(ScaledTextHeight)); }
    }
    public double TextGap { get => m_style.TextGap; set => Change(() => m_style.TextGap = value); }

    // Dimension lines
    public double ExtensionLineExtension { get => m_style.ExtensionLineExtension; set => Change(() => m_style.ExtensionLineExtension = value); }
    public double ExtensionLineOffset { get => m_style.ExtensionLineOffset; set => Change(() => m_style.ExtensionLineOffset = value); }
    public double DimensionLineExtension { get => m_style.DimensionLineExtension; set => Change(() => m_style.DimensionLineExtension = value); }

    // Arrows
    public DimensionStyle.ArrowType ArrowType1 { get => m_style.ArrowType1; set => Change(() => m_style.ArrowType1 = value); }
    public DimensionStyle.ArrowType ArrowType2 { get => m_style.ArrowType2; set => Change(() => m_style.ArrowType2 = value); }
    public double ArrowLength { get => m_style.ArrowLength; set => Change(() => m_style.ArrowLength = value); }

    // Length units
    public DimensionStyle.LengthDisplay LengthDisplay { get => m_style.DimensionLengthDisplay; set => Change(() => m_style.DimensionLengthDisplay = value); }
    /// <summary>
    /// Clamped to 0..8, so 12 becomes 8 and -1 becomes 0.
    /// </summary>
    public int LengthResolution { get => m_style.LengthResolution; set => Change(() => m_style.LengthResolution = Math.Max(0, Math.Min(8, value))); }
    public double LengthFactor { get => m_style.LengthFactor; set { if (value > 0) Change(() => m_style.LengthFactor = value); } }
    /// <summary>
    /// A null prefix or suffix is stored as an empty string.
    /// </summary>
    public string Prefix { get => m_style.Prefix; set => Change(() => m_style.Prefix = value ?? ""); }
    public string Suffix { get => m_style.Suffix; set => Change(() => m_style.Suffix = value ?? ""); }

    // Angular units
    public DimensionStyle.AngleDisplayFormat AngleFormat { get => m_style.AngleFormat; set => Change(() => m_style.AngleFormat = value); }
    public int AngleResolution { get => m_style.AngleResolution; set => Change(() => m_style.AngleResolution = Math.Max(0, Math.Min(8, value))); }

    // Leaders
    public DimensionStyle.ArrowType LeaderArrowType { get => m_style.LeaderArrowType; set => Change(() => m_style.LeaderArrowType = value); }
    public double LeaderArrowLength { get => m_style.LeaderArrowLength; set => Change(() => m_style.LeaderArrowLength = value); }

    // Tolerance
    public DimensionStyle.ToleranceDisplayFormat ToleranceFormat { get => m_style.ToleranceFormat; set => Change(() => m_style.ToleranceFormat = value); }
    public double ToleranceUpperValue { get => m_style.ToleranceUpperValue; set => Change(() => m_style.ToleranceUpperValue = value); }
    public double ToleranceLowerValue { get => m_style.ToleranceLowerValue; set => Change(() => m_style.ToleranceLowerValue = value); }

    /// <summary>Copies every setting except the name and id from another style.</summary>
    public void MatchSettings(DimensionStyle source)
    {
      var name = m_style.Name;
      var id = m_style.Id;
      Change(() =>
      {
        // Copies each writable public property, Name and Id included, which is why both are saved
        // beforehand and put back afterwards.
        foreach (var p in typeof(DimensionStyle).GetProperties())
          if (p.CanWrite && p.GetSetMethod() != null)
            p.SetValue(m_style, p.GetValue(source));
        m_style.Name = name;
        m_style.Id = id;
      }, null);
    }

    /// <summary>Height of the preview as a fraction of its width.</summary>
    public static float PreviewHeightScale => 0.75f;
    public int PreviewWidth { get; private set; }
    public Image PreviewBitmap { get; private set; }

    /// <summary>Draws the style's sample text and arrow sizes in a bitmap of the given width.</summary>
    public void CreatePreviewBitmap(int width)
    {
      PreviewWidth = width;
      // For example, width 200 gives height 150 with the line at y 75; each side is at least 1
      // pixel.
      var height = Math.Max(1, (int)(width * PreviewHeightScale));
      var bitmap = new Bitmap(Math.Max(1, width), height, PixelFormat.Format32bppRgba);
      using (var g = new Graphics(bitmap))
      {
        g.Clear(Colors.White);
        var y = height / 2f;
        g.DrawLine(Colors.Black, 10, y, width - 10, y);
        // The arrowhead is four times the style's ArrowLength, capped at a quarter of the height:
        // an ArrowLength of 3 gives 12 pixels, and each triangle is then 8 pixels tall.
        var arrow = (float)Math.Min(height / 4.0, 4 * m_style.ArrowLength);
        g.FillPolygon(Colors.Black, new PointF(10, y), new PointF(10 + arrow, y - arrow / 3), new PointF(10 + arrow, y + arrow / 3));
        g.FillPolygon(Colors.Black, new PointF(width - 10, y), new PointF(width - 10 - arrow, y - arrow / 3), new PointF(width - 10 - arrow, y + arrow / 3));
      }
      // The old bitmap is disposed before the new one replaces it.
      PreviewBitmap?.Dispose();
      PreviewBitmap = bitmap;
    }

    public void RaisePreviewBitmapChangedEvent() => RaisePropertyChanged(nameof(PreviewBitmap));

    /// <summary>
    /// Lists and drop-downs that show the object itself display the style name.
    /// </summary>
    public override string ToString() => Name;
  }
}
