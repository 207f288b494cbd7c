/*
 * Checks how Utilities turns the web engine's cursor types into WinForms cursors and WinForms key
 * events into WebKeyboardEvent values.
 */
using System.Windows.Forms;
using Awesomium.Mono;
using Xunit;

namespace Zenlefen.Launcher.Controls.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void GetCursorMapsEngineCursorsToWinFormsCursors()
        {
            Assert.Same(Cursors.Hand, Utilities.GetCursor(CursorType.Hand));
            Assert.Same(Cursors.IBeam, Utilities.GetCursor(CursorType.IBeam));
            Assert.Same(Cursors.SizeNWSE, Utilities.GetCursor(CursorType.NorthWestSouthEastResize));
            // None maps to no cursor, while an unknown value such as 999 falls back to the arrow.
            Assert.Null(Utilities.GetCursor(CursorType.None));
            Assert.Same(Cursors.Arrow, Utilities.GetCursor((CursorType)999));
        }

        [Fact]
        public void GetKeyboardEventTranslatesKeysAndModifiers()
        {
            WebKeyboardEvent down = Utilities.GetKeyboardEvent(WebKeyType.RawDown, new KeyEventArgs(Keys.A | Keys.Alt | Keys.Shift | Keys.Control));
            Assert.Equal(WebKeyType.RawDown, down.Type);
            // The modifier bits are stripped from the key code and reported in Modifiers instead.
            Assert.Equal(Keys.A, down.VirtualKeyCode);
            Assert.Equal(WebKeyModifiers.AltKey | WebKeyModifiers.ShiftKey | WebKeyModifiers.ControlKey, down.Modifiers);

            WebKeyboardEvent up = Utilities.GetKeyboardEvent(WebKeyType.KeyUp, new KeyEventArgs(Keys.B));
            Assert.Equal(WebKeyType.KeyUp, up.Type);
            Assert.Equal((WebKeyModifiers)0, up.Modifiers);

            // A key press becomes a Char event whose Text starts with the character's UTF-16 code.
            WebKeyboardEvent press = Utilities.GetKeyboardEvent(new KeyPressEventArgs('x'));
            Assert.Equal(WebKeyType.Char, press.Type);
            Assert.Equal((ushort)'x', press.Text[0]);
        }
    }
}
