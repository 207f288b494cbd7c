/*
 * Draws a list of text lines onto a panel that can leave its background unpainted, with optional
 * bullets, right alignment, word wrapping and a small inline markup: b and /b, color=r,g,b, and a
 * href="..." closed by /a. OnPaint walks each line token by token, drawing text segments and
 * recording clickable rectangles in OurLinks. Mouse handlers later hit-test that list to switch
 * the cursor, highlight whole-line links and open http or https URLs on click. Because the list is
 * rebuilt on every paint, hit-testing reflects the last paint. Content and hover changes
 * invalidate the matching area of the parent rather than this control, so the parent's pixels are
 * redrawn beneath the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;

namespace Zenlefen.Launcher.Controls {
    /// <summary>
    /// A pretty simple, transparent panel which puts out rich text
    /// This does not double buffer.
    /// </summary>
    public class TransparentRichTextPanel : Panel {
        #region STATICS
        /// <summary>
        /// Odd transparency methods if you are experiencing issues.
        /// </summary>
        public static bool GoodTransparency = true;
        #endregion
        /// <summary>
        /// Drawn at the start of each line when UseBullets is set; its measured width plus 3 pixels
        /// becomes the indent for the text and for wrapped rows.
        /// </summary>
        private const String BULLET = ">>";
        private bool _UseBullets = true;
        private bool _RightAlign = false;
        private bool _AllowHyperlinks = false;
        private bool _WholeLineHyperlinks = false;
        private Color _HyperlinkMouseoverColor = Color.Blue;
        private Color _BulletColor = Color.White;
        /// <summary>
        /// Starts empty rather than null; OnPaint draws nothing for an empty or null array.
        /// </summary>
        private String[] _Lines = new String[0];
        private int _LineSpacing = 10;

        /// <summary>
        /// Cache of String widths, in case we have lots of duplicate words (this really helps performance)
        /// </summary>
        Dictionary<String, int> CachedWidths = new Dictionary<string, int>();

        /// <summary>
        /// Hit rectangles in control coordinates, cleared at the start of every paint and refilled
        /// as link text is drawn; every access locks the list itself.
        /// </summary>
        List<Link> OurLinks = new List<Link>();
        /// <summary>
        /// Last pointer position seen by MouseMove; Click has no coordinates of its own and
        /// hit-tests this point.
        /// </summary>
        Point LastMouse = new Point(0, 0);
        /// <summary>
        /// Raw text of the whole-line link row currently under the pointer, or null; OnPaint
        /// compares each line against it to pick the hover brush.
        /// </summary>
        String LineMousedOver = null;
        /// <summary>
        /// Set while the pointer rests over a link, so the parent focus and style handlers only
        /// reset hover state when there is something to clear.
        /// </summary>
        bool  MouseOverActive = false;
        /// <summary>
        /// The parent whose LostFocus, Leave and StyleChanged are handled, so a new parent can unhook it.
        /// </summary>
        Control HookedParent = null;

        /// <summary>
        /// Holds the exception that stopped the most recent paint, since OnPaint swallows it.
        /// </summary>
        System.Exception LastException = null;
        private System.ComponentModel.IContainer components = null;
        //======
        /// <summary>
        /// Record about links (clickable URLs)
        /// </summary>
        private class Link {
            /// <summary>
            /// Rectangle of one drawn segment; on whole-line rows each segment of the line gets its
            /// own record.
            /// </summary>
            public Rectangle Where;
            public String URL;
            public bool WholeLine;
            /// <summary>
            /// Raw line text, markup included, used as the key that groups a whole-line row's
            /// segments for hover highlighting.
            /// </summary>
            public String LineText;

            public Link(Rectangle where, String url, bool wholeLine, String lineText) {
                Where = where;
                URL = url;
                WholeLine = wholeLine;
                LineText = lineText;
            }
        }

        #region INIT
        /// <summary>
        /// Hooks pointer, focus, parent and click events; handlers on the parent are attached in
        /// the ParentChanged handler instead, once a parent exists.
        /// </summary>
        public TransparentRichTextPanel() {
            InitializeComponent();
            MouseMove += new MouseEventHandler(TransparentRichTextPanel_MouseMove);
            MouseLeave += new EventHandler(TransparentRichTextPanel_MouseLeave);
            MouseCaptureChanged += new EventHandler(TransparentRichTextPanel_MouseCaptureChanged);
            Leave += new EventHandler(TransparentRichTextPanel_Leave);
            ParentChanged += new EventHandler(TransparentRichTextPanel_ParentChanged);
            Click += new EventHandler(TransparentRichTextPanel_Click);
        }

        /// <summary>
        /// Moves the focus, leave and style handlers from the old parent to the new one; removal
        /// with a freshly created delegate works because delegates compare equal by target and
        /// method.
        /// </summary>
        void TransparentRichTextPanel_ParentChanged(object sender, EventArgs e) {
            if (HookedParent != null) {
                HookedParent.LostFocus -= new EventHandler(Parent_LostFocus);
                HookedParent.Leave -= new EventHandler(Parent_Leave);
                HookedParent.StyleChanged -= new EventHandler(Parent_StyleChanged);
            }
            HookedParent = Parent;
            if (Parent != null) {
                Parent.LostFocus += new EventHandler(Parent_LostFocus);
                Parent.Leave += new EventHandler(Parent_Leave);
                Parent.StyleChanged += new EventHandler(Parent_StyleChanged);
            }
        }

        /// <summary>
        /// Replacing the font clears the width cache, because cached widths are keyed by text alone
        /// and would otherwise be reused for the new font.
        /// </summary>
        public override System.Drawing.Font Font {
            get { return base.Font; }
            set {
                base.Font = value;
                CachedWidths.Clear();
            }
        }
        #endregion

        #region PUBLIC
        /// <summary>
        /// If true, then align the text (one line) to the right
        /// </summary>
        [Description("If true, then align the text (one line) to the right")]
        [Category("Appearance"), DefaultValue(false)]
        public bool RightAlignText {
            get { return _RightAlign; }
            set { _RightAlign = value; }
        }


        /// <summary>
        /// If true, then draw bullet chars before each line
        /// </summary>
        [Description("If true, separate lines with bullet characters")]
        [Category("Appearance"), DefaultValue(true)]
        public bool UseBullets {
            get { return this._UseBullets; }
            set { _UseBullets = value; }
        }


        /// <summary>
        /// IF true, strip and display hyperlinks where &lt;a href..&gt; is given
        /// </summary>
        [Description("If true, parse and allow hyperlinks in the box")]
        [Category("Appearance"), DefaultValue(false)]
        public bool AllowHyperlinks {
            get { return this._AllowHyperlinks; }
            set { _AllowHyperlinks = value; }

        }

        /// <summary>
        /// If true, then allow clicking anywhere along a line that holds a hyperlink
        /// </summary>
        [Description("If true, each line is a hyperlink")]
        [Category("Appearance"), DefaultValue(false)]
        public bool WholeLineHyperlinks {
            get { return this._WholeLineHyperlinks; }
            set { _WholeLineHyperlinks = value; }
        }


        /// <summary>
        /// Extra amount to add to the spacing after each line
        /// </summary>
        [Description("Padding between bullet lines in pixels")]
        [Category("Appearance"), DefaultValue(10)]
        public int LineSpacing {
            get { return _LineSpacing; }
            set { _LineSpacing = value; }
        }

        /// <summary>
        /// Color to change and highlight a hyperlink we are mousing over.
        /// </summary>
        [Category("Appearance")]
        [Description("Color for mouseover hyperlinks")]
        public Color HyperlinkMouseoverColor {
            get { return _HyperlinkMouseoverColor; }
            set { _HyperlinkMouseoverColor = value; }
        }

        /// <summary>
        /// Color to use for the bullet characters
        /// </summary>
        [Category("Appearance")]
        [Description("Color for bullets")]
        public Color BulletColor {
            get { return this._BulletColor; }
            set { _BulletColor = value; }
        }

        /// <summary>
        /// Contents to display, one entry per line
        /// </summary>
        [Description("If true, parse and allow hyperlinks in the box")]
        [Category("Appearance"), DefaultValue(new string[] { })]
        public String[] Lines {
            get { return _Lines; }
            set {
                // Skips the repaint when the new array has the same length and every element
                // compares equal as a string.
                if (_Lines != null && value != null && value.Length == _Lines.Length) {
                    int i = 0;
                    for (; i < value.Length && (value[i] == _Lines[i]); i++)
                        ;
                    // i reaches value.Length only when the loop found no differing element.
                    if (i == value.Length)
                        return;
                }
                // A null array is stored as is; OnPaint treats it like an empty one.
                _Lines = value;
                InvalidateEx();
            }
        }
        #endregion

        /// <summary>
        /// ORs an extra extended-style bit into the creation parameters only while GoodTransparency
        /// is set; otherwise the base parameters pass through unchanged. The static is read when a
        /// window handle is created, so changing it affects only handles created afterwards.
        /// </summary>
        protected override System.Windows.Forms.CreateParams CreateParams {
            get {
                if (GoodTransparency) {
                    CreateParams cp = base.CreateParams;
                    cp.ExStyle |= 0x20;
                    return cp;
                } else {
                    // MUST be this method or the threadd locks up becuse of transparent.
                    return base.CreateParams;
                }
            }
        }

        /// <summary>
        /// Invalidates the parent over this control's bounds, children included, instead of the
        /// control itself, so the parent redraws the pixels behind the unpainted background too.
        /// Does nothing while there is no parent.
        /// </summary>
        protected void InvalidateEx() {
            if (Parent == null)
                return;
            Rectangle rc = new Rectangle(Location, Size);
            Parent.Invalidate(rc, true);
        }

        /// <SUMMARY>
        /// Passby no background
        /// </SUMMARY>
        protected override void OnPaintBackground(PaintEventArgs pevent) {
            // With GoodTransparency the background is left unpainted so the parent shows through;
            // otherwise the normal background fill happens.
            if (!GoodTransparency)
                base.OnPaintBackground(pevent);
        }

        /// <summary>
        /// Changes the hovered whole-line row and repaints just the union of the link rectangles of
        /// the old and new rows, shifted into parent coordinates by Location. Example: old row
        /// rectangle (10,5)-(60,20) and new row (10,30)-(80,45) give min (10,5), max (80,45), size
        /// 70x40. If neither row has a recorded link, max.X stays -1 and nothing is invalidated.
        /// </summary>
        private void SetMouseoverLine(String newLine) {
            String oldLine = LineMousedOver;
            if (newLine != oldLine) {
                LineMousedOver = newLine;
                if (Parent != null) {
                    Point min = new Point(999, 999);
                    Point max = new Point(-1, -1);

                    lock (OurLinks) {
                        foreach (Link l in OurLinks)
                            if (l.LineText == newLine || l.LineText == oldLine) {
                                min.X = Math.Min(min.X, l.Where.Left);
                                min.Y = Math.Min(min.Y, l.Where.Top);
                                max.X = Math.Max(max.X, l.Where.Right);
                                max.Y = Math.Max(max.Y, l.Where.Bottom);
                            }
                    }
                    Size size = new Size(max.X - min.X, max.Y - min.Y);

                    if (max.X != -1) {
                        min.X += Location.X;
                        min.Y += Location.Y;
                        Rectangle rc = new Rectangle(min, size);
                        Parent.Invalidate(rc, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first recorded link whose rectangle contains the point, in list order. As a
        /// side effect it sets the hovered row to that link's line for whole-line links and clears
        /// it otherwise, including when nothing is hit.
        /// </summary>
        private Link GetRelevantLink(Point p) {
            lock (OurLinks) {
                foreach (Link l in OurLinks) {
                    if (l.Where.Contains(p)) {
                        if (l.WholeLine)
                            SetMouseoverLine(l.LineText);
                        else
                            SetMouseoverLine(null);
                        return l;
                    }
                }
            }
            SetMouseoverLine(null);
            return null;
        }

        #region EVENT HANDLERS
        /// <summary>
        /// The pointer leaving the control clears the hover row, the active flag and the hand
        /// cursor; the focus Leave handler below does the same.
        /// </summary>
        void TransparentRichTextPanel_MouseLeave(object sender, EventArgs e) {
            SetMouseoverLine(null);
            MouseOverActive = false;
            Cursor = Cursors.Default;
        }

        void TransparentRichTextPanel_Leave(object sender, EventArgs e) {
            SetMouseoverLine(null);
            MouseOverActive = false;
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// When mouse capture is lost during a hover, the highlight and cursor are cleared but
        /// MouseOverActive stays set.
        /// </summary>
        void TransparentRichTextPanel_MouseCaptureChanged(object sender, EventArgs e) {
            if (MouseOverActive && !Capture) {
                SetMouseoverLine(null);
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Parent focus loss, style change and leave reset the hover state only while a link is
        /// hovered.
        /// </summary>
        void Parent_LostFocus(object sender, EventArgs e) {
            if (MouseOverActive) {
                SetMouseoverLine(null);
                MouseOverActive = false;
                Cursor = Cursors.Default;
            }
        }

        void Parent_StyleChanged(object sender, EventArgs e) {
            if (MouseOverActive) {
                SetMouseoverLine(null);
                MouseOverActive = false;
                Cursor = Cursors.Default;
            }
        }

        void Parent_Leave(object sender, EventArgs e) {
            if (MouseOverActive) {
                SetMouseoverLine(null);
                MouseOverActive = false;
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Records the position for Click and switches between hand and default cursor depending on
        /// whether any link is under the pointer; GetRelevantLink updates the hover row on the way.
        /// </summary>
        void TransparentRichTextPanel_MouseMove(object sender, MouseEventArgs e) {
            LastMouse = e.Location;
            Link l = GetRelevantLink(e.Location);
            if (l != null) {
                Cursor = Cursors.Hand;
                MouseOverActive = true;
            } else {
                Cursor = Cursors.Default;
                MouseOverActive = false;
            }
        }

        /// <summary>
        /// Hit-tests the last MouseMove position rather than a click position; only a URL that
        /// parses as an absolute http or https URI is started through the shell, and any failure
        /// starting it is swallowed.
        /// </summary>
        void TransparentRichTextPanel_Click(object sender, EventArgs e) {
            Link l = GetRelevantLink(LastMouse);
            if (l != null) {
                try {
                    Uri uri;
                    if (TryGetWebUri(l.URL, out uri)) {
                        // AbsoluteUri is passed rather than the raw string, so the trimmed,
                        // canonical form is what gets opened.
                        ProcessStartInfo psi = new ProcessStartInfo(uri.AbsoluteUri);
                        // Process.Start can return null when no new process is created; a returned
                        // handle is disposed at once since nothing waits on it.
                        Process p = Process.Start(psi);
                        if (p != null)
                            p.Dispose();
                    }
                } catch {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Accepts only non-empty strings that, once trimmed, parse as absolute URIs with the http
        /// or https scheme. Relative paths or other schemes return false, with uri left null or
        /// holding the rejected URI.
        /// </summary>
        private static bool TryGetWebUri(String url, out Uri uri) {
            uri = null;
            if (String.IsNullOrEmpty(url))
                return false;
            if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri))
                return false;
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }
        #endregion

        #region PAINTING
        /// <summary>
        /// Only links drawn in this paint remain hit-testable afterwards.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
            lock (OurLinks) {
                OurLinks.Clear();
            }
            // Returns after clearing, so empty content leaves no clickable areas.
            if (_Lines == null || _Lines.Length == 0)
                return;
            // The current text brush, replaced by color tags as lines are walked; it is not reset
            // per line, so a color set on one line carries into the following lines.
            Brush brush = new SolidBrush(this.ForeColor);

            Brush bulletBrush = new SolidBrush(_BulletColor);
            Brush hoverBrush = new SolidBrush(_HyperlinkMouseoverColor);
            Font fontUnderline = new Font(this.Font, FontStyle.Underline);
            Font fontBold = new Font(this.Font, FontStyle.Bold);

            // Layout starts at the margin's top-left corner; top only grows, and left returns to
            // the margin at the end of each line.
            int top = this.Margin.Top;
            int left = this.Margin.Left;
            // Bullet indent, measured once per paint as the ink-based width plus 3 pixels, or 0
            // without bullets.
            int widthBullets = _UseBullets ? MeasureDisplayStringWidth(e.Graphics, BULLET, this.Font) + 3 : 0;
            try {
                foreach (String line in _Lines) {
                    bool isBold = false;
                    int extraRightAlign = 0;
                    // A whole-line row is one containing an "<a href" tag while
                    // WholeLineHyperlinks is on; every segment of it becomes a link rectangle.
                    bool wholeLine = _WholeLineHyperlinks && line.Contains("<a href");
                    // Such a row is drawn in the hover color when it is the row SetMouseoverLine
                    // stored.
                    bool inHover = wholeLine && LineMousedOver == line;

                    String url = null;

                    String work = line;
                    if (_UseBullets) {
                        // The bullet, like every segment, is drawn only if its top-left point lies
                        // in the clip rectangle, so text whose origin is outside the clip is
                        // skipped until a repaint covers that point.
                        if (e.ClipRectangle.Contains(left, top))
                            e.Graphics.DrawString(BULLET, this.Font, bulletBrush, left, top);
                        left += widthBullets;
                    }

                    // Right alignment measures the line with everything between '<' and '>'
                    // removed, then starts at Width - 2 - Margin.Left - textWidth, replacing the
                    // bullet indent. Example: Width 200, Margin.Left 3 and text 50 pixels wide
                    // start drawing at x = 145.
                    if (_RightAlign) {
                        String rawText = "";
                        bool withinBrackets = false;
                        foreach (char x in line) {
                            if (x == '<')
                                withinBrackets = true;
                            else if (x == '>')
                                withinBrackets = false;
                            else if (!withinBrackets)
                                rawText += x;
                        }
                        extraRightAlign = Width - 2 - Margin.Left - (int)e.Graphics.MeasureString(rawText, this.Font).Width;
                        left = extraRightAlign;
                    }
                    SizeF size = new SizeF(0, 0);
                    bool wasHyperlinkDisplaying = false;
                    // Consumes work one token at a time: the text before the next unescaped '<' is
                    // drawn, then the tag after it updates style or link state for what follows.
                    while (work.Length > 0) {
                        // Get token
                        bool isHyperlink = false;
                        int count = 0;
                        // A '<' directly after a backslash is skipped by searching again from a
                        // later start index; the backslash and that '<' stay in the drawn text.
                        int to = work.IndexOf('<', count);
                        // Make sure that we are not counting "\<"
                        while (to > 0 && work[to - 1] == '\\')
                            to = work.IndexOf('<', ++count);

                        String val = "";
                        String type = null;
                        String tag = null;
                        // With no tag left, the rest of the line is a single segment and type
                        // stays null.
                        if (to == -1) {
                            // No tokens.  Eat 'til the end
                            val = work;
                            work = "";
                        } else {
                            // val is the text before the tag, tag the raw text between the
                            // brackets and type its lower-case copy used for matching; work
                            // continues after '>'.
                            int end = work.IndexOf('>', to);
                            val = work.Substring(0, to);
                            tag = work.Substring(to + 1, end - to - 1);
                            type = tag.ToLower();
                            if (end < work.Length - 1)
                                work = work.Substring(end + 1);
                            else
                                work = "";
                        }

                        // Get size
                        size = e.Graphics.MeasureString(val, this.Font);
                        bool doCarriageReturn = false;
                        String sChar = " ";
                        int maxWidth = this.Width - this.Margin.Right;
                        String startingString = val;
                        String startingWork = work;
                        // Word wrap: once the segment would reach maxWidth, characters move from
                        // the end of val back onto work until the last one moved was a space and
                        // the rest fits. Example: with room for "hello" but not "hello world", the
                        // loop moves d, l, r, o, w and then the space, leaving val "hello" and
                        // work " world...", and flags a new row.
                        while ((size.Width + left >= maxWidth || sChar != " ") && val.Length > 1) {
                            sChar = val.Substring(val.Length - 1, 1);
                            work = sChar + work;
                            val = val.Substring(0, val.Length - 1);
                            size = e.Graphics.MeasureString(val, this.Font);
                            doCarriageReturn = true;
                        }

                        // If no space was found before val shrank to one character, the segment is
                        // restored and cut by single characters instead, only until it fits.
                        if (val.Length <= 1) {
                            // reset
                            val = startingString;
                            work = startingWork;
                            while (size.Width + left >= maxWidth && val.Length > 1) {
                                sChar = val.Substring(val.Length - 1, 1);
                                work = sChar + work;
                                val = val.Substring(0, val.Length - 1);
                                size = e.Graphics.MeasureString(val, this.Font);
                                doCarriageReturn = true;
                            }

                        }
                        if (!String.IsNullOrEmpty(val) && e != null && Font != null) {
                            // A segment starting with a comma is nudged one pixel right.
                            if (val.StartsWith(","))
                                left += 1;
                            if (e.ClipRectangle.Contains(left, top)) {
                                // Style priority is inline link, then bold, then whole-line hover,
                                // then the current brush; an inline link is underlined in a fixed
                                // RGB color with a brush created and disposed per segment.
                                if (wasHyperlinkDisplaying)
                                    using (Brush linkBrush = new SolidBrush(Color.FromArgb(194, 140, 34)))
                                        e.Graphics.DrawString(val, fontUnderline, linkBrush, left, top);
                                else if (isBold)
                                    e.Graphics.DrawString(val, fontBold, brush, left, top);
                                else if (inHover)   // The entire line is a link, and we are hovering over it
                                    e.Graphics.DrawString(val, Font, hoverBrush, left, top);
                                else
                                    e.Graphics.DrawString(val, Font, brush, left, top);
                            }
                        }
                        // Re-measured for the final val because the link rectangles and the wrap
                        // row height below use it.
                        size = e.Graphics.MeasureString(val, this.Font);
                        // Check for tags
                        if (type != null && type.StartsWith("color=")) {
                            // A color tag needs exactly three comma-separated numbers; any other
                            // count falls back to ForeColor, while a non-numeric part throws and
                            // ends the paint through the outer catch.
                            String[] pieces = type.Replace("color=", "").Split(",".ToCharArray());
                            Color c;
                            if (pieces.Length == 3)
                                c = Color.FromArgb(int.Parse(pieces[0]), int.Parse(pieces[1]), int.Parse(pieces[2]));
                            else
                                c = this.ForeColor;
                            brush.Dispose();
                            brush = new SolidBrush(c);
                        } else if (type == "b")
                            isBold = true;
                        else if (type == "/b")
                            isBold = false;
                        // Link!
                        else if (type != null && type.StartsWith("a href=\"")) {
                            // The URL is whatever follows a href=" in the original-case tag with
                            // every quote removed; on plain rows the following text is drawn in
                            // link style, while whole-line rows keep their normal style.
                            url = tag.Substring("a href=\"".Length).Replace("\"", "");
                            wasHyperlinkDisplaying = !wholeLine;
                            isHyperlink = false;
                        } else if (type != null && type.StartsWith("/a")) {
                            // The rectangle covers the segment just drawn, which is the text
                            // between the href and /a tags, at its starting x since left has not
                            // advanced yet.
                            Rectangle where = new Rectangle(left, top, (int)size.Width, (int)size.Height);
                            lock (OurLinks) {
                                OurLinks.Add(new Link(where, url, wholeLine, line));
                            }
                            isHyperlink = true;
                            wasHyperlinkDisplaying = false;
                        }
                        // On a whole-line row every other segment also gets a rectangle, so the
                        // whole row is clickable; segments seen before the href tag get a null URL
                        // that is filled in after the line.
                        if (wholeLine && !isHyperlink) {
                            Rectangle where = new Rectangle(left, top, (int)size.Width, (int)size.Height);
                            lock (OurLinks) {
                                OurLinks.Add(new Link(where, url, wholeLine, line));
                            }
                            isHyperlink = true;
                        }
                        // Measure to ensure we go in the right direction
                        int width;
                        // Advance uses the cached ink-based width rather than MeasureString's
                        // padded width, so adjacent segments sit tight.
                        if (!CachedWidths.TryGetValue(val, out width)) {
                            width = MeasureDisplayStringWidth(e.Graphics, val, this.Font);
                            CachedWidths[val] = width;
                        }
                        left += width;
                        // After a wrap the next row starts at the bullet indent, one segment
                        // height lower, with leading spaces removed from the carried text.
                        if (doCarriageReturn) {
                            left = this.Margin.Left + widthBullets;
                            top += (int)size.Height;
                            work = work.TrimStart();
                        }
                    }
                    // Gives the line's URL to every recorded link still lacking one, which covers
                    // the segments drawn before the href tag was reached.
                    if (wholeLine) {
                        // Set the proper URLs
                        lock (OurLinks) {
                            foreach (Link l in OurLinks) {
                                if (l.URL == null)
                                    l.URL = url;
                            }
                        }
                    }
                    // Reset to 'drop down'
                    top += (int)size.Height + _LineSpacing;
                    // top has already moved down by the last segment height plus LineSpacing; left
                    // returns to the margin so the next bullet starts there.
                    left = this.Margin.Left;

                }
            } catch (Exception ex) {
                // A failure mid-paint stops drawing the remaining lines; the exception is only
                // stored.
                LastException = ex;
            } finally {
                // Releases the GDI objects created for this paint, including whichever text brush
                // a color tag left current.
                try {
                    fontUnderline.Dispose();
                    fontBold.Dispose();
                    brush.Dispose();
                    bulletBrush.Dispose();
                    hoverBrush.Dispose();
                } catch {
                    // ignored, as this causes a near-infinite loop of <ctrl> + <alt> + <delete>
                }
            }

        }

        /// <summary>
        /// Return the 'real' (non-padded) width of a display string.
        /// </summary>
        public static int MeasureDisplayStringWidth(Graphics graphics, string text, Font font) {
            // Returns the width up to the rightmost inked column: the text is drawn black on a
            // white bitmap sized by MeasureString, and columns are scanned from the right until a
            // pixel whose red channel is not 255 is found.
            if (text.Length == 0)
                return 0;

            SizeF size = graphics.MeasureString(text, font);
            var bitmap = new Bitmap((int)size.Width, (int)size.Height);
            var drawGraphics = Graphics.FromImage(bitmap);
            int maxWidth = (int)size.Width;
            int maxHeight = (int)size.Height;
            if (drawGraphics != null) {
                drawGraphics.Clear(System.Drawing.Color.White);
                drawGraphics.DrawString(text, font, System.Drawing.Brushes.Black, 0, 0);

                bool foundNonWhite = false;
                // maxWidth drops by one for each scanned column, including the hit, so it ends at
                // that column's index. Example: a 40-pixel bitmap with ink last in column 35 scans
                // columns 39 to 35 and returns 35; text with no ink returns 0.
                for (int width = maxWidth - 1; width >= 0 && !foundNonWhite; width--) {
                    maxWidth--;
                    for (int heightMin = 0; heightMin < maxHeight && !foundNonWhite; heightMin++) {
                        var pix = bitmap.GetPixel(width, heightMin);
                        if (pix.R != 255) {
                            foundNonWhite = true;
                            break;
                        }
                    }
                }
                drawGraphics.Dispose();
            }
            bitmap.Dispose();
            // Trailing spaces leave no ink, so 4 pixels are added to keep word spacing when a
            // segment ends in a space.
            if (text.EndsWith(" "))
                maxWidth += 4;
            return maxWidth;
        }
        #endregion

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
    }

}
