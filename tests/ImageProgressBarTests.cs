/*
 * Checks that the bar paints BitmapOn over the left Value percent of its width and BitmapOff over
 * the rest, and paints light gray there once BitmapOn is null.
 */
using System.Drawing;
using Xunit;

namespace Zenlefen.Launcher.Controls.Tests
{
    public class ImageProgressBarTests
    {
        [Fact]
        public void BitmapOnCoversValuePercentOfTheWidth()
        {
            ImageProgressBar bar = new ImageProgressBar { BitmapOff = Host.Fill(Color.Red), BitmapOn = Host.Fill(Color.Lime), Value = 25 };
            using (Host.Show(bar, 200, 40))
            {
                Bitmap drawn = Host.Draw(bar);
                // A width of 200 at Value 25 gives 50 on pixels, so x 40 lies inside them and x 60
                // lies outside.
                Assert.Equal(Color.Lime.ToArgb(), drawn.GetPixel(40, 10).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), drawn.GetPixel(60, 10).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), drawn.GetPixel(190, 10).ToArgb());

                bar.BitmapOn = null;
                Assert.Equal(Color.LightGray.ToArgb(), Host.Draw(bar).GetPixel(40, 10).ToArgb());
            }
        }
    }
}
