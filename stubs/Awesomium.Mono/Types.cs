// Stand-in for the Awesomium.Mono web engine, which no registry serves: the types that the
// controls name, with only the members that they use. See README.md.
using System;
using System.Windows.Forms;

namespace Awesomium.Mono
{
    public delegate void BeginNavigationEventHandler(object sender, BeginNavigationEventArgs e);
    public delegate void PageContentsReceivedEventHandler(object sender, GetPageContentsEventArgs e);
    public delegate void JSConsoleMessageAddedEventHandler(object sender, JSConsoleMessageEventArgs e);
    public delegate void LoginRequestEventHandler(object sender, LoginRequestEventArgs e);
    public delegate void CursorChangedEventHandler(object sender, ChangeCursorEventArgs e);
    public delegate void SelectLocalFilesEventHandler(object sender, SelectLocalFilesEventArgs e);

    public class BeginNavigationEventArgs : EventArgs
    {
        public string Url { get; internal set; }
    }

    public class GetPageContentsEventArgs : EventArgs
    {
        public string Url { get; internal set; }
        public string Contents { get; internal set; }
    }

    public class JSConsoleMessageEventArgs : EventArgs
    {
        public string Message { get; internal set; }
    }

    /// <summary>
    /// A handler that sets Handled, and not Cancel, has the load tried once more with Username
    /// and Password.
    /// </summary>
    public class LoginRequestEventArgs : EventArgs
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool Handled { get; set; }
        public bool Cancel { get; set; }
    }

    public class ChangeCursorEventArgs : EventArgs
    {
        public CursorType CursorType { get; internal set; }
    }

    public class SelectLocalFilesEventArgs : EventArgs
    {
        public bool SelectMultipleFiles { get; internal set; }
        public string[] SelectedFiles { get; set; }
    }

    /// <summary>
    /// One frame: Buffer points to Width x Height pixels of 4 bytes each.
    /// </summary>
    public class RenderBuffer
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public IntPtr Buffer { get; internal set; }
    }

    public enum CursorType
    {
        Pointer, Cross, Hand, IBeam, Wait, Help,
        EastResize, NorthResize, NorthEastResize, NorthWestResize, SouthResize, SouthEastResize,
        SouthWestResize, WestResize, NorthSouthResize, EastWestResize, NorthEastSouthWestResize,
        NorthWestSouthEastResize, ColumnResize, RowResize,
        Middlepanning, EastPanning, NorthPanning, NorthEastPanning, NorthWestPanning, Southpanning,
        SouthEastPanning, SouthWestPanning, WestPanning,
        Move, VerticalText, Progress, NoDrop, NotAllowed, None
    }

    public enum WebKeyType
    {
        RawDown,
        KeyUp,
        Char
    }

    [Flags]
    public enum WebKeyModifiers
    {
        ShiftKey = 1,
        ControlKey = 2,
        AltKey = 4
    }

    /// <summary>
    /// Key codes that the engine names; they are the WinForms key codes.
    /// </summary>
    public static class VirtualKey
    {
        public const Keys Tab = Keys.Tab;
    }

    public struct WebKeyboardEvent
    {
        public WebKeyType Type;
        public Keys VirtualKeyCode;
        public WebKeyModifiers Modifiers;
        public ushort[] Text;
    }

    public enum MouseButton
    {
        Left
    }
}
