/*
 * Serves a fixed catalogue of application images as static read-only properties, grouped into
 * nested classes by the toolbar, menu or feature that shows them, with general-purpose icons on
 * the outer class itself. Each property returns the Image of a private static ImageHolder, and
 * each holder is created once from an embedded resource name plus, for most bitmaps, a colour
 * argument. Holders are created either by field initializers or by one static constructor per
 * class, so a class builds all its holders together during its type initialization rather than one
 * per property. ToolbarEditor and FileMenu read the outer class's shared blue colour, which forces
 * the outer static constructor to run before their own holders are built.
 */
using System.Drawing;

namespace AvalancheResources
{
    /// <summary>
    /// The outer class and each nested class are separate types for static initialization: touching
    /// Arrows or Rss does not run the outer static constructor, and touching AvalancheImages.New
    /// does not build any nested group. Only ToolbarEditor and FileMenu reach back into the outer
    /// class, through ourTransparentColor.
    /// </summary>
    public class AvalancheImages
    {
        /// <summary>
        /// Shared colour set to ARGB (0, 0, 255) by the outer static constructor and passed to the
        /// outer browser, plug-in and paging bitmaps and to every ToolbarEditor and FileMenu
        /// holder. Because the outer class has an explicit static constructor, the first read of
        /// this field from a nested class runs that constructor first, so no reader ever sees the
        /// default Color value. NewsToolbar declares its own field with the same name, which hides
        /// this one inside that class.
        /// </summary>
        private static Color ourTransparentColor;
        /// <summary>
        /// Holds the arrow images using field initializers and no static constructor, so C# leaves
        /// the class free to run all six initializers at any point before its first static field
        /// read, not necessarily at the first property call.
        /// </summary>
        public class Arrows
        {
            /// <summary>
            /// Like every property in this file, returns the Image of its paired holder with no
            /// extra work; the holder field is assigned during type initialization, so it is not
            /// null by the time a getter runs.
            /// </summary>
            public static Image Arrow1Up
            {
                get { return ourArrow1Up.Image; }
            }

            public static Image Arrow1Down
            {
                get { return ourArrow1Down.Image; }
            }

            public static Image Arrow1Left
            {
                get { return ourArrow1Left.Image; }
            }

            public static Image Arrow1Right
            {
                get { return ourArrow1Right.Image; }
            }

            public static Image HeaderUpArrow
            {
                get { return ourHeaderUpArrow.Image; }
            }

            public static Image HeaderDownArrow
            {
                get { return ourHeaderDownArrow.Image; }
            }

            /// <summary>
            /// The four ARW01 bitmaps use the name-only constructor, while the two header arrows
            /// below pass a colour and a flag.
            /// </summary>
            private static ImageHolder ourArrow1Up = new ImageHolder("Arrows.ARW01UP.bmp");
            private static ImageHolder ourArrow1Down = new ImageHolder("Arrows.ARW01DN.bmp");
            private static ImageHolder ourArrow1Left = new ImageHolder("Arrows.ARW01LT.bmp");
            private static ImageHolder ourArrow1Right = new ImageHolder("Arrows.ARW01RT.bmp");
            /// <summary>
            /// Color.Blue has the same ToArgb() value as the (0, 0, 255) used elsewhere in this
            /// file, but Color's == and Equals also compare the known-colour identity, so
            /// Color.Blue == Color.FromArgb(0, 0, 255) is false; the two are not interchangeable
            /// wherever Color equality is tested.
            /// </summary>
            private static ImageHolder ourHeaderUpArrow = new ImageHolder("BMPs.Header.UpArrow.bmp", Color.Blue, true);
            private static ImageHolder ourHeaderDownArrow = new ImageHolder("BMPs.Header.DownArrow.bmp", Color.Blue, true);
        }

        /// <summary>
        /// Chart annotation and drawing-tool icons, all PNGs loaded with the name-only constructor.
        /// Its explicit static constructor runs exactly once, on the first access to any static
        /// member; if any holder constructor throws there, the runtime raises
        /// TypeInitializationException and every later access to this class fails the same way.
        /// </summary>
        public class Annotations
        {
            /// <summary>
            /// Assigns all 29 holder fields in one pass, one statement per field; adding a property
            /// means adding its field and a line here, or its getter will dereference null.
            /// </summary>
            static Annotations()
            {
                ourSelectionTool = new ImageHolder("Annotations.ArrowIcon.png");
                // Resource names mix the "Annotations.", "NewAnnotations." and "PNGs." prefixes
                // and some contain spaces, as in "line with.png"; each string is passed exactly as
                // written, so renaming a resource requires changing the matching string here
                // character for character.
                ourLineTool = new ImageHolder("NewAnnotations.line with.png");
                ourRayTool = new ImageHolder("NewAnnotations.ray with.png");
                ourFibonacciRetracement = new ImageHolder("Annotations.FibonacciRetracementIcon.png");
                ourFibonacciExtension = new ImageHolder("NewAnnotations.FibonacciExtension.png");
                ourFibonacciArc = new ImageHolder("NewAnnotations.fib arc with.png");
                ourFibonacciFan = new ImageHolder("NewAnnotations.fib fan with.png");
                ourGannFan = new ImageHolder("NewAnnotations.gann fan with.png");
                ourUpGannFan = new ImageHolder("NewAnnotations.UpGann.png");
                ourDownGannFan = new ImageHolder("NewAnnotations.DownGann.png");
                ourGannArc = new ImageHolder("NewAnnotations.gann arc with.png");
                ourSpeedResistanceFan = new ImageHolder("NewAnnotations.speed res fan with.png");
                ourSpeedResistanceArc = new ImageHolder("NewAnnotations.speed res arc with.png");
                ourTextTool = new ImageHolder("Annotations.TextIcon.png");
                ourSquare = new ImageHolder("Annotations.RectangleIcon.png");
                ourCircle = new ImageHolder("Annotations.EllipseIcon.png");
                ourCycle = new ImageHolder("Annotations.Cycle.png");
                ourUp = new ImageHolder("NewAnnotations.up arrow wo.png");
                ourDown = new ImageHolder("NewAnnotations.down arrow wo.png");
                ourAndrewsPitchfork = new ImageHolder("NewAnnotations.pitchfork with.png");
                ourLevelLine = new ImageHolder("Annotations.LineIcon.png");
                ourVerticalLine = new ImageHolder("Annotations.VerticalLineIcon.png");
                ourSnapTool = new ImageHolder("Annotations.MagnetIcon.png");
                ourZoomInTool = new ImageHolder("Annotations.ZoomInIcon.png");
                ourZoomOutTool = new ImageHolder("Annotations.ZoomOutIcon.png");
                ourDataInspectionTool = new ImageHolder("PNGs.DataInspector.png");
                ourPageWideDataInspectionTool = new ImageHolder("PNGs.PageWideDataInspector.png");
                // The two inspector names ending in ".PNG" are upper-case in the extension, unlike
                // the others, and are passed as written.
                ourCursorOnlyDataInspectionTool = new ImageHolder("PNGs.CursorOnlyDataInspector.PNG");
                ourVerticalLineDataInspectionTool = new ImageHolder("PNGs.VerticalLineDataInspector.PNG");
            }

            public static Image AndrewsPitchfork
            {
                get { return ourAndrewsPitchfork.Image; }
            }

            public static Image Circle
            {
                get { return ourCircle.Image; }
            }

            /// <summary>
            /// Properties are listed in a different order from the fields and constructor lines;
            /// each pairs with its holder by name only, so order has no effect.
            /// </summary>
            public static Image CursorOnlyDataInspectionTool
            {
                get { return ourCursorOnlyDataInspectionTool.Image; }
            }

            public static Image Cycle
            {
                get { return ourCycle.Image; }
            }

            public static Image Down
            {
                get { return ourDown.Image; }
            }

            public static Image FibonacciArc
            {
                get { return ourFibonacciArc.Image; }
            }

            public static Image FibonacciFan
            {
                get { return ourFibonacciFan.Image; }
            }

            public static Image FibonacciRetracement
            {
                get { return ourFibonacciRetracement.Image; }
            }

            public static Image FibonacciExtension
            {
                get { return ourFibonacciExtension.Image; }
            }

            public static Image UpGannFan
            {
                get { return ourUpGannFan.Image; }
            }

            public static Image DownGannFan
            {
                get { return ourDownGannFan.Image; }
            }

            public static Image GannFan
            {
                get { return ourGannFan.Image; }
            }

            public static Image GannArc
            {
                get { return ourGannArc.Image; }
            }

            public static Image LineTool
            {
                get { return ourLineTool.Image; }
            }

            public static Image RayTool
            {
                get { return ourRayTool.Image; }
            }

            public static Image SelectionTool
            {
                get { return ourSelectionTool.Image; }
            }

            public static Image DataInspectionTool
            {
                get { return ourDataInspectionTool.Image; }
            }

            public static Image PageWideDataInspectionTool
            {
                get { return ourPageWideDataInspectionTool.Image; }
            }

            public static Image SpeedResistanceFan
            {
                get { return ourSpeedResistanceFan.Image; }
            }

            public static Image SpeedResistanceArc
            {
                get { return ourSpeedResistanceArc.Image; }
            }

            public static Image Square
            {
                get { return ourSquare.Image; }
            }

            public static Image Up
            {
                get { return ourUp.Image; }
            }

            public static Image TextTool
            {
                get { return ourTextTool.Image; }
            }

            /// <summary>
            /// LevelLineTool reads ourLevelLine; the property and field names differ by the "Tool"
            /// suffix.
            /// </summary>
            public static Image LevelLineTool
            {
                get { return ourLevelLine.Image; }
            }

            public static Image VerticalLineDataInspectionTool
            {
                get { return ourVerticalLineDataInspectionTool.Image; }
            }

            public static Image VerticalLineTool
            {
                get { return ourVerticalLine.Image; }
            }

            public static Image SnapTool
            {
                get { return ourSnapTool.Image; }
            }

            public static Image ZoomInTool
            {
                get { return ourZoomInTool.Image; }
            }

            public static Image ZoomOutTool
            {
                get { return ourZoomOutTool.Image; }
            }

            /// <summary>
            /// No initializers here: these fields get their values only in the static constructor
            /// above.
            /// </summary>
            private static ImageHolder ourSelectionTool;
            private static ImageHolder ourLineTool;
            private static ImageHolder ourRayTool;
            private static ImageHolder ourFibonacciRetracement;
            private static ImageHolder ourFibonacciExtension;
            private static ImageHolder ourFibonacciArc;
            private static ImageHolder ourFibonacciFan;
            private static ImageHolder ourGannFan;
            private static ImageHolder ourUpGannFan;
            private static ImageHolder ourDownGannFan;
            private static ImageHolder ourGannArc;
            private static ImageHolder ourSpeedResistanceFan;
            private static ImageHolder ourSpeedResistanceArc;
            private static ImageHolder ourTextTool;
            private static ImageHolder ourSquare;
            private static ImageHolder ourCircle;
            private static ImageHolder ourCycle;
            private static ImageHolder ourUp;
            private static ImageHolder ourDown;
            private static ImageHolder ourAndrewsPitchfork;
            private static ImageHolder ourLevelLine;
            private static ImageHolder ourVerticalLine;
            private static ImageHolder ourSnapTool;
            private static ImageHolder ourZoomInTool;
            private static ImageHolder ourZoomOutTool;
            private static ImageHolder ourDataInspectionTool;
            private static ImageHolder ourPageWideDataInspectionTool;
            private static ImageHolder ourCursorOnlyDataInspectionTool;
            private static ImageHolder ourVerticalLineDataInspectionTool;
        }

        /// <summary>
        /// Chart toolbar bitmaps, each passed Color.White as its colour argument rather than the
        /// blue used by the outer class and the editor and menu groups.
        /// </summary>
        public class ChartToolsToolbar
        {
            /// <summary>
            /// Builds the seven holders in one pass on first access to any member of this class.
            /// </summary>
            static ChartToolsToolbar()
            {
                ourChartCondense = new ImageHolder("NewChart.chart_condense.bmp", Color.White);
                ourChartDataView = new ImageHolder("NewChart.chart_dataview.bmp", Color.White);
                ourChartExpand = new ImageHolder("NewChart.chart_expand.bmp", Color.White);
                ourChartTrackingBar = new ImageHolder("NewChart.tracking_bar.bmp", Color.White);
                ourChartTrackingCross = new ImageHolder("NewChart.tracking_crosshair.bmp", Color.White);
                ourChartTrackingNone = new ImageHolder("NewChart.tracking_none.bmp", Color.White);
                ourChartStudy = new ImageHolder("NewChart.study.bmp", Color.White);
            }

            public static Image ChartCondense
            {
                get { return ourChartCondense.Image; }
            }

            public static Image ChartDataView
            {
                get { return ourChartDataView.Image; }
            }

            public static Image ChartExpand
            {
                get { return ourChartExpand.Image; }
            }

            public static Image ChartTrackingBar
            {
                get { return ourChartTrackingBar.Image; }
            }

            public static Image ChartTrackingCross
            {
                get { return ourChartTrackingCross.Image; }
            }

            public static Image ChartTrackingNone
            {
                get { return ourChartTrackingNone.Image; }
            }

            public static Image ChartStudy
            {
                get { return ourChartStudy.Image; }
            }

            private static ImageHolder ourChartCondense;
            private static ImageHolder ourChartDataView;
            private static ImageHolder ourChartExpand;
            private static ImageHolder ourChartTrackingBar;
            private static ImageHolder ourChartTrackingCross;
            private static ImageHolder ourChartTrackingNone;
            private static ImageHolder ourChartStudy;
        }

        /// <summary>
        /// Quote-window toolbar bitmaps, all five passed Color.White, the same colour argument as
        /// ChartToolsToolbar.
        /// </summary>
        public class QuotesToolbar
        {
            /// <summary>
            /// Runs once on first access to QuotesToolbar and builds its five holders together.
            /// </summary>
            static QuotesToolbar()
            {
                ourInsertSymbol = new ImageHolder("BMPs.InsertSymbol.bmp", Color.White);
                ourInsertTitle = new ImageHolder("BMPs.InsertTitle.bmp", Color.White);
                ourBestFit = new ImageHolder("BMPs.BestFit.bmp", Color.White);
                ourFitColumnsToWindow = new ImageHolder("BMPs.FitColumns.bmp", Color.White);
                ourResizeFont = new ImageHolder("BMPs.ResizeFont.bmp", Color.White);
            }

            public static Image InsertSymbol
            {
                get { return ourInsertSymbol.Image; }
            }

            public static Image InsertTitle
            {
                get { return ourInsertTitle.Image; }
            }

            public static Image BestFit
            {
                get { return ourBestFit.Image; }
            }

            public static Image FitColumnsToWindow
            {
                get { return ourFitColumnsToWindow.Image; }
            }

            public static Image ResizeFont
            {
                get { return ourResizeFont.Image; }
            }

            private static ImageHolder ourInsertSymbol;
            private static ImageHolder ourInsertTitle;
            private static ImageHolder ourBestFit;
            private static ImageHolder ourFitColumnsToWindow;
            private static ImageHolder ourResizeFont;
        }

        /// <summary>
        /// News toolbar bitmaps. The class keeps its own private ourTransparentColor, so its
        /// constructor does not touch the outer class and does not trigger the outer static
        /// constructor.
        /// </summary>
        public class NewsToolbar
        {
            static NewsToolbar()
            {
                // Inside NewsToolbar the unqualified name binds to the nested field declared
                // below, not to AvalancheImages.ourTransparentColor. It must be assigned before
                // the holder lines; moving it after them would pass the default Color value to all
                // five.
                ourTransparentColor = Color.FromArgb(0, 0, 255);
                // The same resource name is also loaded by the outer ourGo with an equal colour;
                // the two are separate holder instances, so NewsToolbar.Go and AvalancheImages.Go
                // come from different holders.
                ourGo = new ImageHolder("News.news_go.bmp", ourTransparentColor);
                ourCustomSearch = new ImageHolder("News.news_search.bmp", ourTransparentColor);
                ourNumber = new ImageHolder("News.news_number.bmp", ourTransparentColor);
                ourService = new ImageHolder("News.news_service.bmp", ourTransparentColor);
                ourCategory = new ImageHolder("News.news_category.bmp", ourTransparentColor);
            }

            public static Image Go
            {
                get { return ourGo.Image; }
            }

            public static Image CustomSearch
            {
                get { return ourCustomSearch.Image; }
            }

            public static Image Number
            {
                get { return ourNumber.Image; }
            }

            public static Image Service
            {
                get { return ourService.Image; }
            }

            public static Image Category
            {
                get { return ourCategory.Image; }
            }

            /// <summary>
            /// Hides the outer field of the same name within this class; it holds the same ARGB
            /// value but is set independently.
            /// </summary>
            private static Color ourTransparentColor;
            private static ImageHolder ourGo;
            private static ImageHolder ourCustomSearch;
            private static ImageHolder ourNumber;
            private static ImageHolder ourService;
            private static ImageHolder ourCategory;
        }

        /// <summary>
        /// Time-and-sales toolbar images: two PNGs use the name-only constructor, and two bitmaps
        /// pass a light grey (204, 204, 204) as their colour.
        /// </summary>
        public class TimeAndSalesToolbar
        {
            static TimeAndSalesToolbar()
            {
                ourSymbolSearch = new ImageHolder("PNGs.SearchIcon.png");
                ourSetSymbol = new ImageHolder("PNGs.ChangeIcon.png");
                // The grey is built twice with Color.FromArgb; both values compare equal because
                // they share the same ARGB state.
                ourGoToLast = new ImageHolder("BMPs.TSLastTime.bmp", Color.FromArgb(204, 204, 204));
                ourGoToTime = new ImageHolder("BMPs.TSGoToTime.bmp", Color.FromArgb(204, 204, 204));
            }

            public static Image SymbolSearch
            {
                get { return ourSymbolSearch.Image; }
            }

            public static Image SetSymbol
            {
                get { return ourSetSymbol.Image; }
            }

            public static Image GoToLast
            {
                get { return ourGoToLast.Image; }
            }

            public static Image GoToTime
            {
                get { return ourGoToTime.Image; }
            }

            private static ImageHolder ourSymbolSearch;
            private static ImageHolder ourSetSymbol;
            private static ImageHolder ourGoToLast;
            private static ImageHolder ourGoToTime;
        }

        /// <summary>
        /// Historic-data toolbar images. It shares "PNGs.ChangeIcon.png" with TimeAndSalesToolbar
        /// through a separate holder, but uses "PNGs.search.png" rather than "PNGs.SearchIcon.png"
        /// for symbol search.
        /// </summary>
        public class HistoricDataToolbar
        {
            static HistoricDataToolbar()
            {
                ourSymbolSearch = new ImageHolder("PNGs.search.png");
                ourSetSymbol = new ImageHolder("PNGs.ChangeIcon.png");
                // Only GoToLast passes a colour here, Color.White, whereas the time-and-sales
                // GoToLast bitmap uses grey.
                ourGoToLast = new ImageHolder("BMPs.DataTableLast.bmp", Color.White);
            }

            public static Image SymbolSearch
            {
                get { return ourSymbolSearch.Image; }
            }

            public static Image SetSymbol
            {
                get { return ourSetSymbol.Image; }
            }

            public static Image GoToLast
            {
                get { return ourGoToLast.Image; }
            }

            private static ImageHolder ourSymbolSearch;
            private static ImageHolder ourSetSymbol;
            private static ImageHolder ourGoToLast;
        }

        /// <summary>
        /// Animation control icons, six PNGs with the name-only constructor.
        /// </summary>
        public class WeatherMapsToolbar
        {
            /// <summary>
            /// Builds all six animation holders on first access to this class.
            /// </summary>
            static WeatherMapsToolbar()
            {
                ourAnimationPlay = new ImageHolder("Animation.play.png");
                ourAnimationStop = new ImageHolder("Animation.stop.png");
                ourAnimationNext = new ImageHolder("Animation.next.png");
                ourAnimationPrev = new ImageHolder("Animation.previous.png");
                ourAnimationFirst = new ImageHolder("Animation.first.png");
                ourAnimationLast = new ImageHolder("Animation.last.png");
            }

            public static Image AnimationPlay
            {
                get { return ourAnimationPlay.Image; }
            }

            public static Image AnimationStop
            {
                get { return ourAnimationStop.Image; }
            }

            public static Image AnimationNext
            {
                get { return ourAnimationNext.Image; }
            }

            public static Image AnimationPrev
            {
                get { return ourAnimationPrev.Image; }
            }

            public static Image AnimationFirst
            {
                get { return ourAnimationFirst.Image; }
            }

            public static Image AnimationLast
            {
                get { return ourAnimationLast.Image; }
            }

            private static ImageHolder ourAnimationPlay;
            private static ImageHolder ourAnimationStop;
            private static ImageHolder ourAnimationNext;
            private static ImageHolder ourAnimationPrev;
            private static ImageHolder ourAnimationFirst;
            private static ImageHolder ourAnimationLast;
        }

        /// <summary>
        /// Toolbar-editor item icons, each passed the outer shared colour through the qualified
        /// name AvalancheImages.ourTransparentColor.
        /// </summary>
        public class ToolbarEditor
        {
            /// <summary>
            /// Worked order on first use of ToolbarEditor.Toolbar: this constructor starts, its
            /// first read of AvalancheImages.ourTransparentColor runs the outer static constructor,
            /// which sets (0, 0, 255) and builds the 24 outer holders, and then the ten holders
            /// here are built with that blue.
            /// </summary>
            static ToolbarEditor()
            {
                ourToolbar = new ImageHolder("BMPs.Toolbar.bmp", AvalancheImages.ourTransparentColor);
                ourTextComboBox = new ImageHolder("BMPs.TextComboBox.bmp", AvalancheImages.ourTransparentColor);
                ourTreeComboBox = new ImageHolder("BMPs.TreeComboBox.bmp", AvalancheImages.ourTransparentColor);
                ourTextBox = new ImageHolder("BMPs.TextBox.bmp", AvalancheImages.ourTransparentColor);
                ourUpDown = new ImageHolder("BMPs.UpDown.bmp", AvalancheImages.ourTransparentColor);
                ourColorPicker = new ImageHolder("BMPs.ColorPicker.bmp", AvalancheImages.ourTransparentColor);
                ourButton = new ImageHolder("BMPs.Button.bmp", AvalancheImages.ourTransparentColor);
                ourDropDownButton = new ImageHolder("BMPs.DropDownButton.bmp", AvalancheImages.ourTransparentColor);
                ourSeparator = new ImageHolder("BMPs.Separator.bmp", AvalancheImages.ourTransparentColor);
                ourUnknown = new ImageHolder("BMPs.UnknownItem.bmp", AvalancheImages.ourTransparentColor);
            }

            public static Image Toolbar
            {
                get { return ourToolbar.Image; }
            }

            public static Image TextComboBox
            {
                get { return ourTextComboBox.Image; }
            }

            public static Image TreeComboBox
            {
                get { return ourTreeComboBox.Image; }
            }

            public static Image TextBox
            {
                get { return ourTextBox.Image; }
            }

            public static Image UpDown
            {
                get { return ourUpDown.Image; }
            }

            public static Image ColorPicker
            {
                get { return ourColorPicker.Image; }
            }

            public static Image Button
            {
                get { return ourButton.Image; }
            }

            public static Image DropDownButton
            {
                get { return ourDropDownButton.Image; }
            }

            public static Image Separator
            {
                get { return ourSeparator.Image; }
            }

            public static Image Unknown
            {
                get { return ourUnknown.Image; }
            }

            private static ImageHolder ourToolbar;
            private static ImageHolder ourTextComboBox;
            private static ImageHolder ourTreeComboBox;
            private static ImageHolder ourTextBox;
            private static ImageHolder ourUpDown;
            private static ImageHolder ourColorPicker;
            private static ImageHolder ourButton;
            private static ImageHolder ourDropDownButton;
            private static ImageHolder ourSeparator;
            private static ImageHolder ourUnknown;
        }

        /// <summary>
        /// File-menu icons, seventeen bitmaps, all passed the outer shared colour, so first use
        /// triggers the outer static constructor exactly as ToolbarEditor does.
        /// </summary>
        public class FileMenu
        {
            static FileMenu()
            {
                ourNewTopLevelWindow = new ImageHolder("FileMenu.NewTopLevelWindow.bmp", AvalancheImages.ourTransparentColor);
                ourNewWorkspace = new ImageHolder("FileMenu.NewWorkspace.bmp", AvalancheImages.ourTransparentColor);
                ourOpenWorkspace = new ImageHolder("FileMenu.OpenWorkspace.bmp", AvalancheImages.ourTransparentColor);
                ourCloseWorkspace = new ImageHolder("FileMenu.CloseWorkspace.bmp", AvalancheImages.ourTransparentColor);
                ourSaveWorkspace = new ImageHolder("FileMenu.SaveWorkspace.bmp", AvalancheImages.ourTransparentColor);
                ourPageSetup = new ImageHolder("FileMenu.PageSetup.bmp", AvalancheImages.ourTransparentColor);
                ourPrint = new ImageHolder("FileMenu.Print.bmp", AvalancheImages.ourTransparentColor);
                ourPrintPreview = new ImageHolder("FileMenu.PrintPreview.bmp", AvalancheImages.ourTransparentColor);
                ourEMailWindow = new ImageHolder("FileMenu.EMailWindow.bmp", AvalancheImages.ourTransparentColor);
                ourImportPage = new ImageHolder("FileMenu.ImportPage.bmp", AvalancheImages.ourTransparentColor);
                ourImportWindow = new ImageHolder("FileMenu.ImportWindow.bmp", AvalancheImages.ourTransparentColor);
                ourExportPage = new ImageHolder("FileMenu.ExportPage.bmp", AvalancheImages.ourTransparentColor);
                ourExportWindow = new ImageHolder("FileMenu.ExportWindow.bmp", AvalancheImages.ourTransparentColor);
                ourExportImage = new ImageHolder("FileMenu.ExportImage.bmp", AvalancheImages.ourTransparentColor);
                // ExportGUI is the one entry here drawn from the "NewPlugInIcons." resources
                // rather than the "FileMenu." set.
                ourExportGUI = new ImageHolder("NewPlugInIcons.data_export.bmp", AvalancheImages.ourTransparentColor);
                ourUndo = new ImageHolder("FileMenu.Undo.bmp", AvalancheImages.ourTransparentColor);
                ourRedo = new ImageHolder("FileMenu.Redo.bmp", AvalancheImages.ourTransparentColor);
            }

            public static Image NewTopLevelWindow
            {
                get { return ourNewTopLevelWindow.Image; }
            }

            public static Image NewWorkspace
            {
                get { return ourNewWorkspace.Image; }
            }

            public static Image OpenWorkspace
            {
                get { return ourOpenWorkspace.Image; }
            }

            public static Image CloseWorkspace
            {
                get { return ourCloseWorkspace.Image; }
            }

            public static Image SaveWorkspace
            {
                get { return ourSaveWorkspace.Image; }
            }

            public static Image PageSetup
            {
                get { return ourPageSetup.Image; }
            }

            /// <summary>
            /// Unrelated to AvalancheImages.Print, which loads "NewPlugInIcons.print_generic.bmp";
            /// using either one does not build the other's holder.
            /// </summary>
            public static Image Print
            {
                get { return ourPrint.Image; }
            }

            public static Image PrintPreview
            {
                get { return ourPrintPreview.Image; }
            }

            public static Image EMailWindow
            {
                get { return ourEMailWindow.Image; }
            }

            public static Image ImportPage
            {
                get { return ourImportPage.Image; }
            }

            public static Image ImportWindow
            {
                get { return ourImportWindow.Image; }
            }

            public static Image ExportPage
            {
                get { return ourExportPage.Image; }
            }

            public static Image ExportWindow
            {
                get { return ourExportWindow.Image; }
            }

            public static Image ExportImage
            {
                get { return ourExportImage.Image; }
            }

            public static Image ExportGUI
            {
                get { return ourExportGUI.Image; }
            }

            public static Image Undo
            {
                get { return ourUndo.Image; }
            }

            public static Image Redo
            {
                get { return ourRedo.Image; }
            }

            private static ImageHolder ourNewTopLevelWindow;
            private static ImageHolder ourNewWorkspace;
            private static ImageHolder ourOpenWorkspace;
            private static ImageHolder ourCloseWorkspace;
            private static ImageHolder ourSaveWorkspace;
            private static ImageHolder ourPageSetup;
            private static ImageHolder ourPrint;
            private static ImageHolder ourPrintPreview;
            private static ImageHolder ourEMailWindow;
            private static ImageHolder ourImportPage;
            private static ImageHolder ourImportWindow;
            private static ImageHolder ourExportPage;
            private static ImageHolder ourExportWindow;
            private static ImageHolder ourExportImage;
            private static ImageHolder ourExportGUI;
            private static ImageHolder ourUndo;
            private static ImageHolder ourRedo;
        }

        /// <summary>
        /// Account data-feed icons built by field initializers with no static constructor, so, as
        /// with Arrows, the runtime chooses when, before first field access, the four holders are
        /// created.
        /// </summary>
        public class AccountInfo
        {
            public static Image RealTime
            {
                get { return ourRealTime.Image; }
            }

            public static Image RealTimeSmall
            {
                get { return ourRealTimeSmall.Image; }
            }

            public static Image Delayed
            {
                get { return ourDelayed.Image; }
            }

            public static Image DelayedSmall
            {
                get { return ourDelayedSmall.Image; }
            }

            private static ImageHolder ourRealTime = new ImageHolder("PNGs.Realtime.png");
            private static ImageHolder ourRealTimeSmall = new ImageHolder("PNGs.Realtime16.png");
            private static ImageHolder ourDelayed = new ImageHolder("PNGs.Delayed.png");
            private static ImageHolder ourDelayedSmall = new ImageHolder("PNGs.Delayed16.png");
        }

        /// <summary>
        /// RSS reader icons, 19 holders built by field initializers with the name-only constructor
        /// and no static constructor.
        /// </summary>
        public class Rss
        {
            public static Image CategoryAdd
            {
                get { return ourCategoryAdd.Image; }
            }

            public static Image CategoryEdit
            {
                get { return ourCategoryEdit.Image; }
            }

            public static Image CategoryDelete
            {
                get { return ourCategoryDelete.Image; }
            }

            public static Image FeedAdd
            {
                get { return ourFeedAdd.Image; }
            }

            public static Image FeedEdit
            {
                get { return ourFeedEdit.Image; }
            }

            public static Image FeedDelete
            {
                get { return ourFeedDelete.Image; }
            }

            /// <summary>
            /// RefreshAll reads ourRefreshAll, whose resource is "RSSicons.ReloadAll.png"; several
            /// properties here differ in wording from their resource names, such as StoryFlagged
            /// using "flag.png", so lookups go by the field's string, not the property name.
            /// </summary>
            public static Image RefreshAll
            {
                get { return ourRefreshAll.Image; }
            }

            public static Image CategoryRefresh
            {
                get { return ourCategoryRefresh.Image; }
            }

            public static Image FeedRefresh
            {
                get { return ourFeedRefresh.Image; }
            }

            public static Image FolderOpened
            {
                get { return ourFolderOpened.Image; }
            }

            public static Image DefaultFeedIcon
            {
                get { return ourDefaultFeedIcon.Image; }
            }

            public static Image FolderClosed
            {
                get { return ourFolderClosed.Image; }
            }

            public static Image StoryOpened
            {
                get { return ourStoryOpened.Image; }
            }

            public static Image StoryClosed
            {
                get { return ourStoryClosed.Image; }
            }

            public static Image StoryFlagged
            {
                get { return ourStoryFlagged.Image; }
            }

            public static Image StoryNotFlagged
            {
                get { return ourStoryNotFlagged.Image; }
            }

            public static Image PreviewLink
            {
                get { return ourPreviewLink.Image; }
            }

            public static Image PreviewText
            {
                get { return ourPreviewText.Image; }
            }

            public static Image PreviewAuto
            {
                get { return ourPreviewAuto.Image; }
            }

            /// <summary>
            /// Initializers run in declaration order during type initialization; none depends on
            /// another, so reordering them changes nothing.
            /// </summary>
            private static ImageHolder ourCategoryAdd = new ImageHolder("RSSicons.CategoryAdd.png");
            private static ImageHolder ourCategoryEdit = new ImageHolder("RSSicons.CategoryEdit.png");
            private static ImageHolder ourCategoryDelete = new ImageHolder("RSSicons.CategoryDelete.png");
            private static ImageHolder ourFeedAdd = new ImageHolder("RSSicons.FeedAdd.png");
            private static ImageHolder ourFeedEdit = new ImageHolder("RSSicons.FeedEdit.png");
            private static ImageHolder ourFeedDelete = new ImageHolder("RSSicons.FeedDelete.png");
            private static ImageHolder ourRefreshAll = new ImageHolder("RSSicons.ReloadAll.png");
            private static ImageHolder ourCategoryRefresh = new ImageHolder("RSSicons.ReloadCategory.png");
            private static ImageHolder ourFeedRefresh = new ImageHolder("RSSicons.ReloadFeed.png");
            private static ImageHolder ourFolderOpened = new ImageHolder("RSSicons.FolderOpened.png");
            private static ImageHolder ourDefaultFeedIcon = new ImageHolder("RSSicons.defaultFeedIcon.png");
            private static ImageHolder ourFolderClosed = new ImageHolder("RSSicons.FolderClosed.png");
            private static ImageHolder ourStoryOpened = new ImageHolder("RSSicons.StoryOpened.png");
            private static ImageHolder ourStoryClosed = new ImageHolder("RSSicons.StoryClosed.png");
            private static ImageHolder ourStoryFlagged = new ImageHolder("RSSicons.flag.png");
            private static ImageHolder ourStoryNotFlagged = new ImageHolder("RSSicons.defaultEmpty.png");
            private static ImageHolder ourPreviewLink = new ImageHolder("RSSicons.previewLink.png");
            private static ImageHolder ourPreviewText = new ImageHolder("RSSicons.previewText.png");
            private static ImageHolder ourPreviewAuto = new ImageHolder("RSSicons.previewAuto.png");
        }

        /// <summary>
        /// Runs once, on the first access to any outer static member, including the reads of
        /// ourTransparentColor made by ToolbarEditor and FileMenu. It builds the 24 outer holders.
        /// As with the nested constructors, a throw here leaves AvalancheImages unusable and also
        /// makes ToolbarEditor and FileMenu fail during their own initialization.
        /// </summary>
        static AvalancheImages()
        {
            // Must come first: the holders below and the nested ToolbarEditor and FileMenu
            // constructors read this value, and any holder created before this line would receive
            // the default Color instead.
            ourTransparentColor = Color.FromArgb(0, 0, 255);
            ourNew = new ImageHolder("PNGs.NewIcon.png");
            // The "NewChart." bitmaps use the name-only constructor, unlike the plug-in, browser
            // and paging bitmaps below, which pass the shared colour.
            ourAdd = new ImageHolder("NewChart.chart_add.bmp");
            ourChange = new ImageHolder("NewChart.chart_change.bmp");
            // AddCurves and AddSpreads load the same resource into two separate holders, so
            // changing one string leaves the other property's image unchanged.
            ourAddCurves = new ImageHolder("NewChart.chart_add_multiple.bmp");
            ourAddSpreads = new ImageHolder("NewChart.chart_add_multiple.bmp");
            ourModify = new ImageHolder("NewChart.chart_change_multiple.bmp");
            ourDelete = new ImageHolder("NewChart.chart_delete.bmp");
            // Here the unqualified name binds to the outer field just assigned, not to
            // NewsToolbar's field.
            ourSearch = new ImageHolder("NewPlugInIcons.search_generic.bmp", ourTransparentColor);
            ourPrint = new ImageHolder("NewPlugInIcons.print_generic.bmp", ourTransparentColor);
            ourGo = new ImageHolder("News.news_go.bmp", ourTransparentColor);
            ourNews = new ImageHolder("PNGs.news.png");
            ourBringToFront = new ImageHolder("PNGs.BringToFrontIcon.png");
            ourGoBack = new ImageHolder("NewBrowser.web_back.bmp", ourTransparentColor);
            ourGoForward = new ImageHolder("NewBrowser.web_forward.bmp", ourTransparentColor);
            ourRefresh = new ImageHolder("NewBrowser.web_refresh.bmp", ourTransparentColor);
            ourStop = new ImageHolder("NewBrowser.web_stop.bmp", ourTransparentColor);
            ourUrlIcon = new ImageHolder("PNGs.UrlIcon.png");
            ourFolderIcon = new ImageHolder("PNGs.FolderIcon.png");
            ourPrevPageIcon = new ImageHolder("BMPs.PrevPage.bmp", ourTransparentColor);
            ourNextPageIcon = new ImageHolder("BMPs.NextPage.bmp", ourTransparentColor);
            ourSettingsIcon = new ImageHolder("BMPs.Settings.bmp", ourTransparentColor);
            // The three GIFs pass Color.Empty, whose IsEmpty is true and which is not equal to any
            // colour made with FromArgb, together with true, the same flag value the header arrows
            // use.
            ourSLLink = new ImageHolder("GIFs.sllink.gif", Color.Empty, true);
            ourSLUnlink = new ImageHolder("GIFs.slunlink.gif", Color.Empty, true);
            ourLookup = new ImageHolder("GIFs.lookup.gif", Color.Empty, true);
        }

        /// <summary>
        /// Assigned only in the static constructor above; each field has exactly one assignment and
        /// one getter.
        /// </summary>
        private static ImageHolder ourNew;
        private static ImageHolder ourAdd;
        private static ImageHolder ourChange;
        private static ImageHolder ourAddCurves;
        private static ImageHolder ourAddSpreads;
        private static ImageHolder ourModify;
        private static ImageHolder ourDelete;
        private static ImageHolder ourSearch;
        private static ImageHolder ourPrint;
        private static ImageHolder ourGo;
        private static ImageHolder ourNews;
        private static ImageHolder ourBringToFront;
        private static ImageHolder ourGoBack;
        private static ImageHolder ourGoForward;
        private static ImageHolder ourRefresh;
        private static ImageHolder ourStop;
        private static ImageHolder ourUrlIcon;
        private static ImageHolder ourFolderIcon;
        private static ImageHolder ourPrevPageIcon;
        private static ImageHolder ourNextPageIcon;
        private static ImageHolder ourSettingsIcon;
        private static ImageHolder ourSLLink;
        private static ImageHolder ourSLUnlink;
        private static ImageHolder ourLookup;

        /// <summary>
        /// Getters on the outer class read fields the static constructor fills, so the first call
        /// to any of them runs that constructor.
        /// </summary>
        public static Image New
        {
            get { return ourNew.Image; }
        }

        public static Image Add
        {
            get { return ourAdd.Image; }
        }

        public static Image AddCurves
        {
            get { return ourAddCurves.Image; }
        }

        public static Image AddSpreads
        {
            get { return ourAddSpreads.Image; }
        }

        public static Image Change
        {
            get { return ourChange.Image; }
        }

        public static Image Modify
        {
            get { return ourModify.Image; }
        }

        public static Image Delete
        {
            get { return ourDelete.Image; }
        }

        public static Image Search
        {
            get { return ourSearch.Image; }
        }

        public static Image Print
        {
            get { return ourPrint.Image; }
        }

        /// <summary>
        /// Shares "News.news_go.bmp" and an equal colour with NewsToolbar.Go but reads its own
        /// holder.
        /// </summary>
        public static Image Go
        {
            get { return ourGo.Image; }
        }

        public static Image News
        {
            get { return ourNews.Image; }
        }

        public static Image BringToFront
        {
            get { return ourBringToFront.Image; }
        }

        public static Image GoForward
        {
            get { return ourGoForward.Image; }
        }

        public static Image GoBack
        {
            get { return ourGoBack.Image; }
        }

        public static Image Refresh
        {
            get { return ourRefresh.Image; }
        }

        public static Image Stop
        {
            get { return ourStop.Image; }
        }

        /// <summary>
        /// Url reads ourUrlIcon; like Folder, PrevPage, NextPage and Settings, the property drops
        /// the "Icon" suffix its field carries.
        /// </summary>
        public static Image Url
        {
            get { return ourUrlIcon.Image; }
        }

        public static Image Folder
        {
            get { return ourFolderIcon.Image; }
        }

        public static Image PrevPage
        {
            get { return ourPrevPageIcon.Image; }
        }

        public static Image NextPage
        {
            get { return ourNextPageIcon.Image; }
        }

        public static Image Settings
        {
            get { return ourSettingsIcon.Image; }
        }

        /// <summary>
        /// SLLink, SLUnlink and Lookup are the GIF entries built with Color.Empty and true.
        /// </summary>
        public static Image SLLink
        {
            get { return ourSLLink.Image; }
        }

        public static Image SLUnlink
        {
            get { return ourSLUnlink.Image; }
        }

        public static Image Lookup
        {
            get { return ourLookup.Image; }
        }
    }
}
