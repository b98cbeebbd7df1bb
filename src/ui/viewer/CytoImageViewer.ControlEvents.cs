/*
 * Event handlers for the annotation viewer window, connecting the annotation grid, menus, toolbar
 * toggles, history slider and cyto pad to the shared pin state. Selection flows one way: grid rows
 * are mapped to pins through pinCollection and applied with SelectPin, and then the frame and
 * arrow marker are redrawn around mousePosition. Edits such as judging, deleting, pasting,
 * creating, undo and redo are refused while IsHistoryBrowsing() is true, and judgements go through
 * commandStack so they can be undone. Most handlers end with UpdateCommandUI so buttons and menus
 * follow the changed selection, mode or filter. The updatingAnnotationGrid flag stops grid-driven
 * reselection while the grid is being filled by code.
 */
using CytoDetectViewer.common;
using CytoDetectViewer.core.model;
using CytoDetectViewer.Properties;
using CytoDetectViewer.ui.control;
using CytoDetectViewer.ui.dialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace CytoDetectViewer.ui.viewer
{
    public partial class CytoImageViewer
    {
        /// <summary>
        /// 学習データのアノテーション時に使用するパネルに表示する矢印(▲)の制御
        /// </summary>
        private void Annotationframe()
        {
            // Draws the selection frame and a white arrow marker on pieceCanvas for the first
            // selected grid row, and switches the pad tab to match that row's judgement. The
            // arrow's position is mousePosition, shifted by the marker offset from
            // TargetMarkerPoint for the judgement name and by MINIDEVIATION_OFFSET; the sign on
            // each axis depends on the name. Any exception ends the method silently and is
            // discarded, including the one from pins[0] when no selected row maps to a pin.
            try
            {
                // Fixed amount subtracted from both coordinates of the arrow in every branch
                // below, after the marker offset is applied.
                double MINIDEVIATION_OFFSET = 3.0;

                // Set while the grid is being refilled by code; selection events raised then must
                // not move the pin selection or redraw the marker.
                if (updatingAnnotationGrid)
                {
                    return;
                }

                // Only rows whose Annotation object is held by some pin become selected pins. Rows
                // without a pin are skipped, so pins can be shorter than the grid selection.
                var pins = new List<Pin>();
                foreach (var annotation in annotationGrid.SelectedItems)
                {
                    var index = pinCollection.FindIndex((x) => x.Annotation == annotation);
                    if (index != -1)
                    {
                        pins.Add(pinCollection[index]);
                    }
                }

                SelectPin(pins);
                // Only the first selected pin decides the tab and the marker. With an empty list
                // this indexing throws, and the catch below ends the method.
                var judgeCytoName = pins[0].Annotation.DisplayJudgement.ToString();

                // Default tab choice. Every named branch below selects offtargetTab again, so
                // judgeCytoStackTab stays selected only when the name matches none of them.
                if (judgeCytoName == offTarget)
                {
                    offtargetTab.IsSelected = true;
                }
                else
                {
                    judgeCytoStackTab.IsSelected = true;
                }

                if (judgeCytoName == miniDeviation00)
                {
                    // The frame is redrawn before the arrow, so the arrow is drawn after it on the
                    // same canvas. Here the arrow keeps the X of mousePosition and sits above it
                    // by the marker's Y plus the fixed amount.
                    var minideviation00Offset = TargetMarkerPoint(miniDeviation00);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X - MINIDEVIATION_OFFSET, mousePosition.Y - (minideviation00Offset.Y + MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == miniDeviation01)
                {
                    var minideviation01Offset = TargetMarkerPoint(miniDeviation01);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X + (minideviation01Offset.X - MINIDEVIATION_OFFSET), mousePosition.Y - (minideviation01Offset.Y + MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == miniDeviation02)
                {
                    // Worked example: with mousePosition (100, 50) and a marker offset of (20, 8),
                    // the arrow goes to X = 100 + (20 - 3) = 117 and Y = 50 - 3 = 47. The marker Y
                    // is not used in this branch.
                    var minideviation02Offset = TargetMarkerPoint(miniDeviation02);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X + (minideviation02Offset.X - MINIDEVIATION_OFFSET), mousePosition.Y - MINIDEVIATION_OFFSET, 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == miniDeviation03)
                {
                    // Both marker components are added here, each reduced by the fixed amount:
                    // (100, 50) with offset (20, 8) gives (117, 55).
                    var minideviation03Offset = TargetMarkerPoint(miniDeviation03);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X + (minideviation03Offset.X - MINIDEVIATION_OFFSET), mousePosition.Y + (minideviation03Offset.Y - MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == miniDeviation04)
                {
                    var minideviation04Offset = TargetMarkerPoint(miniDeviation04);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X - MINIDEVIATION_OFFSET, mousePosition.Y + (minideviation04Offset.Y - MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == miniDeviation05)
                {
                    // The X offset is subtracted on this side: (100, 50) with offset (20, 8) gives
                    // X = 100 - (20 + 3) = 77 and Y = 50 + (8 - 3) = 55. The offTarget07 and
                    // offTarget08 branches use this same formula.
                    var minideviation05Offset = TargetMarkerPoint(miniDeviation05);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X - (minideviation05Offset.X + MINIDEVIATION_OFFSET), mousePosition.Y + (minideviation05Offset.Y - MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == miniDeviation06)
                {
                    var minideviation06Offset = TargetMarkerPoint(miniDeviation06);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X - (minideviation06Offset.X + MINIDEVIATION_OFFSET), mousePosition.Y - MINIDEVIATION_OFFSET, 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == miniDeviation07)
                {
                    var minideviation07Offset = TargetMarkerPoint(miniDeviation07);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X - (minideviation07Offset.X + MINIDEVIATION_OFFSET), mousePosition.Y - (minideviation07Offset.Y + MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == offTarget00)
                {
                    // Uses the same placement formula as the miniDeviation00 branch, with the
                    // marker offset of offTarget00.
                    var offtarget00Offset = TargetMarkerPoint(offTarget00);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X - MINIDEVIATION_OFFSET, mousePosition.Y - (offtarget00Offset.Y + MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == offTarget01)
                {
                    var offtarget01Offset = TargetMarkerPoint(offTarget01);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X + (offtarget01Offset.X - MINIDEVIATION_OFFSET), mousePosition.Y - (offtarget01Offset.Y + MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == offTarget02)
                {
                    var offtarget02Offset = TargetMarkerPoint(offTarget02);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X + (offtarget02Offset.X - MINIDEVIATION_OFFSET), mousePosition.Y - (offtarget02Offset.Y + MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == offTarget03)
                {
                    var offtarget03Offset = TargetMarkerPoint(offTarget03);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X + (offtarget03Offset.X - MINIDEVIATION_OFFSET), mousePosition.Y - MINIDEVIATION_OFFSET, 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == offTarget04)
                {
                    // offTarget04, offTarget05 and offTarget06 share one formula: both offsets are
                    // added, each less the fixed amount, putting the arrow below and to the right
                    // of mousePosition.
                    var offtarget04Offset = TargetMarkerPoint(offTarget04);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X + (offtarget04Offset.X - MINIDEVIATION_OFFSET), mousePosition.Y + (offtarget04Offset.Y - MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == offTarget05)
                {
                    var offtarget05Offset = TargetMarkerPoint(offTarget05);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X + (offtarget05Offset.X - MINIDEVIATION_OFFSET), mousePosition.Y + (offtarget05Offset.Y - MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == offTarget06)
                {
                    var offtarget06Offset = TargetMarkerPoint(offTarget06);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X + (offtarget06Offset.X - MINIDEVIATION_OFFSET), mousePosition.Y + (offtarget06Offset.Y - MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == offTarget07)
                {
                    var offtarget07Offset = TargetMarkerPoint(offTarget07);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X - (offtarget07Offset.X + MINIDEVIATION_OFFSET), mousePosition.Y + (offtarget07Offset.Y - MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == offTarget08)
                {
                    var offtarget08Offset = TargetMarkerPoint(offTarget08);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X - (offtarget08Offset.X + MINIDEVIATION_OFFSET), mousePosition.Y + (offtarget08Offset.Y - MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == offTarget09)
                {
                    // offTarget09, offTarget10 and offTarget11 share one formula: both offsets are
                    // subtracted, each plus the fixed amount, putting the arrow above and to the
                    // left of mousePosition.
                    var offtarget09Offset = TargetMarkerPoint(offTarget09);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X - (offtarget09Offset.X + MINIDEVIATION_OFFSET), mousePosition.Y - (offtarget09Offset.Y + MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == offTarget10)
                {
                    var offtarget10Offset = TargetMarkerPoint(offTarget10);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X - (offtarget10Offset.X + MINIDEVIATION_OFFSET), mousePosition.Y - (offtarget10Offset.Y + MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
                else if (judgeCytoName == offTarget11)
                {
                    var offtarget11Offset = TargetMarkerPoint(offTarget11);

                    // 枠の再描画
                    DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                    // 矢印の描画
                    DrawOffSet(pieceCanvas, mousePosition.X - (offtarget11Offset.X + MINIDEVIATION_OFFSET), mousePosition.Y - (offtarget11Offset.Y + MINIDEVIATION_OFFSET), 1.0, Brushes.White);

                    offtargetTab.IsSelected = true;
                }
            }
            catch (Exception)
            {
                //// nop
            }
        }

        /// <summary>
        /// Maps the grid's selected rows to pins and selects them. It then moves mousePosition to
        /// the first pin's annotation coordinates, refreshes the status bar and commands, and
        /// redraws the marker. While updatingAnnotationGrid is set, the mapping is skipped, and
        /// Annotationframe returns at once for the same flag, so a refill done by code changes
        /// nothing.
        /// </summary>
        private void annotationGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Uses the sender, so the handler works on whichever grid raised the event. This local
            // hides the field of the same name.
            var annotationGrid = (DataGrid)sender;
            if (updatingAnnotationGrid)
            {
                // not update
            }
            else
            {
                var pins = new List<Pin>();
                foreach (var annotation in annotationGrid.SelectedItems)
                {
                    var index = pinCollection.FindIndex((x) => x.Annotation == annotation);
                    if (index != -1)
                    {
                        pins.Add(pinCollection[index]);
                    }
                }

                SelectPin(pins);
                // An empty mapping leaves mousePosition and the status bar unchanged, but the
                // command UI is still refreshed for the now-empty selection.
                if (pins.Count > 0)
                {
                    mousePosition = new Point(pins[0].Annotation.X, pins[0].Annotation.Y);
                    UpdateStatusBar();
                }

                UpdateCommandUI();
            }
            // Called after mousePosition has moved to the first pin, because the frame and arrow
            // are drawn around mousePosition.
            Annotationframe();
        }

        /// <summary>
        /// Raises the edit menu's click, so a double-clicked row goes through editPinMenu_Click and
        /// its history-browsing and empty-selection checks.
        /// </summary>
        private void annotationGridRow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            editPinMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        /// <summary>
        /// Ctrl+A triggers only when Control is the sole modifier, so Ctrl+Shift+A is ignored;
        /// Delete triggers with any modifiers. Both go through the menu handlers, which apply their
        /// own guards.
        /// </summary>
        private void annotationGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    selectAllMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                }
            }
            else if (e.Key == Key.Delete)
            {
                deletePinMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            }
        }

        /// <summary>
        /// Lets the command UI follow filter edits while the modal filter dialog is still open.
        /// </summary>
        private void pinFilterDialog_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateCommandUI();
        }

        /// <summary>
        /// The slider value is truncated to an int, so 2.7 selects history entry 2, and moves
        /// within the same integer do nothing. A new index replays the annotation history up to
        /// that entry.
        /// </summary>
        private void imageSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var index = (int)imageSlider.Value;
            if (index != annotationHistoryIndex)
            {
                annotationHistoryIndex = index;
                LookBackHistory(annotationHistoryIndex);

                // instead of annotationGrid.Items.Refresh()
                var itemsSource = annotationGrid.ItemsSource;
                // Clearing and reassigning ItemsSource forces the grid to rebind and re-read every
                // row after the history replay changed the annotations under it.
                annotationGrid.ItemsSource = null;
                annotationGrid.ItemsSource = itemsSource;

                UpdateCommandUI();
            }
        }

        private void imageSlider_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Shows a one-based position: index 0 of 3 history entries appears as "1/3".
            imageSlider.ToolTip = string.Format("{0}/{1}", annotationHistoryIndex + 1, annotationHistory.Entries.Count);
        }

        /// <summary>
        /// Opens the editor-name dialog, owned by this window and prefilled with the current name.
        /// The result is written to the application settings only when the dialog returns true.
        /// </summary>
        private void editorMenu_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CytoEditorDialog();
            dialog.Owner = this;
            dialog.Editor = GetEditorName();
            SetDialogPosition(dialog, (MenuItem)e.Source);
            if (dialog.ShowDialog() == true)
            {
                Settings.Default.CytoEditor = dialog.Editor;
            }
        }

        private void showPinMenu_Click(object sender, RoutedEventArgs e)
        {
            showPinEnabled = true;
            UpdateCommandUI();
        }

        private void hidePinMenu_Click(object sender, RoutedEventArgs e)
        {
            showPinEnabled = false;
            UpdateCommandUI();
        }

        /// <summary>
        /// Switches displayed cyto names to the mixed form. The refreshes rebuild pins, pad and
        /// grid, so the first selected pin is remembered first and reselected afterwards; any
        /// further pins in a multiple selection are not restored. The English, Japanese and
        /// abbreviation handlers below follow the same steps with their own encoding.
        /// </summary>
        private void showCytoInMixedMenu_Click(object sender, RoutedEventArgs e)
        {
            showCytoNameEnabled = true;
            Globals.CytoEncoding = Annotation.CytoEncoding.Mixed;
            Pin selectedPin = null;
            if (pinSelection.Count > 0)
            {
                selectedPin = pinSelection[0];
            }
            RefreshAllPins();
            RefreshCytoPad();
            RefreshGridItems();
            if (selectedPin != null)
            {
                pinSelection.Select(selectedPin);
            }
            UpdateCommandUI();
        }

        private void showCytoInEnglishMenu_Click(object sender, RoutedEventArgs e)
        {
            showCytoNameEnabled = true;
            Globals.CytoEncoding = Annotation.CytoEncoding.English;
            Pin selectedPin = null;
            if (pinSelection.Count > 0)
            {
                selectedPin = pinSelection[0];
            }
            RefreshAllPins();
            RefreshCytoPad();
            RefreshGridItems();
            if (selectedPin != null)
            {
                pinSelection.Select(selectedPin);
            }
            UpdateCommandUI();
        }

        private void showCytoInJapaneseMenu_Click(object sender, RoutedEventArgs e)
        {
            showCytoNameEnabled = true;
            Globals.CytoEncoding = Annotation.CytoEncoding.Japanese;
            Pin selectedPin = null;
            if (pinSelection.Count > 0)
            {
                selectedPin = pinSelection[0];
            }
            RefreshAllPins();
            RefreshCytoPad();
            RefreshGridItems();
            if (selectedPin != null)
            {
                pinSelection.Select(selectedPin);
            }
            UpdateCommandUI();
        }

        private void showCytoInAbbreviationMenu_Click(object sender, RoutedEventArgs e)
        {
            showCytoNameEnabled = true;
            Globals.CytoEncoding = Annotation.CytoEncoding.Abbreviation;
            Pin selectedPin = null;
            if (pinSelection.Count > 0)
            {
                selectedPin = pinSelection[0];
            }
            RefreshAllPins();
            RefreshCytoPad();
            RefreshGridItems();
            if (selectedPin != null)
            {
                pinSelection.Select(selectedPin);
            }
            UpdateCommandUI();
        }

        /// <summary>
        /// Hides names without refreshing the pad or the grid, and keeps the current encoding, so a
        /// later show option restores it.
        /// </summary>
        private void hideCytoMenu_Click(object sender, RoutedEventArgs e)
        {
            showCytoNameEnabled = false;
            UpdateCommandUI();
            RefreshAllPins();
        }

        /// <summary>
        /// The cross-hair update reads the flag, so the flag is set first.
        /// </summary>
        private void showCrossHairMenu_Click(object sender, RoutedEventArgs e)
        {
            showCrossHairEnabled = true;
            UpdateLocationCrossHair();
        }

        private void hideCrossHairMenu_Click(object sender, RoutedEventArgs e)
        {
            showCrossHairEnabled = false;
            UpdateLocationCrossHair();
        }

        /// <summary>
        /// Clears the selection, undoes one command, then selects the pins in the result of the
        /// command now reported as most recent. Does nothing while browsing history or when nothing
        /// can be undone.
        /// </summary>
        private void undoMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!IsHistoryBrowsing() && commandStack.canUndo())
            {
                pinSelection.DeselectAll();
                commandStack.undo();
                var command = commandStack.getMostRecentCommand();
                if (command != null)
                {
                    var results = command.getResult<object>();
                    if (results != null && results.Count > 0)
                    {
                        Pin lastPin = null;
                        // Results are walked in reverse, so with results [A, B, C] the pins are
                        // selected C, B, A and lastPin ends as A, the first pin in the result.
                        // Entries that are not Pin are skipped.
                        foreach (var result in results.Reverse<object>())
                        {
                            if (result is Pin)
                            {
                                var pin = (Pin)result;
                                pinSelection.SelectExtended(pin);
                                lastPin = pin;
                            }
                        }
                        // The view pans only when that pin is outside it, so an undo on a visible
                        // pin keeps the current view.
                        if(lastPin != null)
                        {
                            if (!IsPinWithinView(lastPin))
                            {
                                PanViewOnPin(lastPin);
                            }
                        }
                    }

                    // The grid and commands are refreshed only when the stack reports a most
                    // recent command; with none, the cleared selection is left as is.
                    RefreshGridItems();
                    UpdateCommandUI();
                }
            }
        }

        /// <summary>
        /// Mirrors undoMenu_Click after a redo: the pins in the most recent command's result are
        /// reselected in reverse order, and the view pans to the first of them when it is out of
        /// view.
        /// </summary>
        private void redoMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!IsHistoryBrowsing() && commandStack.canRedo())
            {
                pinSelection.DeselectAll();
                commandStack.redo();
                var command = commandStack.getMostRecentCommand();
                if (command != null)
                {
                    var results = command.getResult<object>();
                    if (results != null && results.Count > 0)
                    {
                        Pin lastPin = null;
                        foreach (var result in results.Reverse<object>())
                        {
                            if (result is Pin)
                            {
                                var pin = (Pin)result;
                                pinSelection.SelectExtended(pin);
                                lastPin = pin;
                            }
                        }
                        if (lastPin != null)
                        {
                            if (!IsPinWithinView(lastPin))
                            {
                                PanViewOnPin(lastPin);
                            }
                        }
                    }

                    RefreshGridItems();
                    UpdateCommandUI();
                }
            }
        }

        /// <summary>
        /// Copy runs first, so the pins are on the clipboard before deletion. Deletion goes through
        /// deletePinMenu_Click and is skipped while browsing history, in which case cut only
        /// copies.
        /// </summary>
        private void cutMenu_Click(object sender, RoutedEventArgs e)
        {
            copyMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            deletePinMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        private void copyMenu_Click(object sender, RoutedEventArgs e)
        {
            CopyPinToClipboard();
        }

        /// <summary>
        /// Pastes at the position of the last right click, which is where the context menu was
        /// opened.
        /// </summary>
        private void pasteMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!IsHistoryBrowsing())
            {
                PastePinFromClipboard(rightClickedPosition);
            }
        }

        private void editPinMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!IsHistoryBrowsing() && pinSelection.Count > 0)
            {
                EditPins(pinSelection);
            }
        }

        /// <summary>
        /// The right-click position becomes the left-click position before CreatePin, so the new
        /// pin is placed where the context menu was opened.
        /// </summary>
        private void newPinMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!IsHistoryBrowsing())
            {
                leftClickedPosition = rightClickedPosition;
                UpdateCommandUI();
                CreatePin(leftClickedPosition);
            }
        }

        /// <summary>
        /// The pin to select next is found before deletion, while the selection NextPin works from
        /// still exists. DeletePin gets a new list, so its argument does not change if pinSelection
        /// changes afterwards.
        /// </summary>
        private void deletePinMenu_Click(object sender, RoutedEventArgs e)
        {
            if (!IsHistoryBrowsing() && pinSelection.Count > 0)
            {
                var pinToSelect = NextPin();
                DeletePin(new List<Pin>(pinSelection));
                UpdateCommandUI();

                // With no next pin, the last pin of the sorted collection is chosen; if no pins
                // remain, nothing is selected.
                if (pinToSelect == null)
                {
                    var pinList = SortedPinCollection();
                    if (pinList.Count > 0)
                    {
                        pinToSelect = pinList[pinList.Count - 1];
                    }
                }

                if(pinToSelect != null)
                {
                    SelectPin(pinToSelect);
                    UpdateCommandUI();
                }
            }
        }

        private void selectAllMenu_Click(object sender, RoutedEventArgs e)
        {
            SelectPin(pinCollection);
        }

        /// <summary>
        /// The status bar is refreshed after fitting, so it shows the new zoom state.
        /// </summary>
        private void fitWithinViewMenu_Click(object sender, RoutedEventArgs e)
        {
            zoomEffector.Fit();
            UpdateStatusBar();
        }

        private void settingsMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Syncs check marks with the current flags each time the menu opens. At most one name
        /// option is checked, and none of them when names are hidden.
        /// </summary>
        private void showMenu_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            showPinMenu.IsChecked = showPinEnabled;
            hidePinMenu.IsChecked = !showPinEnabled;
            showCytoInMixedMenu.IsChecked = showCytoNameEnabled && Globals.CytoEncoding == Annotation.CytoEncoding.Mixed;
            showCytoInEnglishMenu.IsChecked = showCytoNameEnabled && Globals.CytoEncoding == Annotation.CytoEncoding.English;
            showCytoInJapaneseMenu.IsChecked = showCytoNameEnabled && Globals.CytoEncoding == Annotation.CytoEncoding.Japanese;
            showCytoInAbbreviationMenu.IsChecked = showCytoNameEnabled && Globals.CytoEncoding == Annotation.CytoEncoding.Abbreviation;
            hideCytoMenu.IsChecked = !showCytoNameEnabled;
            showCrossHairMenu.IsChecked = showCrossHairEnabled;
            hideCrossHairMenu.IsChecked = !showCrossHairEnabled;
        }

        /// <summary>
        /// Enables context menu items for the current state. Copy stays enabled during history
        /// browsing and the other edits do not; paste also needs data in ANNOTATION_DATA_FORMAT on
        /// the clipboard.
        /// </summary>
        private void imageCanvas_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            undoMenu.IsEnabled = commandStack.canUndo() && !IsHistoryBrowsing();
            redoMenu.IsEnabled = commandStack.canRedo() && !IsHistoryBrowsing();

            cutMenu.IsEnabled = pinSelection.Count > 0 && !IsHistoryBrowsing();
            copyMenu.IsEnabled = pinSelection.Count > 0;
            pasteMenu.IsEnabled = Clipboard.ContainsData(ANNOTATION_DATA_FORMAT) && !IsHistoryBrowsing();
            editPinMenu.IsEnabled = pinSelection.Count > 0 && !IsHistoryBrowsing();
            newPinMenu.IsEnabled = !IsHistoryBrowsing();
            deletePinMenu.IsEnabled = pinSelection.Count > 0 && !IsHistoryBrowsing();
            selectAllMenu.IsEnabled = pinCollection.Count > 0;
        }

        /// <summary>
        /// The edit, new and delete toggles act as one exclusive group. Checking one sets the mode,
        /// unchecks the others via CheckEditGroup, switches to a pen cursor and clears the
        /// selection; unchecking returns to EditMode.None with the arrow cursor.
        /// </summary>
        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as unchecked through GetValueOrDefault.
            if ((sender as ToggleButton).IsChecked.GetValueOrDefault())
            {
                editMode = EditMode.Edit;
                CheckEditGroup(0);
                imageCanvas.Cursor = Cursors.Pen;
                pinSelection.DeselectAll();
                UpdateCommandUI();
            }
            else
            {
                editMode = EditMode.None;
                imageCanvas.Cursor = Cursors.Arrow;
            }
        }

        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as ToggleButton).IsChecked.GetValueOrDefault())
            {
                editMode = EditMode.New;
                CheckEditGroup(1);
                imageCanvas.Cursor = Cursors.Pen;
                pinSelection.DeselectAll();
                UpdateCommandUI();
            }
            else
            {
                editMode = EditMode.None;
                imageCanvas.Cursor = Cursors.Arrow;
            }
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as ToggleButton).IsChecked.GetValueOrDefault())
            {
                editMode = EditMode.Delete;
                CheckEditGroup(2);
                imageCanvas.Cursor = Cursors.Pen;
                pinSelection.DeselectAll();
                UpdateCommandUI();
            }
            else
            {
                editMode = EditMode.None;
                imageCanvas.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Index 0, 1 and 2 check the edit, new and delete toggle respectively; any other value
        /// unchecks all three.
        /// </summary>
        private void CheckEditGroup(int indexChecked)
        {
            editButton.IsChecked = (indexChecked == 0);
            newButton.IsChecked = (indexChecked == 1);
            deleteButton.IsChecked = (indexChecked == 2);
        }

        private void prevCytoButton_Click(object sender, RoutedEventArgs e)
        {
            var prevPin = PrevPin();
            SelectPin(prevPin);

            UpdateCommandUI();
        }

        private void nextCytoButton_Click(object sender, RoutedEventArgs e)
        {
            var nextPin = NextPin();
            SelectPin(nextPin);

            UpdateCommandUI();
        }

        /// <summary>
        /// After ConfirmDiscardChanges returns true, moves to the previous image entry, wrapping
        /// from the first to the last: with 5 entries, index 0 becomes -1 and then 4. The organ
        /// name is taken from the new entry before the control and data are initialised.
        /// </summary>
        private void prevImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (ConfirmDiscardChanges())
            {
                InputParameter.Header.SelectedIndex--;
                if (InputParameter.Header.SelectedIndex < 0)
                {
                    InputParameter.Header.SelectedIndex = InputParameter.Entries.Count - 1;
                }

                Globals.OrganName = InputParameter.Entries[InputParameter.Header.SelectedIndex].OrganName;

                InitializeControl();
                InitializeData();
            }
        }

        /// <summary>
        /// Moves forward with wrap-around: with 5 entries, index 4 becomes 5 and then 0.
        /// </summary>
        private void nextImageButton_Click(object sender, RoutedEventArgs e)
        {
            if (ConfirmDiscardChanges())
            {
                InputParameter.Header.SelectedIndex++;
                if (InputParameter.Header.SelectedIndex >= InputParameter.Entries.Count)
                {
                    InputParameter.Header.SelectedIndex = 0;
                }

                Globals.OrganName = InputParameter.Entries[InputParameter.Header.SelectedIndex].OrganName;

                InitializeControl();
                InitializeData();
            }
        }

        /// <summary>
        /// The filter is built from annotationCollection the first time and reused on later
        /// openings. The handler is attached only while the modal dialog is shown and removed
        /// afterwards, so repeated openings do not stack handlers.
        /// </summary>
        private void pinFilterButton_Click(object sender, RoutedEventArgs e)
        {
            pinSelection.DeselectAll();
            var dialog = new PinFilterDialog();
            dialog.Owner = this;
            SetDialogPosition(dialog, pinFilterButton);
            if (pinFilter == null)
            {
                pinFilter = new PinFilter ();
                pinFilter.CreateCheckedListItems(annotationCollection);
            }
            dialog.Filter = pinFilter;
            dialog.PropertyChanged += pinFilterDialog_PropertyChanged;
            dialog.ShowDialog();
            dialog.PropertyChanged -= pinFilterDialog_PropertyChanged;

            // Any result other than true discards the filter, so the next opening rebuilds it from
            // annotationCollection.
            if (dialog.DialogResult != true)
            {
                // resetting filter
                pinFilter = null;
            }

            UpdateCommandUI();
        }

        /// <summary>
        /// Width 0 marks the pad as collapsed, so a collapsed pad is expanded and any other width
        /// collapses it.
        /// </summary>
        private void cytoPadExpander_Click(object sender, RoutedEventArgs e)
        {
            ShowCytoPad(cytoPadPane.Width == 0);
        }

        private void ShowCytoPad(bool shows)
        {
            if (shows)
            {
                // A NaN width lets the pane size itself to its content.
                cytoPadPane.Width = double.NaN;
                cytoPadExpander.Content = "t";
                cytoPadExpander.Tag = "collapse";
            }
            else
            {
                cytoPadPane.Width = 0;
                cytoPadExpander.Content = "u";
                cytoPadExpander.Tag = "expand";
            }
        }

        /// <summary>
        /// Each pad button carries its judgement name in Tag. A name other than the skip name
        /// (compared ignoring case) is applied to all selected pins through an undoable command,
        /// and the selection then advances. The skip name only advances, via the next-cyto button.
        /// </summary>
        private void judgeCytoButton_Click(object sender, RoutedEventArgs e)
        {
            var source = sender as Button;
            if (!string.Equals((string)source.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
            {
                // The next pin is taken before the command runs, from the selection as it was
                // before the change.
                var nextPinToSelect = NextPin();

                commandStack.execute(
                    new ChangeCytoNamesCommand(pinSelection, (string)source.Tag, GetEditorName())
                    );

                RefreshGridItems();
                UpdateCommandUI();

                if (nextPinToSelect != null)
                {
                    SelectPin(nextPinToSelect);

                    UpdateCommandUI();
                }
            }
            else
            {
                nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// Finds the first button in judgeCytoStack whose Tag equals the key button's Tag, compared
        /// with == on object values. It raises that button's click, so the key runs
        /// judgeCytoButton_Click; with no match nothing happens.
        /// </summary>
        private void judgeCytoKeyButton_Click(object sender, RoutedEventArgs e)
        {
            var source = sender as Button;
            foreach (var button in judgeCytoStack.Children)
            {
                if (((Button)button).Tag == source.Tag)
                {
                    ((Button)button).RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    break;
                }
            }
        }

        /// <summary>
        /// Saves and closes only when the header flag is already set or the agreement dialog result
        /// is AGREE_ALL or AGREE_IND. A cancelled dialog leaves valuesEditAgree as it was, so a
        /// value given earlier in this window still applies.
        /// </summary>
        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (!InputParameter.Header.EditAgree_f)
            {
                var agreeDialog = new AgreeUseInfoDialog();
                if (agreeDialog.ShowDialog().Value)
                {
                    valuesEditAgree = agreeDialog.GetResult();
                }
            }
            if (InputParameter.Header.EditAgree_f || valuesEditAgree == AgreeUseInfoDialog.AGREE_ALL || valuesEditAgree ==  AgreeUseInfoDialog.AGREE_IND)
            {
                SaveAnnotationFile(annotationCollection);
                SaveCountFile(annotationCollection);
                SaveAnnotationRevisedFile();

                // Marks the command stack as saved only after the three files are written, then
                // closes the window.
                commandStack.saveIsDone();
                Close();
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
