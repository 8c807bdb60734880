using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZalbeTix.Notificacions
{
    /// <summary>
    /// Shadow around a borderless form: a click-through frame of ShadowColor that follows it,
    /// ShadowBlur + ShadowSpread wide and moved by ShadowH/ShadowV. The form's own rectangle is left
    /// out of the frame, so the shadow never covers it, whatever the stacking order.
    /// </summary>
    public class Dropshadow : Form
    {
        private readonly Form propietari;

        public int ShadowBlur { get; set; }
        public int ShadowSpread { get; set; }
        public Color ShadowColor { get; set; }
        public int ShadowH { get; set; }
        public int ShadowV { get; set; }

        public Dropshadow(Form propietari)
        {
            this.propietari = propietari;
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            propietari.Move += (s, e) => RefreshShadow(false);
            propietari.FormClosed += (s, e) => Close();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var cp = base.CreateParams;

                // WS_EX_TRANSPARENT | WS_EX_LAYERED | WS_EX_NOACTIVATE: clicks go through it.
                cp.ExStyle |= 0x20 | 0x80000 | 0x8000000;

                return cp;
            }
        }

        public void RefreshShadow(bool redraw)
        {
            int marge = ShadowBlur + ShadowSpread;
            BackColor = Color.FromArgb(ShadowColor.R, ShadowColor.G, ShadowColor.B);
            Opacity = ShadowColor.A / 255.0;
            Bounds = new Rectangle(propietari.Left - marge + ShadowH, propietari.Top - marge + ShadowV, propietari.Width + 2 * marge, propietari.Height + 2 * marge);
            Region marc = new Region(new Rectangle(0, 0, Width, Height));
            marc.Exclude(new Rectangle(marge - ShadowH, marge - ShadowV, propietari.Width, propietari.Height));
            Region = marc;
            if (!Visible)
            {
                Show();
            }
            if (redraw)
            {
                Invalidate();
            }
        }
    }
}
