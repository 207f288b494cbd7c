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

        public static Bitmap Draw(Control control)
        {
            Bitmap bmp = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bmp, new Rectangle(0, 0, control.Width, control.Height));
            return bmp;
        }

        public static object Call(Control control, string method, params object[] args)
        {
            return control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, args);
        }
    }
}
