/*
 * Custom-drawn WinForms controls share one gold-and-burgundy palette: a translucent panel with
 * clipped corners, a button, a progress bar, a 0–100 slider and a toggle switch. Each control
 * enables UserPaint and double buffering and draws itself entirely in OnPaint. The static path
 * builders on NostalgicPanel produce the angular outlines. The button uses CreateCutPath both to
 * paint its shape and to set its window Region, so the area outside the cut corners is not part of
 * the control. Hover, press and drag state lives in private fields set by mouse overrides, which
 * call Invalidate so the next paint reflects the change.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Game_Updater
{
    /// <summary>
    /// Shared colors. Panel is the only entry built with an explicit alpha (224), so it is
    /// semi-transparent; the others use three-argument FromArgb and are opaque.
    /// </summary>
    internal static class NostalgicPalette
    {
        public static readonly Color Gold = Color.FromArgb(219, 174, 92);
        public static readonly Color GoldLight = Color.FromArgb(245, 215, 158);
        public static readonly Color GoldDark = Color.FromArgb(135, 93, 42);
        public static readonly Color Burgundy = Color.FromArgb(126, 39, 48);
        public static readonly Color Ink = Color.FromArgb(12, 14, 19);
        public static readonly Color Panel = Color.FromArgb(224, 15, 17, 23);
        public static readonly Color Text = Color.FromArgb(235, 231, 222);
        public static readonly Color MutedText = Color.FromArgb(169, 164, 155);
    }

    /// <summary>
    /// Panel that fills a cut-corner outline with a horizontal gradient and can draw an accent
    /// strip along its top edge. The alpha properties are clamped to 0–255 at paint time, so
    /// out-of-range values do not make Color.FromArgb throw.
    /// </summary>
    internal sealed class NostalgicPanel : Panel
    {
        public bool AccentLine { get; set; }
        /// <summary>
        /// Length in pixels of the diagonal corner cuts. CreateCutPath limits it to a third of the
        /// smaller side of the client area.
        /// </summary>
        public int CutSize { get; set; }
        public int FillAlpha { get; set; }
        public int FillAlphaSecondary { get; set; }
        public int BorderAlpha { get; set; }
        public int AccentAlpha { get; set; }

        public NostalgicPanel()
        {
            AccentLine = true;
            CutSize = 12;
            FillAlpha = 164;
            FillAlphaSecondary = 178;
            BorderAlpha = 118;
            AccentAlpha = 178;
            // SupportsTransparentBackColor must be set before the Transparent BackColor below;
            // without it, assigning a transparent back color throws.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Paint event handlers run here, before the custom drawing, so the outline is painted
            // over anything they draw.
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            using (GraphicsPath path = CreateCutPath(ClientRectangle, CutSize))
            using (LinearGradientBrush fill = new LinearGradientBrush(ClientRectangle,
                Color.FromArgb(Math.Max(0, Math.Min(255, FillAlpha)), 28, 20, 25),
                Color.FromArgb(Math.Max(0, Math.Min(255, FillAlphaSecondary)), 10, 14, 20),
                LinearGradientMode.Horizontal))
            using (Pen shadow = new Pen(Color.FromArgb(32, NostalgicPalette.Burgundy), 3f))
            using (Pen border = new Pen(Color.FromArgb(Math.Max(0, Math.Min(255, BorderAlpha)), NostalgicPalette.Gold), 1f))
            {
                // Draw order matters: the gradient fill goes first, then a wide faint burgundy
                // stroke as a halo, then the 1 px gold border on top so it stays crisp.
                g.FillPath(fill, path);
                g.DrawPath(shadow, path);
                g.DrawPath(border, path);
            }

            // The accent strip is skipped on panels 24 px wide or narrower.
            if (AccentLine && Width > 24)
            {
                // Example: with CutSize 12, the strip starts at x 24 and ends 24 px from the right
                // edge, so a 200 px panel gets 200 − 24 − 24 = 152 px. The width never drops below
                // 1.
                int left = Math.Max(2, CutSize + 12);
                int lineWidth = Math.Max(1, Width - left - Math.Max(16, CutSize + 12));
                using (LinearGradientBrush accent = new LinearGradientBrush(new Rectangle(left, 1, lineWidth, 2),
                    Color.FromArgb(Math.Max(0, Math.Min(255, AccentAlpha)), NostalgicPalette.Burgundy),
                    Color.FromArgb(24, NostalgicPalette.GoldLight), LinearGradientMode.Horizontal))
                {
                    g.FillRectangle(accent, left, 1, lineWidth, 2);
                }

                using (SolidBrush gold = new SolidBrush(Color.FromArgb(Math.Max(0, Math.Min(255, AccentAlpha)), NostalgicPalette.Gold)))
                {
                    // The solid gold tab covers the first 20 px of the gradient strip, or the
                    // whole strip if it is shorter.
                    g.FillRectangle(gold, left, 1, Math.Min(20, lineWidth), 2);
                }
            }
        }

        /// <summary>
        /// Builds a closed outline that is square at the top-left and bottom-right and cut
        /// diagonally at the top-right and bottom-left. The caller owns the returned path and must
        /// dispose it.
        /// </summary>
        internal static GraphicsPath CreateCutPath(Rectangle bounds, int cut)
        {
            // Right and bottom are inclusive pixel coordinates (Right − 1), clamped so an empty
            // rectangle cannot produce an inverted edge.
            int right = Math.Max(bounds.Left, bounds.Right - 1);
            int bottom = Math.Max(bounds.Top, bounds.Bottom - 1);
            // Example: 60×30 bounds with cut 12 give min(20, 10) = 10, so the cut shrinks to 10. A
            // negative cut becomes 0, which makes a plain rectangle.
            int maxCut = Math.Max(0, Math.Min(cut, Math.Min(bounds.Width / 3, bounds.Height / 3)));
            GraphicsPath path = new GraphicsPath();
            path.AddLine(bounds.Left, bounds.Top, right - maxCut, bounds.Top);
            path.AddLine(right - maxCut, bounds.Top, right, bounds.Top + maxCut);
            path.AddLine(right, bounds.Top + maxCut, right, bottom);
            path.AddLine(right, bottom, bounds.Left + maxCut, bottom);
            path.AddLine(bounds.Left + maxCut, bottom, bounds.Left, bottom - maxCut);
            path.AddLine(bounds.Left, bottom - maxCut, bounds.Left, bounds.Top);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Builds a fixed-offset outline: a step down near the top, a diagonal top-right corner, an
        /// inset notch on the lower right, and diagonal corners at the top-left and bottom-left.
        /// The offsets do not scale, so the shape only holds together when bounds is wider than
        /// about 372 px (24 + 348) and taller than about 61 px (27 + 34).
        /// </summary>
        internal static GraphicsPath CreateSplashPath(Rectangle bounds)
        {
            int left = bounds.Left;
            int top = bounds.Top;
            int right = Math.Max(left + 1, bounds.Right - 1);
            int bottom = Math.Max(top + 1, bounds.Bottom - 1);
            GraphicsPath path = new GraphicsPath();
            path.AddLine(left + 24, top, right - 348, top);
            path.AddLine(right - 348, top, right - 334, top + 5);
            path.AddLine(right - 334, top + 5, right - 22, top + 5);
            path.AddLine(right - 22, top + 5, right, top + 27);
            path.AddLine(right, top + 27, right, bottom - 34);
            path.AddLine(right, bottom - 34, right - 8, bottom - 20);
            path.AddLine(right - 8, bottom - 20, right - 8, bottom - 8);
            path.AddLine(right - 8, bottom - 8, right - 174, bottom - 8);
            path.AddLine(right - 174, bottom - 8, right - 190, bottom);
            path.AddLine(right - 190, bottom, left + 26, bottom);
            path.AddLine(left + 26, bottom, left, bottom - 26);
            path.AddLine(left, bottom - 26, left, top + 22);
            path.AddLine(left, top + 22, left + 24, top);
            path.CloseFigure();
            return path;
        }

        /// <summary>
        /// Like CreateCutPath, but all four corners get the same diagonal cut, clamped the same way
        /// to a third of the smaller side.
        /// </summary>
        internal static GraphicsPath CreateBeveledPath(Rectangle bounds, int cut)
        {
            int left = bounds.Left;
            int top = bounds.Top;
            int right = Math.Max(left + 1, bounds.Right - 1);
            int bottom = Math.Max(top + 1, bounds.Bottom - 1);
            int maxCut = Math.Max(0, Math.Min(cut, Math.Min(bounds.Width / 3, bounds.Height / 3)));
            GraphicsPath path = new GraphicsPath();
            path.AddLine(left + maxCut, top, right - maxCut, top);
            path.AddLine(right - maxCut, top, right, top + maxCut);
            path.AddLine(right, top + maxCut, right, bottom - maxCut);
            path.AddLine(right, bottom - maxCut, right - maxCut, bottom);
            path.AddLine(right - maxCut, bottom, left + maxCut, bottom);
            path.AddLine(left + maxCut, bottom, left, bottom - maxCut);
            path.AddLine(left, bottom - maxCut, left, top + maxCut);
            path.AddLine(left, top + maxCut, left + maxCut, top);
            path.CloseFigure();
            return path;
        }
    }

    /// <summary>
    /// Owner-drawn button based on Control. There are three looks: TopChromeStyle takes precedence
    /// over PrimaryStyle, and a disabled button ignores both. The cut size is 5, 6 or 10 px
    /// depending on the style.
    /// </summary>
    internal sealed class NostalgicButton : Control
    {
        /// <summary>
        /// Set by the mouse overrides and read only in OnPaint to choose colors and the text
        /// offset.
        /// </summary>
        private bool hovered;
        private bool pressed;
        public bool PrimaryStyle { get; set; }
        public bool CompactStyle { get; set; }
        public bool TopChromeStyle { get; set; }

        public NostalgicButton()
        {
            PrimaryStyle = false;
            CompactStyle = false;
            TopChromeStyle = false;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            ForeColor = NostalgicPalette.Text;
            Font = new Font("Segoe UI", 8.75f, FontStyle.Bold);
            Cursor = Cursors.Hand;
            TabStop = false;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            hovered = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            hovered = false;
            // Leaving also clears pressed, so dragging off while holding the button does not leave
            // it drawn pressed.
            pressed = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            if (mevent.Button == MouseButtons.Left)
            {
                pressed = true;
                Invalidate();
            }
            base.OnMouseDown(mevent);
        }

        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            // Any button release clears pressed, although only a left press sets it.
            pressed = false;
            Invalidate();
            base.OnMouseUp(mevent);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Skips reshaping while the control has no usable size, for example during layout
            // before a size is assigned.
            if (Width <= 1 || Height <= 1)
            {
                return;
            }

            // This cut size must match the one chosen in OnPaint so the clickable region lines up
            // with the painted outline.
            int cutSize = TopChromeStyle ? 5 : CompactStyle ? 6 : 10;
            using (GraphicsPath path = NostalgicPanel.CreateCutPath(new Rectangle(0, 0, Width, Height), cutSize))
            {
                // The previous Region is disposed only after the new one is assigned, so the
                // control never holds a disposed region.
                Region old = Region;
                Region = new Region(path);
                if (old != null)
                {
                    old.Dispose();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            Graphics g = pevent.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Shrinks the bounds by one pixel (minimum 1) so the right and bottom border lines
            // fall inside the client area.
            Rectangle bounds = new Rectangle(0, 0, Math.Max(1, Width - 1), Math.Max(1, Height - 1));
            int cutSize = TopChromeStyle ? 5 : CompactStyle ? 6 : 10;
            Color fillTop;
            Color fillBottom;
            Color border;
            Color text;

            // Colors are picked in priority order: disabled, then top chrome, then primary, then
            // default. Within a style, hovered lightens the top color and border, and pressed
            // changes the bottom color.
            if (!Enabled)
            {
                fillTop = Color.FromArgb(80, 50, 50, 50);
                fillBottom = Color.FromArgb(80, 20, 20, 20);
                border = Color.FromArgb(45, NostalgicPalette.Gold);
                text = Color.FromArgb(95, NostalgicPalette.Text);
            }
            else if (TopChromeStyle)
            {
                fillTop = hovered ? Color.FromArgb(150, 34, 23, 40) : Color.FromArgb(112, 13, 15, 21);
                fillBottom = pressed ? Color.FromArgb(175, 28, 12, 34) : Color.FromArgb(132, 5, 8, 13);
                border = hovered ? Color.FromArgb(158, NostalgicPalette.Gold) : Color.FromArgb(68, NostalgicPalette.Gold);
                text = hovered ? NostalgicPalette.GoldLight : Color.FromArgb(210, NostalgicPalette.Text);
            }
            else if (PrimaryStyle)
            {
                fillTop = hovered ? Color.FromArgb(250, 216, 151) : Color.FromArgb(228, 186, 109);
                fillBottom = pressed ? Color.FromArgb(154, 104, 47) : Color.FromArgb(179, 126, 58);
                border = hovered ? NostalgicPalette.GoldLight : NostalgicPalette.GoldDark;
                text = Color.FromArgb(27, 21, 16);
            }
            else
            {
                fillTop = hovered ? Color.FromArgb(205, 50, 37, 39) : Color.FromArgb(174, 27, 25, 29);
                fillBottom = pressed ? Color.FromArgb(218, 37, 18, 21) : Color.FromArgb(188, 9, 13, 18);
                border = hovered ? Color.FromArgb(185, NostalgicPalette.Gold) : Color.FromArgb(100, NostalgicPalette.Gold);
                text = hovered ? NostalgicPalette.GoldLight : NostalgicPalette.Text;
            }

            using (GraphicsPath path = NostalgicPanel.CreateCutPath(bounds, cutSize))
            using (LinearGradientBrush fill = new LinearGradientBrush(bounds, fillTop, fillBottom, LinearGradientMode.Vertical))
            using (Pen pen = new Pen(border, 1f))
            {
                g.FillPath(fill, path);
                g.DrawPath(pen, path);
            }

            // A highlight line runs between the corner cuts, 2 px below the top. It appears only
            // on hover, and never on top-chrome buttons.
            if (Enabled && hovered && !TopChromeStyle)
            {
                using (Pen glow = new Pen(Color.FromArgb(70, NostalgicPalette.GoldLight), 2f))
                {
                    g.DrawLine(glow, cutSize + 4, 2, Width - cutSize - 5, 2);
                }
            }

            // The text keeps 8 px of side padding and moves down 1 px while pressed to give a
            // pushed-in look.
            Rectangle textArea = new Rectangle(8, pressed ? 2 : 1, Math.Max(1, Width - 16), Math.Max(1, Height - 3));
            TextRenderer.DrawText(g, Text, Font, textArea, text,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>
    /// Progress bar that draws a bordered track and a gradient fill proportional to Value /
    /// Maximum.
    /// </summary>
    internal sealed class NostalgicProgressBar : Control
    {
        private int maximum = 100;
        private int value;

        public int Maximum
        {
            get { return maximum; }
            set
            {
                // Maximum is at least 1, so the division in OnPaint never divides by zero.
                // Lowering it also pulls a larger Value down.
                maximum = Math.Max(1, value);
                if (this.value > maximum)
                {
                    this.value = maximum;
                }
                Invalidate();
            }
        }

        public int Value
        {
            get { return value; }
            set
            {
                // Value is clamped to 0..Maximum, so callers should set Maximum before Value;
                // otherwise a value above the old maximum is cut off.
                this.value = Math.Max(0, Math.Min(Maximum, value));
                Invalidate();
            }
        }

        public NostalgicProgressBar()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.FromArgb(7, 9, 12);
            Height = 12;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Rectangle rect = new Rectangle(0, 0, Math.Max(1, Width - 1), Math.Max(1, Height - 1));
            using (SolidBrush track = new SolidBrush(Color.FromArgb(205, 5, 7, 10)))
            using (Pen border = new Pen(Color.FromArgb(105, NostalgicPalette.Gold), 1f))
            {
                g.FillRectangle(track, rect);
                g.DrawRectangle(border, rect);
            }

            // The fill spans Width − 4, leaving 2 px on each side. Example: Width 204 and Value 25
            // of 100 give round(200 × 0.25) = 50 px.
            int fillWidth = (int)Math.Round(Math.Max(0, Width - 4) * (Value / (double)Maximum));
            if (fillWidth > 0)
            {
                Rectangle fillRect = new Rectangle(2, 2, fillWidth, Math.Max(1, Height - 4));
                using (LinearGradientBrush fill = new LinearGradientBrush(fillRect,
                    Color.FromArgb(173, 50, 58), Color.FromArgb(225, 173, 82), LinearGradientMode.Horizontal))
                {
                    g.FillRectangle(fill, fillRect);
                }
                using (Pen glow = new Pen(Color.FromArgb(120, NostalgicPalette.GoldLight), 1f))
                {
                    // A light line along the top of the filled part, from x 2 to 1 + fillWidth.
                    g.DrawLine(glow, 2, 2, Math.Max(2, 1 + fillWidth), 2);
                }
            }
        }
    }

    /// <summary>
    /// Horizontal slider fixed to the range 0–100, driven by mouse presses and drags.
    /// </summary>
    internal sealed class NostalgicSlider : Control
    {
        private bool dragging;
        private int value = 50;
        public event EventHandler ValueChanged;

        public int Value
        {
            get { return value; }
            set
            {
                // Values are clamped to 0–100. ValueChanged fires only when the stored value
                // actually changes, including on each step of a drag, so assigning the current
                // value is silent.
                int newValue = Math.Max(0, Math.Min(100, value));
                if (this.value == newValue)
                {
                    return;
                }
                this.value = newValue;
                Invalidate();
                if (ValueChanged != null)
                {
                    ValueChanged(this, EventArgs.Empty);
                }
            }
        }

        public NostalgicSlider()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.FromArgb(18, 19, 24);
            Cursor = Cursors.Hand;
            Height = 28;
            TabStop = false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A left press jumps the thumb to the pointer and starts a drag. Releasing the
                // button or leaving the control ends the drag.
                dragging = true;
                SetValueFromMouse(e.X);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
            {
                SetValueFromMouse(e.X);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            dragging = false;
            base.OnMouseUp(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            dragging = false;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Maps the pointer x onto 0–100 over the width minus 8 px padding on each side. Example:
        /// Width 216 gives usable 200, and x 108 → 100 → Value 50. Any x up to 8 gives 0, and any x
        /// from 208 on gives 100.
        /// </summary>
        private void SetValueFromMouse(int x)
        {
            int padding = 8;
            int usable = Math.Max(1, Width - padding * 2);
            int clamped = Math.Max(0, Math.Min(usable, x - padding));
            Value = (int)Math.Round(clamped * 100.0 / usable);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            int centerY = Height / 2;
            int left = 8;
            int right = Math.Max(left + 1, Width - 8);
            // Uses the same 8 px insets as SetValueFromMouse, so the thumb lands where the pointer
            // was clicked.
            int thumbX = left + (int)Math.Round((right - left) * (Value / 100.0));

            // The dim full-length track goes first, then the bright portion up to the thumb, then
            // the glow and knob so the knob sits on top.
            using (Pen track = new Pen(Color.FromArgb(115, NostalgicPalette.Gold), 3f))
            {
                g.DrawLine(track, left, centerY, right, centerY);
            }
            using (Pen track = new Pen(NostalgicPalette.Gold, 3f))
            {
                g.DrawLine(track, left, centerY, thumbX, centerY);
            }
            using (SolidBrush glow = new SolidBrush(Color.FromArgb(45, NostalgicPalette.GoldLight)))
            {
                g.FillEllipse(glow, thumbX - 8, centerY - 8, 16, 16);
            }
            using (SolidBrush knob = new SolidBrush(NostalgicPalette.GoldLight))
            using (Pen border = new Pen(NostalgicPalette.GoldDark, 1f))
            {
                g.FillEllipse(knob, thumbX - 5, centerY - 5, 10, 10);
                g.DrawEllipse(border, thumbX - 5, centerY - 5, 10, 10);
            }
        }
    }

    /// <summary>
    /// Toggle switch with a text label on the left. Clicking anywhere on the control flips Checked.
    /// </summary>
    internal sealed class NostalgicToggle : Control
    {
        private bool isChecked;
        private bool hovered;
        public event EventHandler CheckedChanged;

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                // Assigning the current state does nothing and raises no CheckedChanged.
                if (isChecked == value)
                {
                    return;
                }
                isChecked = value;
                Invalidate();
                if (CheckedChanged != null)
                {
                    CheckedChanged(this, EventArgs.Empty);
                }
            }
        }

        public NostalgicToggle()
        {
            Cursor = Cursors.Hand;
            ForeColor = NostalgicPalette.Text;
            Font = new Font("Segoe UI", 9f, FontStyle.Regular);
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.FromArgb(18, 19, 24);
            Height = 34;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            hovered = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            hovered = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // The state flips before base.OnClick, so CheckedChanged fires before any Click
            // handlers run and they already see the new state.
            Checked = !Checked;
            base.OnClick(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // The switch is a fixed 44×20 box 4 px from the right edge and 7 px from the top,
            // which centers it in the default 34 px height.
            Rectangle toggle = new Rectangle(Math.Max(0, Width - 48), 7, 44, 20);
            Color fill = Checked ? Color.FromArgb(175, NostalgicPalette.GoldDark) : Color.FromArgb(210, 31, 32, 36);
            Color border = hovered ? NostalgicPalette.Gold : Color.FromArgb(110, NostalgicPalette.Gold);
            using (GraphicsPath path = RoundedRect(toggle, 10))
            using (SolidBrush brush = new SolidBrush(fill))
            using (Pen pen = new Pen(border, 1f))
            {
                g.FillPath(brush, path);
                g.DrawPath(pen, path);
            }

            // The 14 px knob sits 4 px in from the right when checked and 3 px in from the left
            // when not.
            int knobLeft = Checked ? toggle.Right - 18 : toggle.Left + 3;
            using (SolidBrush knob = new SolidBrush(Checked ? NostalgicPalette.GoldLight : Color.FromArgb(170, 174, 174, 174)))
            {
                g.FillEllipse(knob, knobLeft, toggle.Top + 3, 14, 14);
            }

            // The label leaves 60 px on the right for the switch.
            Rectangle textArea = new Rectangle(0, 0, Math.Max(1, Width - 60), Height);
            TextRenderer.DrawText(g, Text, Font, textArea, hovered ? NostalgicPalette.GoldLight : ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }

        /// <summary>
        /// Builds a rounded rectangle from four quarter arcs, going clockwise from the top-left.
        /// With radius 10 and a 20 px high switch, the diameter equals the height, so the ends are
        /// full semicircles. The radius must not exceed half of either side.
        /// </summary>
        private static GraphicsPath RoundedRect(Rectangle rect, int radius)
        {
            int diameter = radius * 2;
            GraphicsPath path = new GraphicsPath();
            path.AddArc(rect.Left, rect.Top, diameter, diameter, 180, 90);
            path.AddArc(rect.Right - diameter, rect.Top, diameter, diameter, 270, 90);
            path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0, 90);
            path.AddArc(rect.Left, rect.Bottom - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            return path;
        }
    }
}
