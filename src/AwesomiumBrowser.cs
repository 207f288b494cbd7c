/*
 * Hosts an offscreen Awesomium WebView inside a WinForms control. The view renders into its own
 * buffer, Render copies that buffer into a bitmap shown by a docked PictureBox, and mouse, wheel
 * and key events on the control are sent back into the view. Init must run first: it starts the
 * shared WebCore if it is not running and creates MainView, which the navigation, input and close
 * methods all use. Navigate records a 100-slot history that Back and Forward walk, and ShowURL
 * loads the current URL with or without credentials. View events become this control's own events:
 * page contents raise LoadCompleted, navigation start raises BeginNavigation, and console messages
 * raise CloseWasRequested or BackDoorMessageReceived.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Awesomium.Mono;
using System.Drawing.Imaging;

namespace Zenlefen.Launcher.Controls
{
    public class AwesomiumBrowser : UserControl
    {
        private IContainer components = null;

        private PictureBox pbMain;
        /// <summary>
        /// Assigned only in Init, so it is null until Init has run.
        /// </summary>
        private WebView MainView;
        /// <summary>
        /// Bitmap the view's pixels are copied into; it is reused across frames and replaced only
        /// when the rendered size changes.
        /// </summary>
        private Bitmap frameBuffer;
        /// <summary>
        /// Set by WebForm_Resize and cleared once OnIsDirtyChanged has resized the view, so the
        /// resize waits until the view reports a change and is not already resizing.
        /// </summary>
        private bool needsResize;

        /// <summary>
        /// Set once a close token arrives on the console; nothing clears it again.
        /// </summary>
        private bool _IsCloseRequested=false;
        /// <summary>
        /// Contents of the last page reported by OnPageContentsReceived.
        /// </summary>
        private string _MostRecentPageContents = "";

        /// <summary>
        /// Current URL, set by Navigate, Back and Forward before ShowURL loads it.
        /// </summary>
        private string _URL=null;

        /// <summary>
        /// Entries from index 0 up to HistoryIndex - 1 are the pages visited, and the last of them
        /// is the page shown.
        /// </summary>
        private string[] HistoryURL=new string[100];
        private int HistoryIndex = 0;

        /// <summary>
        /// Credentials from the latest Navigate call; ShowURL passes them to LoadURL and
        /// OnLoginRequest answers login prompts with them. Null means no login.
        /// </summary>
        public string CurrentUsername = null;
        public string CurrentPassword = null;

        public AwesomiumBrowser()
        {
            InitializeComponent();

            this.Resize += new EventHandler(this.WebForm_Resize);

            // Mouse events are taken from pbMain, which covers the whole control, while keys,
            // wheel and focus are taken from the control itself.
            pbMain.MouseMove += new MouseEventHandler(this.WebForm_MouseMove);
            pbMain.MouseDown += new MouseEventHandler(this.WebForm_MouseDown);
            pbMain.MouseUp += new MouseEventHandler(this.WebForm_MouseUp);
            this.KeyDown += new KeyEventHandler(this.WebForm_KeyDown);
            this.KeyUp += new KeyEventHandler(this.WebForm_KeyUp);
            this.KeyPress += new KeyPressEventHandler(this.WebForm_KeyPress);
            this.MouseWheel += new MouseEventHandler(this.WebForm_MouseWheel);
            this.GotFocus += new EventHandler(this.WebForm_GotFocus);
            this.LostFocus += new EventHandler(this.WebForm_LostFocus);
        }

        private bool IsCloseRequested
        {
            get { return _IsCloseRequested; }
        }

        private void WebForm_GotFocus(object sender, EventArgs e)
        {
            // Keeps the view's focus in step with this control's focus; it is skipped before Init
            // and once the view is no longer live.
            if (MainView != null && MainView.IsLive)
                MainView.Focus();
        }

        private void WebForm_LostFocus(object sender, EventArgs e)
        {
            if (MainView != null && MainView.IsLive)
                MainView.Unfocus();
        }

        //////////////////////
        //Events
        public delegate void CloseRequetedHandler(object sender);
        /// <summary>
        /// Raised by OnJSConsoleMessageAdded when a page writes one of the close tokens to the
        /// console.
        /// </summary>
        public event CloseRequetedHandler CloseWasRequested;

        public delegate void BackDoorMessageHandler(object sender, string message);
        /// <summary>
        /// Raised with every other non-null console message.
        /// </summary>
        public event BackDoorMessageHandler BackDoorMessageReceived;

        public delegate void LoadCompletedHandler(object sender);
        /// <summary>
        /// Raised from OnPageContentsReceived, not from the view's own LoadCompleted, so handlers
        /// can read MostRecentPageContents.
        /// </summary>
        public event LoadCompletedHandler LoadCompleted;

        public delegate void BeginNavigationHandler(object sender, string url);
        /// <summary>
        /// Raised with the URL whenever the view starts a navigation, including ones the page
        /// starts itself.
        /// </summary>
        public event BeginNavigationHandler BeginNavigation;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Closes the view only; the shared web core keeps running until FinalProcessClose.
            if (disposing && MainView != null && !MainView.IsDisposed)
                MainView.Close();
            if (disposing && frameBuffer != null)
                frameBuffer.Dispose();
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pbMain = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbMain)).BeginInit();
            this.SuspendLayout();
            // 
            // pbMain
            // 
            this.pbMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbMain.Location = new System.Drawing.Point(0, 0);
            this.pbMain.Name = "pbMain";
            this.pbMain.Size = new System.Drawing.Size(150, 150);
            this.pbMain.TabIndex = 0;
            this.pbMain.TabStop = false;
            // 
            // AwesomiumBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.pbMain);
            this.Name = "AwesomiumBrowser";
            ((System.ComponentModel.ISupportInitialize)(this.pbMain)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        public void Init(bool showBlank,string pluginPath)
        {
            // Plugins and JavaScript are enabled, and cache and cookies are not saved.
            WebCoreConfig config = new WebCoreConfig { 
                EnablePlugins = true,
                SaveCacheAndCookies=false
            };
            
            if(pluginPath!=null) 
                config.PluginPath =pluginPath;
            
            config.EnableJavascript = true;

            // WebCore is static and shared, so only the first Init configures it; the config built
            // by later calls is not used.
            if (!WebCore.IsRunning)
                WebCore.Initialize(config);

            // The view starts at the PictureBox's current size; later size changes go through
            // needsResize.
            MainView = WebCore.CreateWebView(pbMain.Width, pbMain.Height);
            MainView.IsDirtyChanged += new EventHandler(OnIsDirtyChanged);
            MainView.SelectLocalFiles += new SelectLocalFilesEventHandler(OnSelectLocalFiles);
            MainView.CursorChanged += new CursorChangedEventHandler(OnCursorChanged);
            MainView.JSConsoleMessageAdded += new JSConsoleMessageAddedEventHandler(OnJSConsoleMessageAdded);
            MainView.LoginRequest += new LoginRequestEventHandler(OnLoginRequest);

            MainView.PageContentsReceived +=new PageContentsReceivedEventHandler(OnPageContentsReceived);
            MainView.BeginNavigation += new BeginNavigationEventHandler(OnBeginNavigation);

            MainView.LoadCompleted += new EventHandler(MainView_LoadCompleted);

            if(showBlank)
                Navigate("about:blank");

            // Taking focus lets key events arrive and lets WebForm_GotFocus focus the new view.
            this.Focus();
        }

        public bool IsLoading
        {
            get
            {
                // Reports loading until Init has created the view.
                return (MainView == null || MainView.IsLoadingPage);
            }
        }
        public bool HasTitle
        {
            get
            {
                return (MainView != null && MainView.HasTitle);

            }
        }
        /// <summary>
        /// Tick count at the last navigation start, used only for the debug timings of the load
        /// events.
        /// </summary>
        int TimeBeginNav;

        void MainView_LoadCompleted(object sender, EventArgs e)
        {
            // TickCount is in milliseconds, and int subtraction keeps the difference right even
            // when the counter wraps.
            int msec = System.Environment.TickCount - TimeBeginNav;
            System.Diagnostics.Debug.WriteLine("MainView_LoadCompleted , ms=" + msec);
        }

        void OnBeginNavigation(object sender, BeginNavigationEventArgs e)
        {
            TimeBeginNav = System.Environment.TickCount;

            System.Diagnostics.Debug.WriteLine("OnBeginNavigation " + e.Url);
         
            if(BeginNavigation!=null)
                BeginNavigation(this,e.Url);                
        }



        void OnPageContentsReceived(object sender, GetPageContentsEventArgs e)
        {
            int msec = System.Environment.TickCount - TimeBeginNav;
            System.Diagnostics.Debug.WriteLine("PageContentsReceived " + e.Url+", msec="+msec);

            // The blank page from Init is not reported, so LoadCompleted fires only for other
            // URLs.
            if (_URL == "about:blank")
                return;
            _MostRecentPageContents = e.Contents;
            if (LoadCompleted != null)
                LoadCompleted(this);
        }
        public string MostRecentPageContents
        {
            get
            {
                // Callers get an empty string rather than null.
                if (_MostRecentPageContents == null)
                    return "";
                return _MostRecentPageContents;

            }
        }

        [
       System.ComponentModel.Category("Data"),
       System.ComponentModel.DefaultValue(""),
       System.ComponentModel.Description("URL for the window")
        ]
        public string URL
        {
            get
            {
                return _URL;
            }
            set
            {
                // Setting URL navigates without credentials; the getter returns the last URL set
                // by Navigate, Back or Forward.
                Navigate(value);

            }
        }
        public void Navigate(string url)
        {
            Navigate(url, null, null);
       }
        public void Navigate(string url,string login_username,string login_pass)
        {
            // A null URL is ignored and leaves history and credentials unchanged.
            if (url == null)
                return;

            _URL = url;

            // Null credentials clear those of a previous call, so ShowURL falls back to the plain
            // LoadURL overload.
            CurrentUsername = login_username;
            CurrentPassword = login_pass;

            // HistoryIndex points one past the newest entry. Entries after it, left by Back, are
            // dropped. Once it would reach 100 it stays at 99, so each further navigation
            // overwrites the last slot.
            HistoryURL[HistoryIndex++] = url;
            // Example: after A, B, C HistoryIndex is 3, and Back brings it to 2. Navigating to D
            // then writes D into slot 2, sets HistoryIndex to 3 and clears slots 3 and on, so C
            // can no longer be reached by Forward.
            Array.Clear(HistoryURL, HistoryIndex, HistoryURL.Length - HistoryIndex);
            if (HistoryIndex >= HistoryURL.Length)
                HistoryIndex = HistoryURL.Length - 1;

            ShowURL();
        }
        /// <summary>
        /// HistoryIndex points one past the page shown, so the page before it is two back.
        /// </summary>
        public void Back()
        {
            // Needs at least two entries. With A, B, C and HistoryIndex 3, this sets HistoryIndex
            // to 2 and shows slot 1, which is B.
            if (HistoryIndex > 1)
            {
                _URL = HistoryURL[--HistoryIndex - 1];
                 ShowURL();

                }
        }
        public void Forward()
        {
            // The slot at HistoryIndex holds the page after the one shown, if Back left one there.
            // Navigate clears that slot, so null means there is nothing ahead. With HistoryIndex 2
            // after Back, this shows C from slot 2 and moves HistoryIndex to 3.
            if (HistoryIndex < HistoryURL.Length - 1)
            {
                string url = HistoryURL[HistoryIndex];
                if (url != null)
                {
                    _URL = url;
                    HistoryIndex++;
                    ShowURL();

                }
            }
        }
        public void Test()
        {
            // Calls WebCore.Update, which advances the shared web core for every view.
            WebCore.Update();

        }

        private void ShowURL()
        {        
            // Credentials go to LoadURL only when a username is set; the password is passed even
            // if it is null.
            if (CurrentUsername != null)
                MainView.LoadURL(_URL, null, CurrentUsername, CurrentPassword);
            else
                MainView.LoadURL(_URL);
        }

        public void Close()
        {
            // Removing a fresh delegate instance works because delegates compare by target and
            // method. After this, dirty changes no longer reach Render.
            MainView.IsDirtyChanged -= new EventHandler(OnIsDirtyChanged);
            MainView.SelectLocalFiles -= new SelectLocalFilesEventHandler(OnSelectLocalFiles);
            MainView.Close();
        }

        public void FinalProcessClose()
        {
            try
            {
                // Shuts down the static core for every view in the process; any exception is
                // swallowed, so this call never throws.
                WebCore.Shutdown();
            }
            catch
            {
            }
        }

        public void InsertKey(Keys key)
        {
           // The Keys value is cast straight to a char, so Keys.A (65) is sent as the character
           // 'A'.
           MainView.InjectKeyboardEvent(Utilities.GetKeyboardEvent(new KeyPressEventArgs((char)key)));
        }

        #region Event Handlers

        void OnIsDirtyChanged(object sender, EventArgs e)
        {
            // A pending resize is applied here, on the next change reported by the view, and only
            // when the view is neither disposed nor already resizing. Otherwise the flag stays set
            // for a later change.
            if (needsResize)
            {
                if (!MainView.IsDisposed && !MainView.IsResizing)
                {
                    MainView.Resize(pbMain.Width, pbMain.Height);

                    needsResize = false;

                }

            }

            // Only a dirty view is copied to the screen.
            if (MainView.IsDirty)
                Render();
        }

        void OnLoginRequest(object sender, LoginRequestEventArgs e)
        {
            // Without stored credentials the request is left unhandled, for the view to deal with.
            if (CurrentUsername != null)
            {
                e.Username = CurrentUsername;
                e.Password = CurrentPassword;
                e.Handled = true;
                e.Cancel = false;
            }
        }

        void OnCursorChanged(object sender, ChangeCursorEventArgs e)
        {
            this.Cursor = Utilities.GetCursor(e.CursorType);
        }

        void OnSelectLocalFiles(object sender, SelectLocalFilesEventArgs e)
        {
                // The dialog opens in the user's documents folder and allows several files only if
                // the page asked for that. On cancel, or with no files chosen, SelectedFiles is
                // left unchanged.
                using (OpenFileDialog dlg = new OpenFileDialog
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    CheckFileExists = true,
                    Multiselect = e.SelectMultipleFiles,
                })
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    if (dlg.FileNames.Length > 0)
                    {
                        e.SelectedFiles = dlg.FileNames;
                    }
            
        }

        void OnJSConsoleMessageAdded(object sender, JSConsoleMessageEventArgs e)
        {
            // Console messages from the page serve as a channel to the host.
            if (e.Message == null)
                return;

            //got a back door msg
            if (e.Message.Contains("HIREZCLOSENOW") || e.Message=="ZenlefenClose")
            {
                _IsCloseRequested = true;
                if (CloseWasRequested != null)
                    CloseWasRequested(this);

            }else 
                    if(BackDoorMessageReceived!=null)
                    {
                        BackDoorMessageReceived(this, e.Message);
                    }

        }

        unsafe private void Render()
        {
            // Drawing is skipped while the control is disabled.
            if (!this.Enabled) return;
            // Pass the buffer to the bitmap.
            RenderBuffer renderBuffer = MainView.Render();
            // The bitmap is recreated only when the rendered size differs, so frames of the same
            // size reuse it.
            if (frameBuffer == null)
            {
                frameBuffer = new Bitmap(renderBuffer.Width, renderBuffer.Height, PixelFormat.Format32bppArgb);
            }
            else if (frameBuffer.Width != renderBuffer.Width || frameBuffer.Height != renderBuffer.Height)
            {
                frameBuffer.Dispose();
                frameBuffer = new Bitmap(renderBuffer.Width, renderBuffer.Height, PixelFormat.Format32bppArgb);
            }

            // Locking gives a pointer to the bitmap's pixel memory, and it must be unlocked before
            // the bitmap is shown.
            BitmapData data = frameBuffer.LockBits(new Rectangle(0, 0, renderBuffer.Width, renderBuffer.Height),
                ImageLockMode.ReadWrite, frameBuffer.PixelFormat);

            ulong* source = (ulong*)renderBuffer.Buffer;
            ulong* dest = (ulong*)data.Scan0;

            uint loops = 0;

            // Each pass copies four 8-byte words, which is 32 bytes or eight 32-bit pixels, hence
            // Width / 8 passes per row. An 800 x 600 view takes 600 * 100 = 60000 passes.
            for (loops = 0; loops < (uint)(renderBuffer.Height * (renderBuffer.Width / 8)); loops++)
            {
                *dest++ = *source++;
                *dest++ = *source++;
                *dest++ = *source++;
                *dest++ = *source++;
            }

            frameBuffer.UnlockBits(data);

            pbMain.Image = frameBuffer;
        }

        void WebForm_Resize(object sender, EventArgs e)
        {
            // Zero sizes, as when the form is minimised, do not request a resize, so the view
            // keeps its last size.
            if (!this.Enabled) return;
            if (pbMain.Width != 0 && pbMain.Height != 0)
                needsResize = true;
        }

        void WebForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!this.Enabled) return;
            MainView.InjectKeyboardEvent(Utilities.GetKeyboardEvent(e));
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Tab would otherwise move focus to the next control. Here it is sent to the page as a
            // key down and up pair and reported as handled.
            if (keyData == Keys.Tab)
            {
                WebKeyboardEvent msg = default(WebKeyboardEvent);
                msg.VirtualKeyCode = VirtualKey.Tab;
                msg.Type = WebKeyType.RawDown;
                MainView.InjectKeyboardEvent(msg);
                msg.Type = WebKeyType.KeyUp;
                MainView.InjectKeyboardEvent(msg);

                return true;
            }
            else
                return base.ProcessDialogKey(keyData);
        }

        void WebForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (!this.Enabled) return;
            MainView.InjectKeyboardEvent(Utilities.GetKeyboardEvent(WebKeyType.RawDown, e));
        }

        void WebForm_KeyUp(object sender, KeyEventArgs e)
        {
            if (!this.Enabled) return;
            MainView.InjectKeyboardEvent(Utilities.GetKeyboardEvent(WebKeyType.KeyUp, e));
        }

        void WebForm_MouseUp(object sender, MouseEventArgs e)
        {
            if (!this.Enabled) return;
            // Every mouse button is passed to the view as the left button.
            MainView.InjectMouseUp(MouseButton.Left);
        }

        void WebForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (!this.Enabled) return;
            // Taking focus on a click lets the following key events reach the view through this
            // control's handlers and WebForm_GotFocus.
            if (!this.Focused)
                this.Focus();
            MainView.InjectMouseDown(MouseButton.Left);
        }

        void WebForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (!this.Enabled) return;
            // Coordinates are relative to pbMain, which fills the control and is the size the view
            // is kept at.
            MainView.InjectMouseMove(e.X, e.Y);
        }

        void WebForm_MouseWheel(object sender, MouseEventArgs e)
        {
            if (!this.Enabled) return;
            // The wheel delta is passed through unscaled.
            MainView.InjectMouseWheel(e.Delta);
        }
        #endregion
    }
}
