/*
 * Asks for a ten-digit phone number in a masked edit centred on the screen, and raises Complete
 * when OK is pressed and the mask is satisfied. Callers read the number from Value after Complete.
 * Showing the screen focuses the edit and turns the input panel on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Net;

namespace IXTADOR.Interface.PPC
{
	public class TelNumberEditor:TypicalScreen,IAScreenable,ISipScreenable
	{
		#region Events
		public event EventHandler Complete;
		#endregion
		#region private
		private ArrangementControl buttons;
		private Control contents=new Control();

		private MaskedEdit mskTel=new MaskedEdit();
		#endregion
		#region public
		public TelNumberEditor()
		{
			// The pattern holds ten digits, grouped three, three, two and two.
			mskTel.CreateMask(@"(\d{3})\d{3}-\d{2}-\d{2}", 10);
			mskTel.Font = VisualStyle.InputTextFont;

			contents.Controls.Add(mskTel);
		}
		
		public string Value
		{
			get
			{return mskTel.Value;}
		}
		#endregion
		
		public override string HeaderText
		{
			get {return "Введите номер телефона";}
			set {}
		}



		protected override ArrangementControl Buttons
		{
			get
			{
				if(buttons==null)
				{
					buttons=new ArrangementControl();

					AlphaImageControl ok = new AlphaImageControl("ok_actv.png", "ok_psv.png", "OK");
					ok.Click+=new EventHandler(OnOk);

					buttons.Controls.Add(ok);
				}
				return buttons;
			}
		}

		private void OnOk(object sender, EventArgs e)
		{
			// Complete is not raised for an invalid number, and the user stays on the screen after
			// the message.
			if(!Validate())
				return;

			// Generate event
			if(Complete!=null)
				Complete(this, EventArgs.Empty);
		}

		public virtual bool Validate()
		{
			bool ret=true;
			if(!mskTel.IsValid)
			{
				ScreenManager.ShowMessageBox("Введённый номер должен содержать 10 символов", "", 
					MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				ret=false;
			}
			return ret;
		}


		protected override Control Contents
		{
			get
			{
				return contents;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			using(Graphics g=CreateGraphics())
			{
				// The cast applies to the measured width before the multiply, so a 7 measuring 8.6
				// gives 8*15+5 = 125 pixels.
				mskTel.Width=(int)g.MeasureString("7",mskTel.Font).Width*(11+4)+5;
			}

			// Centred in contents both ways using the new width.
			mskTel.Bounds=new Rectangle(
				contents.ClientRectangle.Width/2-mskTel.Width/2,
				contents.ClientRectangle.Height/2-mskTel.Height/2,
				mskTel.Width,mskTel.Height);
		}

		public void OnShow()
		{
			mskTel.Focus();
			ScreenManager.InputPanel.Enabled=true;
		}

		public bool HandleSip
		{
			get {return true;}
		}

		public override ContentsResizeMode ResizeMode
		{
			get	{ return IXTADOR.Interface.PPC.TypicalScreen.ContentsResizeMode.ResizeLabelsOnly; }
			set {  }
		}



	}
}
