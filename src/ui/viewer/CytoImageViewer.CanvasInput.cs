/*
 * Turns mouse and keyboard input on the image canvas and its pins into viewer actions, chosen by
 * the current editMode and the modifier keys held. A left press starts either a pin drag through a
 * MoveTracker or a view pan through a PanEffector. Mouse moves are forwarded to whichever of the
 * two is active, and the release finishes it; a finished drag is pushed onto commandStack as a
 * MovePinCommand. After that, the release selects, creates, edits or deletes pins. Keys are mapped
 * to menu items and judgement buttons by raising their Click events. PrevPin, NextPin and their
 * judgement-filtered variants walk a sorted pin list around the current pinSelection.
 */
using CytoDetectViewer.ui.control;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CytoDetectViewer.ui.viewer
{
	public partial class CytoImageViewer : Window
	{
		/// <summary>
		/// Shared handler for the canvas and for pins, told apart by the type of sender. It only
		/// starts gestures; the release handler finishes them and applies selection changes.
		/// </summary>
		private void imageCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// deselect menu button 
			if (editMode == EditMode.Edit || editMode == EditMode.Delete)
			{
				// A plain press on empty canvas in Edit or Delete mode unchecks that mode's button
				// and raises its Click, so the button's own handler leaves the mode. editMode is
				// read again below, so whatever that handler sets decides the rest of this method.
				if (Keyboard.Modifiers == ModifierKeys.None && sender is Canvas)
				{
					if(editMode == EditMode.Edit)
					{
						editButton.IsChecked = false;
						editButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));                       
					}
					else if(editMode == EditMode.Delete)
					{
						deleteButton.IsChecked = false;
						deleteButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));                      
					}
				}
			}

			if (editMode == EditMode.View)
			{
				// A press with Alt held starts nothing here; Alt clicks create a pin when the
				// button is released.
				if (Keyboard.Modifiers != ModifierKeys.Alt)
				{
					if (sender is Pin)
					{
						//This is for Drag
						if (e.ClickCount == 1)
						{
							Pin pin = sender as Pin;
                            // No drag is started while history is being browsed, so pins cannot be
                            // moved in that state.
                            if (!this.IsHistoryBrowsing())
                            {
                                moveTracker = new MoveTracker(imageCanvas, pin);
                                moveTracker.OnMouseButtonDown(e);
                            }
						}
						else if (e.ClickCount == 2)
						{
                            if (!this.IsHistoryBrowsing())
                            {
                                // A double click on a pin opens the editor for the whole current
                                // selection, not just the clicked pin.
                                EditPins(pinSelection);
                                e.Handled = true;
                            }

						}

					}
					else if (sender is Canvas)
					{
						Canvas canvas = sender as Canvas;

						if (e.ClickCount == 1)
						{
							// Starts a pan only when no pin drag is active, so a drag begun on a
							// pin for the same press is not replaced by a pan.
							if (moveTracker == null)
							{
								panEffector = new PanEffector(imageViewer, canvas);
								panEffector.OnMouseButtonDown(e);
								e.Handled = true;
							}

						}
						else if (e.ClickCount == 2)
						{
                            if (!this.IsHistoryBrowsing())
                            {
                                // The double-click point is stored before CreatePin, so later uses
                                // of leftClickedPosition, such as the paste target, point at the
                                // new pin's spot.
                                leftClickedPosition = e.GetPosition(imageCanvas);
                                UpdateCommandUI();
                                CreatePin(leftClickedPosition);

                                e.Handled = true;
                            }
						}


					}
				}
			}
            else
            {
                // In every mode other than View, a press on a pin is swallowed so no drag starts,
                // and a press on the canvas still pans the view.
                if (Keyboard.Modifiers != ModifierKeys.Alt)
                {
                    if (sender is Pin)
                    {
                        e.Handled = true;

                    }
                    else if(sender is Canvas)
                    {
                        Canvas canvas = sender as Canvas;
                        panEffector = new PanEffector(imageViewer, canvas);
                        panEffector.OnMouseButtonDown(e);

                        e.Handled = true;
                    }
                    
                }
            }
		}

		/// <summary>
		/// mousePosition is refreshed on every move so the status bar can show the pointer position
		/// in canvas coordinates.
		/// </summary>
		private void imageCanvas_MouseMove(object sender, MouseEventArgs e)
		{
			//https://social.microsoft.com/Forums/vstudio/en-US/4c882f2e-7301-4c4b-be6e-245bb7ed19a6/how-to-get-position-of-cursor-bitmap-image-coordination-format-that-windows-mspaint-shows
			//http://stackoverflow.com/questions/1351315/get-the-mouse-position-in-my-wpf-window-relative-to-the-bitmap-im-displaying-in
			mousePosition = e.GetPosition(imageCanvas);

			// 마우스 트래커를 이용한 핀의 이동.
			if (moveTracker != null)
			{
				// A pin drag takes priority: when both trackers exist, only the move tracker gets
				// the move.
				moveTracker.OnMouseMove(e);
				e.Handled = true;
			}
			else if (panEffector != null)
			{
				panEffector.OnMouseMove(e);
				e.Handled = true;
			}

			UpdateStatusBar();


		}

		/// <summary>
		/// Runs in a fixed order: finish a drag, then finish a pan, then apply the click action for
		/// the current mode. UpdateCommandUI is called at the end in every case.
		/// </summary>
		private void imageCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (moveTracker != null)
			{
				moveTracker.OnMouseButtonUp(e);

				// Handled reports whether the tracker took the gesture; only then is a move
				// recorded.
				if (moveTracker.Handled)
				{
					var target = moveTracker.Target;

					var previousPerson = target.Annotation.LastPerson; //이동하기 전에 있는 APerson
					// LastPerson is overwritten with the current editor before the command runs,
					// and the earlier value is passed along with the old position, so the command
					// has both states.
					target.Annotation.LastPerson = GetEditorName(); //APerson을 넣어주고

					this.commandStack.execute(new MovePinCommand(target, moveTracker.NewPosition, moveTracker.OldPosition, target.Annotation.LastPerson, previousPerson));
				}

				// This is overwritten by the pan result below when a pan is also active.
				e.Handled = moveTracker.Handled;
				moveTracker = null;
			}


			// panHandled keeps the pan result, because e.Handled is reassigned by the branches
			// below. It is used to keep a finished pan from clearing the selection.
			bool panHandled = false;

			if (panEffector != null)
			{
				panEffector.OnMouseButtonUp(e);
				panHandled = panEffector.Handled;
				e.Handled = panEffector.Handled;
				panEffector = null;
			}

			if (!e.Handled)
			{
				// Only a release that no drag or pan consumed updates leftClickedPosition, which
				// Ctrl+V uses as the paste point when nothing is selected.
				leftClickedPosition = e.GetPosition(imageCanvas);
			}


			if (editMode == EditMode.View)
			{

				if (sender is Pin)
				{
					Pin clicked = sender as Pin;

					// Modifiers are compared for equality, so a combination such as Shift+Control
					// matches none of these branches and falls to the plain SelectPin case.
					if (Keyboard.Modifiers == ModifierKeys.Shift)
					{
						pinSelection.SelectExtended(clicked);
						e.Handled = true;
					}
					else if (Keyboard.Modifiers == ModifierKeys.Control)
					{
						pinSelection.SelectFocus(clicked);
						e.Handled = true;
					}
					else if (Keyboard.Modifiers == ModifierKeys.Alt)
					{
                        if (!this.IsHistoryBrowsing())
                        {
                            // Alt-release on a pin creates a new pin at the pointer instead of
                            // selecting the pin under it.
                            var pt = e.GetPosition(imageCanvas);
                            CreatePin(pt);
                            e.Handled = true;
                        }			
					}
					else
					{
						SelectPin(clicked);
						e.Handled = true;
					}

				}
				else if (sender is Canvas)
				{
					// 핀이 아니고 캔버스일 때 핀의 선택을 해제해 준다.
					if (Keyboard.Modifiers != ModifierKeys.Shift && Keyboard.Modifiers != ModifierKeys.Control)
					{

						// A plain or Alt release on the canvas is handled here; Shift or Control
						// alone leave the selection unchanged.
						if (Keyboard.Modifiers == ModifierKeys.Alt)
						{
                            if (!this.IsHistoryBrowsing())
                            {
                                var pt = e.GetPosition(imageCanvas);
                                CreatePin(pt);
                                e.Handled = true;
                            }
						}
						else
						{
							// Skipped when the release ended a pan that was handled, so dragging
							// the view does not drop the selection.
							if (!panHandled)
							{
								pinSelection.DeselectAll();
								e.Handled = true;
							}
						}
					}
				}

			}
			else if (editMode == EditMode.Edit)
			{
				if (sender is Pin)
				{
					var pin = sender as Pin;

					// In Edit mode a single click selects the pin and opens its editor right away.
					SelectPin(pin);
					UpdateCommandUI();
					EditPin(pin);
					e.Handled = true;


				}

			}
            else if(editMode == EditMode.New)
            {

                if (sender is Pin)
                {
                    // In New mode a click on an existing pin still creates a new pin at the
                    // pointer, stacked over the old one.
                    var clicked = e.GetPosition(imageCanvas);
                    CreatePin(clicked);
                    e.Handled = true;
                }
                else if (sender is Canvas)
                {
                    leftClickedPosition = e.GetPosition(imageCanvas);
                    UpdateCommandUI();
                    CreatePin(leftClickedPosition);

                    e.Handled = true;
                }

            }
            else if(editMode == EditMode.Delete)
            {
                if (sender is Pin)
                {
                    var pin = sender as Pin;

                    DeletePin(pin);
                    e.Handled = true;
                }

            }

			UpdateCommandUI();
		}

		/// <summary>
		/// Any plain right press in a non-View mode cancels that mode by unchecking its button and
		/// raising its Click. Unlike the left-button case, this also covers New mode and presses on
		/// pins.
		/// </summary>
		private void imageCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// deselect menu button
			if (editMode != EditMode.View)
			{
				if (Keyboard.Modifiers == ModifierKeys.None)
				{
					if (editMode == EditMode.Edit)
					{
						editButton.IsChecked = false;
						editButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
					}
					else if (editMode == EditMode.New)
					{
						newButton.IsChecked = false;
						newButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
					}
					else if(editMode == EditMode.Delete)
					{
						deleteButton.IsChecked = false;
						deleteButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
					}
				}
			}
		}

		private void imageCanvas_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Stored on every right release in every mode, before any mode check.
			rightClickedPosition = e.GetPosition(imageCanvas);

			if (editMode == EditMode.View)
			{
				if (sender is Pin)
				{
					var clicked = sender as Pin;

					// Same modifier rules as the left release, except that Alt deletes the pin
					// under the pointer. Only that case marks the event handled, so the other
					// cases let the event keep routing.
					if (Keyboard.Modifiers == ModifierKeys.Shift)
					{
						pinSelection.SelectExtended(clicked);
					}
					else if (Keyboard.Modifiers == ModifierKeys.Control)
					{
						pinSelection.SelectFocus(clicked);
					}
					else if (Keyboard.Modifiers == ModifierKeys.Alt)
					{
                        if (!this.IsHistoryBrowsing())
                        {
                            DeletePin(clicked);
                            e.Handled = true;
                        }
					}
					else
					{
						SelectPin(clicked);
					}

				}
			}

			UpdateCommandUI();
		}

		private void imageCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			// After zooming, each pin's size is recomputed so the pins follow the new scale.
			zoomEffector.OnMouseWheel(e);

			foreach (var pin in pinCollection)
			{
				RefreshPinSize(pin);
			}


			UpdateStatusBar();


		}

		/// <summary>
		/// A window-level preview handler, so it runs before the focused control sees the key. Left
		/// and Right arrows click the previous and next buttons only when at least one pin is
		/// selected. The event is not marked handled, so the arrow key still reaches the focused
		/// control.
		/// </summary>
		private void cytoImageViewer_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Left)
			{
				if (pinSelection.Count > 0)
				{
					prevCytoButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
			}
			else if (e.Key == Key.Right)
			{
				if (pinSelection.Count > 0)
				{
					nextCytoButton.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
				}
			}
		}

        /// <summary>
        /// Ctrl shortcuts raise Click on the matching menu item, so each shortcut runs exactly the
        /// same code as its menu command.
        /// </summary>
        private void imageCanvas_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    this.selectAllMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                }
            }
            else if (e.Key == Key.C)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    this.copyMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                }
            }
            else if (e.Key == Key.V)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (!this.IsHistoryBrowsing())
                    {
                        // With a selection, the paste lands 10 units right of and 10 units below
                        // the first selected pin; for example, a pin at (100, 50) gives (110, 60).
                        // Without a selection, it lands at the last left-click position.
                        Point position;
                        if (pinSelection.Count > 0)
                        {
                            position = pinSelection[0].Position;
                            position += new Vector(10, 10);
                        }
                        else
                        {
                            position = this.leftClickedPosition;
                        }
                        this.PastePinFromClipboard(position);
                    }      			
                }
            }
            else if (e.Key == Key.X)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    this.cutMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                }
            }
            else if (e.Key == Key.Y)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    this.redoMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                }
            }
            else if (e.Key == Key.Z)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    this.undoMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                }
            }
            else if ((e.Key == Key.NumPad0 || e.Key == Key.D0) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                this.fitWithinViewMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            }
            else if (e.Key == Key.Delete)
            {
                // Delete has no modifier check and is not blocked during history browsing here;
                // the menu handler decides what to do.
                this.deletePinMenu.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            }
            else if(!this.IsHistoryBrowsing() && (RaiseJudgeCytoButton(e.Key, Key.NumPad1, "1") || RaiseJudgeCytoButton(e.Key, Key.NumPad2, "2")
                || RaiseJudgeCytoButton(e.Key, Key.NumPad3, "3") || RaiseJudgeCytoButton(e.Key, Key.NumPad4, "4")
                || RaiseJudgeCytoButton(e.Key, Key.NumPad5, "5") || RaiseJudgeCytoButton(e.Key, Key.NumPad6, "6")
                || RaiseJudgeCytoButton(e.Key, Key.NumPad7, "7") || RaiseJudgeCytoButton(e.Key, Key.NumPad8, "8")
                || RaiseJudgeCytoButton(e.Key, Key.NumPad9, "9") || RaiseJudgeCytoButton(e.Key, Key.NumPad0, "0")
                || RaiseJudgeCytoButton(e.Key, Key.Add, "+") || RaiseJudgeCytoButton(e.Key, Key.Subtract, "-")
                || RaiseJudgeCytoButton(e.Key, Key.Decimal, ".") || RaiseJudgeCytoButton(e.Key, Key.D1, "1")
                || RaiseJudgeCytoButton(e.Key, Key.D2, "2") || RaiseJudgeCytoButton(e.Key, Key.D3, "3")
                || RaiseJudgeCytoButton(e.Key, Key.D4, "4") || RaiseJudgeCytoButton(e.Key, Key.D5, "5")
                || RaiseJudgeCytoButton(e.Key, Key.D6, "6") || RaiseJudgeCytoButton(e.Key, Key.D7, "7")
                || RaiseJudgeCytoButton(e.Key, Key.D8, "8") || RaiseJudgeCytoButton(e.Key, Key.D9, "9")
                || RaiseJudgeCytoButton(e.Key, Key.D0, "0") || RaiseJudgeCytoButton(e.Key, Key.OemPeriod, ".")))
            {
                
            }

            UpdateCommandUI();
        }

        /// <summary>
        /// Returns true as soon as the key matches and a button in judgeCytoKeyStack shows
        /// keyString, even if that button is disabled and so is not clicked. Returns false when the
        /// key differs or no button shows that text.
        /// </summary>
        private Boolean RaiseJudgeCytoButton(Key key, Key keyOnButton, String keyString)
        {
            if (key == keyOnButton)
            {
                foreach (Button button in this.judgeCytoKeyStack.Children)
                {
                    if ((string)button.Content == keyString)
                    {
                        if (button.IsEnabled)
                        {
                            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        }
                        return true;
                    }
                }
            }
            return false;
        }


		/// <summary>
		/// A null pin is ignored. Otherwise leftClickedPosition moves to the pin, so a paste with
		/// no selection change lands there. The view pans only when the pin is outside it.
		/// </summary>
		private void SelectPin(Pin pin)
		{
			if (pin != null)
			{               
				pinSelection.Select(pin);
				leftClickedPosition = pin.Position;

				if (!IsPinWithinView(pin))
				{
                    
					this.PanViewOnPin(pin);
					UpdateCommandUI();
				}
                
			}
		}

		/// <summary>
		/// After selecting, it centers on pinSelection[0], which depends on the selection's order
		/// rather than the order of the list passed in. An empty result leaves the view and
		/// leftClickedPosition untouched.
		/// </summary>
		private void SelectPin(List<Pin> pins)
		{
			pinSelection.Select(pins);
			if (pinSelection.Count > 0)
			{
				var pin = pinSelection[0];
				leftClickedPosition = pin.Position;

				if (!IsPinWithinView(pin))
				{
					this.PanViewOnPin(pin);
					UpdateCommandUI();
				}
			}
		}

		private void DeselectPin(Pin pin)
		{
			pinSelection.Deselect(pin);
		}

		private void DeselectPin(List<Pin> pins)
		{
			pinSelection.Deselect(pins);
		}

        /// <summary>
        /// Finds the pin before the selection in sorted order: the slot just below the highest run
        /// of consecutive selected indices. For selected indices {3, 4, 7}, it returns index 6. For
        /// {3, 4}, it returns 2. For {0}, it computes -1 and returns null. With nothing selected,
        /// it returns the last pin.
        /// </summary>
        private Pin PrevPin()
        {
            var sorted = this.SortedPinCollection();
            if (sorted.Count > 0)
            {
                List<int> indices = new List<int>();
                foreach (var pin in this.pinSelection)
                {
                    // Selected pins that are not in the sorted list are skipped, so they do not
                    // affect the result.
                    var res = sorted.FindIndex(x => x == pin);
                    if (res != -1)
                    {
                        indices.Add(res);
                    }
                }
                indices.Sort();

                int nextIndex = sorted.Count - 1;

                for (int i = indices.Count - 1; i >= 0; i--)
                {
                    if (i > 0)
                    {
                        // True when the slot just below indices[i] is not selected, so it is the
                        // first free slot going downward.
                        if (indices[i] - 1 > indices[i - 1])
                        {
                            nextIndex = indices[i] - 1;
                            break;
                        }
                    }
                    else
                    {
                        nextIndex = indices[i] - 1;
                        break;
                    }
                }

                if (nextIndex >= 0 && nextIndex < sorted.Count)
                {
                    return sorted[nextIndex];
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same index walk as PrevPin to get num, then looks for a pin whose
        /// DisplayJudgement equals any of the passed strings. It returns the nearest such pin at or
        /// below num. If none exists there, it wraps to the highest-index match above num.
        /// </summary>
        private Pin PrevbuttonPin(String off_target, String mini_deviation00, String mini_deviation01, String mini_deviation02, 
            String mini_deviation03, String mini_deviation04, String mini_deviation05, String mini_deviation06, String mini_deviation07,
            String off_target00, String off_target01, String off_target02,
            String off_target03, String off_target04, String off_target05, String off_target06, String off_target07,
            String off_target08, String off_target09, String off_target10, String off_target11)
        {
            if (this.SortedPinCollection().Count > 0)
            {
                List<int> indices = new List<int>();
                foreach (var pin in this.pinSelection)
                {

                    var res = SortedPinCollection().FindIndex(x => x == pin);

                    if (res != -1)
                    {
                        indices.Add(res);
                    }

                }

                indices.Sort();

                int num = SortedPinCollection().Count - 1;
                for (int i = indices.Count - 1; i >= 0; i--)
                {
                    if (i > 0)
                    {
                        if (indices[i] - 1 > indices[i - 1])
                        {
                            num = indices[i] - 1;
                            break;
                        }
                    }
                    else
                    {
                        num = indices[i] - 1;
                        break;
                    }
                }
                // OrderByDescending on a bool is a stable sort that moves indices above num to the
                // front, keeping their order. LastOrDefault therefore prefers the highest match at
                // or below num. For example, with 10 pins, num 4, and matches at 2 and 8, it
                // yields 2; with a match only at 8, it yields 8.
                var match = this.SortedPinCollection().Select((value, index) => new
                {
                    value, index
                }).OrderByDescending(z => z.index > num).LastOrDefault(x => x.value.Annotation.DisplayJudgement.Equals(off_target) 
                || x.value.Annotation.DisplayJudgement.Equals(mini_deviation00) || x.value.Annotation.DisplayJudgement.Equals(mini_deviation01)
                || x.value.Annotation.DisplayJudgement.Equals(mini_deviation02) || x.value.Annotation.DisplayJudgement.Equals(mini_deviation03)
                || x.value.Annotation.DisplayJudgement.Equals(mini_deviation04) || x.value.Annotation.DisplayJudgement.Equals(mini_deviation05)
                || x.value.Annotation.DisplayJudgement.Equals(mini_deviation06) || x.value.Annotation.DisplayJudgement.Equals(mini_deviation07) 
                || x.value.Annotation.DisplayJudgement.Equals(off_target00) || x.value.Annotation.DisplayJudgement.Equals(off_target01)
                || x.value.Annotation.DisplayJudgement.Equals(off_target02) || x.value.Annotation.DisplayJudgement.Equals(off_target03)
                || x.value.Annotation.DisplayJudgement.Equals(off_target04) || x.value.Annotation.DisplayJudgement.Equals(off_target05)
                || x.value.Annotation.DisplayJudgement.Equals(off_target06) || x.value.Annotation.DisplayJudgement.Equals(off_target07)
                || x.value.Annotation.DisplayJudgement.Equals(off_target08) || x.value.Annotation.DisplayJudgement.Equals(off_target09)
                || x.value.Annotation.DisplayJudgement.Equals(off_target10)
                || x.value.Annotation.DisplayJudgement.Equals(off_target11));

                // When num is -1, because the first sorted pin is selected, the result is null
                // even if a match exists.
                if (num >= 0 && num < this.SortedPinCollection().Count)
                {     
                    if (match != null)
                    {
                        return this.SortedPinCollection()[match.index];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Mirror of PrevPin: returns the slot just above the lowest run of consecutive selected
        /// indices. For {2, 3, 6}, it returns index 4. With nothing selected, it returns the first
        /// pin. When the run ends at the last pin, the index equals Count and the result is null.
        /// </summary>
        private Pin NextPin()
        {
            var sorted = this.SortedPinCollection(); 
            if (sorted.Count > 0)
            {
                List<int> indices = new List<int>();
                foreach (var pin in this.pinSelection)
                {
                   
                    var res = sorted.FindIndex(x => x == pin);

                    if(res != -1)
                    {
                        indices.Add(res);
                    }

                }

                indices.Sort();

                int nextIndex = 0;
       
                for(int i = 0; i < indices.Count; i++)
                {
                    if(i < indices.Count - 1)
                    {
                        // True when the slot just above indices[i] is not selected, so it is the
                        // first free slot going upward.
                        if(indices[i] + 1 < indices[i + 1])
                        {
                            nextIndex = indices[i] + 1;
                            break;
                        }
                    }
                    else
                    {
                        nextIndex = indices[i] + 1;
                        break;
                    }
                }
                
                if (nextIndex >= 0 && nextIndex < sorted.Count)
                {                   
                    return sorted[nextIndex];
                }
            }

            return null;
        }

        /// <summary>
        /// Computes nextIndex as NextPin does, then returns the first pin at or after it whose
        /// DisplayJudgement equals any of the passed strings. There is no wraparound: with one pin
        /// selected at 3 and matches at 2 and 7, it yields 7; with a match only at 2, it yields
        /// null.
        /// </summary>
        private Pin NextPin(String off_target, String mini_deviation00, String mini_deviation01, String mini_deviation02,
            String mini_deviation03, String mini_deviation04, String mini_deviation05, String mini_deviation06, String mini_deviation07,
            String off_target00, String off_target01, String off_target02, 
            String off_target03, String off_target04, String off_target05, String off_target06, String off_target07,
            String off_target08, String off_target09, String off_target10, String off_target11)
        {
            if (this.SortedPinCollection().Count > 0)
            {
                List<int> indices = new List<int>();
                foreach (var pin in this.pinSelection)
                {
                    var res = this.SortedPinCollection().FindIndex(x => x == pin);
                    if (res != -1)
                    {
                        indices.Add(res);
                    }
                }

                indices.Sort();

                int nextIndex = 0;

                for (int i = 0; i < indices.Count; i++)
                {
                    if (i < indices.Count - 1)
                    {
                        if (indices[i] + 1 < indices[i + 1])
                        {
                            nextIndex = indices[i] + 1;
                            break;
                        }
                    }
                    else
                    {
                        nextIndex = indices[i] + 1;
                        break;
                    }
                }

                var match = this.SortedPinCollection().Select((value, index) => new
                {
                    value, index
                }).Where(z => z.index > nextIndex - 1).FirstOrDefault(x => x.value.Annotation.DisplayJudgement.Equals(off_target)
                || x.value.Annotation.DisplayJudgement.Equals(mini_deviation00) || x.value.Annotation.DisplayJudgement.Equals(mini_deviation01)
                || x.value.Annotation.DisplayJudgement.Equals(mini_deviation02) || x.value.Annotation.DisplayJudgement.Equals(mini_deviation03)
                || x.value.Annotation.DisplayJudgement.Equals(mini_deviation04) || x.value.Annotation.DisplayJudgement.Equals(mini_deviation05)
                || x.value.Annotation.DisplayJudgement.Equals(mini_deviation06) || x.value.Annotation.DisplayJudgement.Equals(mini_deviation07)
                || x.value.Annotation.DisplayJudgement.Equals(off_target00) || x.value.Annotation.DisplayJudgement.Equals(off_target01)
                || x.value.Annotation.DisplayJudgement.Equals(off_target02) || x.value.Annotation.DisplayJudgement.Equals(off_target03)
                || x.value.Annotation.DisplayJudgement.Equals(off_target04) || x.value.Annotation.DisplayJudgement.Equals(off_target05)
                || x.value.Annotation.DisplayJudgement.Equals(off_target06) || x.value.Annotation.DisplayJudgement.Equals(off_target07)
                || x.value.Annotation.DisplayJudgement.Equals(off_target08) || x.value.Annotation.DisplayJudgement.Equals(off_target09)
                || x.value.Annotation.DisplayJudgement.Equals(off_target10)
                || x.value.Annotation.DisplayJudgement.Equals(off_target11));

                // When nextIndex equals Count, because the selection reaches the last pin, the
                // result is null even if an earlier match exists.
                if (nextIndex >= 0 && nextIndex < this.SortedPinCollection().Count)
                {
                    if (match != null)
                    {
                        return this.SortedPinCollection()[match.index];
                    }
                }
            }

            return null;
        }
    }
}
