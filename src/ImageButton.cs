/*
 * Draws a button from one of four bitmaps chosen by its state, with an optional caption that has a
 * drop shadow. The mouse handlers set the hover and pressed flags and repaint at once. OnPaint
 * then picks the disabled, pressed, highlight or normal bitmap, in that order of priority, and
 * stretches it over the control. After the caption changes, the next paint shrinks the font until
 * the text fits. The static GoodTransparency switch turns on a transparent window style and skips
 * background painting, so the parent shows through where the bitmap is transparent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zenlefen.Launcher.Controls
{
    /// <summary>
    /// Creates a button drawn from a bitmap for each of its states, with an optional caption.
    /// </summary>
    public class ImageButton : UserControl
    {
        #region "Attributes"
        private Bitmap _DisabledBitmap = null;
        /// <summary>
        /// The bitmap to show when the button is disabled
        /// </summary>
        /// 
        [
        System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Description("The bitmap to show when the button is disabled")
        ]
        public Bitmap BitmapDisabled
        {
            get
            {
                return _DisabledBitmap;
            }
            set
            {
                _DisabledBitmap = value;
                this.Invalidate();
            }
        }

        private Bitmap _HighlightBitmap = null;
        /// <summary>
        /// The bitmap to show when the button is moused over
        /// </summary>
        /// 
        [
        System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Description("The bitmap to show when the button is moused over")
        ]
        public Bitmap BitmapHighlight
        {
            get
            {
                return _HighlightBitmap;
            }
            set
            {
                _HighlightBitmap = value;
                this.Invalidate();
            }
        }

        private Bitmap _NormalBitmap = null;
        /// <summary>
        /// The bitmap to show when the button is normal
        /// </summary>
        /// 
        [
        System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Description("The bitmap to show when the button is normal")
        ]
        public Bitmap BitmapNormal
        {
            get
            {
                return _NormalBitmap;
            }
            set
            {
                _NormalBitmap = value;
                this.Invalidate();
            }
        }
        
        private Bitmap _PressedBitmap = null;
        /// <summary>
        /// The bitmap to show when the button is pressed
        /// </summary>
        /// 
        [
        System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Description("The bitmap to show when the button is pressed")
        ]
        public Bitmap BitmapPressed
        {
            get
            {
                return _PressedBitmap;
            }
            set
            {
                _PressedBitmap = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Setting it does not repaint, so the new color appears on the next paint.
        /// </summary>
        private System.Drawing.Color _HighlightColor = System.Drawing.Color.White;
        /// <summary>
        /// Font color to use for highlighted and pushed
        /// </summary>
        /// 
        [
        System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Description("Font color to use for highlighted and pushed")
        ]
        public Color HighlightColor
        {
            get
            {
                return _HighlightColor;
            }
            set
            {
                _HighlightColor = value;
            }
        }
        /// <summary>
        /// Set when Caption changes and cleared by the next OnPaint, which fits the font to the
        /// text.
        /// </summary>
        private bool _NeedsAutoSize = false;
        private string _Caption;
        /// <summary>
        /// Text for button
        /// </summary>
        /// 
        [
        System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue(""),
        System.ComponentModel.Description("Text for button")
        ]
        public string Caption
        {
            get
            {
                return _Caption;
            }
            set
            {
                if (_Caption != value)
                {
                    _Caption = value;
                    _NeedsAutoSize = true;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Applied at paint time by making black pixels of the drawn bitmap transparent. Setting it
        /// does not repaint.
        /// </summary>
        private bool _BlackIsTransparent = true;
        [
        System.ComponentModel.Category("Appearance"),
        System.ComponentModel.DefaultValue("True"),
        System.ComponentModel.Description("If set, black on the bitmap will be transparent")
        ]
        public bool BlackIsTransparent {
            get
            {
                return _BlackIsTransparent;
            }
            set
            {
                _BlackIsTransparent = value;
            }
        }

        #endregion

        bool IsMouseOverUs = false;
        bool IsMousePressed = false;
        /// <summary>
        /// Static, so it applies to every ImageButton. CreateParams reads it when a window handle
        /// is created, and OnPaintBackground reads it at each paint.
        /// </summary>
        public static bool GoodTransparency = true;  //set to false to turn off transparency handling

        #region "Inherited Methods"
        public ImageButton()
        {
            this.EnabledChanged += new EventHandler(RedrawEvent);
            this.VisibleChanged += new EventHandler(RedrawEvent);
            this.MouseEnter += new EventHandler(ImageButton_MouseEnter);
            this.MouseLeave += new EventHandler(ImageButton_MouseLeave);
            this.MouseDown += new MouseEventHandler(ImageButton_MouseDown);
            this.MouseUp += new MouseEventHandler(ImageButton_MouseUp);
        }

        void ImageButton_MouseUp(object sender, MouseEventArgs e)
        {
            // Hover is kept, so the button goes back to its highlight bitmap.
            IsMousePressed = false;
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Invalidate();
            // Refresh repaints at once instead of waiting for the queued invalidate.
            this.Refresh();
        }

        void ImageButton_MouseDown(object sender, MouseEventArgs e)
        {
            // A press also counts as hover, so the caption takes the highlight color.
            IsMouseOverUs = true;
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            IsMousePressed = true;
            this.Invalidate();
            this.Refresh();
       }

        void ImageButton_MouseLeave(object sender, EventArgs e)
        {
            // Leaving clears both flags, so dragging out while pressed shows the normal bitmap.
            IsMouseOverUs = false;
            this.Cursor = System.Windows.Forms.Cursors.Default;
            IsMousePressed = false;
            this.Invalidate();
            this.Refresh();
        }

        void ImageButton_MouseEnter(object sender, EventArgs e)
        {
            IsMouseOverUs = true;
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Invalidate();
            this.Refresh();
        }

        void RedrawEvent(object sender, EventArgs args)
        {
            this.Invalidate();
            this.Refresh();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                if (GoodTransparency)
                {
                    CreateParams cp = base.CreateParams;
                    // 0x20 is the Win32 WS_EX_TRANSPARENT extended style, which lets windows
                    // beneath paint before this one.
                    cp.ExStyle |= 0x00000020;
                    return cp;
                }
                else
                {
                    return base.CreateParams;
                }
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // With transparency on, no background is painted, so whatever lies behind shows
            // through.
            if (!GoodTransparency)
                base.OnPaintBackground(pevent);
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            if (!this.Visible) return;

            // Draw Background Color
            if (this.BackColor != Color.Transparent)
            {
                SolidBrush b = new SolidBrush(this.BackColor);
                pevent.Graphics.FillRectangle( b, 0, 0, this.Width, this.Height);
                b.Dispose();
            }
            // Draw Background Image
            if (this.BackgroundImage != null)
            {
                pevent.Graphics.DrawImage(this.BackgroundImage, 0, 0, this.Width, this.Height);
            }

            // Priority is disabled, then pressed, then hover, then normal; a missing bitmap for
            // the chosen state is not replaced by the normal one.
            Bitmap bmp = _NormalBitmap;
            if (!this.Enabled)
                bmp = _DisabledBitmap;
            else if (IsMousePressed)
                bmp = _PressedBitmap;
            else if (IsMouseOverUs)
                bmp = _HighlightBitmap;

            // Without a bitmap for the state, the control is filled with purple instead.
            if (bmp != null)
            {
                // MakeTransparent changes the Bitmap object itself, so its black stays transparent
                // wherever that bitmap is used.
                if (_BlackIsTransparent)
                    bmp.MakeTransparent(Color.Black);

                pevent.Graphics.DrawImage(bmp, 0, 0, this.Width, this.Height);
            }
            else
                pevent.Graphics.FillRectangle(Brushes.Purple, 0, 0, this.Width, this.Height);

        // Draw Text
            if (string.IsNullOrEmpty(_Caption))
                return;
          
            // Hover or press switches the caption to HighlightColor; otherwise it uses ForeColor.
            Color currentCaptionColor = ((IsMouseOverUs || IsMousePressed) ? HighlightColor : this.ForeColor);
            Brush brush = new SolidBrush(currentCaptionColor);
            StringFormat format = new StringFormat();
          
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;

            if (_NeedsAutoSize)
            {
                // Cleared first, so later paints keep the shrunk font until Caption changes again.
                _NeedsAutoSize = false;
                // Sets how wide the caption, measured on one line, may be as a share of the
                // control width: 1.7 widths on buttons taller than 40 pixels, where DrawString can
                // wrap it inside the rectangle, and 0.95 widths otherwise.
                float PctX = this.Height > 40 ? 1.7F : .95F;

                while (true)
                {
                    SizeF size = pevent.Graphics.MeasureString(_Caption, this.Font);

                    // Example: a button 100 wide and 30 high with a caption measuring 120 gives
                    // 1.2, which is not below 0.95, so the font drops one point and the caption is
                    // measured again. The loop stops once the ratio is under the limit or the font
                    // is 1 point or less.
                    if (size.Width / this.Width < PctX)
                        break;
                    if (this.Font.Size <= 1)
                        break;
                    //adjust size and try again
                    this.Font = new Font(this.Font.FontFamily, this.Font.Size - 1, this.Font.Style);

                }
            }

            // The black copy is drawn 2 pixels right of and below the colored one, so it shows as
            // a shadow beneath the caption.
            Rectangle rect = new Rectangle(2,2,this.Width - 4, this.Height - 4);
            Rectangle rectBack = new Rectangle(4, 4, this.Width - 4, this.Height - 4);

            pevent.Graphics.DrawString(_Caption, this.Font, Brushes.Black, rectBack, format);
            pevent.Graphics.DrawString(_Caption, this.Font, brush, rect, format);
          
            // The brush and format are created for each paint and released here.
            brush.Dispose();
            format.Dispose();
        }

        #endregion
    }
}
