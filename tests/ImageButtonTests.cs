/*
 * Tests an ImageButton by calling its protected mouse handlers and drawing it to a bitmap. Each
 * test then checks either the colour at one point or the bounds of the pixels that have the
 * caption's colour. Every button is shown on its own form, which the using block disposes, and its
 * state bitmaps are 200x40 fills of one colour from Host.Fill.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Zenlefen.Launcher.Controls.Tests
{
    public class ImageButtonTests
    {
        /// <summary>
        /// Samples (50, 15), which lies inside every button these tests check with it (100x30).
        /// </summary>
        static Color Corner(ImageButton button)
        {
            using (Bitmap bmp = Host.Draw(button))
                return bmp.GetPixel(50, 15);
        }

        [Fact]
        public void EachStateDrawsItsBitmap()
        {
            ImageButton button = new ImageButton
            {
                BitmapNormal = Host.Fill(Color.Red),
                BitmapHighlight = Host.Fill(Color.Lime),
                BitmapPressed = Host.Fill(Color.Blue),
                BitmapDisabled = Host.Fill(Color.Yellow)
            };
            using (Host.Show(button, 100, 30))
            {
                Assert.Equal(Color.Red.ToArgb(), Corner(button).ToArgb());
                Host.Call(button, "OnMouseEnter", EventArgs.Empty);
                Assert.Equal(Color.Lime.ToArgb(), Corner(button).ToArgb());
                Host.Call(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.Equal(Color.Blue.ToArgb(), Corner(button).ToArgb());
                // Releasing the mouse while still over the button is expected to go back to the
                // highlight bitmap, not to the normal one.
                Host.Call(button, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.Equal(Color.Lime.ToArgb(), Corner(button).ToArgb());
                Host.Call(button, "OnMouseLeave", EventArgs.Empty);
                Assert.Equal(Color.Red.ToArgb(), Corner(button).ToArgb());
                button.Enabled = false;
                Assert.Equal(Color.Yellow.ToArgb(), Corner(button).ToArgb());
                button.BitmapDisabled = null;
                // With no disabled bitmap, a disabled button is expected to draw purple at the
                // sample point.
                Assert.Equal(Color.Purple.ToArgb(), Corner(button).ToArgb());
            }
        }

        [Fact]
        public void BlackIsDrawnTransparentOnlyWhenAsked()
        {
            ImageButton button = new ImageButton { BitmapNormal = Host.Fill(Color.Black), BackColor = Color.Gray, BlackIsTransparent = false };
            using (Host.Show(button, 100, 30))
            {
                // A black bitmap is drawn as is while BlackIsTransparent is false; once it is set,
                // the grey BackColor shows through.
                Assert.Equal(Color.Black.ToArgb(), Corner(button).ToArgb());
                button.BlackIsTransparent = true;
                Assert.Equal(Color.Gray.ToArgb(), Corner(button).ToArgb());
            }
        }

        [Fact]
        public void CaptionIsCentredInTheColourOfItsState()
        {
            ImageButton button = new ImageButton
            {
                BitmapNormal = Host.Fill(Color.Gray),
                BitmapHighlight = Host.Fill(Color.Gray),
                Caption = "Back",
                ForeColor = Color.Lime,
                HighlightColor = Color.Red,
                Font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold)
            };
            using (Host.Show(button, 200, 40))
            {
                Rectangle text = Host.Ink(Host.Draw(button), Host.Is(Color.Lime));
                Assert.False(text.IsEmpty);
                // Centring is checked through sums: Left + Right within 200 ± 8 puts the caption's
                // centre within 4 pixels of 100, so a caption from 70 to 130 gives 200.
                Assert.InRange(text.Left + text.Right, 200 - 8, 200 + 8);
                Assert.InRange(text.Top + text.Bottom, 40 - 8, 40 + 8);

                // When hovered, the caption is expected in HighlightColor only, with no pixel left
                // in ForeColor.
                Host.Call(button, "OnMouseEnter", EventArgs.Empty);
                Bitmap hovered = Host.Draw(button);
                Assert.True(Host.Ink(hovered, Host.Is(Color.Lime)).IsEmpty);
                Assert.False(Host.Ink(hovered, Host.Is(Color.Red)).IsEmpty);
            }
        }

        [Fact]
        public void TooWideCaptionShrinksTheFontOnceAfterEachChange()
        {
            Font big = new Font(FontFamily.GenericSansSerif, 20);
            ImageButton button = new ImageButton { BitmapNormal = Host.Fill(Color.Gray), Caption = "A caption far too wide", Font = big };
            using (Host.Show(button, 100, 30))
            {
                Host.Draw(button);
                // The shrunk font must let the caption measure under 95 pixels on the 100-pixel
                // button.
                Assert.True(button.Font.Size < 20);
                using (Graphics g = button.CreateGraphics())
                    Assert.True(g.MeasureString(button.Caption, button.Font).Width < 95);

                // A Font assigned by hand is expected to be kept, since the caption has not
                // changed; a new Caption then makes the button shrink the font again.
                button.Font = big;
                Host.Draw(button);
                Assert.Equal(20, button.Font.Size);

                button.Caption = "Another caption too wide";
                Host.Draw(button);
                Assert.True(button.Font.Size < 20);
            }
        }
    }
}
