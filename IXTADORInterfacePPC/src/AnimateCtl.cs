/*
 * Plays a strip of equal-width frames laid side by side: a 100 ms timer bumps a frame counter and
 * repaints, and OnPaint copies that frame's slice, wrapping around the strip.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
	/// <summary>
	/// Shows the frames of a strip image (frames side by side, FrameWidth each) in turn on a timer.
	/// </summary>
	public class AnimateCtl : Control
	{
		private Bitmap image;
		private int frameWidth;
		private int frame;
		private Timer timer = new Timer();

		public AnimateCtl()
		{
			timer.Interval = 100;
			timer.Tick += delegate
			{
				frame++;
				Invalidate();
			};
		}

		public Bitmap Image
		{
			get { return image; }
			set { image = value; frame = 0; Invalidate(); }
		}

		public int FrameWidth
		{
			get { return frameWidth; }
			set { frameWidth = value; Width = value; }
		}

		public void StartAnimation()
		{
			timer.Enabled = true;
		}

		public void StopAnimation()
		{
			timer.Enabled = false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (image == null || frameWidth <= 0 || image.Width < frameWidth)
				return;
			// The counter is reset only by setting Image, and the modulo wraps it: a 300-pixel
			// strip with FrameWidth 50 holds 6 frames, so frame 7 draws from x = 7 % 6 * 50 = 50.
			int x = frame % (image.Width / frameWidth) * frameWidth;
			e.Graphics.DrawImage(image, new Rectangle(0, 0, frameWidth, Height), new Rectangle(x, 0, frameWidth, image.Height), GraphicsUnit.Pixel);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				timer.Dispose();
			base.Dispose(disposing);
		}
	}
}
