/*
 * Implements a WPF window that shows one image from InputParameter with its annotations, pins and
 * a pad of cell-name buttons, and keeps its size, position and display toggles in application
 * settings. The constructor restores placement. The Loaded handler then captures design-time
 * values, restores user settings, loads the cell-name lists, takes the organ of the selected
 * entry, builds the pad and finally loads the image and annotation data, and later steps read
 * globals and fields that earlier ones set. The loaded annotations feed both the grid and the
 * pins. On closing, the window asks whether unsaved changes may be discarded and writes settings
 * back only if the close goes ahead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using CytoDetectViewer.ui.dialog;
using CytoDetectViewer.core.model;
using CytoDetectViewer.core.command;
using CytoDetectViewer.common;
using CytoDetectViewer.core.fileio;
using CytoDetectViewer.ui.control;
using System.ComponentModel;

namespace CytoDetectViewer.ui.viewer
{
    /// <summary>
    /// CytoImageViewer.xaml の相互作用ロジック
    /// </summary>
    public partial class CytoImageViewer : Window
    {
        /// <summary>
        /// Supplies the header (base folder and selected index) and the entry list. The constructor
        /// replaces it with an empty instance, but Loaded indexes Entries with
        /// Header.SelectedIndex, so it must hold that entry by the time the window loads.
        /// </summary>
        public CInputParameter InputParameter
        {
            get;
            set;
        }

        /// <summary>
        /// InitializeData sizes the slider from this history's entry count. When no annotation file
        /// can be loaded, InitializeAnnotation replaces it with a history of one entry.
        /// </summary>
        private AnnotationHistory annotationHistory =
            new AnnotationHistory();
        /// <summary>
        /// After a failed load this is the same list object stored in the single history entry, so
        /// any change to it also shows in that entry.
        /// </summary>
        private List<Annotation> annotationCollection = new List<Annotation>();
        /// <summary>
        /// Bound to the annotation grid as its ItemsSource and refilled from annotationCollection
        /// on each successful load.
        /// </summary>
        private ObservableCollection<Annotation> filteredCollection = new ObservableCollection<Annotation>();
        private List<Pin> pinCollection = new List<Pin>();

        private PinSelection pinSelection = new PinSelection();

        private BasicCommandStack commandStack = new BasicCommandStack();

        private PanEffector panEffector;
        private ZoomEffector zoomEffector;

        private readonly string ANNOTATION_DATA_FORMAT = "CytoAnnotation";
        private readonly string CYTO_PAD_SKIP_OVER_NAME = "skipOver";
        private readonly Vector DIALOG_DELTA_PIN = new Vector(80.0, -80.0);
        private readonly Vector DIALOG_DELTA_MENU = new Vector(4.0, 4.0);
        private readonly Vector DIALOG_DELTA_CONTROL = new Vector(0.0, -4.0);

        private MoveTracker moveTracker;

        /// <summary>
        /// Filled once in the Loaded handler before anything changes those values. InitializeData
        /// builds the window title from the "WindowTitle" entry, so Loaded has to run first.
        /// </summary>
        private Dictionary<string, object> valuesAtDesign = new Dictionary<string, object>();
        private PinFilter pinFilter;

        private bool showPinEnabled;
        private bool showCytoNameEnabled;
        private bool showCrossHairEnabled;
        private int valuesEditAgree = AgreeUseInfoDialog.NON_AGREE;

        private EditMode editMode;

        /// <summary>
        /// Set to the last entry, which is 0, when no annotation file could be loaded.
        /// </summary>
        private int annotationHistoryIndex;
        private bool updatingAnnotationGrid;

        private Line horizontalLocationCross;
        private Line verticalLocationCross;
        private System.Windows.Shapes.Path rect;

        // 細胞解像度での十字線
        private Line horizontalLocationCrossOnPiece;
        private Line verticalLocationCrossOnPiece;

        /// <summary>
        /// InitializeData resets leftClickedPosition to NaN on each load, while the other two go
        /// back to (0, 0).
        /// </summary>
        private Point mousePosition, leftClickedPosition, rightClickedPosition;

        private bool btnNext_WasClicked;
        private bool btnPrev_WasClicked;

        private const int TM_SIZE = 6;

        /// <summary>
        /// These strings match the case labels in TargetMarkerPoint's switch, character for
        /// character.
        /// </summary>
        private string miniDeviation00 = "mini_deviation00";
        private string miniDeviation01 = "mini_deviation01";
        private string miniDeviation02 = "mini_deviation02";
        private string miniDeviation03 = "mini_deviation03";
        private string miniDeviation04 = "mini_deviation04";
        private string miniDeviation05 = "mini_deviation05";
        private string miniDeviation06 = "mini_deviation06";
        private string miniDeviation07 = "mini_deviation07";
        private string offTarget = "off-target";
        private string offTarget00 = "off-target00";
        private string offTarget01 = "off-target01";
        private string offTarget02 = "off-target02";
        private string offTarget03 = "off-target03";
        private string offTarget04 = "off-target04";
        private string offTarget05 = "off-target05";
        private string offTarget06 = "off-target06";
        private string offTarget07 = "off-target07";
        private string offTarget08 = "off-target08";
        private string offTarget09 = "off-target09";
        private string offTarget10 = "off-target10";
        private string offTarget11 = "off-target11";

        public CytoImageViewer()
        {
            InitializeComponent();

            // For a Window, GetWindow returns the window itself, so the key handler ends up on
            // this window.
            Window.GetWindow(this).KeyDown += imageCanvas_KeyDown;


            // Only the zoom effector is created here. Fit is called after every data load, once
            // the canvas has taken the image size.
            this.zoomEffector = new ZoomEffector(this.imageViewer, this.imageCanvas);
            this.InputParameter = new CInputParameter();
            // Runs before the window is shown, so the saved bounds and the maximized state take
            // effect on first display.
            this.RestoreWindowPlacement();
        }

        /// <summary>
        /// Loads the per-organ cell-name lists into Globals. If any exception is thrown, an empty
        /// dictionary is stored instead, so loading goes on.
        /// </summary>
        private void InitializeGlobal()
        {
            try
            {
                CellNameSerializer serializer = new CellNameSerializer();
                serializer.LoadDirectory(Globals.AppCellNameFolder);
                Globals.OrganToCellNameList = serializer.organToCellNameList;
            }
            catch (Exception)
            {
                Globals.OrganToCellNameList = new Dictionary<string, CellNameDataList>();
            }
        }

        /// <summary>
        /// Rebuilds both pad stacks from scratch. The skip-over pad always comes first with the key
        /// ".", followed by one pad per cell name of the current organ, in list order.
        /// </summary>
        private void InitializeControl()
        {
            this.judgeCytoStack.Children.Clear();
            this.judgeCytoKeyStack.Children.Clear();
            this.AddJudgeCytoPad(this.CYTO_PAD_SKIP_OVER_NAME,
                Properties.Resources.CYTO_PAD_SKIP_OVER, ".");

            CellNameDataList nameDataList = Globals.GetOrganToCellNameList(Globals.OrganName);
            foreach (CellNameData nameData in nameDataList)
            {
                AddJudgeCytoPad(nameData, nameDataList);
            }

            // Reapplies the pane's current state, where a nonzero width counts as shown, after the
            // buttons have been rebuilt.
            this.ShowCytoPad(!(this.cytoPadPane.Width == 0));
        }

        private void AddJudgeCytoPad(CellNameData nameData, CellNameDataList nameDataList)
        {
            // Uses the English name as the tag, the name in Globals.CytoEncoding as the caption
            // and NumericText as the key button's caption.
            AddJudgeCytoPad(nameData.English,
                CellNameDataListHelper.CellNameInEncoding(nameDataList, Globals.CytoEncoding, nameData.English), nameData.NumericText);
        }

        private void AddJudgeCytoPad(string name, string displayName, string key)
        {
            // Only the visible caption has underscores turned into spaces; both Tags keep the raw
            // name. For example, "Cell_A" shows as "Cell A" but keeps the Tag "Cell_A".
            displayName = displayName.Replace('_', ' ');

            Button judgeCytoButton = new Button();
            judgeCytoButton.Content = displayName;
            judgeCytoButton.Tag = name;
            judgeCytoButton.Click += this.judgeCytoButton_Click;
            // Each call adds exactly one button to each stack for the same name, so the two stacks
            // stay index-aligned and either click handler can identify the name from Tag.
            this.judgeCytoStack.Children.Add(judgeCytoButton);

            Button judgeCytoKeyButton = new Button();
            judgeCytoKeyButton.Content = key;
            judgeCytoKeyButton.Tag = name;
            judgeCytoKeyButton.Click += this.judgeCytoKeyButton_Click;
            this.judgeCytoKeyStack.Children.Add(judgeCytoKeyButton);
        }

        /// <summary>
        /// Resets all per-image state, then loads the image and annotations. The order matters:
        /// annotation loading fills the history that the slider is sized from, and Fit needs the
        /// canvas size set by the image load.
        /// </summary>
        private void InitializeData()
        {
            this.imageCanvas.Children.Clear();

            this.annotationHistory.Entries.Clear();
            this.annotationCollection.Clear();
            this.filteredCollection.Clear();
            this.pinCollection.Clear();
            this.pinSelection.Clear();
            this.pinFilter = null;

            this.editMode = EditMode.None;
            this.updatingAnnotationGrid = false;

            this.ClearLocationCrossHair();

            this.commandStack.flush();

            this.mousePosition = new Point(0, 0);
            this.leftClickedPosition = new Point(Double.NaN, Double.NaN);
            this.rightClickedPosition = new Point(0, 0);


            this.InitializeBackgroundImage();
            this.InitializeAnnotation();

            this.imageSlider.Minimum = 0.0;
            // With N history entries the slider runs from 0 to N-1 and starts at the newest entry.
            // With the one-entry history of a failed load, both ends are 0.
            this.imageSlider.Maximum = this.annotationHistory.Entries.Count - 1;
            this.imageSlider.Value = this.imageSlider.Maximum;
            this.imageSlider.ToolTip = "";

            // Setting null first makes the grid rebind, even though the same collection instance
            // is then assigned again.
            this.annotationGrid.ItemsSource = null;
            this.annotationGrid.ItemsSource = filteredCollection;

            // The title is updated only when SelectedIndex points at an existing entry; otherwise
            // it keeps its current text.
            if (InputParameter.Header.SelectedIndex < InputParameter.Entries.Count)
            {
                this.Title = string.Format("{0} - {1}", (string)this.valuesAtDesign["WindowTitle"],
                    System.IO.Path.GetFileNameWithoutExtension(InputParameter.Entries[InputParameter.Header.SelectedIndex].ImagePath));
            }

            this.zoomEffector.Fit();

            this.UpdateCommandUI();
        }

        /// <summary>
        /// Puts the same bitmap into both the main and the piece canvas and sizes each canvas to
        /// the image's pixel dimensions.
        /// </summary>
        private void InitializeBackgroundImage()
        {
            try
            {
                string imagePath = System.IO.Path.Combine(
                    InputParameter.Header.BaseFolder, InputParameter.Entries[InputParameter.Header.SelectedIndex].ImagePath);

                BitmapImage image = new BitmapImage();

                image.BeginInit();
                // OnLoad reads the whole image during EndInit, so a failure surfaces inside this
                // try and the file is not held open afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(imagePath);
                image.EndInit();

                this.bgImage.Source = image;
                this.imageCanvas.Width = image.PixelWidth;
                this.imageCanvas.Height = image.PixelHeight;

                this.pieceBgImage.Source = image;
                this.pieceCanvas.Width = image.PixelWidth;
                this.pieceCanvas.Height = image.PixelHeight;
            }
            catch (Exception ex)
            {
                // Any failure lands here, including a SelectedIndex out of range or a missing or
                // unreadable file. It is logged and the packaged white-board image is shown
                // instead, so the canvases always get a size.
                Logger.Instance.Error(ex.Message, ex);

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri("pack://application:,,,/Resources/WhiteBoard.jpg");
                image.EndInit();

                this.bgImage.Source = image;
                this.imageCanvas.Width = image.PixelWidth;
                this.imageCanvas.Height = image.PixelHeight;

                this.pieceBgImage.Source = image;
                this.pieceCanvas.Width = image.PixelWidth;
                this.pieceCanvas.Height = image.PixelHeight;
            }
        }

        private void InitializeAnnotation()
        {
            // LoadAnnotationFile assigns annotationCollection through the out parameter, and its
            // result chooses between the two branches below.
            if (LoadAnnotationFile(out this.annotationCollection))
            {
                // Colors are set before the pins are created from these same annotations.
                UpdatePinColorInAnnotation();

                this.filteredCollection.Clear();
                foreach (Annotation annotation in this.annotationCollection)
                {
                    this.filteredCollection.Add(annotation);
                }

                this.CreatePinFrom(this.annotationCollection);

                // Each history entry from the second up to, but not including, the last is
                // compared with the one before it. The first entry has no predecessor to compare
                // against, and the last is the working copy of the newest file entry that
                // LoadAnnotationFile appends, so the newest file entry is the last one compared.
                for (int index = 1; index < this.annotationHistory.Entries.Count - 1; ++index)
                {
                    this.MarkAnnotationsDirty(
                        this.annotationHistory.Entries[index].Annotations,
                        this.annotationHistory.Entries[index - 1].Annotations);
                }
            }
            else
            {
                this.annotationCollection = new List<Annotation>();
                this.filteredCollection.Clear();

                // With nothing loaded, the history becomes a single entry whose Annotations is the
                // same list object as annotationCollection, and the current index becomes 0.
                this.annotationHistory = new AnnotationHistory();
                {
                    AnnotationHistory.Entry entry =
                        new AnnotationHistory.Entry();
                    entry.Annotations = this.annotationCollection;

                    this.annotationHistory.Entries.Add(entry);
                    this.annotationHistoryIndex = this.annotationHistory.Entries.Count - 1;
                }
            }
        }

        private void UpdatePinColorInAnnotation()
        {
            // The revised file is loaded before the colors are recomputed below.
            this.LoadAnnotationRevisedFile();

            //全ピンの色をリセットする
            CellNameDataList nameDataList = Globals.GetOrganToCellNameList(Globals.OrganName);
            foreach (Annotation annotation in this.annotationCollection)
            {
                // Recomputes each color from the annotation's judgement using the current organ's
                // name list, passing its present color as the third argument.
                annotation.PinColor = CellNameDataListHelper.CellColorInEnglish(nameDataList, annotation.Judgement, annotation.PinColor);
            }
        }

        /// <summary>
        /// Marks each new annotation that has no equivalent left among the old ones. Old entries
        /// are matched one for one and removed from a copy as they match, so duplicates count: with
        /// old [A, A] and new [A, A, A], only the third A is marked. The method only ever sets
        /// IsDirty to true, never clears it, and leaves the caller's old list unchanged.
        /// </summary>
        private void MarkAnnotationsDirty(List<Annotation> newAnnotations,
            List<Annotation> oldAnnotations)
        {
            List<Annotation> mutableOldAnnotations =
                new List<Annotation>(oldAnnotations);
            {
                foreach (Annotation newAnnotation in newAnnotations)
                {
                    int index = mutableOldAnnotations.FindIndex(x =>
                    {
                        return x.IsEquivalentTo(newAnnotation);
                    });
                    if (index >= 0)
                    {
                        mutableOldAnnotations.RemoveAt(index);
                    }
                    else
                    {
                        newAnnotation.IsDirty = true;
                    }
                }
            }
        }

        private string resolutionText;

        private void SaveWindowPlacement()
        {
            // When the window is maximized, RestoreBounds is saved instead of the current bounds,
            // so the next start gets the normal-size rectangle and then maximizes again.
            if (this.WindowState == WindowState.Maximized)
            {
                Properties.Settings.Default.CytoImageViewer_Top = this.RestoreBounds.Top;
                Properties.Settings.Default.CytoImageViewer_Left = this.RestoreBounds.Left;
                Properties.Settings.Default.CytoImageViewer_Height = this.RestoreBounds.Height;
                Properties.Settings.Default.CytoImageViewer_Width = this.RestoreBounds.Width;
                Properties.Settings.Default.CytoImageViewer_Maximized = true;
            }
            else
            {
                Properties.Settings.Default.CytoImageViewer_Top = this.Top;
                Properties.Settings.Default.CytoImageViewer_Left = this.Left;
                Properties.Settings.Default.CytoImageViewer_Height = this.Height;
                Properties.Settings.Default.CytoImageViewer_Width = this.Width;
                Properties.Settings.Default.CytoImageViewer_Maximized = false;
            }
        }

        private void RestoreWindowPlacement()
        {
            // A height of -1 means no placement was ever saved, and the window is centered
            // instead.
            if(Properties.Settings.Default.CytoImageViewer_Height != -1)
            {
                this.Top = Properties.Settings.Default.CytoImageViewer_Top;
                this.Left = Properties.Settings.Default.CytoImageViewer_Left;
                this.Height = Properties.Settings.Default.CytoImageViewer_Height;
                this.Width = Properties.Settings.Default.CytoImageViewer_Width;

                // WindowState is set after the bounds, so leaving the maximized state later
                // returns to the saved rectangle.
                if(Properties.Settings.Default.CytoImageViewer_Maximized)
                {
                    this.WindowState = WindowState.Maximized;
                }
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private void SaveUserSettings()
        {
            // The pad counts as shown whenever its width is nonzero. The encoding enum is stored
            // as its int value and cast back in RestoreUserSettings.
            Properties.Settings.Default.ShowCytoPad = !(this.cytoPadPane.Width == 0);
            Properties.Settings.Default.ShowPin = this.showPinEnabled;
            Properties.Settings.Default.ShowCytoName = this.showCytoNameEnabled;
            Properties.Settings.Default.CytoEncoding = (int)Globals.CytoEncoding;
            Properties.Settings.Default.ShowCrossHair = this.showCrossHairEnabled;
        }

        private void RestoreUserSettings()
        {
            this.ShowCytoPad(Properties.Settings.Default.ShowCytoPad);
            this.showPinEnabled = Properties.Settings.Default.ShowPin;
            this.showCytoNameEnabled = Properties.Settings.Default.ShowCytoName;
            Globals.CytoEncoding = (Annotation.CytoEncoding)Properties.Settings.Default.CytoEncoding;
            this.showCrossHairEnabled = Properties.Settings.Default.ShowCrossHair;
        }

        private void cytoImageViewer_Loaded(object sender, RoutedEventArgs e)
        {
            // The design-time title is captured here, before InitializeData overwrites it.
            this.valuesAtDesign.Add("WindowTitle", this.Title);
            this.valuesAtDesign.Add("PinFilterButtonCaption", this.pinFilterButton.Content);
            this.valuesAtDesign.Add("PinFilterButtonBackground", this.pinFilterButton.Background);
            this.valuesAtDesign.Add("HistoryCounterBackground", this.historyCounter.Background);

            // RestoreUserSettings sets Globals.CytoEncoding and InitializeGlobal loads the cell
            // names; both must happen before InitializeControl builds pads from them.
            this.RestoreUserSettings();
            this.InitializeGlobal();

            //サブウィンドウを表示直前 親の読み込んだフォルダ を取得する
            Globals.OrganName=InputParameter.Entries[InputParameter.Header.SelectedIndex].OrganName;


            this.InitializeControl();
            this.InitializeData();
        }

        private void cytoImageViewer_ContentRendered(object sender, EventArgs e)
        {

        }

        private void imageViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           
        }

        private void cytoImageViewer_Closing(object sender, CancelEventArgs e)
        {
            // If the discard is refused, the close is cancelled and nothing is written. Settings
            // and placement are saved only when the close goes ahead.
            if (!this.ConfirmDiscardChanges())
            {
                e.Cancel = true;
            }
            else
            {
                this.SaveUserSettings();

                this.SaveWindowPlacement();
            }
        }

        
        //偏芯マーカ位置を指定
        private Point TargetMarkerPoint(string type)
        {
            // Stays (0, 0) for an unlisted type or when anything in the try throws.
            Point outPoint = new Point(0, 0);

            try
            {
                Double Resolution_umToPix = 0;
                Double pixel = 0;

                Double radius = 0;

                if (InputParameter.Header.SelectedIndex < InputParameter.Entries.Count)
                {
                    // The file at BaseFolder plus directoryPath must hold one number in the
                    // current culture's format. A missing file or unparsable text throws into the
                    // catch, which logs it, and the method returns (0, 0).
                    pixel = Convert.ToDouble(File.ReadAllText(System.IO.Path.Combine(
                        InputParameter.Header.BaseFolder, InputParameter.Entries[InputParameter.Header.SelectedIndex].directoryPath)));
                }

                // Math.Round rounds halves to even by default. A file value of 0.183 gives 100
                // here, and 0.366 gives 50.
                Resolution_umToPix = Math.Round(100 * (0.183/ pixel));

                // At pi/4, sine and cosine are both about 0.7071, so diagonal points have equal X
                // and Y.
                double arg = (Math.PI / 4);

                // Puts the off-target diagonal points 30 degrees from the Y axis.
                double arg02 = (Math.PI / 6);

                // Mini-deviation offsets lie at radius Resolution_umToPix/8 and off-target offsets
                // at /4. For a positive file value every case gives non-negative X and Y, so types
                // that differ only in their number can share one offset: mini_deviation00 and
                // mini_deviation04 both give (0, R/8).
                switch (type)
                {
                    case "mini_deviation01":
                    case "mini_deviation03":
                    case "mini_deviation05":
                    case "mini_deviation07":
                        radius = Resolution_umToPix / 8; //10/ 8 = 1.25
                        // With Resolution_umToPix at 100, radius is 12.5 and X and Y are both about
                        // 8.84.
                        outPoint.X = Math.Sin(arg) * radius;
                        outPoint.Y = Math.Cos(arg) * radius;
                        break;
                    case "mini_deviation00":
                    case "mini_deviation04":
                        outPoint.X = 0;
                        // With Resolution_umToPix at 100 this gives (0, 12.5).
                        outPoint.Y = Resolution_umToPix / 8;
                        break;
                    case "mini_deviation02":
                    case "mini_deviation06":
                        outPoint.X = Resolution_umToPix/ 8;
                        outPoint.Y = 0;
                        break;
                    case "off-target00":
                    case "off-target06":
                        outPoint.X = 0;
                        // With Resolution_umToPix at 100 this gives (0, 25).
                        outPoint.Y = Resolution_umToPix / 4;
                        break;
                    case "off-target03":
                    case "off-target09":
                        outPoint.X = Resolution_umToPix / 4;
                        outPoint.Y = 0;
                        break;
                    case "off-target01":
                    case "off-target11":
                    case "off-target05":
                    case "off-target07":
                        radius = Resolution_umToPix / 4; //10 / 4 = 2.5
                        // sin(pi/6) is 0.5 and cos(pi/6) is about 0.866, so with
                        // Resolution_umToPix at 100 (radius is 25) this gives X 12.5 and Y about 21.65.
                        outPoint.X = Math.Sin(arg02) * radius;
                        outPoint.Y = Math.Cos(arg02) * radius;
                        break;
                    case "off-target10":
                    case "off-target02":
                    case "off-target04":
                    case "off-target08":
                        radius = Resolution_umToPix / 4; //10 / 4 = 2.5
                        // Sine and cosine are swapped relative to the case above, which gives X
                        // about 21.65 and Y 12.5 for the same radius.
                        outPoint.X = Math.Cos(arg02) * radius;
                        outPoint.Y = Math.Sin(arg02) * radius;
                        break;
                    // Unlisted types, including the plain "off-target" held in offTarget, fall
                    // through here and return (0, 0).
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(ex.Message, ex);
            }

            return outPoint;
        }
    }
}
