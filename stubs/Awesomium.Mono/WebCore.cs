// Stand-in for the Awesomium.Mono web engine, which no registry serves. It keeps the views and
// does their pending work when pumped; it draws nothing and runs no script. See README.md.
using System.Collections.Generic;

namespace Awesomium.Mono
{
    public class WebCoreConfig
    {
        public bool EnablePlugins { get; set; }
        public bool SaveCacheAndCookies { get; set; }
        public string PluginPath { get; set; }
        public bool EnableJavascript { get; set; }
    }

    /// <summary>
    /// The process-wide core. Views are created here and do their work only inside Update, on the
    /// caller's thread.
    /// </summary>
    public static class WebCore
    {
        private static WebCoreConfig config;
        private static List<WebView> views = new List<WebView>();

        public static bool IsRunning { get; private set; }

        public static void Initialize(WebCoreConfig config)
        {
            WebCore.config = config;
            IsRunning = true;
        }

        public static WebView CreateWebView(int width, int height)
        {
            WebView view = new WebView(width, height);
            views.Add(view);
            return view;
        }

        /// <summary>
        /// Does the pending work of every live view and raises its events.
        /// </summary>
        public static void Update()
        {
            foreach (WebView view in views.ToArray())
                view.Update();
        }

        /// <summary>
        /// Closes every view and clears IsRunning.
        /// </summary>
        public static void Shutdown()
        {
            foreach (WebView view in views.ToArray())
                view.Close();
            config = null;
            IsRunning = false;
        }

        internal static void Remove(WebView view)
        {
            views.Remove(view);
        }
    }
}
