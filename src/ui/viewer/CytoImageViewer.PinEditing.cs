/*
 * Handles the viewer window's pin work: creating, editing, deleting, copying and pasting
 * annotation pins, choosing the next pin to visit, and drawing crosshairs and squares on the main
 * and cut-out canvases. Pin changes go through commandStack.execute with the shared pinCollection,
 * annotationCollection and filteredCollection, and are then followed by RefreshGridItems and
 * UpdateCommandUI. UpdateCommandUI is the central refresh: it sets button states from pinSelection
 * and history browsing, then rebuilds pin visibility, the filtered list, the grid selection, the
 * piece view and the crosshair in a fixed order. Edit dialogs are seeded from the pin's annotation
 * and positioned near it.
 */
using CytoDetectViewer.common;
using CytoDetectViewer.core.fileio;
using CytoDetectViewer.core.model;
using CytoDetectViewer.ui.control;
using CytoDetectViewer.ui.dialog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace CytoDetectViewer.ui.viewer
{
    /// <summary>
    /// CytoImageViewer.xaml の相互作用ロジック
    /// </summary>
    public partial class CytoImageViewer : Window
    {
        /// <summary>
        /// ボタンに対する画素位置の取得
        /// </summary>
        private Pin NextbuttonPin(string off_target, string mini_deviation00, string mini_deviation01, string mini_deviation02, string mini_deviation03, string mini_deviation04, string mini_deviation05, string mini_deviation06, string mini_deviation07, string off_target00, string off_target01, string off_target02, string off_target03, string off_target04, string off_target05, string off_target06, string off_target07, string off_target08, string off_target09, string off_target10, string off_target11)
        {
            // Returns the first pin in SortedPinCollection order, at or after the search start,
            // whose DisplayJudgement exactly equals one of the 21 given names. The search start
            // lies just past the first break in the run of selected positions.
            List<Pin> sorted = SortedPinCollection();
            if (sorted.Count > 0)
            {
                // Positions of the selected pins in the sorted list; a selected pin that is not in
                // the list is skipped.
                List<int> indices = new List<int>();
                foreach (Pin pin in pinSelection)
                {
                    int selectedIndex = sorted.FindIndex(x => x == pin);
                    if (selectedIndex != -1)
                    {
                        indices.Add(selectedIndex);
                    }
                }
                indices.Sort();
                int nextIndex = 0;
                // Walks the sorted positions to the end of the first consecutive run, e.g. indices
                // {2, 3, 5}: 2 + 1 >= 3 continues, 3 + 1 < 5 stops with nextIndex 4. Repeated
                // positions count as consecutive because of the >= test. With no selection the
                // loop does nothing and the search starts at 0.
                for (int i = 0; i < indices.Count; i++)
                {
                    if (i < indices.Count - 1)
                    {
                        if (indices[i] + 1 >= indices[i + 1])    //例えば　、1個前のOff-targetの選択基点：n,1個後：n+1
                        {
                            continue;
                        }
                        else
                        {
                            nextIndex = indices[i] + 1;//ここで次へと進むべき写真のn番目の値を決める             
                            break;
                        }
                    }
                    else
                    {
                        // The last selected position ends the run, so the search starts right
                        // after it; if that position is the last pin, nextIndex equals
                        // sorted.Count.
                        nextIndex = indices[i] + 1;
                        break;
                    }
                }

                // "index > nextIndex - 1" means index >= nextIndex. Names are compared
                // with string Equals, so the match is exact and case-sensitive.
                var match = (from value in sorted.Select((value, index) => new { value, index }) where value.index > nextIndex - 1 orderby value.index where value.value.Annotation.DisplayJudgement.Equals(off_target) || value.value.Annotation.DisplayJudgement.Equals(mini_deviation00) || value.value.Annotation.DisplayJudgement.Equals(mini_deviation01) || value.value.Annotation.DisplayJudgement.Equals(mini_deviation02) || value.value.Annotation.DisplayJudgement.Equals(mini_deviation03) || value.value.Annotation.DisplayJudgement.Equals(mini_deviation04) || value.value.Annotation.DisplayJudgement.Equals(mini_deviation05) || value.value.Annotation.DisplayJudgement.Equals(mini_deviation06) || value.value.Annotation.DisplayJudgement.Equals(mini_deviation07) || value.value.Annotation.DisplayJudgement.Equals(off_target00) || value.value.Annotation.DisplayJudgement.Equals(off_target01) || value.value.Annotation.DisplayJudgement.Equals(off_target02) || value.value.Annotation.DisplayJudgement.Equals(off_target03) || value.value.Annotation.DisplayJudgement.Equals(off_target04) || value.value.Annotation.DisplayJudgement.Equals(off_target05) || value.value.Annotation.DisplayJudgement.Equals(off_target06) || value.value.Annotation.DisplayJudgement.Equals(off_target07) || value.value.Annotation.DisplayJudgement.Equals(off_target08) || value.value.Annotation.DisplayJudgement.Equals(off_target09) || value.value.Annotation.DisplayJudgement.Equals(off_target10) || value.value.Annotation.DisplayJudgement.Equals(off_target11) select value).FirstOrDefault();
                // When nextIndex equals sorted.Count, null is returned whatever match holds;
                // otherwise the result is the first matching pin at or after nextIndex, or null
                // when none matches.
                if (nextIndex >= 0 && nextIndex < sorted.Count)
                {
                    if (match is null)
                    {
                        return null;
                    }
                    return sorted[match.index];
                }
            }
            return null;
        }

        /// <summary>
        /// ピンの編集
        /// </summary>
        private void EditPin(Pin pin)
        {
            // The dialog works on a new Annotation that copies only Judgement, Probability and
            // PinColor from the pin and takes the current editor as LastPerson, so the pin's own
            // annotation object is not the one the dialog edits.
            var dialog = new PinEditDialog()
            {
                Owner = this,
                Title = Properties.Resources.TITLE_EDIT_ANNOTATION_DIALOG,
                Annotation = new Annotation()
                {
                    Judgement = pin.Annotation.Judgement,
                    Probability = pin.Annotation.Probability,
                    PinColor = pin.Annotation.PinColor,
                    LastPerson = GetEditorName(),
                },
                IsProbabilityReadOnly = true,
                IsPersonReadOnly = true,
            };
            SetDialogPosition(dialog, pin, pin.Position);
            if (dialog.ShowDialog() == true)
            {
                // The next pin is looked up before the modify command runs, so it is chosen from
                // the state before this edit.
                Pin nextPin = NextPin();
                commandStack.execute(new ModifyPinCommand(pin, dialog.Annotation));

                // A name entered in the dialog that is not yet known is added to the name list and
                // gets a button on the judge pad for the current organ.
                if (dialog.IsNewCytoName) {
                    var newCyto = AddToCytoNameList(dialog.Annotation.DisplayJudgement);
                    AddJudgeCytoPad(newCyto, Globals.GetOrganToCellNameList(Globals.OrganName));
                }
                pin.Refresh();
                RefreshGridItems();
                UpdateCommandUI();
                // UpdateCommandUI runs again after the selection moves so button states, grid and
                // piece view follow the new selection.
                if (nextPin != null)
                {
                    SelectPin(nextPin);
                    UpdateCommandUI();
                }
            }
        }

        /// <summary>
        /// 複数ピンの編集
        /// </summary>
        private void EditPins(List<Pin> pins)
        {
            // An empty list opens no dialog.
            if (pins.Count > 0)
            {
                // Only the first pin seeds the dialog and its position; the accepted result is
                // applied to every pin in the list by a single ModifyPinsCommand.
                var dialog = new PinEditDialog()
                {
                    Owner = this,
                    Title = Properties.Resources.TITLE_EDIT_ANNOTATION_DIALOG,
                    Annotation = new Annotation()
                    {
                        Judgement = pins[0].Annotation.Judgement,
                        Probability = pins[0].Annotation.Probability,
                        PinColor = pins[0].Annotation.PinColor,
                        LastPerson = GetEditorName(),
                    },
                    IsProbabilityReadOnly = true,
                    IsPersonReadOnly = true,
                };
                SetDialogPosition(dialog, pins[0], pins[0].Position);
                if (dialog.ShowDialog() == true)
                {
                    Pin nextPin = NextPin();
                    commandStack.execute(new ModifyPinsCommand(pins, dialog.Annotation));
                    if (dialog.IsNewCytoName) {
                        var newCyto = AddToCytoNameList(dialog.Annotation.DisplayJudgement);
                        AddJudgeCytoPad(newCyto, Globals.GetOrganToCellNameList(Globals.OrganName));
                    }
                    RefreshPins(pins);
                    RefreshGridItems();
                    UpdateCommandUI();
                    if (nextPin != null)
                    {
                        SelectPin(nextPin);
                        UpdateCommandUI();
                    }
                }
            }
        }

        /// <summary>
        /// ピンの作成（ダブルクリック時）
        /// </summary>
        private Pin CreatePin(Point position)
        {
            var dialog = new PinEditDialog()
            {
                Owner = this,
                Title = Properties.Resources.TITLE_NEW_ANNOTATION_DIALOG
            };

            // Defaults come from the first entry of the current organ's cell name list: its name
            // in Globals.CytoEncoding and its color. With no list or an empty one the name stays
            // empty and the color green.
            string cytoName = "";
            Color cytoPinColor = Colors.Green;
            CellNameDataList cytoKeyList = Globals.GetOrganToCellNameList(Globals.OrganName);
            if ((cytoKeyList != null) && (cytoKeyList.Count > 0))
            {
                cytoName = CellNameDataListHelper.CellNameInEncoding(cytoKeyList, Globals.CytoEncoding, cytoKeyList[0].English);
            }
            if ((cytoKeyList != null) && (cytoKeyList.Count > 0))
            {
                cytoPinColor = CellNameDataListHelper.CellColorInEnglish(cytoKeyList, cytoKeyList[0].English, cytoPinColor);
            }
            // Number continues from the current count, e.g. 12 annotations give 13. Coordinates
            // are truncated to int, so a click at (10.7, 5.2) is stored as (10, 5) while the pin
            // keeps the exact point.
            Annotation annotation = new Annotation()
            {
                Number = annotationCollection.Count + 1,
                X = (int)position.X,
                Y = (int)position.Y,
                DisplayJudgement = cytoName,
                Probability = 100.0d,
                PinColor = cytoPinColor,
                LastPerson = GetEditorName(),
            };
            // The same annotation object handed to the dialog becomes the new pin's annotation
            // once the dialog is accepted.
            dialog.Annotation = annotation;
            SetDialogPosition(dialog, null, position);
            // Cancelling returns null and adds nothing.
            if (dialog.ShowDialog() == true)
            {
                // The new pin is added through AddPinCommand, which receives all three
                // collections, and then selected and sized.
                Pin newPin = NewPin();
                newPin.Annotation = annotation;
                newPin.Position = position;
                commandStack.execute(new AddPinCommand(newPin, pinCollection, annotationCollection, filteredCollection));
                if (dialog.IsNewCytoName) {
                    var newCyto = AddToCytoNameList(dialog.Annotation.DisplayJudgement);
                    AddJudgeCytoPad(newCyto, Globals.GetOrganToCellNameList(Globals.OrganName));
                }
                SelectPin(newPin);
                RefreshPinSize(newPin);
                RefreshGridItems();
                UpdateCommandUI();
                return newPin;
            }
            return null;
        }

        /// <summary>
        /// リストからのピン作成
        /// </summary>
        private void CreatePinFrom(List<Annotation> annotations)
        {
            // Each annotation keeps its own Number and coordinates. Pins are put on the container
            // and into pinCollection directly, not through commandStack; annotationCollection and
            // filteredCollection are not changed here.
            foreach (Annotation annotation in annotations)
            {
                Pin newPin = NewPin();
                newPin.Annotation = annotation;
                newPin.Position = new Point(annotation.X, annotation.Y);
                newPin.AddToContainer();
                pinCollection.Add(newPin);
            }
            UpdateCommandUI();
        }

        /// <summary>
        /// ピンの削除
        /// </summary>
        private void DeletePin(Pin pin)
        {
            // The pin leaves the selection before the remove command runs, so the selection does
            // not keep a reference to the removed pin.
            DeselectPin(pin);
            commandStack.execute(new RemovePinCommand(pin, pinCollection, annotationCollection, filteredCollection));
            RefreshGridItems();
            UpdateCommandUI();
        }

        /// <summary>
        /// 複数ピンの削除
        /// </summary>
        private void DeletePin(List<Pin> pins)
        {
            // As for a single pin, these pins leave the selection before RemovePinsCommand runs.
            DeselectPin(pins);
            commandStack.execute(new RemovePinsCommand(pins, pinCollection, annotationCollection, filteredCollection));
            RefreshGridItems();
            UpdateCommandUI();
        }

        /// <summary>
        /// ピンのコピー
        /// </summary>
        private void CopyPinToClipboard()
        {
            if (pinSelection.Count > 0)
            {
                try
                {
                    // The selected annotations are wrapped as one history entry, the shape
                    // PastePinFromClipboard reads back through Latest.
                    AnnotationSerializer serializer = new AnnotationSerializer();
                    List<Annotation> annotations = pinSelection.ConvertAll(pin => pin.Annotation);
                    AnnotationHistory.Entry entry = new AnnotationHistory.Entry();
                    entry.Annotations.AddRange(annotations);
                    serializer.AnnotationHistory.Entries.Add(entry);
                    // The text goes on the clipboard twice, under ANNOTATION_DATA_FORMAT for
                    // pasting into this viewer and as plain text for other programs. Nothing is
                    // placed if SaveToText returns false; an exception is logged and not rethrown.
                    if (serializer.SaveToText(out string text))
                    {
                        var dataObject = new DataObject();
                        dataObject.SetData(ANNOTATION_DATA_FORMAT, text);
                        dataObject.SetData(DataFormats.Text, text);
                        Clipboard.SetDataObject(dataObject);
                    }
                }
                catch (Exception exception)
                {
                    Logger.Instance.Error(exception.Message, exception);
                }
            }
        }

        /// <summary>
        /// ピンの貼り付け
        /// </summary>
        private List<Pin> PastePinFromClipboard(Point position)
        {
            // Only the custom format is accepted; plain text alone on the clipboard gives null.
            if (Clipboard.ContainsData(ANNOTATION_DATA_FORMAT))
            {
                List<Pin> copies = new List<Pin>();
                string text = (string)Clipboard.GetData(ANNOTATION_DATA_FORMAT);
                try
                {
                    AnnotationSerializer serializer = new AnnotationSerializer();
                    if (serializer.LoadFromText(text))
                    {
                        foreach (Annotation annotation in serializer.AnnotationHistory.Latest.Annotations)
                        {
                            Pin newPin = NewPin();
                            newPin.Annotation = annotation;
                            // Numbers continue past the copies already made, since the collection
                            // grows only when the command runs. Probability is reset to 100 and the
                            // editor set to the current user, as for a new pin.
                            newPin.Annotation.Number = annotationCollection.Count + copies.Count + 1;
                            newPin.Annotation.Probability = 100.0d;
                            newPin.Annotation.LastPerson = GetEditorName();
                            // A real paste position puts the first copy there and moves each later
                            // copy 10 right and 10 down, e.g. three copies at (100, 200) land at
                            // (100, 200), (110, 210) and (120, 220). A NaN position instead
                            // offsets each copy by 10 from its own stored X and Y.
                            if ((!double.IsNaN(position.X)) && (!double.IsNaN(position.Y)))
                            {
                                newPin.Position = position;
                                position.X += 10.0d;
                                position.Y += 10.0d;
                            }
                            else
                            {
                                newPin.Position = new Point(newPin.Annotation.X + 10, newPin.Annotation.Y + 10);
                            }
                            // The stored coordinates follow the new spot, truncated to int.
                            newPin.Annotation.X = (int)newPin.Position.X;
                            newPin.Annotation.Y = (int)newPin.Position.Y;
                            RefreshPinSize(newPin);
                            copies.Add(newPin);
                        }
                    }
                    // If LoadFromText returns false, copies stays empty and that empty list is
                    // still passed to the command, selected and returned.
                    commandStack.execute(new AddPinsCommand(copies, pinCollection, annotationCollection, filteredCollection));
                    SelectPin(copies);
                    UpdateCommandUI();
                    return copies;
                }
                catch (Exception exception)
                {
                    // After logging, control falls through to return null.
                    Logger.Instance.Error(exception.Message, exception);
                }
            }
            return null;
        }

        /// <summary>
        /// 選択したピンが、現在拡大中の画像ビューの表示内に存在するか
        /// </summary>
        private bool IsPinWithinView(Pin pin)
        {
            // A null pin counts as outside the view.
            if (pin != null)
            {
                // The viewport's top-left and bottom-right corners are mapped from imageViewer
                // into imageCanvas coordinates, giving the visible area in the same space as pin
                // positions.
                Rect view = new Rect(imageViewer.TranslatePoint(new Point(0.0, 0.0), imageCanvas),
                                     imageViewer.TranslatePoint(new Point(imageViewer.ViewportWidth, imageViewer.ViewportHeight), imageCanvas));
                return view.Contains(pin.Position);
            }
            return false;
        }

        /// <summary>
        /// 選択したピンが、現在拡大中の画像ビューの中央に存在するように移動する
        /// </summary>
        private void PanViewOnPin(Pin pin)
        {
            if (pin != null)
            {
                Point panTarget = pin.Position;
                // The scroll extent differs from the canvas size by the zoom, so the pin position
                // is scaled into extent units and half the viewport subtracted to center it. E.g.
                // canvas width 1000, extent 2000 (scale 2), pin X 300, viewport 800: offset 600 -
                // 400 = 200.
                double scaleX = imageViewer.ExtentWidth / imageCanvas.Width;
                double scaleY = imageViewer.ExtentHeight / imageCanvas.Height;
                imageViewer.ScrollToHorizontalOffset(panTarget.X * scaleX - imageViewer.ViewportWidth / 2.0);
                imageViewer.ScrollToVerticalOffset(panTarget.Y * scaleY - imageViewer.ViewportHeight / 2.0);
            }
        }

        /// <summary>
        /// 選択したピンの位置に照準線を引く
        /// </summary>
        private void DrawLocationCrossHair(Pin pin)
        {
            DrawLocationCrossHair(pin.Position);
        }

        /// <summary>
        /// 指定した位置に照準線を引く
        /// </summary>
        private void DrawLocationCrossHair(Point position)
        {
            // Old lines are removed first, so only one crosshair stays on the canvas; the new
            // lines span the whole canvas and their references are kept in the fields for the next
            // clear.
            ClearLocationCrossHair();
            horizontalLocationCross = DrawHorizontalLine(imageCanvas, 0.0d, imageCanvas.Width, position.Y, Brushes.Red, 2.0d);
            verticalLocationCross = DrawVerticalLine(imageCanvas, position.X, 0.0d, imageCanvas.Height, Brushes.Red, 2.0d);
        }

        /// <summary>
        /// 照準線を消去する
        /// </summary>
        private void ClearLocationCrossHair()
        {
            horizontalLocationCross = ClearLine(imageCanvas, horizontalLocationCross);
            verticalLocationCross = ClearLine(imageCanvas, verticalLocationCross);
        }

        /// <summary>
        /// 指定したピンの位置に照準線を引く（切り出し画像）
        /// </summary>
        private void DrawLocationCrossHairOnPiece(Pin pin)
        {
            DrawLocationCrossHairOnPiece(pin.Position);
        }

        /// <summary>
        /// 指定した位置に照準線を引く（切り出し画像）
        /// </summary>
        private void DrawLocationCrossHairOnPiece(Point position)
        {
            // On the piece canvas the cross is short: each arm reaches 10 to either side of the
            // point, 20 in all.
            ClearLocationCrossHairOnPiece();
            horizontalLocationCrossOnPiece = DrawHorizontalLine(pieceCanvas, position.X - 10.0d, position.X + 10.0d, position.Y, Brushes.Red, 2.0d);
            verticalLocationCrossOnPiece = DrawVerticalLine(pieceCanvas, position.X, position.Y - 10.0d, position.Y + 10.0d, Brushes.Red, 2.0d);
        }

        /// <summary>
        /// 照準線を消去する（切り出し画像）
        /// </summary>
        private void ClearLocationCrossHairOnPiece()
        {
            // Besides the two lines, this also removes the square held in rect.
            rect = ClearPath(pieceCanvas, rect);
            horizontalLocationCrossOnPiece = ClearLine(pieceCanvas, horizontalLocationCrossOnPiece);
            verticalLocationCrossOnPiece = ClearLine(pieceCanvas, verticalLocationCrossOnPiece);         
        }

        /// <summary>
        /// 四角形オフセットの描画
        /// </summary>
        private Path DrawOffSet(Canvas canvas, double x, double y, double thickness, Brush color)
        {
            // Draws a 6 by 6 square with its top-left corner at (x, y), outlined in black and
            // filled with the given brush.
            Path shape = new Path();
            // Only the outline uses thickness. Unlike DrawRectangle, the square is not centered on
            // (x, y). The returned Path is what a caller keeps to remove it later with ClearPath.
            shape.Stroke = Brushes.Black;
            shape.StrokeThickness = thickness;
            shape.Fill = color;
            Rect square;
            square = new Rect();
            square.X = x;
            square.Y = y;
            square.Width = TM_SIZE;
            square.Height = TM_SIZE;
            RectangleGeometry rec = new RectangleGeometry();
            rec.Rect = square;//範囲Rectangle
            GeometryGroup geometryGroup = new GeometryGroup();
            geometryGroup.Children.Add(rec);
            shape.Data = geometryGroup;
            canvas.Children.Add(shape);
            return shape;
        }

        /// <summary>
        /// 四角形の描画
        /// </summary>
        private Path DrawRectangle(Canvas canvas, double x, double y, double thickness)
{
    // The resolution is read from the selected entry's file on every call. When the selected index
    // is out of range, resolutionText keeps whatever the last read left in it.
    if (InputParameter.Header.SelectedIndex < InputParameter.Entries.Count)
    {
        // The text is read from the file at BaseFolder combined with the selected entry's
        // directoryPath.
        resolutionText = File.ReadAllText(System.IO.Path.Combine(InputParameter.Header.BaseFolder, InputParameter.Entries[InputParameter.Header.SelectedIndex].directoryPath));
    }

    double resolution = Convert.ToDouble(resolutionText);
    
    // E.g. resolution 0.366 gives 100 * 0.5 = 50, so side 50 and halfSide 25. Math.Round rounds
    // halves to even, so side 45 gives halfSide Round(22.5) = 22.
    double side = Math.Round(100 * (0.183 / resolution));    // ← Define one side of a square. obtain values eg,10mm,20mm 
    double halfSide = Math.Round(side / 2);          // ← Half the length of one side
    Path shape = new Path();
    shape.Stroke = Brushes.Black;//Linecolor
    shape.StrokeThickness = thickness;
    // No fill, so only the outline covers the image.
    shape.Fill = null;//inside
    Rect square;
    square = new Rect();
    // The square is centered on (x, y); with an odd side it sits one unit off, e.g. side 45 spans
    // x - 22 to x + 23.
    square.X = x - halfSide;
    square.Y = y - halfSide;
    square.Width = side;
    square.Height = side;
    RectangleGeometry rec = new RectangleGeometry();
    rec.Rect = square;
    GeometryGroup geometryGroup = new GeometryGroup();
    geometryGroup.Children.Add(rec);
    shape.Data = geometryGroup;
    canvas.Children.Add(shape);
    return shape;
}

        /// <summary>
        /// 直線の描画
        /// </summary>
        private Line DrawHorizontalLine(Canvas canvas, double x1, double x2, double y, Brush brush, double thickness)
        {
            Line line = new Line();
            line.Stroke = brush;
            line.StrokeThickness = thickness;
            // Not hit-testable, so the line does not take mouse input from the canvas beneath it.
            line.IsHitTestVisible = false;
            line.X1 = x1;
            line.Y1 = y;
            line.X2 = x2;
            line.Y2 = y;
            canvas.Children.Add(line);
            return line;
        }

        /// <summary>
        /// 直線の描画
        /// </summary>
        private Line DrawVerticalLine(Canvas canvas, double x, double y1, double y2, Brush brush, double thickness)
        {
            Line line = new Line();
            line.Stroke = brush;
            line.StrokeThickness = thickness;
            // Same as the horizontal line: it does not take mouse input.
            line.IsHitTestVisible = false;
            line.X1 = x;
            line.Y1 = y1;
            line.X2 = x;
            line.Y2 = y2;
            canvas.Children.Add(line);
            return line;
        }

        /// <summary>
        /// 四角形の消去
        /// </summary>
        private Path ClearPath(Canvas canvas, Path path)
        {
            // A null path is ignored. Returning null lets a caller clear and reset its field in
            // one assignment, as in rect = ClearPath(pieceCanvas, rect).
            if (path != null)
            {
                canvas.Children.Remove(path);
            }
            return null;
        }

        /// <summary>
        /// 線の消去
        /// </summary>
        private Line ClearLine(Canvas canvas, Line line)
        {
            // Same pattern as ClearPath: a null line is ignored and the caller stores the returned
            // null in its field.
            if (line != null)
            {
                canvas.Children.Remove(line);
            }
            return null;
        }

        /// <summary>
        /// ステータスバーの情報を更新する
        /// </summary>
        private void UpdateStatusBar()
        {
            // F0 rounds to whole numbers; a zoom of 1.5 shows as 150%.
            guidance.Text = string.Format("X: {0} Y: {1}  倍率: {2}%",
                mousePosition.X.ToString("F0"),
                mousePosition.Y.ToString("F0"),
                (zoomEffector.Zoom * 100.0).ToString("F0"));
        }

        /// <summary>
        /// UIのイネーブル/ディセーブルを更新する
        /// </summary>
        private void UpdateCommandUI()
        {
            // While an older history entry is browsed, editing, creating, deleting and judging are
            // all disabled.
            bool historyIsBrowsing = IsHistoryBrowsing();

            editButton.IsEnabled = (pinCollection.Count > 0) && (!historyIsBrowsing);
            newButton.IsEnabled = !historyIsBrowsing;
            deleteButton.IsEnabled = (pinCollection.Count > 0) && (!historyIsBrowsing);
            // A disabled mode button is also unchecked, so its mode does not stay active while the
            // button is off.
            if (!editButton.IsEnabled) editButton.IsChecked = false;
            if (!newButton.IsEnabled) newButton.IsChecked = false;
            if (!deleteButton.IsEnabled) deleteButton.IsChecked = false;
            // Previous image needs SelectedIndex above 0; next image needs it below the last
            // entry, e.g. with 5 entries next is enabled up to index 3.
            prevImageButton.IsEnabled = (InputParameter.Entries != null) &&
                (InputParameter.Entries.Count > 1) && (InputParameter.Header.SelectedIndex > 0);
            nextImageButton.IsEnabled = (InputParameter.Entries != null) &&
                (InputParameter.Entries.Count > 1) && (InputParameter.Header.SelectedIndex < InputParameter.Entries.Count - 1);
            // Judge buttons need at least one selected pin.
            foreach (Button judgeCyto in judgeCytoStack.Children)
            {
                judgeCyto.IsEnabled = (pinSelection.Count > 0) && (!historyIsBrowsing);
            }
            foreach (Button judgeCyto in judgeCytoKeyStack.Children)
            {
                judgeCyto.IsEnabled = (pinSelection.Count > 0) && (!historyIsBrowsing);
            }
            acceptButton.IsEnabled = commandStack.isSaveNeeded();

            // Order matters: filteredCollection is rebuilt before UpdateFilterButton reads its
            // count, and UpdateCytoNameLabel clears pieceCanvas before UpdateLocationCrossHair
            // runs last.
            UpdatePinVisibility();
            UpdateFilteredCollection();
            UpdateFilterButton();
            UpdateGridSelection();

            prevCytoButton.IsEnabled = PrevPin() != null;
            nextCytoButton.IsEnabled = NextPin() != null;
            UpdatePieceImage();
            UpdateCytoNameLabel();
            UpdateHistoryCounter();
            UpdateLocationCrossHair();
        }

        /// <summary>
        /// ピンの表示を更新する
        /// </summary>
        private void UpdatePinVisibility()
        {
            foreach (Pin pin in pinCollection)
            {
                // A pin is shown only when pins are switched on and it passes pinFilter; a null
                // filter passes every pin. Labels follow the same rule with showCytoNameEnabled.
                pin.Show(showPinEnabled && ((pinFilter != null) ? pinFilter.Filters(pin) : true));
                pin.ShowLabel(showCytoNameEnabled && ((pinFilter != null) ? pinFilter.Filters(pin) : true));
            }
        }

        /// <summary>
        /// 表示フィルタ後のアノテーションコレクションを更新する
        /// </summary>
        private void UpdateFilteredCollection()
        {
            // filteredCollection is kept in ascending Number order and changed only where needed:
            // passing annotations not yet in it are inserted, failing ones removed.
            foreach (Annotation annotation in annotationCollection)
            {
                if ((pinFilter == null) || pinFilter.Filters(annotation))
                {
                    if (!filteredCollection.Contains(annotation))
                    {
                        // Insertion goes before the first entry with a larger Number, e.g. numbers
                        // [1, 4, 7] with 5 become [1, 4, 5, 7]. If none is larger, the loop ends
                        // with index equal to Count and the annotation is appended.
                        int index = 0;
                        for (; index < filteredCollection.Count; index++)
                        {
                            if (filteredCollection[index].Number > annotation.Number)
                            {
                                filteredCollection.Insert(index, annotation);
                                break;
                            }
                        }
                        if (index >= filteredCollection.Count)
                        {
                            filteredCollection.Add(annotation);
                        }
                    }
                }
                else
                {
                    if (filteredCollection.Contains(annotation))
                    {
                        filteredCollection.Remove(annotation);
                    }
                }
            }
        }

        /// <summary>
        /// 表示フィルタの表示を更新する
        /// </summary>
        private void UpdateFilterButton()
        {
            // The caption shows visible over total, e.g. (8/20).
            pinFilterButton.Content = string.Format((string)valuesAtDesign["PinFilterButtonCaption"],
                string.Format("({0}/{1})", filteredCollection.Count, annotationCollection.Count));
            // When the filter hides some annotations the button turns orange and is not focusable.
            if (filteredCollection.Count == annotationCollection.Count)
            {
                pinFilterButton.Background = (Brush)valuesAtDesign["PinFilterButtonBackground"];
                pinFilterButton.Focusable = true;
            }
            else
            {
                pinFilterButton.Background = Brushes.Orange;
                pinFilterButton.Focusable = false;
            }
        }

        /// <summary>
        /// アノテーショングリッドの選択を更新する
        /// </summary>
        private void UpdateGridSelection()
        {
            // アノテーショングリッドの選択からピン選択候補を取得
            List<Pin> fromGrid = new List<Pin>();
            // Only grid rows that belong to a pin in pinCollection become candidates.
            foreach (Annotation annotation in annotationGrid.SelectedItems)
            {
                Pin foundPin = pinCollection.Find(x => x.Annotation == annotation);
                if (foundPin != null)
                {
                    fromGrid.Add(foundPin);
                }
            }

            // ピン選択とピン選択候補の差分を取得する
            var forSelection = fromGrid.Except<Pin>(pinSelection);
            var reverseSelection = pinSelection.Except<Pin>(fromGrid);
            // The grid is rewritten only when the two sets differ, so a matching selection is left
            // as it is.
            if ((forSelection.Count<Pin>() > 0) || (reverseSelection.Count<Pin>() > 0))
            {
                if (pinSelection.Count > 0)
                {
                    // 差分があったらアノテーショングリッドの選択を更新する
                    updatingAnnotationGrid = true;
                    // updatingAnnotationGrid is true while all but the last annotation are added
                    // and false again before the last one, so code that checks the flag during
                    // these changes sees it cleared only on the final addition.
                    annotationGrid.SelectedItems.Clear();
                    for (int i = 0; i < pinSelection.Count - 1; i++)
                    {
                        annotationGrid.SelectedItems.Add(pinSelection[i].Annotation);
                    }
                    updatingAnnotationGrid = false;
                    annotationGrid.SelectedItems.Add(pinSelection[pinSelection.Count - 1].Annotation);
                }
                else
                {
                    // With no pin selected the grid selection is simply cleared.
                    annotationGrid.SelectedItems.Clear();
                }
            }
            // Runs on every call, so the first selected pin's row is scrolled into view even when
            // the selection did not change.
            if (pinSelection.Count > 0)
            {
                annotationGrid.ScrollIntoView(pinSelection[0].Annotation);
            }
        }

        /// <summary>
        /// 切り出し画像の表示を更新する
        /// </summary>
        private void UpdatePieceImage()
        {
            // The focus is the first selected pin, or else the last left-clicked point; a NaN
            // focus leaves the piece view where it is.
            Point focus;
            if (pinSelection.Count > 0)
            {
                focus = pinSelection[0].Position;
            }
            else
            {
                focus = leftClickedPosition;
            }
            if (!double.IsNaN(focus.X) && !double.IsNaN(focus.Y))
            {
                Point translate = new Point(
                    pieceViewer.ViewportWidth / 2.0d - focus.X,
                    pieceViewer.ViewportHeight / 2.0d - focus.Y);
                // The translation centers the focus, clamped between viewport - canvas and 0 so
                // the view stays inside a canvas wider than the viewport. E.g. viewport 200,
                // canvas 1000: focus X 950 gives 100 - 950 = -850, clamped to -800; focus X 50
                // gives 50, clamped to 0.
                translate.X = Math.Max(Math.Min(0, translate.X), pieceViewer.ViewportWidth - pieceCanvas.Width);
                translate.Y = Math.Max(Math.Min(0, translate.Y), pieceViewer.ViewportHeight - pieceCanvas.Height);
                pieceTranslateTransform.X = translate.X;
                pieceTranslateTransform.Y = translate.Y;
            }
        }

        /// <summary>
        /// 切り出し画像のラベルを更新する
        /// </summary>
        private void UpdateCytoNameLabel()
        {
            string cytoName = "";

            if (pinSelection.Count > 0)
            {
                // The name is looked up from the first selected pin's Judgement in the current
                // encoding; with no selection the label shows empty brackets.
                cytoName = CellNameDataListHelper.CellNameInEncoding(Globals.GetOrganToCellNameList(Globals.OrganName), Globals.CytoEncoding, pinSelection[0].Annotation.Judgement);
            }
            cytoNameLabel.Text = string.Format("［{0}］", cytoName);

            if (pinSelection.Count > 0)
            {
                Point position = pinSelection[0].Position;
                // The label goes at the top-left of the visible piece area, using the same clamp
                // as UpdatePieceImage as a positive offset, e.g. focus X 950, viewport 200, canvas
                // 1000: 850 clamped to 800.
                double x = position.X - pieceViewer.ViewportWidth / 2.0d;
                double y = position.Y - pieceViewer.ViewportHeight / 2.0d;
                x = Math.Min(Math.Max(0.0d, x), pieceCanvas.Width - pieceViewer.ViewportWidth);
                y = Math.Min(Math.Max(0.0d, y), pieceCanvas.Height - pieceViewer.ViewportHeight);

                TextBlock label = new TextBlock();
                label.FontSize = 20;
                label.Text = string.Format("［{0}］", cytoName);
                label.RenderTransform = new TranslateTransform(x, y);
                DropShadowEffect cytoNameEffect = new DropShadowEffect();
                cytoNameEffect.ShadowDepth = 4.0d;
                cytoNameEffect.Direction = 330.0d;
                cytoNameEffect.Color = Colors.Snow;
                cytoNameEffect.Opacity = 0.75d;
                cytoNameEffect.BlurRadius = 4.0d;
                label.Effect = cytoNameEffect;
                // Clearing pieceCanvas removes everything on it, crosshair lines and square
                // included, before the single label is added.
                pieceCanvas.Children.Clear();
                pieceCanvas.Children.Add(label);
            }
            else
            {
                pieceCanvas.Children.Clear();
            }
        }

        /// <summary>
        /// 履歴カウンタの表示を更新する
        /// </summary>
        private void UpdateHistoryCounter()
        {
            // The index is shown 1-based, e.g. index 2 of 5 entries reads [ 3/5 ]. The background
            // is orange whenever the shown entry is not the latest one.
            historyCounter.Text = string.Format("[ {0}/{1} ]", annotationHistoryIndex + 1, annotationHistory.Entries.Count);
            historyCounter.Background = annotationHistoryIndex + 1 == annotationHistory.Entries.Count ? (Brush)valuesAtDesign["HistoryCounterBackground"] : Brushes.Orange;
        }
    }
}
