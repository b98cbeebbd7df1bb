/*
 * Connects to an analysis server over TCP, sends it one request line built from image, model and
 * cell-selection settings, and polls for a reply that starts with OK, ERROR or READY.
 * ConnectSocket creates the client and sets the shared stream field ns, which SendMessage writes
 * to and Receive reads from, so a connection has to be made first. The request is UTF-8 text
 * terminated by CRLF, with fields separated by '|', and Close shuts the client down.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CytoDetectViewer.core.model;
using CytoDetectViewer.common;
using CytoDetectViewer.Properties;

namespace CytoDetectViewer.ui.viewer
{
    public class TCPConnect
    {

        // コネクション確立用
        private TcpClient tcp;

        // ストリーム
        private NetworkStream ns;
        /// <summary>
        /// Signalled by ConnectCallback when the asynchronous connect completes, and reset before
        /// each attempt so a signal from an earlier attempt is not counted.
        /// </summary>
        private ManualResetEvent _connect = new ManualResetEvent(false);

        public enum ReceiveMessage
        {
            READY,
            OK,
            ERROR,
            NONE
        }

        /// <summary>
        /// This only wakes the waiting thread, so a refused connection also sets the event. That
        /// failure then surfaces when GetStream throws on the unconnected client, and the catch in
        /// ConnectSocket handles it.
        /// </summary>
        private void ConnectCallback(IAsyncResult result)
        {
            _connect.Set();
        }

        // サーバーに接続する
        public bool ConnectSocket(string ipAddress, int portNum, int timeout)
        {

            bool connected = false;

            try
            {
                // Any earlier client is closed first, so repeated calls do not leave old sockets
                // open.
                if (tcp != null)
                {
                    tcp.Close();
                    tcp = null;
                }

                tcp = new TcpClient();
                _connect.Reset();
                tcp.BeginConnect(ipAddress, portNum, ConnectCallback, tcp);

                Logger.Instance.Info("UseServerIP" + ipAddress);

                // 制限時間内に接続されなかったらErrorにする
                if (!_connect.WaitOne(100))
                {
                    // The wait above is a fixed 100 ms. The timeout argument is used only for the
                    // stream's read and write timeouts below.
                    tcp.Close();
                    tcp = null;
                    Logger.Instance.Error("接続エラー");
                    // Throwing here sends control to the catch, which logs again and returns
                    // false.
                    throw new SocketException();
                }
                else
                {
                    // 接続エラーが出ないことが確認できたら、Streamを取り直す？
                    Thread.Sleep(1000);
                    // ns is replaced on every successful connect, and later calls to SendMessage
                    // and Receive use the newest stream.
                    ns = tcp.GetStream();
                    ns.ReadTimeout = timeout;
                    ns.WriteTimeout = timeout;
                    connected = true;
                }

            }
            catch(Exception ex)
            {
                // Any failure closes tcp, leaves it null and returns false.
                Logger.Instance.Error(ex.Message, ex);
                tcp?.Close();
                tcp = null;
            }

            return connected;
        }

        //通信
        public bool SendMessage(string analyzeFolderName, ImageTableData imageTableData, ModelParameter modelParameter, double cameraInfo, string organName, string stainName)
        {
            bool sent = false;

            try
            {
                // For example, analyzeFolderName "A" and DirectoryName "C:\x\slide1" give
                // "/A/slide1/". GetFileName takes the last path segment, so a directory name that
                // ends in a separator yields an empty segment.
                string basePathText = @"/" + analyzeFolderName + "/" + System.IO.Path.GetFileName(imageTableData.DirectoryName) + "/";
                string sendMessageText = string.Empty;
                // Each AddMessage call adds its count of '|' separators and then the value. Three
                // calls with count 1 give "|base|base|base", and the next call with count 3 adds
                // "|||name", which leaves two empty fields before the file name.
                AddMessage(ref sendMessageText, basePathText, 1);
                AddMessage(ref sendMessageText, basePathText, 1); //データの場所
                AddMessage(ref sendMessageText, basePathText, 1); //学習済みモデルの場所
                AddMessage(ref sendMessageText, Settings.Default.ServerSystemPath, 1); //オペレーティングシステム
                AddMessage(ref sendMessageText, imageTableData.FileName, 3);  //WSIファイル

                AddMessage(ref sendMessageText, stainName, 1); //染色情報
                AddMessage(ref sendMessageText, organName, 1); //臓器選択
                AddMessage(ref sendMessageText, cameraInfo.ToString(), 1); //光学系情報

                AddMessage(ref sendMessageText, modelParameter.ModelName, 3);         //モデル選択
                AddMessage(ref sendMessageText, modelParameter.HPModelName, 1);         //モデル選択
                // A null or empty mean image name falls back to a fixed default file name.
                if(String.IsNullOrEmpty(modelParameter.MeanImageFileName))
                    AddMessage(ref sendMessageText, @"mean_image.jpg", 1);
                else
                    AddMessage(ref sendMessageText, modelParameter.MeanImageFileName, 1);

                AddMessage(ref sendMessageText, modelParameter.TrimmingSelectIndex.ToString(), 1);              //領域指定//LUNGINと同一
                AddMessage(ref sendMessageText, modelParameter.GridInterval, 1);                    //タイルのグリッド//LUNGINと同一 切り出し画像のサイズ
                AddMessage(ref sendMessageText, modelParameter.TargetCorrectionIndex.ToString(), 1);              //対象亜型

                string cellListText = String.Empty;
                int checkedCount = 0;
                ObservableCollection<CheckCellData> checkedCells = new ObservableCollection<CheckCellData>();
                // Selected cells count only when an organ name is given. With no organ, or no
                // checked entries, the field is "0".
                if (!String.IsNullOrEmpty(organName))
                {
                    if(modelParameter.MarkingList != null)
                    {
                        foreach (CheckCellData data in modelParameter.MarkingList)
                        {
                            if (data.Check)
                            {
                                ++checkedCount;
                                checkedCells.Add(data);
                            }
                        }
                    }
                }
                if (checkedCount == 0)
                {
                    cellListText = "0";
                }
                else
                {
                    cellListText = "c(";
                    foreach (CheckCellData cgData in checkedCells)
                    {
                        if (cgData.Check)
                        {
                            cellListText += "\"" + cgData.CellName + "\",";
                        }
                    }
                    // checkedCount > 0 guarantees at least one trailing comma, which this removes.
                    // For example, checked names a and b produce c("a","b").
                    cellListText = cellListText.Substring(0, cellListText.Length - 1);
                    cellListText += ")";
                }
                AddMessage(ref sendMessageText, cellListText, 1);                                            //異常判定対象細胞//LUNGINと同一



                // The same "0" or c(...) rule is applied to ExcludeList, starting from cleared
                // values.
                cellListText = string.Empty;
                checkedCount = 0;
                checkedCells = new ObservableCollection<CheckCellData>();
                if (!String.IsNullOrEmpty(organName))
                {
                    if(modelParameter.ExcludeList != null)
                    {
                        foreach (CheckCellData data in modelParameter.ExcludeList)
                        {
                            if (data.Check)
                            {
                                ++checkedCount;
                                checkedCells.Add(data);
                            }
                        }
                    }
                }
                if (checkedCount == 0)
                {
                    cellListText = "0";
                }
                else
                {
                    cellListText = "c(";
                    foreach (CheckCellData cgData in checkedCells)
                    {
                        if (cgData.Check)
                        {
                            cellListText += "\"" + cgData.CellName + "\",";
                        }
                    }
                    cellListText = cellListText.Substring(0, cellListText.Length - 1);
                    cellListText += ")";
                }
                AddMessage(ref sendMessageText, cellListText, 1);                                            //除外細胞//LUNGINと同一

                AddMessage(ref sendMessageText, modelParameter.Wsi, 1);            //標本サイズ//LUNGINと同一
                // Five separators come before the cutoff value, which leaves four empty fields.
                AddMessage(ref sendMessageText, modelParameter.ParamCutoff, 5);
                int vacantNum = 0;
                char previousNo = '0';
                // Each parameter's single-character No sets its position. The separator count is
                // the gap from the previous No, so missing numbers become empty fields.
                foreach (ParameterData data in modelParameter.ParameterList)
                {
                    char[] noChars = data.No.ToCharArray();
                    // Entries whose No is longer than one character are skipped entirely.
                    if (noChars.Length == 1)
                    {
                        if (previousNo < 'A' && 'A' <= noChars[0])
                        {
                            // On the first letter after the digits, the remaining digit slots up
                            // to '9' are padded. previousNo then becomes '@', the character before
                            // 'A'. For example, if the previous No is '7' and the next is 'B',
                            // this adds "||", and 'B' - '@' = 2 adds "||value".
                            vacantNum = '9' - previousNo;
                            AddMessage(ref sendMessageText, string.Empty, vacantNum);
                            previousNo = '@';
                        }
                        vacantNum = noChars[0] - previousNo;
                        AddMessage(ref sendMessageText, data.Value.ToString(), vacantNum);
                        previousNo = noChars[0];
                    }
                }
                // A closing separator ends the field list before the CRLF is appended.
                sendMessageText += "|";
                sent = true;

                // The CRLF marks the end of the request.
                byte[] sendMessage = Encoding.UTF8.GetBytes(sendMessageText + "\r\n");
                ns.Write(sendMessage, 0, sendMessage.Length);
            }
            catch (Exception ex)
            {
                // This also covers a failed write after sent was set to true, and ns being unset
                // when no connection was made.
                sent = false;
                Logger.Instance.Error(ex.Message, ex);
            }
            return sent;
        }

        public void Close()
        {
            // Only the client is closed. The fields stay set, and ConnectSocket will close this
            // client again before making a new one.
            if (tcp != null)
                tcp.Close();
        }
        /// <summary>
        /// Appends vacantNum separators and then the message, so a count of 0 appends the message
        /// with no separator. source is passed by ref, so each call extends the caller's string.
        /// </summary>
        private void AddMessage(ref string source, string message, int vacantNum)
        {
            for (int i = 0; i < vacantNum; i++)
                source += "|";
            source += message;
        }
        /// <summary>
        /// Polls the stream without waiting between checks, until a reply is recognised and no more
        /// data is pending, or readTimeout milliseconds pass. It returns NONE on timeout or on any
        /// exception, including when no stream has been set.
        /// </summary>
        public ReceiveMessage Receive(int readTimeout)
        {

            ReceiveMessage ret = ReceiveMessage.NONE;

            try
            {
                string str = string.Empty;
                bool Receivedata = false;
                // The buffer is reused for every read. A shorter read leaves bytes from an
                // earlier, longer read after the new ones, and the decoded string always covers
                // all 256 bytes.
                byte[] buffer = new byte[256];
                Stopwatch sw = new Stopwatch();
                sw.Start();
                do
                {
                    // The timeout is checked on each pass. It can also end the loop after a reply
                    // was recognised, if data keeps arriving, and then ret is reset to NONE.
                    if (sw.Elapsed.TotalMilliseconds > readTimeout)
                    {
                        ret = ReceiveMessage.NONE;
                        if (buffer.Length > 1)
                        {
                            str = Encoding.ASCII.GetString(buffer);
                        }
                        Logger.Instance.Warn("受信タイムアウト:");
                        Logger.Instance.Info("Text:" + str);
                        break;
                    }

                    //受信データがあるか確認
                    if (ns.DataAvailable)
                    {
                        // The byte count that Read returns is not used. The whole buffer is
                        // decoded, and StartsWith only looks at the front of it.
                        ns.Read(buffer, 0, buffer.Length);

                        if (buffer.Length > 1)
                        {
                            str = Encoding.ASCII.GetString(buffer);
                            // Only the first bytes decide the result. For example, a reply
                            // beginning "OK\r\n" gives OK, and text matching none of the three
                            // words keeps the loop polling.
                            if (str.StartsWith("OK"))
                            {
                                ret = ReceiveMessage.OK;
                                Receivedata = true;
                            }
                            else if (str.StartsWith("ERROR"))
                            {
                                ret = ReceiveMessage.ERROR;
                                Receivedata = true;
                            }
                            else if (str.StartsWith("READY"))
                            {
                                ret = ReceiveMessage.READY;
                                Receivedata = true;
                            }
                        }
                    }
                } while (ns.DataAvailable || Receivedata == false);
            }
            catch (Exception ex)
            {
                // The exception is logged, and ret keeps its last value.
                Logger.Instance.Error(ex.Message, ex);
            }

            return ret;
        }


    }
}
