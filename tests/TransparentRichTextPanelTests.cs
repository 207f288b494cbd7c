/*
 * Draws TransparentRichTextPanel through the Host helpers and checks its markup by pixel colour:
 * bullets, colour and bold tags, wrapping, alignment, line spacing, and hyperlink hover and click.
 * Text is located by the bounding box of the pixels of one colour. The click test puts a temporary
 * directory at the front of PATH and restores PATH in finally.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Zenlefen.Launcher.Controls.Tests
{
    public class TransparentRichTextPanelTests
    {
        /// <summary>
        /// Colour the panel is expected to draw links in; the tests find link text by searching for
        /// it.
        /// </summary>
        static readonly Color LinkColor = Color.FromArgb(194, 140, 34);

        /// <summary>
        /// Blue bold text lets plain text be found by colour, apart from bullets, links and colour
        /// tags.
        /// </summary>
        static TransparentRichTextPanel Panel(params string[] lines)
        {
            return new TransparentRichTextPanel
            {
                Lines = lines,
                ForeColor = Color.Blue,
                Font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold)
            };
        }

        static Bitmap Draw(TransparentRichTextPanel panel, int width = 300, int height = 120)
        {
            using (Host.Show(panel, width, height))
                return Host.Draw(panel);
        }

        /// <summary>
        /// Bounding box of every non-transparent pixel, which relies on the panel leaving its
        /// background transparent.
        /// </summary>
        static Rectangle Ink(Bitmap bmp)
        {
            return Host.Ink(bmp, c => c.A != 0);
        }

        [Fact]
        public void BulletsColoursAndBoldAreDrawn()
        {
            TransparentRichTextPanel panel = Panel("text <color=0,255,0>green");
            panel.BulletColor = Color.Red;
            Bitmap drawn = Draw(panel);
            Rectangle bullet = Host.Ink(drawn, Host.Is(Color.Red));
            Rectangle text = Host.Ink(drawn, Host.Is(Color.Blue));
            // The colour tag 0,255,0 equals Color.Lime, so the green run is found by that colour.
            Rectangle green = Host.Ink(drawn, Host.Is(Color.Lime));
            Assert.False(bullet.IsEmpty);
            // The bullet must lie left of the plain text, which must lie left of the coloured run.
            Assert.True(bullet.Right <= text.Left && text.Right <= green.Left);

            panel = Panel("text");
            panel.UseBullets = false;
            Assert.True(Host.Ink(Draw(panel), Host.Is(Color.Red)).IsEmpty);

            panel = Panel("word");
            // A regular font leaves the bold tag as the only cause of the wider ink.
            panel.Font = new Font(FontFamily.GenericSansSerif, 14);
            TransparentRichTextPanel bold = Panel("<b>word</b>");
            bold.Font = panel.Font;
            Assert.True(Ink(Draw(bold)).Width > Ink(Draw(panel)).Width);
        }

        [Fact]
        public void LongLineWrapsAtAWordAndLayoutFollowsTheSettings()
        {
            TransparentRichTextPanel wrapped = Panel("aaaa bbbb cccc");
            wrapped.UseBullets = false;
            TransparentRichTextPanel split = Panel("aaaa bbbb", "cccc");
            split.UseBullets = false;
            split.LineSpacing = 0;
            int width;
            using (Graphics g = Graphics.FromImage(new Bitmap(1, 1)))
                width = (int)g.MeasureString("aaaa bbbb cc", wrapped.Font).Width + 8;
            Bitmap a = Draw(wrapped, width), b = Draw(split, width);
            // Pixel equality with two explicit lines at LineSpacing 0 shows that a wrapped
            // continuation gets no extra spacing under the default setting.
            for (int y = 0; y < a.Height; y++)
                for (int x = 0; x < a.Width; x++)
                    Assert.Equal(b.GetPixel(x, y), a.GetPixel(x, y));

            TransparentRichTextPanel right = Panel("right");
            right.UseBullets = false;
            right.RightAlignText = true;
            Assert.True(Ink(Draw(right)).Left > 150);

            TransparentRichTextPanel spaced = Panel("aaaa bbbb", "cccc");
            spaced.UseBullets = false;
            spaced.LineSpacing = 30;
            // The same two lines as b, with LineSpacing 30, must be exactly 30 pixels taller in
            // ink.
            Assert.Equal(Ink(b).Height + 30, Ink(Draw(spaced, width)).Height);
        }

        [Fact]
        public void HoveringALinkShowsAHandAndHighlightsAWholeLine()
        {
            TransparentRichTextPanel panel = Panel("see <a href=\"http://127.0.0.1/page\">here</a> now");
            using (Host.Show(panel, 300, 120))
            {
                Rectangle link = Host.Ink(Host.Draw(panel), Host.Is(LinkColor));
                Host.Call(panel, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, link.Left + 2, link.Top + 2, 0));
                Assert.Same(Cursors.Hand, panel.Cursor);
                Host.Call(panel, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 299, 119, 0));
                Assert.Same(Cursors.Default, panel.Cursor);
            }

            panel = Panel("<a href=\"http://127.0.0.1/page\">whole</a> line", "other");
            panel.WholeLineHyperlinks = true;
            panel.HyperlinkMouseoverColor = Color.Red;
            using (Host.Show(panel, 300, 120))
            {
                Rectangle line = Host.Ink(Host.Draw(panel), Host.Is(Color.Blue));
                // This point is near the right edge of the blue ink, past the link word, so only
                // the whole-line setting makes the first line a hit.
                Host.Call(panel, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, line.Right - 2, line.Top + 5, 0));
                Assert.Same(Cursors.Hand, panel.Cursor);
                Rectangle hovered = Host.Ink(Host.Draw(panel), Host.Is(Color.Red));
                Assert.False(hovered.IsEmpty);
                // Red ink that ends well above the bottom of the blue ink shows that only the
                // first line is highlighted, not "other".
                Assert.True(hovered.Bottom < line.Bottom - 10);
            }
        }

        /// <summary>
        /// Mono 6.8 hands a URL to Process.Start by first running it as a program found on PATH
        /// (its fallback to xdg-open never runs), so a program stands at each link's path and
        /// writes down that it was opened.
        /// </summary>
        [Fact]
        public void ClickOpensOnlyWebLinksWithTheSystemOpener()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string opened = Path.Combine(dir, "opened");
            foreach (string link in new[] { "http:/127.0.0.1/Page", "ftp:/127.0.0.1/file" })
            {
                // A doubled slash in a path resolves like a single one, so each script sits where
                // the directory joined with its URL points.
                string opener = Path.Combine(dir, link);
                Directory.CreateDirectory(Path.GetDirectoryName(opener));
                File.WriteAllText(opener, "#!/bin/sh\necho '" + link + "' >> '" + opened + "'\n");
                Process.Start(new ProcessStartInfo("chmod", "+x " + opener) { UseShellExecute = false }).WaitForExit();
            }
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                TransparentRichTextPanel panel = Panel("<a href=\"ftp://127.0.0.1/file\">ftp</a>", "<a href=\"http://127.0.0.1/Page\">web</a>");
                using (Host.Show(panel, 300, 120))
                {
                    Bitmap drawn = Host.Draw(panel);
                    Rectangle links = Host.Ink(drawn, Host.Is(LinkColor));
                    // A point near the top of the link ink lies on the ftp line and one near the
                    // bottom on the web line; x then moves right onto link colour.
                    foreach (int y in new[] { links.Top + 2, links.Bottom - 3 })
                    {
                        int x = links.Left;
                        while (!Host.Is(LinkColor)(drawn.GetPixel(x, y)))
                            x++;
                        Host.Call(panel, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
                        // OnClick carries no position, so the preceding move decides which link is
                        // hit.
                        Host.Call(panel, "OnClick", EventArgs.Empty);
                    }
                }
                // Polls up to 100 times at 50 ms, five seconds in all, for the first script to
                // write.
                for (int i = 0; i < 100 && !File.Exists(opened); i++)
                    Thread.Sleep(50);
                // The extra wait gives the ftp script, if it were run, time to append before the
                // file is read.
                Thread.Sleep(200);
                Assert.Equal("http:/127.0.0.1/Page\n", File.ReadAllText(opened));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }
    }
}
