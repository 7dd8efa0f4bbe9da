/*
 * Lays out a scrollable backstage page with two side-by-side column panes and a logo, and draws a
 * custom focusable tile button for those pages. Static event handlers track which page is the
 * active backstage control and call its activate/deactivate hooks when the menu's active control
 * or the backstage visibility changes. Every resize recomputes pane and logo bounds from one
 * shared margin and per-pane width limits. The button keeps hover and pressed flags, repaints only
 * when they change, and draws disabled images through one shared greyscale colour matrix.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using RobotStudio.API.Internal;

namespace RobotStudio.Backstage
{
    /// <summary>
    /// A plain container used for each pane; turning off Selectable keeps the column from taking
    /// focus itself, so tabbing moves into its child controls.
    /// </summary>
    internal class BackstageColumn : Control
    {
        public BackstageColumn()
        {
            SetStyle(ControlStyles.Selectable, false);
        }
    }

    internal abstract class BackstageBase : ScrollableControl
    {
        /// <summary>
        /// One gap used everywhere in UpdateLayout: page edges, the space between the panes, and
        /// the space around the logo.
        /// </summary>
        private static int _margin = DpiSupport.Adjust(20, 0.0F);
        /// <summary>
        /// The page whose hooks were last activated; shared by all pages and only changed by the
        /// static handlers and by Dispose.
        /// </summary>
        protected static BackstageBase _activeBackstageControl;
        /// <summary>
        /// Runs once per process before the first page exists, so the two subscriptions exist
        /// exactly once however many pages are created.
        /// </summary>
        static BackstageBase()
        {
            _activeBackstageControl = null;
            // Static handlers run for the whole process and serve every page; they are never
            // removed.
            UIEnvironment.ApplicationMenu.ActiveBackstageControlChanged += new EventHandler(ApplicationMenu_ActiveBackstageControlChanged);
            UIEnvironment.BackstageVisibleChanged += new EventHandler(UIEnvironment_BackstageVisibleChanged);
        }

        private PictureBox _dravevioLogo = new PictureBox();
        /// <summary>
        /// Both panes are created here and positioned only by UpdateLayout; subclasses fill them
        /// with content.
        /// </summary>
        protected Control _leftPane = new BackstageColumn();
        protected Control _rightPane = new BackstageColumn();
        /// <summary>
        /// Width limits that UpdateLayout clamps each pane between; the left pane shrinks first
        /// when the page narrows.
        /// </summary>
        protected int _leftPaneMinWidth = DpiSupport.Adjust(100, 1.0F);
        protected int _leftPaneMaxWidth = DpiSupport.Adjust(500, 1.0F);
        protected int _rightPaneMinWidth = DpiSupport.Adjust(100, 1.0F);
        protected int _rightPaneMaxWidth = DpiSupport.Adjust(700, 1.0F);
        /// <summary>
        /// Minimum content height; below it the page keeps its layout height and AutoScroll adds a
        /// scrollbar instead of squeezing the panes.
        /// </summary>
        protected int _minHeight = DpiSupport.Adjust(240, 1.0F);
        
        protected BackstageBase()
            : base()
        {
            SetStyle(ControlStyles.Selectable, false);
            Padding noMargin;

            // avoid Hacking {0,0,3,3} in localization
            _rightPane.Margin = noMargin = new Padding(0, 0, 0, 0);
            _leftPane.Margin = noMargin;
            Margin = noMargin;

            // The panes are added before the logo, and the logo is then brought to the front so it
            // stays on top if it overlaps a pane.
            Controls.Add(_leftPane);
            Controls.Add(_rightPane);
            _dravevioLogo.Image = Images.DRAVEVIOLogo;
            _dravevioLogo.SizeMode = PictureBoxSizeMode.StretchImage;
            // The logo is stretched to a DPI-adjusted version of its image size; UpdateLayout uses
            // this height to shorten the right pane.
            _dravevioLogo.Size = DpiSupport.Adjust(_dravevioLogo.Image.Size, 1.3f);
            _dravevioLogo.TabStop = false;
            Controls.Add(_dravevioLogo);
            _dravevioLogo.BringToFront();

            AutoScroll = true;
            _leftPane.Name = _leftPane.AccessibleName = "Backstage_Left";
            _rightPane.Name = _rightPane.AccessibleName = "Backstage_Right";
            // Keyboard focus visits the left pane before the right one.
            _leftPane.TabIndex = 0;
            _rightPane.TabIndex = 1;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            // AccessibleName is set to null, autoscript tool cannot locate control. Set AccessibleName to Name
            this.AccessibleName = this.Name;
        }

        /// <summary>
        /// When the backstage opens or closes, calls the active page's activate or deactivate hook;
        /// if no page is recorded yet, it is looked up from the menu first.
        /// </summary>
        private static void UIEnvironment_BackstageVisibleChanged(object sender, EventArgs e)
        {
            // Lazy lookup covers the case where the backstage is shown before any
            // ActiveBackstageControlChanged event has recorded a page; a non-page control leaves
            // it null and nothing is called.
            if (_activeBackstageControl == null)
            {
                CommandBarCustomControl cbcc = UIEnvironment.ApplicationMenu.ActiveBackstageControl as CommandBarCustomControl;
                if (cbcc != null)
                {
                    _activeBackstageControl = cbcc.Control as BackstageBase;
                }
                if (_activeBackstageControl == null)
                    return;
            }

            if (UIEnvironment.BackstageVisible)
                _activeBackstageControl.OnBackstageTabActivated();
            else
            {
                _activeBackstageControl.OnBackstageTabDeactivated();
            }
        }

       

        /// <summary>
        /// Deactivates the old page before switching, so at most one page is ever in the activated
        /// state.
        /// </summary>
        private static void ApplicationMenu_ActiveBackstageControlChanged(
            object sender, EventArgs e)
        {
            if (_activeBackstageControl != null)
                _activeBackstageControl.OnBackstageTabDeactivated();

            // BackstageControl could be null (like after Experimental Version is off)
            var activeControl = UIEnvironment.ApplicationMenu.ActiveBackstageControl as CommandBarCustomControl;
            // A menu control that is not a custom control wrapping a BackstageBase yields null,
            // and no page is then activated.
            _activeBackstageControl = (activeControl != null ? activeControl.Control : null) as BackstageBase;



            if (_activeBackstageControl != null)
                _activeBackstageControl.OnBackstageTabActivated();
        }

        /// <summary>
        /// Clearing the static reference prevents the handlers from calling hooks on a disposed
        /// page.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The static handlers serve all pages and stay; a disposed page only stops being the
            // active one, so it gets no more hooks.
            if (_activeBackstageControl == this)
                _activeBackstageControl = null;

            base.Dispose(disposing);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Layout is recomputed on every size change; there is no separate layout pass.
            UpdateLayout();
        }

        /// <summary>
        /// Example with margin 20 and pane limits 100/500 (left) and 100/700 (right): Width 1000
        /// gives width 940, max 1201, min 201; shrink = 261, left = 500 - 130 = 370, right =
        /// min(940 - 370, 700) = 570, right.Left = 20 + 370 + 20 = 410, so the right edge sits at
        /// 980, one margin from the page edge.
        /// </summary>
        private void UpdateLayout()
        {
            // with the scrollbox enabled then the 'Scroll' code matters, 
            // bad naming of these variables since we can 'Scroll' up and down also...
            int width = Width - _margin * 3;
            // Layout height never drops below the minimum content height plus three margins, so a
            // short page keeps its layout and scrolls.
            int height = Math.Max(_minHeight + _margin * 3, Height);

            _leftPane.Top = _margin;
            _leftPane.Left = _margin;
            // The left pane runs from one margin below the top to one margin above the bottom.
            _leftPane.Height = height - _margin * 2;

            _rightPane.Top = _margin;
            // The right pane stops one margin above the logo: the logo top is height - logo height
            // - margin, which is exactly one margin below the right pane's bottom.
            _rightPane.Height = height - _margin * 3 - _dravevioLogo.Height;

            // Together with the subtraction of three margins from Width, these sums decide which
            // of the three cases applies: both panes at maximum, both at minimum, or shrinking in
            // between.
            int maxPaneWidth = _leftPaneMaxWidth + _rightPaneMaxWidth + 1;
            int minPaneWidth = _leftPaneMinWidth + _rightPaneMinWidth + 1;
            if (width > maxPaneWidth)
            {
                _leftPane.Width = _leftPaneMaxWidth;
                _rightPane.Width = _rightPaneMaxWidth;
            }
            else if (width < minPaneWidth)
            {
                _leftPane.Width = _leftPaneMinWidth;
                _rightPane.Width = _rightPaneMinWidth;
            }
            else
            {
                // Half of the missing width is taken off the left pane, which is clamped at its
                // minimum; the right pane then gets the rest of the width, capped at its maximum.
                int shrink = maxPaneWidth - width;
                if (_leftPaneMaxWidth - shrink / 2 < _leftPaneMinWidth)
                    _leftPane.Width = _leftPaneMinWidth;
                else
                    _leftPane.Width = _leftPaneMaxWidth - shrink / 2;

                // The right pane width can end up below its own minimum when the left pane was
                // clamped; only the upper limit is enforced here.
                _rightPane.Width = Math.Min(width - _leftPane.Width,
                    _rightPaneMaxWidth);
            }

            // Placed after the left width is final, so the gap between the panes is always exactly
            // one margin.
            _rightPane.Left = _leftPane.Right + _margin;

            // The logo is anchored to the bottom-right corner, one margin in from both edges.
            _dravevioLogo.Left = Width - _dravevioLogo.Width - _margin;
            _dravevioLogo.Top = (height - _dravevioLogo.Height - _margin);
            _dravevioLogo.BringToFront();
        }

        /// <summary>
        /// Overridable hooks called only by the static handlers; the base versions do nothing.
        /// </summary>
        protected virtual void OnBackstageTabActivated()
        {
        }

        protected virtual void OnBackstageTabDeactivated()
        {
        }
    }
    /// <summary>
    /// Square tile button with an image above centred text, painted entirely by the control, and
    /// clickable by mouse or by Return/Space when focused.
    /// </summary>
    internal class BackstageButton : Control
    {
        /// <summary>
        /// Mouse-over flag; together with focus it selects the highlighted background.
        /// </summary>
        private bool _tracked;
        /// <summary>
        /// Set between mouse down and mouse up, and briefly during a keyboard click.
        /// </summary>
        private bool _pressed;
        private Size _imageSize;
        /// <summary>
        /// Built on first use and then shared by every button for disabled drawing.
        /// </summary>
        private static System.Drawing.Imaging.ImageAttributes _disabledAttrs;

        /// <summary>
        /// The three colour columns of the matrix are identical, so each pixel gets one weighted
        /// sum of R, G and B (grey); the last row adds a constant to lighten it, and alpha passes
        /// through unchanged.
        /// </summary>
        internal static void DrawImageDisabled(Graphics g, Image img, Rectangle rect)
        {
            if (_disabledAttrs == null)
            {
                // Desaturate the image and lighten it
                float[][] matrixItems ={
						new float[] {.2125f,  .2125f,  .2125f,  0, 0},
						new float[] {.2577f,  .2577f,  .2577f,  0, 0},
						new float[] {.0361f,  .0361f,  .0361f,  0, 0},
						new float[] {     0,       0,       0,  1, 0},
						new float[] {  .38f,    .38f,    .38f,  0, 1}};
                System.Drawing.Imaging.ColorMatrix colorMatrix = new System.Drawing.Imaging.ColorMatrix(matrixItems);

                _disabledAttrs = new System.Drawing.Imaging.ImageAttributes();
                _disabledAttrs.ClearColorKey();
                _disabledAttrs.SetColorMatrix(colorMatrix);
            }
            // Draws the whole source image scaled into the target rectangle through the greyscale
            // attributes.
            g.DrawImage(img, rect, 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, _disabledAttrs);
        }

        public BackstageButton()
        {
            // User painting with double buffering and full repaint on resize lets OnPaint redraw
            // the whole tile without flicker.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.Selectable, true);
            Enabled = true;
            TabStop = true;

            // The tile and icon sizes are DPI-adjusted from fixed base sizes; OnPaint centres the
            // icon using both.
            Size = DpiSupport.Adjust(new Size(82, 82), 1.3f);
            _imageSize = DpiSupport.Adjust(new Size(32, 32), 1.3f);
        }

        /// <summary>
        /// Drawn in OnPaint in both the enabled and the disabled state, so it is expected to be set
        /// before the button is shown.
        /// </summary>
        public Image Image
        { get; set; }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // The caption is painted by OnPaint, so a text change must trigger a repaint.
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Background
            // Image
            // Text

            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Keyboard focus shows the same highlight as mouse hover.
            bool isTracked = _tracked || Focused;

            DrawBackground(g, ClientRectangle, isTracked, _pressed);

            // The icon is centred horizontally and placed a quarter of the free height from the
            // top; with an 82-pixel tile and a 32-pixel icon it lands at (25, 12).
            Rectangle imgRect = new System.Drawing.Rectangle((Width - _imageSize.Width) / 2,
                (Height - _imageSize.Height) / 4, _imageSize.Width, _imageSize.Height);

            if (Enabled)
            {
                g.DrawImage(Image, imgRect);
            }
            else
            {
                DrawImageDisabled(g, Image, imgRect);
            }

            using Brush textBrush = new SolidBrush(Enabled ? Color.FromArgb(38, 38, 38) : Color.Gray);
            using System.Drawing.StringFormat stringFormat = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.NoWrap);
            stringFormat.Alignment = System.Drawing.StringAlignment.Center;
            stringFormat.LineAlignment = System.Drawing.StringAlignment.Center;

            int imageBottom = imgRect.Bottom;
            // The caption fills the band from the icon's bottom to two pixels above the tile
            // bottom, centred on one line with no wrapping.
            g.DrawString(Text, Font, textBrush, new Rectangle(0, imageBottom, Width, Height - imageBottom - 2),
                stringFormat);
        }

        /// <summary>
        /// Shared background painter: gradient or highlight fill, rounded border and two bottom
        /// shadow lines; internal and static so it can be used outside the button.
        /// </summary>
        internal static void DrawBackground(Graphics g, Rectangle rect, bool isTracked, bool isPressed)
        {
            // The outline path is built on a rectangle three pixels shorter and one narrower,
            // leaving room at the bottom for the shadow lines; the size is restored before filling
            // and shading.
            rect.Height -= 3;
            rect.Width -= 1;
            using System.Drawing.Drawing2D.GraphicsPath path = ValleTia.StudioAppFramework.Draw.GetRectPath(rect);
            // slightly bigger circle used to setup the lighter background under each button

            rect.Height += 3;
            rect.Width += 1;

            // Pressed or hovered tiles use the shared highlight brush; otherwise a vertical
            // white-to-light-grey gradient.
            if (isTracked || isPressed)
            {
                using (Brush highlight = ValleTia.StudioAppFramework.Draw.GetControlHighlightBrush(rect, isTracked, false, isPressed, false))
                    g.FillPath(highlight, path);
            }
            else
            {
                using Brush b = new System.Drawing.Drawing2D.LinearGradientBrush(rect, Color.FromArgb(255, 255, 255), Color.FromArgb(237, 239, 241),
                    System.Drawing.Drawing2D.LinearGradientMode.Vertical);
                g.FillPath(b, path);

            }

            //Draw the outer border around the buttons
            using Brush borderBrush = new SolidBrush(Color.FromArgb(161, 162, 164));
            // Border drawn after the fill so the fill cannot cover it.
            using (Pen border = new System.Drawing.Pen(borderBrush))
                g.DrawPath(border, path);

            // Shadow like effect for normal buttons
            using (Pen shadow = new Pen(Color.FromArgb(225, 226, 226)))
                g.DrawLine(shadow, rect.X + 2, rect.Y + rect.Height - 2, rect.X + rect.Width - 2, rect.Y + rect.Height - 2);
            // The two shadow lines sit on the last two pixel rows, inside the three rows kept free
            // below the path.
            using (Pen shadow = new Pen(Color.FromArgb(243, 243, 244)))
                g.DrawLine(shadow, rect.X + 2, rect.Y + rect.Height - 1, rect.X + rect.Width - 2, rect.Y + rect.Height - 1);
        }

        /// <summary>
        /// Focus changes the highlight (see OnPaint), so both gaining and losing focus repaint.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // A keyboard click shows the pressed look, runs the Click handlers, then releases it.
            if ((e.KeyCode == Keys.Return) ||
                (e.KeyCode == Keys.Space))
            {
                SetPressed(true);
                // Update paints the pending invalidation at once, so the pressed look is visible
                // while the click handlers run.
                Update();
                this.OnClick(EventArgs.Empty);
                SetPressed(false);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Pressed stays set until mouse up, even if the pointer leaves the tile in between.
            SetPressed(true);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            SetPressed(false);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Every move calls this; SetTracked repaints only when the flag actually changes.
            SetTracked(true);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            SetTracked(false);
        }

        /// <summary>
        /// Both setters compare first so repeated mouse events do not cause repeated repaints.
        /// </summary>
        private void SetTracked(bool tracked)
        {
            if (tracked != _tracked)
            {
                _tracked = tracked;
                Invalidate();
            }
        }

        private void SetPressed(bool pressed)
        {
            if (pressed != _pressed)
            {
                _pressed = pressed;
                Invalidate();
            }
        }
    }
}
