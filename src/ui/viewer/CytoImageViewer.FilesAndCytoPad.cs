/*
 * Holds the viewer window's helper routines for crosshair drawing, pin refresh and sizing, dialog
 * placement, annotation history, and file output, plus the click handlers of the cell-name pad.
 * Loading an annotation file installs annotationHistory, appends a working entry built from its
 * latest entry, and points annotationHistoryIndex at that last entry. IsHistoryBrowsing and
 * LookBackHistory work against the same list. Saving writes the whole history, then appends
 * another working entry, so later edits land in a new last entry. The annotation, revision-log and
 * count paths all come from InputParameter's base folder and its selected entry.
 */
using CytoDetectViewer.common;
using CytoDetectViewer.core.fileio;
using CytoDetectViewer.core.model;
using CytoDetectViewer.ui.control;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace CytoDetectViewer.ui.viewer
{
	/// <summary>
	/// CytoImageViewer.xaml の相互作用ロジック
	/// </summary>
	public partial class CytoImageViewer : Window
	{
		/// <summary>
		/// Picks one source in priority order: the first selected pin if it is visible, then the
		/// last left-click position if the crosshair option is on. Otherwise it clears both
		/// crosshairs. Only pinSelection[0] is used, even when several pins are selected.
		/// </summary>
		private void UpdateLocationCrossHair()
		{
			// 選択ピンがあればそこに、左クリック位置があればそこに、
			// 位置が未定義でなければそこにカーソル位置を表示する
			if (pinSelection.Count > 0 && pinSelection[0].IsVisible)
			{
				// 表示中（データグリッドの表示範囲内）のピンがある場合
				DrawLocationCrossHair(pinSelection[0]);
				DrawLocationCrossHairOnPiece(pinSelection[0]);
			}
			else if (showCrossHairEnabled) // クロスヘアの表示オプションが有効の場合
			{
				// NaN in either coordinate marks that no click has been recorded. In that case
				// nothing is drawn or cleared, so whatever crosshair was drawn before stays on
				// screen.
				if (!double.IsNaN(leftClickedPosition.X) && !double.IsNaN(leftClickedPosition.Y))
				{
					DrawLocationCrossHair(leftClickedPosition);
					DrawLocationCrossHairOnPiece(leftClickedPosition);
				}
			}
			else
			{
				// 表示オプションが無効の場合はクロスヘアを非表示にする
				ClearLocationCrossHair();
				ClearLocationCrossHairOnPiece();
			}
		}

		/// <summary>
		/// Covers every pin in pinCollection, not just the selected ones.
		/// </summary>
		private void RefreshAllPins()
		{
			RefreshPins(pinCollection);
		}

		private void RefreshPins(List<Pin> pins)
		{
			foreach (Pin p in pins)
			{
				p.Refresh();
			}
		}

		/// <summary>
		/// The scale is the inverse of the zoom when zoomed in, and 1 otherwise. For example, Zoom
		/// 4 gives 0.25, while Zoom 1 or 0.5 gives 1.0, so pins are never enlarged.
		/// </summary>
		private void RefreshPinSize(Pin pin)
		{
			var scaleValue = 1.0;
			if (zoomEffector.Zoom > 1.0)
			{
				scaleValue /= zoomEffector.Zoom;
			}

			pin.SetSize(scaleValue);
		}

		/// <summary>
		/// Each button's Tag holds the name key. Its Content is rebuilt from the current organ's
		/// name list in Globals.CytoEncoding. Every child of judgeCytoStack is cast to Button, so a
		/// child of any other type would throw here.
		/// </summary>
		private void RefreshCytoPad()
		{
			// ボタンの追加オプション用のパディングボタンを除いて表示名を再設定する
			foreach (Button button in judgeCytoStack.Children)
			{
				// object.Equals tolerates a null Tag. This match is exact, whereas the pad click
				// handlers compare against the skip name ignoring case.
				if (!object.Equals(button.Tag, CYTO_PAD_SKIP_OVER_NAME))
				{
					// 英語表記系の設定を見る
					button.Content = CellNameDataListHelper.CellNameInEncoding(Globals.GetOrganToCellNameList(Globals.OrganName), Globals.CytoEncoding, (string)button.Tag);
				}
			}
		}

		/// <summary>
		/// Calling Refresh on the default view re-runs its sort and filter, so rows whose names
		/// changed move into their proper place. It is skipped when nothing is bound.
		/// </summary>
		private void RefreshGridItems()
		{
			// CollectionViewSourceを得て更新することでリフレッシュする
			annotationGrid.Items.Refresh();
			if (annotationGrid.ItemsSource != null)
			{
				CollectionViewSource.GetDefaultView(annotationGrid.ItemsSource).Refresh();
			}
		}

		/// <summary>
		/// An index outside the entry list does nothing. Otherwise the canvas, pins and selection
		/// are all dropped, and the display is rebuilt from that entry's annotations.
		/// </summary>
		private void LookBackHistory(int index)
		{
			// 現在のアノテーションは保持されていないのでクリアして作り直す
			if (index >= 0 && index < annotationHistory.Entries.Count)
			{
				// 描画要素をこまめに消していくルートではバグってたのでまとめて消す
				imageCanvas.Children.Clear();
				// The selection is cleared too, because the pins it referred to are gone from the
				// canvas.
				pinCollection.Clear();
				pinSelection.Clear();

				annotationCollection = annotationHistory.Entries[index].Annotations;
				// アノテーションはクリアされているのでフィルタも空にする
				filteredCollection.Clear();
				// アノテーションから再作成
				foreach (Annotation anno in annotationCollection)
				{
					// Every annotation is added back, so any filter that was applied before is not
					// kept.
					filteredCollection.Add(anno);
				}

				CreatePinFrom(annotationCollection);
			}
		}

		private bool IsHistoryBrowsing()
		{
			// With three entries, index 2 gives false (viewing the working entry), while index 0
			// or 1 gives true. Load and save both reset the index to the last entry.
			return annotationHistoryIndex != annotationHistory.Entries.Count - 1;
		}

		/// <summary>
		/// The pin point plus DIALOG_DELTA_PIN is mapped from canvas to viewer coordinates, then
		/// shifted by the viewer's screen origin. The dialog's bottom edge sits at that point, with
		/// Top kept at or above 0. Left is capped so the right edge stays within the work-area
		/// width. For example, with a width of 1920, a 300-wide dialog and a computed x of 1800,
		/// Left becomes 1620.
		/// </summary>
		private void SetDialogPosition(Window dialog, Pin pin, Point pinPosition)
		{
			// Canvas上の座標をViewr内の座標に変換しつつ、ダイアログ用のオフセットを加算する
			var posInViewer = this.imageCanvas.TranslatePoint(pinPosition + DIALOG_DELTA_PIN, this.imageViewer);
			// スクリーン上のオブジェクトの座標を基準にすれば間違いなくダイアログの位置はViewer内に収まる
			var viewerTopLeft = this.imageViewer.PointToScreen(new Point());
			dialog.Left = Math.Min(viewerTopLeft.X + posInViewer.X, SystemParameters.WorkArea.Width - dialog.Width);
			dialog.Top = Math.Max(viewerTopLeft.Y + posInViewer.Y - dialog.Height, 0);
		}

		/// <summary>
		/// Puts the dialog's top-left at the menu item's screen top-left plus DIALOG_DELTA_MENU,
		/// with no clamping.
		/// </summary>
		private void SetDialogPosition(Window dialog, MenuItem menuItem)
		{
			// windowのサイズだけでなく矩形情報が欲しい場合はPointToScreenを使う
			Point scrPoint = menuItem.PointToScreen(new Point());

			dialog.Left = scrPoint.X + DIALOG_DELTA_MENU.X;
			dialog.Top = scrPoint.Y + DIALOG_DELTA_MENU.Y;
		}

		/// <summary>
		/// Aligns the dialog's right edge to the control's top-right corner and places the dialog
		/// above it, clamping both coordinates to 0. For example, a corner at (1000, 500), a
		/// 300×200 dialog and a zero delta give Left 700 and Top 300.
		/// </summary>
		private void SetDialogPosition(Window dialog, Control control)
		{
			// 右上の座標を取得して、ダイアログのサイズと微調整をする
			var scrPos = control.PointToScreen(new Point(control.ActualWidth, 0));
			dialog.Left = Math.Max((scrPos.X - dialog.Width + DIALOG_DELTA_CONTROL.X), 0);
			dialog.Top = Math.Max((scrPos.Y - dialog.Height + DIALOG_DELTA_CONTROL.Y), 0);
		}

		private bool ConfirmDiscardChanges()
		{
			// Returns false only when there are unsaved changes and the user answers No. Otherwise
			// the caller may go ahead and discard.
			if (commandStack.isSaveNeeded())
			{
				// メッセージボックスを開いて確認する
				if (MessageBox.Show(this, Properties.Resources.QUESTION_DISCARD_CHANGES, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					return false;
				}
			}

			return true;
		}

		private CellNameData AddToCytoNameList(string cytoName)
		{
			// The new entry uses the given text for all three name forms, with only the English
			// form checked and empty numeric text. No duplicate check is made, so adding an
			// existing name appends a second entry.
			var cellName = new CellNameData { CheckEn = true, CheckJp = false, CheckAb = false, English = cytoName, Japanese = cytoName, Abbreviation = cytoName, NumericText = "" };
			var cellList = Globals.GetOrganToCellNameList(Globals.OrganName);
			cellList.Add(cellName);

			// 変更内容をファイルに保存しておく
			CellNameSerializer serializer = new CellNameSerializer();
			// The whole organ list is rewritten to <OrganName>.txt under AppCellNameFolder.
			var cellnameFile = System.IO.Path.Combine(Globals.AppCellNameFolder, Globals.OrganName + ".txt");
			serializer.cellNameDataList = cellList;
			serializer.Save(cellnameFile);

			return cellName;
		}

		private Pin NewPin()
		{
			// Pin clicks and drags are wired to the canvas handlers, so pressing on a pin goes
			// through the same logic as pressing on the canvas.
			var pin = new Pin(imageCanvas);

			pin.MouseLeftButtonDown += imageCanvas_MouseLeftButtonDown;
			pin.MouseMove += imageCanvas_MouseMove;
			pin.MouseLeftButtonUp += imageCanvas_MouseLeftButtonUp;
			pin.MouseRightButtonUp += imageCanvas_MouseRightButtonUp;

			return pin;
		}

		private List<Pin> SortedPinCollection()
		{
			// Orders pins by the grid's current sorted and filtered view. Annotations hidden by
			// the filter, or without a pin, are left out. The result is empty when the grid is
			// unbound. Each annotation does a linear Find over pinCollection.
			var pins = new List<Pin>();
			if (annotationGrid.ItemsSource != null)
			{
				foreach (Annotation annotation in CollectionViewSource.GetDefaultView(annotationGrid.ItemsSource))
				{
					var pin = pinCollection.Find(x => x.Annotation == annotation);
					if (pin != null)
					{
						pins.Add(pin);
					}
				}
			}

			return pins;
		}

		private string GetEditorName()
		{
			// Falls back to the Windows user name when the CytoEditor setting is null or empty.
			// This name goes into rename commands and the revision log.
			if (string.IsNullOrEmpty(Properties.Settings.Default.CytoEditor))
			{
				return Environment.UserName;
			}

			return Properties.Settings.Default.CytoEditor;
		}

		private bool LoadAnnotationFile(out List<Annotation> annotations)
		{
			// On any failure, including a failed load or an exception from path building or
			// reading, the out value stays null and false is returned. Exceptions are logged.
			annotations = null;

			try
			{
				string annotationFile = System.IO.Path.Combine(
					InputParameter.Header.BaseFolder,
					InputParameter.Entries[InputParameter.Header.SelectedIndex].AnnotationPath);

				AnnotationSerializer annotationSerializer = new AnnotationSerializer();
				if (annotationSerializer.LoadFromFile(annotationFile))
				{
					// アノテーションのエントリーを変更してファイルに上書きするので
					// LoadFromFileでできた最新のアノテーションを記録しておく
					this.annotationHistory = annotationSerializer.AnnotationHistory;
					annotations = Annotation.CopyCollection(this.annotationHistory.Latest.Annotations);

					// 取り消し操作時にアノテーションを空にしてはいけない
					// 起動時の情報はコピーしておいて追加しておこう
					var workingEntry = new AnnotationHistory.Entry();
					workingEntry.Annotations = annotations;
					// Appending makes the working entry the last one. The index set next points at
					// it, so IsHistoryBrowsing is false right after loading.
					this.annotationHistory.Entries.Add(workingEntry);
					// 今見ているリストのインデックスを記録
					this.annotationHistoryIndex = this.annotationHistory.Entries.Count - 1;
				}
				else
				{
					return false;
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e.Message, e);
				return false;
			}

			return true;
		}

		private bool SaveAnnotationFile(List<Annotation> annotations)
		{
			try
			{
				// アノテーションの内容を保存
				AnnotationSerializer annotationSerializer = new AnnotationSerializer();
				annotationSerializer.AnnotationHistory = this.annotationHistory;
				string annotationFile = System.IO.Path.Combine(
					InputParameter.Header.BaseFolder,
					InputParameter.Entries[InputParameter.Header.SelectedIndex].AnnotationPath);
				if (annotationSerializer.SaveToFile(annotationFile))
				{
					// Runs only after the main file was written. If it throws, false is returned
					// even though the annotation file was already saved.
					annotationSerializer.CreateFile(annotationFile + "_new");

					// 保存時に異なるエントリーで上書きしてしまうので最新のを複製しておく
					annotations = Annotation.CopyCollection(this.annotationHistory.Latest.Annotations);
					var workingEntry = new AnnotationHistory.Entry();
					workingEntry.Annotations = annotations;
					// A new working entry is appended after each successful save, and the index
					// moves to it. If saving fails, the history and index are left as they were.
					this.annotationHistory.Entries.Add(workingEntry);
					// 今見ているリストのインデックスを記録
					this.annotationHistoryIndex = this.annotationHistory.Entries.Count - 1;
				}
				else
				{
					// 保存できなくても閉じののはちょっと違う
					return false;
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e.Message, e);
				// 保存できなかった理由をトレース
				return false;
			}

			return true;
		}

		private bool SaveCountFile(List<Annotation> annotations)
		{
			try
			{
				// Countファイルに保存する内容を用意する
				Dictionary<string, CountData> counts = new Dictionary<string, CountData>();
				// Counts annotations per Judgement. A null Judgement makes ContainsKey throw,
				// which ends in the catch and a false result. An empty list saves an empty
				// dictionary.
				foreach (Annotation anno in annotations)
				{
					string name = anno.Judgement;
					if (counts.ContainsKey(name))
					{
						counts[name].Number++;
					}
					else
					{
						var data = new CountData();
						data.Name = name;
						data.Number = 1;
						// 比率は他の要素が増えると変わるので後で派生する
						counts.Add(name, data);
					}
				}
				// 比率を入れる
				foreach (string key in counts.Keys)
				{
					// 浮動小数点の型で丸めると割り切れなくなるという問題があるらしいのでdoubleにキャストして計算
					// 桁数はとりあえず一番表示がまとまりそうな小数点以下2桁とする
					// 最終的には文字列でSerializerには渡すので丸めた数値をこの位置で出力する
					var ratio = Math.Round((double)(counts[key].Number * 100) / (double)annotations.Count, 2);
					// The ratio is the count times 100 divided by the total, rounded to two places
					// with Math.Round's default to-even rule. For example, judgements A, A, B give
					// A 66.67 and B 33.33. ToString follows the current culture's decimal
					// separator.
					counts[key].Ratio = ratio.ToString();
				}

				// Countファイルに保存
				var annoInfo = InputParameter.Entries[InputParameter.Header.SelectedIndex];
				// The count data is saved into the folder that holds the annotation file.
				var rootPath = System.IO.Path.GetDirectoryName(System.IO.Path.Combine(InputParameter.Header.BaseFolder, annoInfo.AnnotationPath));
				CountInfoSerializer serializer = new CountInfoSerializer();
				serializer.Save(rootPath, counts);
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e.Message, e);
				return false;
			}

			return true;
		}

		private bool SaveAnnotationRevisedFile()
		{
			// 保存先ファイル名を取得
			string annotationFile = System.IO.Path.Combine(
				InputParameter.Header.BaseFolder,
				InputParameter.Entries[InputParameter.Header.SelectedIndex].AnnotationPath + ".revised");

			// 最後の更新日時を[yyyy/MM/dd HH:mm:ss]フォーマットで取得
			string timestamp = DateTime.Now.ToString(@"yyyy/MM/dd HH:mm:ss");

			// 保存先ファイルをオープン(無ければ新規作成、あれば追記)
			try
			{
				// Creates the .revised file when it is missing and appends to it otherwise, so
				// each save adds one line. FileShare.ReadWrite lets other handles stay open on it.
				// The "/" in the timestamp format is replaced by the current culture's date
				// separator.
				using (FileStream fs = new FileStream(annotationFile,
					(File.Exists(annotationFile) == false) ? FileMode.Create : FileMode.Append,
					FileAccess.Write,
					FileShare.ReadWrite))
				{
					// Each line is Shift-JIS text in the form time, a tab, then the editor name.
					using (StreamWriter sw = new StreamWriter(fs, Encoding.GetEncoding("Shift-JIS")))
					{
						// 書き込み最終日時#TAB#編集者名の書式で書き込み
						sw.WriteLine($"{timestamp}\t{GetEditorName()}");
					}
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e.Message, e);
				return false;
			}

			return true;
		}

		private string LoadAnnotationRevisedFile()
		{
			string lastEditLog = string.Empty;

			// 読込先ファイル名を取得
			string annotationFile = System.IO.Path.Combine(
				InputParameter.Header.BaseFolder,
				InputParameter.Entries[InputParameter.Header.SelectedIndex].AnnotationPath + ".revised");
			// 読込先ファイルが存在するかチェック
			if (!File.Exists(annotationFile))
			{
				// A missing log is logged only as info and gives an empty string.
				Logger.Instance.Info("アノテーションファイルが存在しません。");
				return string.Empty;
			}

			// 読込先ファイルをオープン
			try
			{
				// This opens with the default ReadWrite access, so a file that another process
				// holds open for writing makes the open fail. The failure is logged and an empty
				// string is returned.
				using (FileStream fs = new FileStream(annotationFile, FileMode.Open))
				{
					using (StreamReader sr = new StreamReader(fs, Encoding.GetEncoding("Shift-JIS")))
					{
						// Only the last line read is kept. For the lines "t1\tA" and "t2\tB" it
						// keeps "t2\tB". A blank final line counts as the last line.
						string editLog = sr.ReadLine();

						while (editLog != null)
						{
							lastEditLog = editLog;
							editLog = sr.ReadLine();
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.Instance.Error(e.Message, e);
				return String.Empty;
			}

			// Returns the text before the first tab, which is the timestamp. An empty file leaves
			// lastEditLog empty and Split yields one empty item. A missing file, a read error and
			// an empty file therefore all give an empty string.
			string[] items = lastEditLog.Split('\t');

			return items[0];
		}

		public int GetResult()
		{
			// Returns valuesEditAgree as it stands when called.
			return valuesEditAgree;
		}

		#region CytoPad関連のコールバック

		private void mini_deviation00_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The button's Tag is reloaded from miniDeviation00 on every click, before the
				// sender's Tag is read below, so the pad always uses the field's current name.
				mini_deviation00.Tag = miniDeviation00;
				var button = sender as Button;
				// A Tag equal to the skip name, in any letter case, forwards the click to
				// nextCytoButton and changes no names.
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					// The next pin is looked up before the rename runs. The call passes offTarget
					// plus all eight miniDeviation and twelve offTarget names. Every pad handler
					// passes this same list.
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					// Every selected pin gets the button's name through commandStack, together
					// with the editor name from GetEditorName.
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					// The grid is refreshed so that sort and filter reflect the new names.
					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						// Selecting the next pin changes the selection, so the command UI is
						// updated a second time afterwards.
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					// Raising ClickEvent runs nextCytoButton's Click handlers as if it had been
					// pressed.
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void mini_deviation01_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Same flow as mini_deviation00_Click, with the name taken from miniDeviation01.
				mini_deviation01.Tag = miniDeviation01;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void mini_deviation02_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Same steps as the first pad handler, using miniDeviation02 as the Tag.
				mini_deviation02.Tag = miniDeviation02;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void mini_deviation03_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The name comes from miniDeviation03; the skip, lookup, rename and select steps
				// match mini_deviation00_Click.
				mini_deviation03.Tag = miniDeviation03;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void mini_deviation04_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Uses miniDeviation04, reloaded on each click; otherwise identical to the other
				// pad handlers.
				mini_deviation04.Tag = miniDeviation04;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void mini_deviation05_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// miniDeviation05 becomes the Tag before the skip check, as in the other handlers.
				mini_deviation05.Tag = miniDeviation05;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void mini_deviation06_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Handles the miniDeviation06 name with the shared pad flow.
				mini_deviation06.Tag = miniDeviation06;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void mini_deviation07_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The last miniDeviation button; its Tag is miniDeviation07.
				mini_deviation07.Tag = miniDeviation07;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void off_target00_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The first offTarget pad button. Its Tag is offTarget00, and the flow is the same
				// as for the miniDeviation buttons.
				off_target00.Tag = offTarget00;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void off_target01_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Tag is taken from offTarget01; the rename and next-pin steps are unchanged.
				off_target01.Tag = offTarget01;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void off_target02_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Uses offTarget02 as the name applied to the selected pins.
				off_target02.Tag = offTarget02;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void off_target03_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// offTarget03 is set as the Tag on each click before the comparison.
				off_target03.Tag = offTarget03;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void off_target04_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Same pad flow, using the offTarget04 name.
				off_target04.Tag = offTarget04;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}

		private void off_target05_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// Tag comes from offTarget05. A skip-name value forwards to nextCytoButton; any
				// other value renames the selection and moves to the next pin.
				off_target05.Tag = offTarget05;
				var button = sender as Button;
				if (!string.Equals((string)button.Tag, CYTO_PAD_SKIP_OVER_NAME, StringComparison.OrdinalIgnoreCase))
				{
					var nextPin = NextPin(offTarget, miniDeviation00, miniDeviation01, miniDeviation02, miniDeviation03, miniDeviation04, miniDeviation05, miniDeviation06, miniDeviation07
						, offTarget00, offTarget01, offTarget02, offTarget03, offTarget04, offTarget05, offTarget06, offTarget07, offTarget08, offTarget09, offTarget10, offTarget11);
					commandStack.execute(new ChangeCytoNamesCommand(pinSelection, (string)button.Tag, GetEditorName()));

					RefreshGridItems();
					UpdateCommandUI();

					if (nextPin != null)
					{
						this.SelectPin(nextPin);
						UpdateCommandUI();
					}
				}
				else
				{
					this.nextCytoButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion
	}
}
