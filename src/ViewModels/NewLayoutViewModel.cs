/*
 * Supplies the state for a new-layout dialog: page name, printer, detail layout, page size,
 * orientation, width, height and units. StandardPage provides the size catalogs, either built in
 * or read from a printer's forms. The properties drive each other: picking a size writes Width and
 * Height, editing Width or Height re-selects the matching size, switching units rescales both, and
 * switching printers swaps the catalog and looks for the same physical size in it. Two flags,
 * m_is_updating and _bInSelectedPrinterIndex, stop these setters from re-entering one another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.UI;

// ReSharper disable once CheckNamespace

namespace Commands.ViewModels
{
    /// <summary>
    /// A named page size in its own units; a 0 by 0 size marks the custom entry. The constructor is
    /// private, so only the two factory methods create instances.
    /// </summary>
    class StandardPage
    {
        StandardPage(string name, double width, double height, UnitSystem us)
        {
            Name = name;
            Width = width;
            Height = height;
            UnitSystem = us;
        }
        public string Name { get; }
        public double Width { get; }
        public double Height { get; }
        public UnitSystem UnitSystem { get; }

        /// <summary>
        /// Index 0 is the custom entry, which GetActiveStandardPage and
        /// UpdatePageSizeFromWidthHeight rely on; index 8 is Letter. Every size is listed with
        /// width less than height.
        /// </summary>
        public static List<StandardPage> GetRhinoPDFPageSizes()
        {
            var rc = new List<StandardPage>
            {
                // custom must be first in the list
                new StandardPage(Localization.LocalizeString("Custom", 1613), 0, 0, UnitSystem.Millimeters),

                new StandardPage(Localization.LocalizeString("A0 (841mm x 1189mm)", 1597), 841, 1189, UnitSystem.Millimeters),
                new StandardPage(Localization.LocalizeString("A1 (594mm x 841mm)", 1598), 594, 841, UnitSystem.Millimeters),
                new StandardPage(Localization.LocalizeString("A2 (420mm x 594mm)", 1599), 420, 594, UnitSystem.Millimeters),
                new StandardPage(Localization.LocalizeString("A3 (297mm x 420mm)", 1600), 297, 420, UnitSystem.Millimeters),
                new StandardPage(Localization.LocalizeString("A4 (210mm x 297mm)", 1601), 210, 297, UnitSystem.Millimeters),
                new StandardPage(Localization.LocalizeString("A5 (148mm x 210mm)", 1602), 148, 210, UnitSystem.Millimeters),

                new StandardPage(Localization.LocalizeString("Legal (8.5\" x 14\")", 1603), 8.5, 14, UnitSystem.Inches),
                new StandardPage(Localization.LocalizeString("Letter (8.5\" x 11\")", 1604), 8.5, 11, UnitSystem.Inches),
                new StandardPage(Localization.LocalizeString("Tabloid (11\" x 17\")", 1605), 11, 17, UnitSystem.Inches),

                new StandardPage(Localization.LocalizeString("Arch A (9\" x 12\")", 1606), 9, 12, UnitSystem.Inches),
                new StandardPage(Localization.LocalizeString("Arch B (12\" x 18\")", 1607), 12, 18, UnitSystem.Inches),
                new StandardPage(Localization.LocalizeString("Arch C (18\" x 24\")", 1608), 18, 24, UnitSystem.Inches),
                new StandardPage(Localization.LocalizeString("Arch D (24\" x 36\")", 1609), 24, 36, UnitSystem.Inches),
                new StandardPage(Localization.LocalizeString("Arch E (36\" x 48\")", 1610), 36, 48, UnitSystem.Inches),
                new StandardPage(Localization.LocalizeString("Arch E1 (30\" x 42\")", 1611), 30, 42, UnitSystem.Inches)
            };

            return rc;
        }

        /// <summary>
        /// The custom entry again comes first; forms whose size cannot be read are skipped, and the
        /// sizes are stored as millimeters.
        /// </summary>
        public static List<StandardPage> GetFromPrinterNamed(string printerName)
        {
            var rc = new List<StandardPage>();

            var custom = new StandardPage(Localization.LocalizeString("Custom", 1613), 0, 0, UnitSystem.Millimeters);
            rc.Add(custom);

            var names = HostUtils.GetPrinterFormNames(printerName);
            foreach (var n in names)
            {
                double width; double height;
                if (HostUtils.GetPrinterFormSize(printerName, n, out width, out height))
                {
                    rc.Add(new StandardPage(n, width, height, UnitSystem.Millimeters));
                }
            }

            return rc;
        }
    }

    class NewLayoutViewModel : ViewModel
    {
        string _name;
        string _selectedPrinterName;
        int _selectedPrinterIndex;
        /// <summary>
        /// The default _selectedDetailIndex of 4 selects the fifth entry, the third angle
        /// projection.
        /// </summary>
        public List<string> DetailLayout { get; } = new List<string> { Localization.LocalizeString("0 - None", 2351), Localization.LocalizeString("1 - Top", 2413), Localization.LocalizeString("2 - Top, Front", 2414), Localization.LocalizeString("3 - Top, Front, Right", 2415), Localization.LocalizeString("4 - Third Angle Projection", 2416), Localization.LocalizeString("4 - First Angle Projection", 2417) };
        int _selectedDetailIndex = 4;
        bool _portrait = true;
        int _selectedUnitIndex;
        /// <summary>
        /// The order must match the switch in UnitSystem: 0 inches, 1 centimeters, 2 millimeters.
        /// </summary>
        public List<string> UnitSelectionList { get; } = new List<string> { Localization.LocalizeString("inches", 1709), Localization.LocalizeString("centimeters", 1710), Localization.LocalizeString("millimeters", 1711) };
        int _selectedSizeIndex;
        /// <summary>
        /// The values are in the units of UnitSystem (inches, since _selectedUnitIndex starts at
        /// 0); the constructor overwrites them when it selects a page.
        /// </summary>
        double _width = 800;
        double _height = 600;

        /// <summary>
        /// Set while SelectedSizeIndex, Width or Height is pushing values into the others, so that
        /// their setters store values without re-matching.
        /// </summary>
        bool m_is_updating;

        /// <summary>
        /// SelectedSizeIndex indexes into this array, and PageSizeNames mirrors its names in the
        /// same order.
        /// </summary>
        StandardPage[] _allPages = StandardPage.GetRhinoPDFPageSizes().ToArray();

        /// <summary>
        /// For example, a count of 2 gives the name "Page 3". Selecting index 8 runs the
        /// SelectedSizeIndex setter, which sets Width to 8.5 and Height to 11 in the default
        /// inches.
        /// </summary>
        public NewLayoutViewModel(int currentPageCount)
        {
            _name = Localization.LocalizeString("Page ", 1612) + (currentPageCount + 1);
            SelectedSizeIndex = 8;
            PageSizeNames = StandardPage.GetRhinoPDFPageSizes().Select(c => c.Name).ToArray();
        }


  
        public string Name
        {
            get => _name;
            set => SetProperty(value, ref _name, nameof(Name));
        }

        /// <summary>
        /// Set while SelectedPrinterIndex assigns SelectedPrinterName, so that the name setter's
        /// own index assignment is rejected instead of recursing.
        /// </summary>
        bool _bInSelectedPrinterIndex;

        /// <summary>
        /// The list is rebuilt from the host on every read. "None" is always first and "Rhino PDF"
        /// always last, and CreatePageSizesFromSelectedPrinter gives both ends the built-in sizes.
        /// </summary>
        public List<string> Printers
        {
            get
            {
                var printer_names = HostUtils.GetPrinterNames();
                var printers = new List<string>(printer_names.Length + 1);
                // The first printer name needs to be "None"
                printers.Add(Localization.LocalizeString("None", 2487));

                foreach (var printer_name in printer_names)
                    printers.Add(printer_name);

                printers.Add(Localization.LocalizeString("Rhino PDF", 2527));
                return printers;
            }
        }

        public string SelectedPrinterName
        {
            get
            {
                return _selectedPrinterName;
            }
            set
            {
                // A value equal to the current name does nothing, which also ends the loop when
                // the index setter assigns the name.
                var currentPrinter = _selectedPrinterName;
                if (value != currentPrinter)
                {
                    var printers = Printers;
                    var count = printers.Count;

                    var found = false;
                    for (var i = 0; !found && count > i; i++)
                    {
                        if (printers[i] == value)
                        {
                            found = true;
                            _selectedPrinterName = printers[i];
                            SelectedPrinterIndex = i;
                        }
                    }

                    // An unknown name leaves the current choice unchanged; it falls back to "None"
                    // at index 0 only if no printer was chosen yet.
                    if (!found && string.IsNullOrEmpty(_selectedPrinterName))
                    {
                        _selectedPrinterName = printers[0];
                        SelectedPrinterIndex = 0;
                    }
                }
            }
        }

        public int SelectedPrinterIndex
        {
            get 
            { 
                return _selectedPrinterIndex;
            }
            set
            {
                // The update is skipped during the nested assignment, when the index is unchanged,
                // or when it falls outside the freshly read printer list.
                if( !_bInSelectedPrinterIndex && _selectedPrinterIndex != value && 
                    0<=value && Printers.Count>value )
                {
                    RaisePropertyChanged(nameof(SelectedPrinterIndex));
                    SetProperty(value, ref _selectedPrinterIndex, nameof(SelectedPrinterIndex));

                    // The flag brackets both the name assignment and the catalog rebuild, because
                    // both read the newly stored index.
                    _bInSelectedPrinterIndex = true;
                    SelectedPrinterName = Printers[_selectedPrinterIndex];
                    CreatePageSizesFromSelectedPrinter();
                    _bInSelectedPrinterIndex = false;
                }
            }
        }

        public int SelectedDetailIndex
        {
            get
            {
                return _selectedDetailIndex;
            }
            set
            {
                // An out-of-range value is not stored; the unchanged value is announced again so a
                // bound control can re-read it.
                if (value < 0 || value >= DetailLayout.Count)
                {
                    RaisePropertyChanged(nameof(SelectedDetailIndex));
                    return;
                }

                SetProperty(value, ref _selectedDetailIndex, nameof(SelectedDetailIndex));
            }
        }

        private string[] m_page_size_names;
        public string[] PageSizeNames
        {
            get { return m_page_size_names; }
            set { SetProperty(value, ref m_page_size_names, nameof(PageSizeNames)); }
        }

        /// <summary>
        /// The old page is captured by index before _allPages is replaced, because the index is
        /// meaningless in the new list. The new index is written to the field directly, which
        /// leaves Width and Height as they are, and is then announced.
        /// </summary>
        void CreatePageSizesFromSelectedPrinter()
        {
            var oldStandard = _allPages[_selectedSizeIndex];
            if (SelectedPrinterIndex == 0 || SelectedPrinterIndex == Printers.Count - 1)
                _allPages = StandardPage.GetRhinoPDFPageSizes().ToArray();
            else
                _allPages = StandardPage.GetFromPrinterNamed(SelectedPrinterName).ToArray();

            PageSizeNames = _allPages.Select(c => c.Name).ToArray();

            _selectedSizeIndex = FindMatchingPageIndex(oldStandard, _allPages);
            RaisePropertyChanged(nameof(SelectedSizeIndex));
        }

        /// <summary>
        /// A printer that yields only the custom entry, recognized by its zero width, gets the
        /// built-in catalog instead.
        /// </summary>
        public List<StandardPage> GetStartUpPrintersPages(string printerName)     
        {
            var printerPages = StandardPage.GetFromPrinterNamed(printerName);
            if (printerPages != null)
            {
                if (printerPages.Count == 1 && printerPages.FirstOrDefault()?.Width == 0)
                {
                    printerPages = StandardPage.GetRhinoPDFPageSizes();
                }
            }
            else
            {
                printerPages = StandardPage.GetRhinoPDFPageSizes();
            }

            return printerPages;
        }
        
        /// <summary>
        /// Sizes are compared in millimeters within 0.1, in either orientation. For example, Letter
        /// at 8.5 by 11 inches becomes 215.9 by 279.4, and it matches a printer form of 279.4 by
        /// 215.9. Finding no match selects the custom entry at 0.
        /// </summary>
        int FindMatchingPageIndex(StandardPage previousPage, StandardPage[] newPages)
        {
            double prevWidth;
            double prevHeight;
            // The custom entry has no size of its own, so the dialog's current Width and Height
            // stand in for it.
            if( Math.Abs(previousPage.Width)<0.1 && Math.Abs(previousPage.Height)<0.1 )
            {
                //we are using a custom size, use this dialog's sizes
                prevWidth = Width*RhinoMath.UnitScale(UnitSystem, UnitSystem.Millimeters);
                prevHeight = Height*RhinoMath.UnitScale(UnitSystem, UnitSystem.Millimeters);
            }
            else
            {
                //we are using one of the standard sizes, use those values
                prevWidth = previousPage.Width*RhinoMath.UnitScale(previousPage.UnitSystem, UnitSystem.Millimeters);
                prevHeight = previousPage.Height*RhinoMath.UnitScale(previousPage.UnitSystem, UnitSystem.Millimeters);
            }

            for (int i=0; i<newPages.Length; i++)
            {
                var page = newPages[i];
                var newWidth = page.Width*RhinoMath.UnitScale(page.UnitSystem, UnitSystem.Millimeters);
                var newHeight = page.Height*RhinoMath.UnitScale(page.UnitSystem, UnitSystem.Millimeters);

                bool sameOrientation = (Math.Abs(prevWidth-newWidth) < 0.1) && (Math.Abs(prevHeight - newHeight) < 0.1);
                bool oppositeOrientation = (Math.Abs(prevWidth - newHeight) < 0.1) && (Math.Abs(prevHeight - newWidth) < 0.1);

                if( sameOrientation || oppositeOrientation )
                    return i;
            }

            //did not find a match, so default to first entry
            return 0;
        }

        /// <summary>
        /// Returns null for the custom entry at index 0, or when the index is past the end of
        /// _allPages.
        /// </summary>
        StandardPage GetActiveStandardPage()
        {
            if (SelectedSizeIndex <= 0)
                return null;

            return _allPages.ElementAtOrDefault(_selectedSizeIndex);
        }

        public int SelectedSizeIndex
        {
            get
            {
                return _selectedSizeIndex;
            }
            set
            {
                // The rest runs only when SetProperty reports that the index changed.
                if (!SetProperty(value, ref _selectedSizeIndex, nameof(SelectedSizeIndex)))
                    return;

                // there isn't enough control over the interaction mechanisms of the combo
                // and numeric controls to prevent an event storm.  changes to the active index
                // of the combo generates a PropertyChangingEvent which can lead to a feedback loop
                // that leaves the dialog in a weird, "unable to get focus" state.
                if (m_is_updating)
                    return;

                try
                {
                    m_is_updating = true;
                    var newStandard = GetActiveStandardPage();
                    if (newStandard != null)
                    {
                        // Converts from the page's units to the dialog's units, and swaps the
                        // page's sides when the orientation is landscape. For example, with inches
                        // selected, A4 at 210 by 297 mm becomes about 8.27 by 11.69 in portrait,
                        // or 11.69 by 8.27 in landscape.
                        var scale = RhinoMath.UnitScale(newStandard.UnitSystem, UnitSystem);
                        Width = _portrait ? newStandard.Width * scale : newStandard.Height * scale;
                        Height = _portrait ? newStandard.Height * scale : newStandard.Width * scale;
                    }
                }
                finally
                {
                    m_is_updating = false;
                }
            }
        }

        public bool Portrait
        {
            get
            {
                return _portrait;
            }
            set
            {
                if( !SetProperty(value, ref _portrait, nameof(Portrait)))
                    return;

                // For a standard page, the sides are recomputed from the page. Width is set first,
                // so while Height still holds its old value the match can briefly fall to index 0,
                // and the Height assignment then finds the page again.
                var oldStandard = GetActiveStandardPage();
                if (oldStandard == null)
                {
                    // custom
                    var tmp = _portrait && Height < Width || !_portrait && Height > Width;
                    if (tmp)
                    {
                        var t1 = Height;
                        var t2 = Width;
                        Width = t1;
                        Height = t2;
                    }
                }
                else
                {
                    var scale = RhinoMath.UnitScale(oldStandard.UnitSystem, UnitSystem);
                    if (_portrait && Width > Height || !_portrait && Height > Width)
                    {
                        Width = _portrait ? oldStandard.Width * scale : oldStandard.Height * scale;
                        Height = _portrait ? oldStandard.Height * scale : oldStandard.Width * scale;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the name of the selected unit; SelectedUnitIndex announces a change to it.
        /// </summary>
        public string SizeLabel => UnitSelectionList[SelectedUnitIndex];

        /// <summary>
        /// Converts the dialog size into each page's own units and undoes the landscape swap, then
        /// compares within 0.001. The first match wins. For example, in millimeters and landscape,
        /// a width of 297 and a height of 210 give w 210 and h 297, which is A4 at index 5.
        /// </summary>
        void UpdatePageSizeFromWidthHeight()
        {
            for( int i=0; i<_allPages.Length; i++ )
            {
                var p = _allPages[i];

                var scale = RhinoMath.UnitScale(UnitSystem, p.UnitSystem);
                var w = _portrait ? _width*scale : _height*scale;
                var h = _portrait ? _height*scale : _width*scale;
                if( Math.Abs(p.Width - w) < 0.001 && Math.Abs(p.Height - h) < 0.001 )
                {
                    // This runs inside m_is_updating, so the SelectedSizeIndex setter stores the
                    // index but does not write Width and Height back.
                    SelectedSizeIndex = i;
                    return;
                }
            }

            // we have no idea what size we've got so select 'custom'
            SelectedSizeIndex = 0;
        }

        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                if (!SetProperty(value, ref _width, nameof(Width)))
                    return;

                // there isn't enough control over the interaction mechanisms of the combo
                // and numeric controls to prevent an event storm.  changes to the active index
                // of the combo generates a PropertyChangingEvent which can lead to a feedback loop
                // that leaves the dialog in a weird, "unable to get focus" state.
                if (m_is_updating)
                    return;

                try
                {
                    m_is_updating = true;
                    // A user edit re-selects the catalog entry that matches the new width, or the
                    // custom entry if none does.
                    UpdatePageSizeFromWidthHeight();
                }
                finally
                {
                    m_is_updating = false;
                }
            }
        }

        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                if (!SetProperty(value, ref _height, nameof(Height)))
                    return;

                // there isn't enough control over the interaction mechanisms of the combo
                // and numeric controls to prevent an event storm.  changes to the active index
                // of the combo generates a PropertyChangingEvent which can lead to a feedback loop
                // that leaves the dialog in a weird, "unable to get focus" state.
                if (m_is_updating)
                    return;

                try
                {
                    m_is_updating = true;
                    // The same re-matching as for Width, run against the new height.
                    UpdatePageSizeFromWidthHeight();
                }
                finally
                {
                    m_is_updating = false;
                }
            }
        }

        public UnitSystem UnitSystem
        {
            get
            {
                // Any index outside 0 to 2 is treated as millimeters.
                switch (SelectedUnitIndex)
                {
                    case 0:
                        return UnitSystem.Inches;
                    case 1:
                        return UnitSystem.Centimeters;
                    case 2:
                        return UnitSystem.Millimeters;
                    default:
                        return UnitSystem.Millimeters;
                }
            }
        }

        /// <summary>
        /// Unit systems other than these three are ignored. The change goes through
        /// SelectedUnitIndex so that Width and Height are rescaled.
        /// </summary>
        public void SetUnitSystem(UnitSystem us)
        {
            if (us == UnitSystem.Inches) SelectedUnitIndex = 0;
            if (us == UnitSystem.Centimeters) SelectedUnitIndex = 1;
            if (us == UnitSystem.Millimeters) SelectedUnitIndex = 2;
        }

        public int SelectedUnitIndex
        {
            get
            {
                return _selectedUnitIndex;
            }
            set
            {
                // The old units are captured before the index changes, because UnitSystem is
                // derived from that index.
                var oldUnits = UnitSystem;
                if (SetProperty(value, ref _selectedUnitIndex, nameof(SelectedUnitIndex)))
                {
                    RaisePropertyChanged(nameof(SizeLabel));
                    // For example, switching from inches to millimeters gives a scale of 25.4, so
                    // 8.5 by 11 becomes 215.9 by 279.4. Both assignments go through the Width and
                    // Height setters, so the size index is re-matched and stays on Letter.
                    var scale = RhinoMath.UnitScale(oldUnits, UnitSystem);
                    Width = scale * _width;
                    Height = scale * _height;
                }
            }
        }
    }
}
