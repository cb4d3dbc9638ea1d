using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Класс реализует простую кнопку из файлов формата 
    /// Png, поддерживающего альфа-составляющую пикселей(прозрачность).
    /// </summary>
	public class SimpleButton : Control
	{
		/// <summary>
		/// Рисунок
		/// </summary>
		public Image image;
		/// <summary>
		/// Графический контекст.
		/// </summary>
		private Graphics g;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="actv">Имя файла активного состояния</param>
        /// <param name="psv">Имя файла пассивного состояния</param>
        /// <param name="name">Имя</param>
        public SimpleButton(String actv, String psv, String name)
		{
            this.image = ResourceManager.LoadBitmap(actv);
            // The Graphics object is created once and kept for the control's lifetime.
            this.g = this.CreateGraphics();
            // Fixed 120x70 size; the image is not scaled to it.
            this.Bounds = new Rectangle(0, 0, 120, 70);
		}

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="actv">Имя файла активного состояния</param>
        /// <param name="psv">Имя файла пассивного состояния</param>
        public SimpleButton(String actv, String psv) : this(actv, psv, actv) { }

        /// <summary>
        /// Переопределяем  обработчик события перерисовки.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
		{
            ////Буфер
            Bitmap buffer = new Bitmap(this.Width, this.Height);
            Graphics gBuffer = System.Drawing.Graphics.FromImage(buffer);

            ////Параметры перерисовки прозрачных пикселей
            ImageAttributes iAttr = new ImageAttributes();
            // Key colour: SetColorKey with equal low and high bounds makes only pixels of exactly
            // this colour transparent.
            Color transparent = Color.FromArgb(72, 255, 0);
            gBuffer.Clear(transparent);
            iAttr.SetColorKey(transparent, transparent);

            ////В буфере перерисовываем рисунок кнопки
            gBuffer.DrawImage(this.image, this.ClientRectangle, 0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height, GraphicsUnit.Pixel, iAttr);

            ////Отрисовываем кнопку
            e.Graphics.Clear(this.BackColor);
            // The source rectangle is the client size taken from the image's top-left corner, so
            // with 120x70 bounds only the first 120x70 pixels of the image are drawn.
            e.Graphics.DrawImage(this.image, this.ClientRectangle, 0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height, GraphicsUnit.Pixel, iAttr);
            iAttr.Dispose();
            gBuffer.Dispose();
            buffer.Dispose();
		}
	}
}
