// Stand-in for the Awesomium.Mono web engine, which no registry serves. A view loads documents
// with the framework's WebClient and raises the engine's events from them when WebCore.Update
// runs; it draws only a plain white frame and runs no script. See README.md.
using System;
using System.Diagnostics;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Awesomium.Mono
{
    public class WebView
    {
        /// <summary>
        /// The engine reports what a running script logs; this view instead matches console.log
        /// calls that have one quoted literal in the page text, so such a call inside a comment is
        /// reported, while a message that is built at run time is not.
        /// </summary>
        private static readonly Regex ConsoleLog = new Regex("console\\.log\\(\\s*(?:\"([^\"]*)\"|'([^']*)')\\s*\\)");
        private static readonly Regex Title = new Regex("<title[\\s>]", RegexOptions.IgnoreCase);

        private int width;
        private int height;
        private IntPtr buffer;
        private bool dirtyReported;

        // The load that the next Update does; a newer LoadURL replaces it.
        private string pendingUrl;
        private string pendingUsername;
        private string pendingPassword;

        public event EventHandler IsDirtyChanged;
        public event EventHandler LoadCompleted;
        public event BeginNavigationEventHandler BeginNavigation;
        public event PageContentsReceivedEventHandler PageContentsReceived;
        public event JSConsoleMessageAddedEventHandler JSConsoleMessageAdded;
        public event LoginRequestEventHandler LoginRequest;
#pragma warning disable 67 // Raised only by a real engine, which lays out the page.
        public event CursorChangedEventHandler CursorChanged;
        public event SelectLocalFilesEventHandler SelectLocalFiles;
#pragma warning restore 67

        internal WebView(int width, int height)
        {
            IsLive = true;
            Resize(width, height);
        }

        public bool IsLive { get; private set; }
        public bool IsDisposed { get; private set; }
        public bool IsDirty { get; private set; }
        public bool IsResizing { get { return false; } }
        public bool IsLoadingPage { get; private set; }
        public bool HasTitle { get; private set; }

        public void LoadURL(string url)
        {
            LoadURL(url, null, null, null);
        }

        public void LoadURL(string url, string frameName, string username, string password)
        {
            pendingUrl = url;
            pendingUsername = username;
            pendingPassword = password;
            IsLoadingPage = true;
        }

        /// <summary>
        /// Takes the new size at once and fills it with white.
        /// </summary>
        public void Resize(int width, int height)
        {
            if (buffer != IntPtr.Zero)
                Marshal.FreeHGlobal(buffer);
            this.width = width;
            this.height = height;
            byte[] white = new byte[width * height * 4];
            for (int i = 0; i < white.Length; i++)
                white[i] = 0xFF;
            buffer = Marshal.AllocHGlobal(Math.Max(white.Length, 1));
            Marshal.Copy(white, 0, buffer, white.Length);
            SetDirty();
        }

        public RenderBuffer Render()
        {
            IsDirty = false;
            return new RenderBuffer { Width = width, Height = height, Buffer = buffer };
        }

        public void Close()
        {
            if (!IsLive)
                return;
            IsLive = false;
            IsDisposed = true;
            WebCore.Remove(this);
            Marshal.FreeHGlobal(buffer);
            buffer = IntPtr.Zero;
        }

        /// <summary>
        /// Focus and Unfocus only write a trace line here, while the engine gives or takes keyboard
        /// focus for the view.
        /// </summary>
        public void Focus()
        {
            Trace.WriteLine("Focus");
        }

        public void Unfocus()
        {
            Trace.WriteLine("Unfocus");
        }

        /// <summary>
        /// The Inject methods only write a trace line here; the engine passes the input on to the
        /// page.
        /// </summary>
        public void InjectKeyboardEvent(WebKeyboardEvent e)
        {
            string text = e.Text == null ? "" : ((char)e.Text[0]).ToString();
            Trace.WriteLine("InjectKeyboardEvent " + e.Type + " " + e.VirtualKeyCode + " " + e.Modifiers + " " + text);
        }

        public void InjectMouseMove(int x, int y)
        {
            Trace.WriteLine("InjectMouseMove " + x + " " + y);
        }

        public void InjectMouseDown(MouseButton button)
        {
            Trace.WriteLine("InjectMouseDown " + button);
        }

        public void InjectMouseUp(MouseButton button)
        {
            Trace.WriteLine("InjectMouseUp " + button);
        }

        public void InjectMouseWheel(int delta)
        {
            Trace.WriteLine("InjectMouseWheel " + delta);
        }

        private void SetDirty()
        {
            IsDirty = true;
            dirtyReported = false;
        }

        /// <summary>
        /// Called by WebCore.Update: does the pending load, then reports a new dirty frame.
        /// </summary>
        internal void Update()
        {
            if (pendingUrl != null)
            {
                string url = pendingUrl;
                pendingUrl = null;
                Load(url, pendingUsername, pendingPassword);
                IsLoadingPage = false;
            }
            if (IsLive && IsDirty && !dirtyReported)
            {
                dirtyReported = true;
                if (IsDirtyChanged != null)
                    IsDirtyChanged(this, EventArgs.Empty);
            }
        }

        private void Load(string url, string username, string password)
        {
            if (BeginNavigation != null)
                BeginNavigation(this, new BeginNavigationEventArgs { Url = url });

            string contents = Download(url, username, password);
            if (contents != null)
            {
                HasTitle = Title.IsMatch(contents);
                SetDirty();
                if (PageContentsReceived != null)
                    PageContentsReceived(this, new GetPageContentsEventArgs { Url = url, Contents = contents });
                foreach (Match m in ConsoleLog.Matches(contents))
                {
                    string message = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                    if (JSConsoleMessageAdded != null)
                        JSConsoleMessageAdded(this, new JSConsoleMessageEventArgs { Message = message });
                }
            }
            if (LoadCompleted != null)
                LoadCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the document, or null when the load fails. On HTTP 401 the login request is
        /// raised, and a handler that handles it gets one more try with its credentials.
        /// </summary>
        private string Download(string url, string username, string password)
        {
            if (url == "about:blank")
                return "";
            for (int tries = 0; ; tries++)
            {
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        if (username != null)
                            client.Credentials = new NetworkCredential(username, password);
                        return client.DownloadString(url);
                    }
                }
                catch (WebException ex)
                {
                    HttpWebResponse response = ex.Response as HttpWebResponse;
                    if (tries > 0 || response == null || response.StatusCode != HttpStatusCode.Unauthorized)
                        return null;
                    LoginRequestEventArgs login = new LoginRequestEventArgs();
                    if (LoginRequest != null)
                        LoginRequest(this, login);
                    if (!login.Handled || login.Cancel)
                        return null;
                    username = login.Username;
                    password = login.Password;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
