/*
 * Runs TCPConnect against a TcpListener on a loopback port chosen by the OS. The tests check the
 * single line TCPConnect sends for an analysis and how it maps the server's reply to
 * ReceiveMessage. ConnectThroughListener starts the listener and a pending accept before
 * connecting, so both ends of the connection exist before a test writes or reads. Each test closes
 * the client and stops its own listener, which is a new field for every test instance.
 */
using CytoDetectViewer.core.model;
using CytoDetectViewer.ui.viewer;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// ConnectSocket waits only 100 ms for the connection, so no other test may load the machine meanwhile.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CytoDetectViewer.Tests
{
    public class TCPConnectTests
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port; LocalEndpoint reports the real port only after
        /// Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        private int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private TcpClient ConnectThroughListener(TCPConnect connect)
        {
            listener.Start();
            Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
            Assert.True(connect.ConnectSocket("127.0.0.1", Port, 2000));
            Assert.True(accepted.Wait(2000));
            return accepted.Result;
        }

        [Fact]
        public void SendMessageSendsTheAnalysisAsOneLine()
        {
            var connect = new TCPConnect();
            using (TcpClient server = ConnectThroughListener(connect))
            {
                var image = new ImageTableData() { DirectoryPath = "/data", DirectoryName = "slide01", FileName = "img.svs" };

                Assert.True(connect.SendMessage("run1", image, ScriptSerializerTests.Model(), 0.5, "lung", "HE"));

                var reader = new StreamReader(server.GetStream(), Encoding.UTF8);
                // The line carries the same values as the script file, each ending in "|" after a
                // leading "|", with empty fields in fixed positions for settings the fixture
                // leaves unset; parameters 1, 3 and B fill separate slots with gaps between them.
                Assert.Equal("|/run1/slide01/|/run1/slide01/|/run1/slide01/||||img.svs|HE|lung|0.5|||modelA|hpB|mean_image.jpg"
                    + "|2|256|1|c(\"A\",\"B\")|0|1|||||0.5|1.5||3||||||||2|", reader.ReadLine());
                connect.Close();
                listener.Stop();
            }
        }

        [Theory]
        [InlineData("OK\r\n", TCPConnect.ReceiveMessage.OK)]
        [InlineData("ERROR\r\n", TCPConnect.ReceiveMessage.ERROR)]
        [InlineData("READY\r\n", TCPConnect.ReceiveMessage.READY)]
        public void ReceiveReadsTheServersAnswer(string answer, TCPConnect.ReceiveMessage expected)
        {
            var connect = new TCPConnect();
            using (TcpClient server = ConnectThroughListener(connect))
            {
                // Replies are ASCII words ended by CRLF.
                byte[] bytes = Encoding.ASCII.GetBytes(answer);
                server.GetStream().Write(bytes, 0, bytes.Length);

                Assert.Equal(expected, connect.Receive(2000));
                connect.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void ReceiveGivesNoneWhenTheServerIsSilent()
        {
            var connect = new TCPConnect();
            using (ConnectThroughListener(connect))
            {
                // A silent server yields NONE after the wait instead of an exception.
                Assert.Equal(TCPConnect.ReceiveMessage.NONE, connect.Receive(200));
                connect.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void WithoutAServerNothingIsSent()
        {
            // Starting and then stopping the listener gives a port that was just free and now has
            // nobody listening, so the connection is refused.
            listener.Start();
            int closedPort = Port;
            listener.Stop();
            var connect = new TCPConnect();

            Assert.False(connect.ConnectSocket("127.0.0.1", closedPort, 200));
            // After a failed connect, SendMessage returns false and Receive returns NONE rather
            // than throwing.
            Assert.False(connect.SendMessage("run1", new ImageTableData(), new ModelParameter(), 0.5, "lung", "HE"));
            Assert.Equal(TCPConnect.ReceiveMessage.NONE, connect.Receive(200));
        }
    }
}
