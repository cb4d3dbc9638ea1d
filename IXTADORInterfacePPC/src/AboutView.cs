/*
 * Draws a fixed about screen. OnPaintBackground fills the control with a top-to-bottom gradient,
 * and OnPaint then stacks a centred header line, a subtitle line and a version line built from
 * Global.CoreVersion, with a logo image centred below them. Each text row is one measured
 * header-font character tall plus 5 pixels, and each row starts from the previous row's bottom.
 * The lazily built menu has a single OK item, and clicking it calls ScreenManager.GoBack to leave
 * the screen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using IXTADOR.Core;

namespace IXTADOR.Interface.PPC
{
	public class AboutView : System.Windows.Forms.ScrollableControl, 
		IAScreenable, ISipScreenable
	{
		private AlphaImage aLogo;

		public AboutView() : 
			base()
		{
			aLogo = new AlphaImage("qiwi_ok.png");
		}

		void OnBack(object sender, EventArgs e)
		{
			ScreenManager.GoBack();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Every row, including the smaller plain-text rows, uses this height, which is
			// measured from a single character in the header font.
			int rectHeight = (int) e.Graphics.MeasureString("Z", 
				VisualStyle.HeaderFont).Height + 5;

			StringFormat sf = new StringFormat();
			sf.LineAlignment = sf.Alignment = StringAlignment.Center;

			Rectangle headerRect = new Rectangle(0, 10, ClientRectangle.Width, rectHeight);
			
			e.Graphics.DrawString("QIWI в мобильном", VisualStyle.HeaderFont, 
				new SolidBrush(VisualStyle.HeaderForeColor), headerRect, sf);

			Rectangle msgRect = new Rectangle(0, headerRect.Bottom + 3, ClientRectangle.Width, rectHeight);
			
			e.Graphics.DrawString("для Windows Mobile", VisualStyle.PlainTextFont, 
				new SolidBrush(VisualStyle.PlainTextForeColor), msgRect, sf);

			Rectangle msgVersionRect = new Rectangle(0, msgRect.Bottom + 10, ClientRectangle.Width, rectHeight);

			e.Graphics.DrawString("Версия " + Global.CoreVersion, VisualStyle.PlainTextFont,
				new SolidBrush(VisualStyle.PlainTextForeColor), msgVersionRect, sf);

			// The logo is centred horizontally at half the control width minus half the logo
			// width. For example, a width of 240 and a logo 100 wide give x = 70.
			Point logoPoint = new Point(Width / 2 - aLogo.Size.Width / 2, msgVersionRect.Bottom + 10);
			aLogo.Draw(e.Graphics, logoPoint);
		}
		
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// The gradient goes onto an offscreen bitmap first and is copied to the screen in one
			// DrawImage call. Both the bitmap and its Graphics are disposed after the copy.
			Bitmap offScreen = new Bitmap(Width, Height);
			Graphics offScreenGr = Graphics.FromImage(offScreen);

			GradientFill.Fill(offScreenGr, ClientRectangle, VisualStyle.BackgroundColor1,
				VisualStyle.BackgroundColor2, GradientFill.FillDirection.TopToBottom);

			e.Graphics.DrawImage(offScreen, 0, 0);

			offScreenGr.Dispose();
			offScreen.Dispose();
		}

		private MainMenu mainMenu;
		public MainMenu Menu
		{
			get 
			{ 
				// The menu is built on first read and then cached, so every later read returns the
				// same menu and OnBack is attached only once.
				if (mainMenu == null)
				{
					mainMenu = new MainMenu();

					MenuItem closeMenuItem = new MenuItem();
					closeMenuItem.Text = "OK";
					closeMenuItem.Click += new EventHandler(OnBack);
					
					mainMenu.MenuItems.Add(closeMenuItem);
				}
				
				return mainMenu; 
			}
		}

		public Control Control{ get { return this; } }

		public void OnShow()
		{
			
		}

		public bool HandleSip
		{
			get { return false; }
		}
	}
}
