using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace CustomActions.Tests
{
    public class SampleNameTests : IDisposable
    {
        const string Product = "Acme Mail for .NET";
        const string SampleFile = Product + " 4.5.0.0 Samples.zip";
        readonly byte[] Sample = new byte[20000];
        readonly HttpListener Server = new HttpListener();
        readonly string Address;

        public SampleNameTests()
        {
            new Random(1).NextBytes(Sample);
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Server.Prefixes.Add(Address + "/");
            Server.Start();
            Task.Run(() => Serve());
        }

        /// <summary>Serves /samples/&lt;SampleFile&gt;, with its Content-Length, and 404 for anything else.</summary>
        void Serve()
        {
            while (Server.IsListening)
            {
                HttpListenerContext context;
                try { context = Server.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                if (Uri.UnescapeDataString(context.Request.Url.AbsolutePath) == "/samples/" + SampleFile)
                {
                    context.Response.ContentLength64 = Sample.Length;
                    context.Response.OutputStream.Write(Sample, 0, Sample.Length);
                }
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        [Fact]
        public void SampleNameDownloadsTheSamplesAndLinksThem()
        {
            string shortcuts = Installer.ShortcutsDir(Product, "4.5.0");
            Directory.CreateDirectory(shortcuts);
            using (Installer installer = new Installer(Address))
            {
                string target = installer.Dir + "/Samples/";

                installer.Run("Install", "SampleName", SampleFile, target, installer.Dir + "/Common/");

                Assert.Equal(Sample, File.ReadAllBytes(target + SampleFile));
                ShellLink link = new ShellLink(shortcuts + "Samples.lnk");
                Assert.Equal(target + SampleFile + @"\", link.Target);
                Assert.Equal(target + SampleFile + @"\", link.WorkingDirectory);
                Assert.Equal("Link to " + Product + " Samples", link.Description);
                Assert.True(link.Directory);
                Assert.Equal(ShellLink.LinkDisplayMode.edmNormal, link.DisplayMode);
            }
            File.Delete(shortcuts + "Samples.lnk");
        }

        [Fact]
        public void SampleTheServerLacksShowsTheInterruptedBox()
        {
            using (Installer installer = new Installer(Address))
                installer.ExpectBox("The sample download was interrupted.", "Install", "SampleName", Product + " 4.5.0.0 Missing.zip", installer.Dir + "/Samples/", installer.Dir + "/Common/");
        }

        public void Dispose()
        {
            Server.Close();
        }
    }
}
