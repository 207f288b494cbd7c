/*
 * Shows progress by drawing one bitmap across the whole control and a second bitmap over its left
 * part, in proportion to Value out of 100. Setting Value repaints at once, and if either bitmap is
 * missing the control just fills itself light gray.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Zenlefen.Launcher.Controls {
    /// <summary>
    /// A pretty simple, progress bar
    /// </summary>
    public class ImageProgressBar : UserControl {
        private Bitmap _BitmapOff = null;
        private Bitmap _BitmapOn = null;
        /// <summary>
        /// Percentage of the bar to cover, expected in 0..100; the setter does not clamp it.
        /// </summary>
        private double _Value = 0;

        public ImageProgressBar() {
        }

        /// <summary>
        /// BitmapOff
        /// </summary>
        [Description("The bitmap to show for off (no progress)")]
        [Category("Appearance"), DefaultValue("")]
        public System.Drawing.Bitmap BitmapOff {
            get { return _BitmapOff; }
            set { _BitmapOff = value; }
        }

        /// <summary>
        /// BitmapOn
        /// </summary>
        [Description("The bitmap to show for on (progress)")]
        [Category("Appearance"), DefaultValue("")]
        public System.Drawing.Bitmap BitmapOn {
            get { return _BitmapOn; }
            set { _BitmapOn = value; }
        }

        /// <summary>
        /// Value
        /// </summary>
        [Description("Value between 0..100")]
        [Category("Appearance"), DefaultValue("")]
        public double Value {
            get { return _Value; }
            set {
                // Repaints synchronously only on a real change, so assigning the same value again
                // does no drawing.
                if (value != _Value) {
                    _Value = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// OnPaint
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs pevent) {
            if (!Visible)
                return;

            // Both bitmaps are needed; with only one set the gray fill is shown.
            if (_BitmapOff == null || _BitmapOn == null) {                
                pevent.Graphics.FillRectangle(Brushes.LightGray, 0, 0, Width, Height);
            } else {
                pevent.Graphics.DrawImage(_BitmapOff, 0, 0, Width, Height);
                // The on bitmap is scaled into this width rather than cropped. Example: Width 200
                // and Value 37.5 give 75 pixels.
                int width = (int)(Width * _Value / 100.0);
                pevent.Graphics.DrawImage(_BitmapOn, 0, 0, width, Height);
            }
        }

        /// <summary>
        /// OnVisibleChanged
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e) {
 	        base.OnVisibleChanged(e);
        }
    }
}
