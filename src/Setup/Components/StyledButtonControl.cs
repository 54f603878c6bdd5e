/*
 * Custom-painted button whose background follows the installer theme and shows the disabled and
 * hover states. Mouse enter and leave toggle a hover flag. Those events and changes to Enabled all
 * invalidate the control, so OnPaint redraws it in the matching colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RALRITIA.Setup.Components
{
    /// <summary>
    /// Flat button painted in the installer's theme colours (the setup mode buttons).
    /// </summary>
    public class StyledButtonControl : Button
    {
        /// <summary>
        /// Set by mouse enter and leave; only OnPaint reads it.
        /// </summary>
        private bool hover;

        public StyledButtonControl()
        {
            // UserPaint hands all drawing to OnPaint; together with AllPaintingInWmPaint and
            // double buffering, the background is not erased separately, which avoids flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.ForeColor = InstallerTheme.ButtonText;
            this.BackColor = InstallerTheme.ButtonBackground;
            this.Cursor = Cursors.Hand;
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            hover = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            hover = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Disabled takes priority over hover, so a disabled button under the mouse still
            // paints the disabled colour.
            Color back = !Enabled ? InstallerTheme.ButtonDisabled : (hover ? InstallerTheme.ButtonHover : InstallerTheme.ButtonBackground);
            using (var brush = new SolidBrush(back))
            {
                e.Graphics.FillRectangle(brush, ClientRectangle);
            }
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, InstallerTheme.ButtonText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            // The focus rectangle sits 3 pixels inside the edges and is drawn only when Windows
            // says focus cues should be shown.
            if (Focused && ShowFocusCues)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, Rectangle.Inflate(ClientRectangle, -3, -3), InstallerTheme.ButtonText, back);
            }
        }
    }
}
