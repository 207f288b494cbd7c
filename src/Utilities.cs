/*
 * Translates between Awesomium and Windows Forms input: browser cursor kinds map to stock Forms
 * cursors, and Forms key and key-press event arguments become WebKeyboardEvent records for the web
 * view. Each method is stateless and builds its result from its arguments alone.
 */
using System;
using Awesomium.Mono;
using System.Windows.Forms;

namespace Zenlefen.Launcher.Controls {
    /// <summary>
    /// Does translation between awesomium and windows Forms
    /// </summary>
    public static class Utilities {

        /// <summary>
        /// Get a cursor corresponding to an awesomium type
        /// </summary>
        public static Cursor GetCursor(CursorType cursor) {

            // Several browser cursors share one Forms cursor: every horizontal resize kind becomes
            // SizeWE, every vertical one SizeNS, and the diagonals SizeNESW or SizeNWSE by axis,
            // while the panning kinds map to the matching Pan cursors.
            switch (cursor) {
                case CursorType.ColumnResize:
                    return Cursors.SizeWE;

                case CursorType.Cross:
                    return Cursors.Cross;

                case CursorType.EastPanning:
                    return Cursors.PanEast;

                case CursorType.EastResize:
                    return Cursors.SizeWE;

                case CursorType.EastWestResize:
                    return Cursors.SizeWE;

                case CursorType.Hand:
                    return Cursors.Hand;

                case CursorType.Help:
                    return Cursors.Help;

                case CursorType.IBeam:
                    return Cursors.IBeam;

                // Move and middle panning both map to Cross.
                case CursorType.Move:
                    return Cursors.Cross;

                case CursorType.Middlepanning:
                    return Cursors.Cross;

                case CursorType.NoDrop:
                    return Cursors.No;

                // None is the only case that yields null; every other value, including ones not
                // listed, returns a cursor.
                case CursorType.None:
                    return null;

                case CursorType.NorthEastPanning:
                    return Cursors.PanNE;

                case CursorType.NorthEastResize:
                    return Cursors.SizeNESW;

                case CursorType.NorthEastSouthWestResize:
                    return Cursors.SizeNESW;

                case CursorType.NorthPanning:
                    return Cursors.PanNorth;

                case CursorType.NorthResize:
                    return Cursors.SizeNS;

                case CursorType.NorthSouthResize:
                    return Cursors.SizeNS;

                case CursorType.NorthWestPanning:
                    return  Cursors.PanNW;

                case CursorType.NorthWestResize:
                    return Cursors.SizeNWSE;

                case CursorType.NorthWestSouthEastResize:
                    return Cursors.SizeNWSE;

                case CursorType.NotAllowed:
                    return Cursors.No;

                case CursorType.Pointer:
                    return Cursors.Arrow;

                case CursorType.Progress:
                    return Cursors.WaitCursor;

                case CursorType.RowResize:
                    return Cursors.SizeNS;

                case CursorType.SouthEastPanning:
                    return Cursors.PanSE;

                case CursorType.SouthEastResize:
                    return Cursors.SizeNWSE;

                case CursorType.Southpanning:
                    return Cursors.PanSouth;

                case CursorType.SouthResize:
                    return Cursors.SizeNS;

                case CursorType.SouthWestPanning:
                    return Cursors.PanSW;

                case CursorType.SouthWestResize:
                    return Cursors.SizeNESW;

                case CursorType.VerticalText:
                    return Cursors.UpArrow;

                case CursorType.Wait:
                    return Cursors.WaitCursor;

                case CursorType.WestPanning:
                    return Cursors.PanWest;

                case CursorType.WestResize:
                    return Cursors.SizeWE;

                // Any kind not listed falls back to the arrow.
                default:
                    return Cursors.Arrow;

            }

        }


        /// <summary>
        /// Keyboard translation
        /// </summary>
        public static WebKeyboardEvent GetKeyboardEvent(WebKeyType eventType, KeyEventArgs e) {
            // Modifier flags start empty and are ORed in from the Alt, Shift and Control states;
            // no other modifiers are carried over.
            WebKeyModifiers mods = (WebKeyModifiers)0;

            if (e.Alt)
                mods |= WebKeyModifiers.AltKey;
            if (e.Shift)
                mods |= WebKeyModifiers.ShiftKey;
            if (e.Control)
                mods |= WebKeyModifiers.ControlKey;

            // KeyCode rather than KeyData is passed, so modifier bits are not mixed into the key
            // and travel only in Modifiers; Type comes from the caller, which decides what kind of
            // key event this is.
            WebKeyboardEvent webEvent = new WebKeyboardEvent {
                                            Type = eventType,
                                        VirtualKeyCode = e.KeyCode,
                                            Modifiers = mods
                                        };
            return webEvent;
        }

        /// <summary>
        /// Text translation
        /// </summary>
        public static WebKeyboardEvent GetKeyboardEvent(KeyPressEventArgs e) {
            // A key press becomes a Char event carrying the typed UTF-16 character in the first
            // slot of a four-element buffer, with the remaining slots zero; no modifiers or key
            // code are set.
            WebKeyboardEvent webEvent = new WebKeyboardEvent {
                                                            Type = WebKeyType.Char,
                                                            Text = new ushort[] {
                                                                                e.KeyChar,
                                                                                0,
                                                                                0,
                                                                                0
                                                            }
                                                        };
            return webEvent;
        }

    }
}
