using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The controls share WinForms and the engine's WebCore, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenlefen.Launcher.Controls.Tests
{
    /// <summary>
    /// Shows controls on a form, as a program does, and calls their protected input methods.
    /// </summary>
    static class Host
    {
        public static Form Show(Control control, int width, int height)
        {
            Form form = new Form { ClientSize = new Size(width + 40, height + 40) };
            control.Bounds = new Rectangle(20, 20, width, height);
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static Bitmap Fill(Color color)
        {
            Bitmap bmp = new Bitmap(200, 40);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(color);
            return bmp;
        }

        public static Bitmap Draw(Control control)
        {
            Bitmap bmp = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bmp, new Rectangle(0, 0, control.Width, control.Height));
            return bmp;
        }

        /// <summary>
        /// The bounds of the pixels that match, or an empty rectangle when none does.
        /// </summary>
        public static Rectangle Ink(Bitmap bmp, Func<Color, bool> match)
        {
            int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    if (match(bmp.GetPixel(x, y)))
                    {
                        left = Math.Min(left, x);
                        top = Math.Min(top, y);
                        right = Math.Max(right, x);
                        bottom = Math.Max(bottom, y);
                    }
            return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }

        public static Func<Color, bool> Is(Color color)
        {
            return c => c.ToArgb() == color.ToArgb();
        }

        public static object Call(Control control, string method, params object[] args)
        {
            return control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, args);
        }
    }
}
