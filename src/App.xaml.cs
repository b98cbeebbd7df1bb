/*
 * Dispatches the command line. One argument opens the viewer window on an XML input file. Two
 * arguments open one of four list dialogs on an XML list file. Any other count, or an unknown
 * first word, shows the usage text and exits. Both modes turn the path into a full path, load it
 * through XmlFileUtility and write any result back to the same path. The viewer mode keeps running
 * after Startup returns, while the dialog modes run modally inside Startup and then shut down
 * explicitly.
 */
using CytoDetectViewer.core.fileio;
using CytoDetectViewer.core.model;
using CytoDetectViewer.ui.dialog;
using CytoDetectViewer.ui.viewer;
using System.Collections.ObjectModel;
using System.Windows;

namespace CytoDetectViewer
{
    /// <summary>
    /// 起動処理。引数が入力ファイル一つならビューアを、"server|model|camera|history 一覧ファイル" ならその設定ダイアログを開く
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Shown in an error box whenever no mode started: a wrong argument count, an unknown first
        /// word, or a file that could not be loaded.
        /// </summary>
        private const string USAGE = "使い方:\n" +
            "  CytoDetectViewer.exe <入力ファイル.xml>\n" +
            "  CytoDetectViewer.exe server|model|camera|history <一覧ファイル.xml>";

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            string[] args = e.Args;
            bool started = false;
            if (args.Length == 1)
            {
                started = StartViewer(args[0]);
            }
            else if (args.Length == 2)
            {
                // The dialogs are the only windows in this mode, so shutdown is made explicit and
                // closing a dialog does not end the application by itself; Shutdown below ends it
                // instead.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                // An unrecognised first word matches no case, so started stays false and the usage
                // text follows.
                switch (args[0])
                {
                    case "server":
                        started = EditList<ObservableCollection<AnalyzeServerData>>(args[1], list =>
                        {
                            AnalyzeServerDialog dialog = new AnalyzeServerDialog(list);
                            // Cancelling or closing the dialog gives null, which EditList treats
                            // as nothing to save.
                            return dialog.ShowDialog() == true ? dialog.GetResult() : null;
                        });
                        break;
                    case "model":
                        started = EditList<AnalyzeModelList>(args[1], list =>
                        {
                            AnalyzeModelDialog dialog = new AnalyzeModelDialog(list);
                            return dialog.ShowDialog() == true ? dialog.GetResult() : null;
                        });
                        break;
                    case "camera":
                        started = EditList<ObservableCollection<CameraInfoData>>(args[1], list =>
                        {
                            ChangeCameraDialog dialog = new ChangeCameraDialog(list);
                            return dialog.ShowDialog() == true ? dialog.GetResult() : null;
                        });
                        break;
                    case "history":
                        started = EditList<ObservableCollection<ExportHistoryData>>(args[1], list =>
                        {
                            // History is view-only: returning null means the list file is never
                            // rewritten.
                            new ExportHistoryDialog(list).ShowDialog();
                            return null;
                        });
                        break;
                }
            }

            if (!started)
            {
                MessageBox.Show(USAGE, "CytoDetectViewer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // ShowDialog blocks, so in the dialog modes all work is done once the switch returns
            // and the application ends here. The viewer mode keeps running with its window open.
            if (!started || args.Length == 2)
            {
                Shutdown();
            }
        }

        /// <summary>
        /// 入力ファイルを読み込んでビューアを表示する。「今後すべて同意する」の回答なら以後確認しないよう入力ファイルに残す
        /// </summary>
        private bool StartViewer(string inputFile)
        {
            // Resolved once against the current directory, so the save in the Closed handler
            // targets the same file that was loaded.
            inputFile = System.IO.Path.GetFullPath(inputFile);
            CytoImageViewer.CInputParameter input;
            // A file that loads but has no entries also counts as a failed start, and the caller
            // then shows the usage text.
            if (!XmlFileUtility.LoadXmlFile(inputFile, out input) || input.Entries.Count == 0)
            {
                return false;
            }

            CytoImageViewer viewer = new CytoImageViewer();
            viewer.InputParameter = input;
            // The handler writes back the same input object the viewer was given, with EditAgree_f
            // set, so later runs of that file carry the agreement.
            viewer.Closed += (s, args) =>
            {
                if (viewer.GetResult() == AgreeUseInfoDialog.AGREE_ALL)
                {
                    input.Header.EditAgree_f = true;
                    XmlFileUtility.SaveXmlFile(inputFile, input);
                }
            };
            // Show does not block, so Startup returns and the application runs until this window
            // closes.
            viewer.Show();
            return true;
        }

        /// <summary>
        /// 一覧ファイルを読み込んでダイアログに渡し、結果があれば同じファイルに保存する
        /// </summary>
        private bool EditList<T>(string listFile, System.Func<T, T> showDialog) where T : class
        {
            listFile = System.IO.Path.GetFullPath(listFile);
            T list;
            if (!XmlFileUtility.LoadXmlFile(listFile, out list))
            {
                return false;
            }

            // The dialog receives the loaded object and decides what is saved; it may return that
            // object, a new one, or null.
            T result = showDialog(list);
            if (result != null)
            {
                XmlFileUtility.SaveXmlFile(listFile, result);
            }
            // True even when nothing was saved, because loading succeeded and the caller should
            // not show the usage text.
            return true;
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Runs on every exit, including the exit after the usage message, and persists any
            // settings changed in the session.
            CytoDetectViewer.Properties.Settings.Default.Save();
        }
    }
}
