using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Device;
using Xunit;

namespace CBMCfg.Tests
{
    public class DeviceTests
    {
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static DeviceStandIn StartDevice(out string host)
        {
            int port = FreePort();
            host = "127.0.0.1:" + port;
            return new DeviceStandIn("127.0.0.1", port, Path.Combine(Path.GetTempPath(), "device-" + port));
        }

        [Fact]
        public void FileSentToTheDeviceComesBack()
        {
            using (StartDevice(out string host))
            {
                Gui.Run(() =>
                {
                    // The "ü" checks that non-ASCII text comes back unchanged.
                    Assert.True(new CommProgressForm(host, "user", "password").SendFile("model.cid", "<SCL>ü</SCL>"));
                    Assert.True(new CommProgressForm(host, "user", "password").GetFile("model.cid", out string contents));
                    Assert.Equal("<SCL>ü</SCL>", contents);
                });
            }
        }

        [Fact]
        public void MissingFileFailsWithAnErrorBox()
        {
            using (StartDevice(out string host))
            {
                Gui.Run(() =>
                {
                    Form box = null;
                    string contents = "";
                    Gui.Steps(() => { box = Gui.WaitFor("MessageBoxForm"); box.Close(); });
                    bool got = new CommProgressForm(host, "user", "password").GetFile("none.cid", out contents);
                    Gui.Check();

                    Assert.False(got);
                    // A failed GetFile sets contents to null, replacing the "" it was given.
                    Assert.Null(contents);
                    // The error box takes the main form's title and is owned by it.
                    Assert.Equal((Gui.Main.Text, Gui.Main), (box.Text, box.Owner));

                    // A caller that asks to ignore the failure gets no box.
                    box = null;
                    Gui.Steps(() => { box = Gui.WaitFor("MessageBoxForm"); box.Close(); });
                    // The third argument true suppresses the box, so box stays null.
                    got = new CommProgressForm(host, "user", "password").GetFile("none.cid", out contents, true);
                    Gui.Check();
                    Assert.Equal((false, (Form)null), (got, box));
                });
            }
        }

        [Fact]
        public void DetectionListsTheAnsweringDevice()
        {
            using (StartDevice(out string host))
            {
                Gui.Run(() =>
                {
                    // The prefilled address is replaced by the device that answers.
                    var list = new List<string> { "192.0.2.99" };
                    Assert.True(new CommProgressForm().DetectDevices("127.0.0.1", ref list));
                    Assert.Equal(new[] { "127.0.0.1" }, list);
                });
            }
        }

        [Fact]
        public void DetectionListsADeviceOnceAndKeepsTheListWhenNoneAnswers()
        {
            Gui.Run(() =>
            {
                var list = new List<string> { "192.0.2.99" };
                // With no answer DetectDevices returns false and leaves the list as it was.
                Assert.False(new CommProgressForm().DetectDevices("127.0.0.1", ref list));
                Assert.Equal(new[] { "192.0.2.99" }, list);

                // A device that answers twice.
                using (var twice = new UdpClient(new IPEndPoint(IPAddress.Any, DeviceStandIn.DiscoveryPort)))
                {
                    new Thread(() =>
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        twice.Receive(ref from);
                        byte[] reply = Encoding.ASCII.GetBytes("CBM");
                        twice.Send(reply, reply.Length, from);
                        twice.Send(reply, reply.Length, from);
                    }) { IsBackground = true }.Start();
                    Assert.True(new CommProgressForm().DetectDevices("127.0.0.1", ref list));
                }
                Assert.Equal(new[] { "127.0.0.1" }, list);
            });
        }
    }
}
