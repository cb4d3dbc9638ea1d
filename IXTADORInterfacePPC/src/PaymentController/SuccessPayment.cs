/*
 * Shows a full-screen confirmation after a payment is sent, drawn by hand into an off-screen
 * bitmap. Redraw paints a gradient, the back button, a centred heading and a logo into _buffer.
 * OnPaint copies that buffer to the screen, or rebuilds it first after a resize. Pressing and
 * releasing on the button switches its image and redraws. A click on the button goes home and, if
 * the user's config id has changed, reloads the provider tree from the server.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using IXTADOR.Core;
using IXTADOR.Basics;
using IXTADOR.Net;

namespace IXTADOR.Interface.PPC.PaymentController
{
	public class SuccessPayment : ScrollableControl, IAScreenable	
	{
		private Bitmap _buffer;
		private AlphaImageControl buttonBack=new AlphaImageControl("ok_actv.png","ok_psv.png","Вернуться в меню");
		private AlphaImage logo=new AlphaImage("qiwi_ok.png");
		/// <summary>
		/// OnResize sets needRedraw so the next paint rebuilds the buffer at the new size; pressed
		/// records a press that began on the button, so the release restores it even if the pointer
		/// has moved off.
		/// </summary>
		private bool needRedraw=true;
		private bool pressed=false;
		
		public SuccessPayment()
		{
			this.buttonBack.Click+=new EventHandler(delegate {
				ScreenManager.GoHome();
				// The provider list is replaced and saved only for an OK protocol state with
				// result code 0; the server message is shown in every case.
				if(Global.User.configIdChanged) {
					ProviderTree providers=new ProviderTree();
					providers.GetServerProviders(ScreenManager.ShowModalWaitScreen,
					new ProtocolHandler(delegate(object o, ProtocolResultEventArgs pe) {
						if(pe.ProtocolState==ProtocolState.OK && pe.ResultCode==0) {
							Global.Providers=providers;
							Storage.Save(Global.Providers);
						}
						ScreenManager.ShowMessageBox(pe.Message);
                    }), false);
                }
            });
		}

		// to prevent paint by OS - to avoid flicker
		protected override void OnPaintBackground(PaintEventArgs e) {
			}

		protected override void OnResize(EventArgs e) {
			base.OnResize(EventArgs.Empty);
			// Centres the button horizontally, 20 pixels above the bottom edge; for example a
			// 240-wide area and a 100-wide button give X = 70.
			buttonBack.Location=new Point(this.ClientRectangle.Width/2-buttonBack.Width/2,this.ClientRectangle.Height-buttonBack.Height-20);
			needRedraw=true;
		}
		
		protected override  void OnPaint(PaintEventArgs e) {
			// After a resize this paint only rebuilds the buffer; the Refresh at the end of Redraw
			// then causes the paint that copies it.
			if(needRedraw) {
				needRedraw=false;
				this.Redraw();
				return;
			}

			if(_buffer!=null)
				e.Graphics.DrawImage(_buffer,0,0);
			else this.Redraw();
		}

		private void Redraw() {
			if(_buffer!=null) _buffer.Dispose();
			_buffer=new Bitmap(this.Width, this.Height);
			Graphics g=Graphics.FromImage(_buffer);
			
			GradientFill.Fill(g,this.ClientRectangle,VisualStyle.TypicalScreenBackColor1,VisualStyle.TypicalScreenBackColor2, IXTADOR.Interface.PPC.GradientFill.FillDirection.TopToBottom);

			buttonBack.Draw(g);
			
			
			// The heading band is one line of the header font plus 5 pixels high, starts 10 pixels
			// from the top, and the logo is placed 10 pixels below it.
			int h=(int)g.MeasureString("Z",VisualStyle.HeaderFont).Height+5;
			
			StringFormat format=new StringFormat();
			format.Alignment=format.LineAlignment=StringAlignment.Center;
			Rectangle r=new Rectangle(0,10,this.ClientRectangle.Width,h);
			
			using(SolidBrush brush=new SolidBrush(VisualStyle.HeaderForeColor))
				g.DrawString("Платеж отправлен!",VisualStyle.HeaderFont,brush,r,format);
			
			logo.Draw(g, new Point(this.ClientRectangle.Width/2-logo.Size.Width/2, r.Bottom+10));
			format.Dispose();
			g.Dispose();
			this.Refresh();
		}
		 
		protected override void  OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown (e);
			
			if(this.buttonBack.Bounds.Contains(new Point(e.X,e.Y))) {
				this.buttonBack.Down();	
				Redraw();
				this.pressed=true;
			}
		}
	
		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp (e);
				if(this.pressed) {
					this.buttonBack.Up();
					Redraw();
					this.pressed=false;
				}
		}

		#region IAScreenable Members
		public void OnShow() {
			//nothing to do
		}

		public bool HandleSip {
			get {
				return false;
			}
		}

		public MainMenu Menu {
			get {
				return null;
			}
		}

		public System.Windows.Forms.Control Control {
			get {
				return this;
			}
		}
		#endregion
	}
}
