/*
 * Tests an AwesomiumBrowser on a shown form against the Awesomium.Mono types in the test build.
 * Each test gets its own temporary folder, browser and form from the constructor, and Dispose
 * closes the browser, the form and the folder. The browser's four events append text lines to
 * events, and the tests compare these lines with the sequences they expect. Nothing loads until
 * Pump calls browser.Test and lets WinForms handle its messages, so every Navigate, Back or
 * Forward is followed by a Pump before the asserts. Pages are written as files and opened by file
 * URI; one test serves a page behind Basic authentication from a local HttpListener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Awesomium.Mono;
using Xunit;

namespace Zenlefen.Launcher.Controls.Tests
{
    public class AwesomiumBrowserTests : IDisposable
    {
        /// <summary>
        /// A random folder name keeps each test's pages apart.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly AwesomiumBrowser browser = new AwesomiumBrowser();
        readonly Form form;
        readonly List<string> events = new List<string>();

        public AwesomiumBrowserTests()
        {
            Directory.CreateDirectory(dir);
            form = Host.Show(browser, 320, 240);
            browser.BeginNavigation += (s, url) => events.Add("begin " + url);
            browser.LoadCompleted += s => events.Add("loaded");
            browser.BackDoorMessageReceived += (s, message) => events.Add("message " + message);
            browser.CloseWasRequested += s => events.Add("close");
            // The handlers are attached before Init, and one Pump follows, so the first test can
            // check that Init on its own completes no load.
            browser.Init(true, null);
            Pump();
        }

        public void Dispose()
        {
            // The browser is closed before its form is disposed; the folder is deleted with all
            // the pages written into it.
            browser.Close();
            form.Dispose();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Each assert after a Pump expects a whole navigation, from begin to loaded, to have run
        /// within this single call.
        /// </summary>
        void Pump()
        {
            browser.Test();
            Application.DoEvents();
        }

        /// <summary>
        /// Writes the HTML to dir/name and returns its file URI; a second call with the same name
        /// overwrites the page.
        /// </summary>
        string Page(string name, string html)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, html);
            return new Uri(path).AbsoluteUri;
        }

        void Load(string url)
        {
            // Clearing first leaves only this navigation's events for the asserts.
            events.Clear();
            browser.Navigate(url);
            Pump();
        }

        [Fact]
        public void NavigateLoadsAPageAndReportsIt()
        {
            // Init and the constructor's Pump must not have reported a load.
            Assert.DoesNotContain("loaded", events);
            string a = Page("a.html", "<html><title>A</title>page A</html>");
            events.Clear();
            browser.Navigate(a);
            // IsLoading is expected to be true between Navigate and the Pump that runs the load,
            // and false after it.
            Assert.True(browser.IsLoading);
            Pump();
            Assert.Equal(new[] { "begin " + a, "loaded" }, events);
            Assert.Equal("<html><title>A</title>page A</html>", browser.MostRecentPageContents);
            Assert.False(browser.IsLoading);
            Assert.True(browser.HasTitle);

            string b = Page("b.html", "page B");
            // Setting URL is expected to navigate as Navigate does, and HasTitle then follows the
            // new page, which has no title tag.
            browser.URL = b;
            Pump();
            Assert.Equal("page B", browser.MostRecentPageContents);
            Assert.False(browser.HasTitle);

            string missing = new Uri(Path.Combine(dir, "missing.html")).AbsoluteUri;
            // A missing file gives no "loaded" event, and MostRecentPageContents keeps the
            // previous page.
            Load(missing);
            Assert.DoesNotContain("loaded", events);
            Assert.Equal("page B", browser.MostRecentPageContents);

            // A null URL is expected to raise nothing and to keep URL as the failed address, so a
            // failed load still updates URL.
            Load(null);
            Assert.Empty(events);
            Assert.Equal(missing, browser.URL);
        }

        [Fact]
        public void BackShowsThePageBeforeAndForwardReturns()
        {
            Load(Page("a.html", "page A"));
            Load(Page("b.html", "page B"));
            browser.Back();
            Pump();
            Assert.Equal("page A", browser.MostRecentPageContents);
            browser.Forward();
            Pump();
            Assert.Equal("page B", browser.MostRecentPageContents);

            // With A, B and C in the history, two Backs before a single Pump are expected to land
            // on A, so each Back steps through the history at once.
            Load(Page("c.html", "page C"));
            browser.Back();
            browser.Back();
            Pump();
            Assert.Equal("page A", browser.MostRecentPageContents);
            // Loading D from A is expected to drop the forward entries, so Forward then raises no
            // events and D stays shown.
            Load(Page("d.html", "page D"));
            events.Clear();
            browser.Forward();
            Pump();
            Assert.Empty(events);
            Assert.Equal("page D", browser.MostRecentPageContents);
        }

        [Fact]
        public void CredentialsOpenAProtectedPageAndAreReused()
        {
            // Port 0 lets the system pick a free port; the probe is stopped so that the
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
                listener.Start();
                new Thread(() => Serve(listener)) { IsBackground = true }.Start();

                // Without credentials the server answers 401 and no login handler supplies any, so
                // no load completes.
                Load(url);
                Assert.DoesNotContain("loaded", events);

                Load(Page("a.html", "page A"));
                events.Clear();
                // Forward reaches the protected page again without any credentials being passed,
                // so the browser is expected to keep the ones given with this URL in its history.
                browser.Navigate(url, "user", "secret");
                Pump();
                Assert.Equal("protected page", browser.MostRecentPageContents);

                browser.Back();
                Pump();
                Assert.Equal("page A", browser.MostRecentPageContents);
                browser.Forward();
                Pump();
                Assert.Equal("protected page", browser.MostRecentPageContents);
            }
        }

        /// <summary>
        /// Answers requests until the listener is stopped, at which point GetContext throws and the
        /// loop ends. Only the right Basic credentials get the body; anything else gets a 401 with
        /// a Basic challenge, and WebClient sends its credentials only after such a challenge.
        /// </summary>
        static void Serve(HttpListener listener)
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    HttpListenerBasicIdentity id = context.User == null ? null : context.User.Identity as HttpListenerBasicIdentity;
                    if (id != null && id.Name == "user" && id.Password == "secret")
                    {
                        byte[] body = Encoding.UTF8.GetBytes("protected page");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 401;
                        context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
                    }
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        [Fact]
        public void PageMessagesRequestCloseOrReachTheHost()
        {
            // "hello" is expected to reach the host as a message, while 'ZenlefenClose' raises the
            // close request instead of a message.
            Load(Page("a.html", "<script>console.log(\"hello\"); console.log('ZenlefenClose');</script>"));
            Assert.Equal(new[] { "message hello", "close" }, events.FindAll(e => e.StartsWith("message") || e == "close"));

            // Only the exact text closes: "ZenlefenClose now" arrives as an ordinary message, and
            // the second call is expected to raise the close request.
            Load(Page("b.html", "<script>console.log('ZenlefenClose now'); console.log('xHIREZCLOSENOWx');</script>"));
            Assert.Equal(new[] { "message ZenlefenClose now", "close" }, events.FindAll(e => e.StartsWith("message") || e == "close"));
        }

        [Fact]
        public void FramesFollowTheViewAndStopWhileDisabled()
        {
            // The first child control is expected to be a PictureBox showing the view's frames;
            // the white pixel at (319, 239) is the last pixel of the 320x240 frame.
            PictureBox pbMain = (PictureBox)browser.Controls[0];
            Bitmap frame = (Bitmap)pbMain.Image;
            Assert.Equal(new Size(320, 240), frame.Size);
            Assert.Equal(Color.White.ToArgb(), frame.GetPixel(319, 239).ToArgb());

            // After a resize, the next frame is expected to match the new 400x160 size.
            browser.Size = new Size(400, 160);
            Load(Page("a.html", "page A"));
            Assert.Equal(new Size(400, 160), pbMain.Image.Size);

            // The image is cleared by hand, so a null after the load shows that no frame was
            // copied while the browser was disabled.
            browser.Enabled = false;
            pbMain.Image = null;
            Load(Page("b.html", "page B"));
            Assert.Null(pbMain.Image);
        }

        [Fact]
        public void InputReachesTheViewUnlessDisabled()
        {
            PictureBox pbMain = (PictureBox)browser.Controls[0];
            List<string> lines = new List<string>();
            Action send = () =>
            {
                // The protected handlers are called through reflection. Shift is expected as the
                // ShiftKey modifier, and the right mouse button as Left, the only MouseButton
                // value.
                Host.Call(browser, "OnKeyDown", new KeyEventArgs(Keys.A | Keys.Shift));
                Host.Call(browser, "OnKeyUp", new KeyEventArgs(Keys.A));
                Host.Call(browser, "OnKeyPress", new KeyPressEventArgs('a'));
                Host.Call(browser, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
                Host.Call(pbMain, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 5, 7, 0));
                Host.Call(pbMain, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 5, 7, 0));
                Host.Call(pbMain, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, 7, 0));
            };
            // Subset is used because other trace output may land in the list; the listener is
            // removed in finally so that later tests do not write into it.
            TraceListener listener = new LineListener(lines);
            Trace.Listeners.Add(listener);
            try
            {
                send();
                Host.Call(browser, "OnGotFocus", EventArgs.Empty);
                Host.Call(browser, "OnLostFocus", EventArgs.Empty);
                // Tab is expected to be consumed (true) and sent to the view as a RawDown and a
                // KeyUp.
                Assert.True((bool)Host.Call(browser, "ProcessDialogKey", Keys.Tab));
                // InsertKey(Keys.A) is expected to arrive as the character "A".
                browser.InsertKey(Keys.A);
                Assert.Subset(new HashSet<string>(lines), new HashSet<string> {
                    "InjectKeyboardEvent RawDown A ShiftKey ", "InjectKeyboardEvent KeyUp A 0 ",
                    "InjectKeyboardEvent Char None 0 a", "InjectMouseWheel 120", "InjectMouseMove 5 7",
                    "InjectMouseDown Left", "InjectMouseUp Left", "Focus", "Unfocus",
                    "InjectKeyboardEvent RawDown Tab 0 ", "InjectKeyboardEvent KeyUp Tab 0 ",
                    "InjectKeyboardEvent Char None 0 A" });

                // While disabled, none of the same input may reach the view.
                browser.Enabled = false;
                lines.Clear();
                send();
                Assert.DoesNotContain(lines, l => l.StartsWith("Inject"));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
        }

        class LineListener : TraceListener
        {
            readonly List<string> lines;
            public LineListener(List<string> lines) { this.lines = lines; }
            public override void Write(string message) { }
            /// <summary>
            /// Only WriteLine adds, so each Trace.WriteLine becomes one entry and Write output is
            /// dropped.
            /// </summary>
            public override void WriteLine(string message) { lines.Add(message); }
        }

        [Fact]
        public void CloseEndsTheViewAndFinalProcessCloseStopsTheCore()
        {
            string a = Page("a.html", "page A");
            // Once closed, the browser is expected to raise nothing for a new navigation.
            browser.Close();
            Load(a);
            Assert.Empty(events);

            // FinalProcessClose is expected to stop the core, and a later Init to start it again
            // so that loads work as before.
            browser.FinalProcessClose();
            Assert.False(WebCore.IsRunning);
            browser.Init(false, null);
            Assert.True(WebCore.IsRunning);
            Load(a);
            Assert.Equal("page A", browser.MostRecentPageContents);
        }
    }
}
