/*
 * One-line text strip drawn over a left-to-right gradient. The text is centred horizontally and
 * aligned to the top of a 25-pixel bar. Setting Info turns null into an empty string and repaints
 * only when the value changes.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;


namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Информационная строка, которая будет отображаться над кнопками на каждом экране.
    /// </summary>
    public class InfoBar : Control
    {
        private StringFormat format = null;
        private string info = string.Empty;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public InfoBar()
        {
            this.Font = VisualStyle.InfoBarFont;
            
            this.Height = 25;
            format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            // Near keeps the text at the top of the bar rather than centred vertically.
            format.LineAlignment = StringAlignment.Near;
        }
        /// <summary>
        /// Информационная строка.
        /// </summary>
        public string Info
        {
            get
            {
                return info;
            }

            set
            {
                // The comparison happens before null is turned into an empty string, so setting
                // null while the text is empty still repaints once.
                if (info != value)
                {
                    info = value;

                    if (info == null)
                        info = string.Empty;

                    this.Invalidate();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The brush takes ForeColor at paint time and is disposed right after drawing.
            using (SolidBrush brush = new SolidBrush(ForeColor))
                e.Graphics.DrawString(info, Font, brush, this.ClientRectangle, format);
            base.OnPaint(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Every background paint builds a temporary bitmap the size of the control, fills the
            // gradient into it, draws it, and disposes both objects.
            Bitmap _buffer = new Bitmap(this.Width, this.Height);
            Graphics gr = Graphics.FromImage(_buffer);

            GradientFill.Fill(gr, ClientRectangle, VisualStyle.InfoBarForeColor1, VisualStyle.InfoBarForeColor2, GradientFill.FillDirection.LeftToRight);
            e.Graphics.DrawImage(_buffer, 0, 0);
            
            gr.Dispose();
            _buffer.Dispose();
        }
    }
}
