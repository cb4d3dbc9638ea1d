using System;
using System.Drawing;

namespace IXTADOR.Interface.PPC
{
	public class BMenuItem : IVisible
	{
		#region VARIABLES
		StringFormat sf;
		string text;
		Image image;
		#endregion

		#region CONSTRUCTORS
		/// <summary>
		/// Default public constructor for the item
		/// </summary>
		public BMenuItem()
		{
			sf = new StringFormat();
			sf.Alignment = StringAlignment.Near;
			sf.LineAlignment = StringAlignment.Center;
		}

		/// <summary>
		/// Constructor to take in a string as the text for the item
		/// </summary>
		/// <param name="text">a string representing the text to display for the item</param>
		public BMenuItem(string text) : this()
		{
			this.text =text;
		}
		/// <summary>
		/// Constructor to take the item text and an image for the item
		/// </summary>
		/// <param name="text">a string representing the text to display for the item</param>
		/// <param name="image">an image for the item</param>
		public BMenuItem(string text, Image image) : this(text)
		{
			this.image = image;
		}
		#endregion

		#region IVISIBLE IMPLEMENTATION
		/// <summary>
		/// Draws the item as defined in the constructor
		/// </summary>
		/// <param name="e">paint args of the surface to draw to</param>
		public void Draw(System.Windows.Forms.PaintEventArgs e)
		{
			// The item is drawn inside ClipRectangle, which BPopupMenu sets to the row bounds.
			Rectangle r = e.ClipRectangle;
			// sort out image
			int padd=3;
			if(this.image!=null)
			{
				// The image stays at x = 3 in the graphics coordinates, centred vertically in the
				// row; the text starts after the image plus padding on both sides.
				e.Graphics.DrawImage(this.image,padd,r.Top+r.Height/2-image.Height/2,new Rectangle(0,0,image.Width,image.Height),GraphicsUnit.Pixel);
				padd+=image.Width+padd;
			}
			r.X+=padd;

			// A new brush is made on each draw and is not disposed here.
			e.Graphics.DrawString(Text,VisualStyle.PlainTextFont,new SolidBrush(VisualStyle.PlainTextForeColor),r,sf);
		}
		#endregion

		public void PerformClick()
		{
			// A click on an item with no handlers does nothing.
			if(Click!=null)
				Click(this, EventArgs.Empty);
		}

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public Image Image
		{
			get { return image; }
			set { image = value; }
		}

		public event System.EventHandler Click;
	}
}
