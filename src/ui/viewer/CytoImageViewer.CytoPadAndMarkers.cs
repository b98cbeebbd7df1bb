/*
 * Handles the off_target06 to off_target11 pad buttons and the Prev and Next buttons of the viewer
 * window. A pad click reads the button's tagged name and remembers the pin NextPin returns. It
 * then runs a ChangeCytoNamesCommand on commandStack for pinSelection, refreshes the grid and
 * selects the remembered pin. A tag equal to CYTO_PAD_SKIP_OVER_NAME instead forwards a click to
 * nextCytoButton. Prev and Next pick a pin through PrevbuttonPin or NextbuttonPin and select it;
 * when its DisplayJudgement equals a category field, they draw on pieceCanvas around the stored
 * mousePosition and select offtargetTab. Every handler discards any exception it raises.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CytoDetectViewer.ui.control;

namespace CytoDetectViewer.ui.viewer
{
    /// <summary>
    /// Interaction logic for CytoImageViewer.xaml
    /// </summary>
    public partial class CytoImageViewer : Window
    {
        //***************************************************************
        //
        //    btn Switching strategy
        // 
        //***************************************************************

        private void off_target06_Click(object sender, RoutedEventArgs e)
        {
            // Each pad handler from here to off_target11_Click has the same steps and differs only
            // in its button and its offTarget field, so keep all six in step when changing them.
            // Any exception ends the handler silently, and steps already done, such as an executed
            // command, stay in effect.
            try
            {
                // The Tag is written on every click, so at each click it carries whatever
                // offTarget06 holds at that moment. It is read back through sender just below,
                // which gives this value when the click came from off_target06.
                off_target06.Tag = offTarget06;

                // The as cast gives null for a sender that is not a Button; the Tag access below
                // then throws, and the empty catch ends the handler with nothing changed.
                Button control = sender as Button;

                // The skip name is matched ignoring case, so with a skip name of "Skip" a tag of
                // "SKIP" also forwards to nextCytoButton. String.Equals treats two nulls as equal,
                // and the (string) cast throws for a Tag that is not a string.
                if (!String.Equals((string)control.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    // The next pin is looked up before the command runs, so NextPin sees the pins
                    // and names as they were before this rename. The category fields are passed in
                    // the same fixed order in every lookup call in this file.
                    Pin nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05,
                        miniDeviation06, miniDeviation07,
                        offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);

                    // The rename is handed to commandStack as a ChangeCytoNamesCommand built from
                    // the current pinSelection, the tag and GetEditorName(). It runs before the
                    // grid refresh so the refresh can show the new names.
                    commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)control.Tag, GetEditorName()));

                    // The grid refresh and command UI update happen whether or not a next pin was
                    // found.
                    RefreshGridItems();
                    UpdateCommandUI();

                    // A null next pin leaves the current selection where it is.
                    if (nextPin != null)
                    {
                        SelectPin(nextPin);
                        // UpdateCommandUI runs a second time after the selection moves, so it
                        // comes after the last state change this handler makes.
                        UpdateCommandUI();
                    }
                }
                else
                {
                    // RaiseEvent runs the Click handlers of nextCytoButton synchronously, as if it
                    // had been clicked. Skipping therefore renames nothing and leaves moving on to
                    // that button's handler.
                    nextCytoButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                }

            }
            catch (Exception)
            {
            }

        }

        private void off_target07_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same steps as off_target06_Click, with off_target07 taking offTarget07 as its
                // tag at each click.
                off_target07.Tag = offTarget07;

                Button control = sender as Button;

                if (!String.Equals((string)control.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    Pin nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05,
                        miniDeviation06, miniDeviation07,
                        offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);

                    commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)control.Tag, GetEditorName()));

                    RefreshGridItems();
                    UpdateCommandUI();

                    if (nextPin != null)
                    {
                        SelectPin(nextPin);
                        UpdateCommandUI();
                    }
                }
                else
                {
                    // Forwarding raises a fresh Click event on nextCytoButton; the event args e of
                    // this click are not passed on.
                    nextCytoButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                }

            }
            catch (Exception)
            {
            }

        }

        private void off_target08_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tag taken from offTarget08; the remaining steps match off_target06_Click.
                off_target08.Tag = offTarget08;

                Button control = sender as Button;

                if (!String.Equals((string)control.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    Pin nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05,
                        miniDeviation06, miniDeviation07,
                        offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);

                    // If building or executing the command throws, the refresh and selection below
                    // are skipped.
                    commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)control.Tag, GetEditorName()));

                    RefreshGridItems();
                    UpdateCommandUI();

                    if (nextPin != null)
                    {
                        SelectPin(nextPin);
                        UpdateCommandUI();
                    }
                }
                else
                {
                    nextCytoButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                }

            }
            catch (Exception)
            {
            }

        }

        private void off_target09_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tag taken from offTarget09 at each click.
                off_target09.Tag = offTarget09;

                Button control = sender as Button;

                if (!String.Equals((string)control.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    // NextPin receives offTarget first, then the eight miniDeviation fields and
                    // the twelve offTarget fields, twenty-one categories in all.
                    Pin nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05,
                        miniDeviation06, miniDeviation07,
                        offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);

                    commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)control.Tag, GetEditorName()));

                    RefreshGridItems();
                    UpdateCommandUI();

                    if (nextPin != null)
                    {
                        SelectPin(nextPin);
                        UpdateCommandUI();
                    }
                }
                else
                {
                    nextCytoButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                }

            }
            catch (Exception)
            {
            }

        }


        private void off_target10_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tag taken from offTarget10 at each click; the steps match off_target06_Click.
                off_target10.Tag = offTarget10;

                Button control = sender as Button;

                if (!String.Equals((string)control.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    Pin nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05,
                        miniDeviation06, miniDeviation07,
                        offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);

                    commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)control.Tag, GetEditorName()));

                    RefreshGridItems();
                    UpdateCommandUI();

                    if (nextPin != null)
                    {
                        SelectPin(nextPin);
                        UpdateCommandUI();
                    }
                }
                else
                {
                    nextCytoButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                }

            }
            catch (Exception)
            {
            }

        }

        private void off_target11_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tag taken from offTarget11 at each click; the steps match off_target06_Click.
                off_target11.Tag = offTarget11;

                Button control = sender as Button;

                if (!String.Equals((string)control.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    Pin nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05,
                        miniDeviation06, miniDeviation07,
                        offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);

                    commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)control.Tag, GetEditorName()));

                    RefreshGridItems();
                    UpdateCommandUI();

                    if (nextPin != null)
                    {
                        SelectPin(nextPin);
                        UpdateCommandUI();
                    }
                }
                else
                {
                    // A skip tag forwards to nextCytoButton here as in the other five pad
                    // handlers.
                    nextCytoButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

                }

            }
            catch (Exception)
            {
            }

        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            // Moves the selection backward through PrevbuttonPin and marks the chosen pin's
            // category position on pieceCanvas. The guard below only needs a non-empty grid, so
            // PrevbuttonPin is still called when the first row is selected; what it returns then
            // is up to PrevbuttonPin.
            try
            {
                // The flag is a field set before anything else; the check at the end of this
                // handler reads it to decide on selecting offtargetTab.
                btnPrev_WasClicked = true;

                // 3.0 is subtracted from both coordinates in every branch below, shifting the
                // offset marker 3 units left and up from the position its formula gives.
                double offset = 3.0;

                // An empty grid skips both the pin lookup and the drawing; only the final tab
                // selection can still run.
                if (annotationGrid.Items.Count > 0)
                {
                    // The result is named nextPin but comes from PrevbuttonPin; a null result
                    // means nothing is selected or drawn.
                    Pin nextPin = PrevbuttonPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05,
                        miniDeviation06, miniDeviation07,
                        offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);

                    // UpdateCommandUI runs right after SelectPin, before any drawing.
                    if (nextPin != null)
                    {
                        SelectPin(nextPin);
                        UpdateCommandUI();
                    }

                    // Branches are tested in order and the first equal category wins, so if two
                    // category fields hold the same value, the earlier branch sets the position. A
                    // judgement that matches no branch, offTarget included, draws nothing here,
                    // and the tab is still selected below, as when no marker was found.
                    if (nextPin == null)
                    {
                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation00)
                    {
                        // Worked example with mousePosition (100, 50) and a target point of (10,
                        // 20): X = 100 - 3 = 97 and Y = 50 - (20 + 3) = 27, so the marker sits
                        // straight above the mouse position.
                        Point targetPoint = TargetMarkerPoint(miniDeviation00);

                        double X = mousePosition.X - offset;
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        // In every branch the rectangle uses the unshifted mousePosition; only the
                        // DrawOffSet point changes with the category.
                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        // offtargetTab is selected inside each matched branch and again at the end
                        // through the flag.
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation01)
                    {
                        // Same numbers, mouse (100, 50) and target (10, 20): X = 100 + (10 - 3) =
                        // 107 and Y = 27, above and to the right.
                        Point targetPoint = TargetMarkerPoint(miniDeviation01);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation02)
                    {
                        // Y loses only the offset here: mouse (100, 50) and target (10, 20) give
                        // (107, 47), level with the mouse and to the right.
                        Point targetPoint = TargetMarkerPoint(miniDeviation02);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y - offset;

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation03)
                    {
                        // The example numbers give (107, 67). Adding the target height places the
                        // marker below, since canvas Y grows downward.
                        Point targetPoint = TargetMarkerPoint(miniDeviation03);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation04)
                    {
                        // The example numbers give (97, 67), straight below.
                        Point targetPoint = TargetMarkerPoint(miniDeviation04);

                        double X = mousePosition.X - offset;
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation05)
                    {
                        // X subtracts the target width plus the offset: (87, 67) for the example
                        // numbers, below and to the left.
                        Point targetPoint = TargetMarkerPoint(miniDeviation05);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation06)
                    {
                        // The example numbers give (87, 47), level and to the left.
                        Point targetPoint = TargetMarkerPoint(miniDeviation06);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y - offset;

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation07)
                    {
                        // The example numbers give (87, 27), above and to the left. For positive
                        // target components, the eight miniDeviation branches walk clockwise from
                        // straight above.
                        Point targetPoint = TargetMarkerPoint(miniDeviation07);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget00)
                    {
                        // The offTarget branches reuse these formulas; offTarget00 matches
                        // miniDeviation00, giving (97, 27) for the example numbers.
                        Point targetPoint = TargetMarkerPoint(offTarget00);

                        double X = mousePosition.X - offset;
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget01)
                    {
                        // offTarget01 and offTarget02 share the above-right formula, giving (107,
                        // 27) for the example numbers.
                        Point targetPoint = TargetMarkerPoint(offTarget01);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget02)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget02);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget03)
                    {
                        // offTarget03 uses the level-right formula, giving (107, 47) for the
                        // example numbers.
                        Point targetPoint = TargetMarkerPoint(offTarget03);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y - offset;

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget04)
                    {
                        // offTarget04, offTarget05 and offTarget06 share the below-right formula,
                        // giving (107, 67) for the example numbers.
                        Point targetPoint = TargetMarkerPoint(offTarget04);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget05)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget05);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget06)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget06);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget07)
                    {
                        // offTarget07 and offTarget08 share the below-left formula, giving (87,
                        // 67) for the example numbers.
                        Point targetPoint = TargetMarkerPoint(offTarget07);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget08)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget08);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget09)
                    {
                        // offTarget09, offTarget10 and offTarget11 share the above-left formula,
                        // giving (87, 27) for the example numbers.
                        Point targetPoint = TargetMarkerPoint(offTarget09);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget10)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget10);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget11)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget11);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }

                }

                // Unless a method called above clears the flag, this selects offtargetTab even
                // when the grid was empty, no pin was found or no branch matched.
                if (btnPrev_WasClicked)
                {
                    offtargetTab.IsSelected = true;

                }
            }
            catch (Exception)
            {
            }

        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Moves the selection forward through NextbuttonPin and draws the same category
            // markers as btnPrev_Click.
            try
            {
                // As in btnPrev_Click, this flag drives the tab selection at the end of this
                // handler.
                btnNext_WasClicked = true;

                double offset = 3.0;

                // The lookup runs only when a row exists after the selected one. With 5 rows and
                // index 4 selected, 4 > 4 fails and nothing moves. With no selection,
                // SelectedIndex is -1, so any non-empty grid passes.
                if (annotationGrid.Items.Count - 1 > annotationGrid.SelectedIndex)
                {
                    // NextbuttonPin gets the same argument list as NextPin and PrevbuttonPin.
                    Pin nextPin = NextbuttonPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05,
                        miniDeviation06, miniDeviation07,
                        offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
                   
                    // A null result leaves the selection unchanged and skips all drawing.
                    if (nextPin != null)
                    {
                        SelectPin(nextPin);
                        UpdateCommandUI();
                    }

                    // This uses the same chain and offsets as btnPrev_Click; keep the two in step
                    // when changing a category's position. As there, the first equal category
                    // wins, and an unmatched judgement or no marker draws nothing.
                    if (nextPin == null)
                    {
                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation00)
                    {
                        // Another example, mouse (40, 40) and target (6, 8): X = 40 - 3 = 37 and Y
                        // = 40 - (8 + 3) = 29.
                        Point targetPoint = TargetMarkerPoint(miniDeviation00);

                        double X = mousePosition.X - offset;
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation01)
                    {
                        // DisplayJudgement is compared with ==, which for two strings is ordinal
                        // and case-sensitive, unlike the pad buttons' skip-name check.
                        Point targetPoint = TargetMarkerPoint(miniDeviation01);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation02)
                    {
                        Point targetPoint = TargetMarkerPoint(miniDeviation02);

                        // For mouse (40, 40) and target (6, 8): X = 40 + (6 - 3) = 43 and Y = 40 -
                        // 3 = 37.
                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y - offset;

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation03)
                    {
                        Point targetPoint = TargetMarkerPoint(miniDeviation03);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation04)
                    {
                        Point targetPoint = TargetMarkerPoint(miniDeviation04);

                        double X = mousePosition.X - offset;
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation05)
                    {
                        Point targetPoint = TargetMarkerPoint(miniDeviation05);

                        // For mouse (40, 40) and target (6, 8): X = 40 - (6 + 3) = 31 and Y = 40 +
                        // (8 - 3) = 45.
                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation06)
                    {
                        Point targetPoint = TargetMarkerPoint(miniDeviation06);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y - offset;

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == miniDeviation07)
                    {
                        Point targetPoint = TargetMarkerPoint(miniDeviation07);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget00)
                    {
                        // Each branch passes its own category to TargetMarkerPoint, so branches
                        // that share a formula still take their distances from their own category.
                        Point targetPoint = TargetMarkerPoint(offTarget00);

                        double X = mousePosition.X - offset;
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget01)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget01);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget02)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget02);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget03)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget03);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y - offset;

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget04)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget04);

                        // For mouse (40, 40) and target (6, 8) this gives (43, 45).
                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget05)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget05);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget06)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget06);

                        double X = mousePosition.X + (targetPoint.X - offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget07)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget07);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget08)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget08);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y + (targetPoint.Y - offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget09)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget09);

                        // For mouse (40, 40) and target (6, 8) this gives (31, 29).
                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget10)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget10);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                    else if (nextPin.Annotation.DisplayJudgement == offTarget11)
                    {
                        Point targetPoint = TargetMarkerPoint(offTarget11);

                        double X = mousePosition.X - (targetPoint.X + offset);
                        double Y = mousePosition.Y - (targetPoint.Y + offset);

                        DrawRectangle(pieceCanvas, mousePosition.X, mousePosition.Y, 1.0);
                        DrawOffSet(pieceCanvas, X, Y, 1.0, Brushes.White);
                        offtargetTab.IsSelected = true;

                    }
                }

                // As in btnPrev_Click, unless a called method clears the flag, the tab is selected
                // even when no row follows the selection or no pin was found.
                if (btnNext_WasClicked)
                {
                    offtargetTab.IsSelected = true;

                }
            }
            catch (Exception)
            {
            }

        }
    }
}
