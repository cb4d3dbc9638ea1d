/*
 * Shows a login screen that edits the phone number and password of a given User, and on accept
 * validates both fields, writes them back into that User, saves it through Storage and returns
 * home. The constructor fills the fields from the user and builds the scrolled contents once, and
 * the base screen pulls the layout through Contents and Buttons. Focus starts on the phone field
 * when the screen is shown. Enter there jumps to the password, and focusing the password turns the
 * input panel on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Net;

namespace IXTADOR.Interface.PPC
{
	public class AuthView:TypicalScreen,IAScreenable,ISipScreenable
	{
		#region Private
		private ArrangementControl buttons;

		IXTADOR.Basics.User user;

		#endregion

		#region public

		public override string HeaderText
		{
			get {return "Авторизация";}
			set {}
		}

		public AuthView(IXTADOR.Basics.User user)
		{
			// Field initializers such as contents and the edits have already run by this point, so
			// InitList can fill them.
			this.user=user;
			contents.AutoScroll=true;
			InitList();
		}

		#endregion


		#region	Items
		ScrollableControl contents=new ScrollableControl();

		Label lLogin=new Label();
		MaskedEdit mskLogin=new MaskedEdit();
		LinkLabel llForgetPin=new LinkLabel();
		Label lPassword=new Label();
		MaskedEdit mskPassword=new MaskedEdit();
		LinkLabel llForgetPassword=new LinkLabel();
		LinkLabel llAboutPassword=new LinkLabel();
		LinkLabel llCreatePassword=new LinkLabel();


		private void InitList()
		{
			SuspendLayout();
			// Tab order follows the order of creation: phone edit 0, password 1,
			// forgotten-password link 2.
			int tidx=0;
			
			// Login.
			lLogin.Text="Ваш номер телефона:";
			lLogin.Font=VisualStyle.TitleFont;
			contents.Controls.Add(lLogin);

			mskLogin.CreateMask(@"(\d{3})\d{3}-\d{2}-\d{2}", 10);
			mskLogin.Font = VisualStyle.InputTextFont;
			mskLogin.Value=user.Login;
			mskLogin.TabIndex=tidx++;
			mskLogin.KeyUp+=new KeyEventHandler(
				delegate(object o, KeyEventArgs kea)
				{
					// Enter only advances when the mask is fully satisfied; otherwise focus stays
					// on the phone field.
					if(kea.KeyCode==Keys.Return && mskLogin.IsValid)
						mskPassword.Focus();
				});
			contents.Controls.Add(mskLogin);

			// Label Password
			lPassword.Text="Пароль:";
			lPassword.Font=VisualStyle.TitleFont;
			contents.Controls.Add(lPassword);

			mskPassword.PasswordChar='*';
			mskPassword.StdInputMask=MaskedEdit.InputMaskType.None;
			mskPassword.Font = VisualStyle.InputTextFont;
			mskPassword.TabIndex=tidx++;
			mskPassword.GotFocus+=new EventHandler(
				delegate(object o, EventArgs e)
				{
					ScreenManager.InputPanel.Enabled=true;
				});
			mskPassword.Text=user.Password;

			contents.Controls.Add(mskPassword);

			llForgetPassword.Text="Забыли пароль?";
			llForgetPassword.TabIndex=tidx++;
			llForgetPassword.Click+=new EventHandler(
				delegate(object sender, EventArgs e)
				{ ScreenManager.GoForward(new PasswordReminder()); });
			contents.Controls.Add(llForgetPassword);

			ResumeLayout();
		}
		#endregion

		protected override ArrangementControl Buttons
		{
			get
			{
				if(buttons==null)
				{
					buttons=new ArrangementControl();

					AlphaImageControl fin = new AlphaImageControl("save_actv.png", "save_psv.png");
					fin.Click+=new EventHandler(OnAccept);

					buttons.Controls.Add(fin);
				}
				return buttons;
			}
		}

		protected override Control Contents
		{
			get
			{
				return contents;
			}
		}

		private void OnAccept(object sender, EventArgs e)
		{
			if (!Validate())
			{
				return;
			}

			// Whole OK.
			user.Login=mskLogin.Value;
			user.Password=mskPassword.Value;

			Storage.Save(user);

			ScreenManager.GoHome();
		}

		private bool Validate()
		{
			// Phone is checked before password, so at most one message is shown and focus lands on
			// the first bad field.
			if(!mskLogin.IsValid)
			{
                ScreenManager.ShowMessageBox("Неверно введён номер телефона.", "", 
		                MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				mskLogin.Focus();
				return false;
			}

			if(mskPassword.Value.Trim().Length==0)
			{
                ScreenManager.ShowMessageBox("Введите пароль.", "", 
		                MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                mskPassword.Focus();
				return false;
			}

			return true;
		}


		public override ContentsResizeMode ResizeMode
		{
			get {return IXTADOR.Interface.PPC.TypicalScreen.ContentsResizeMode.ResizeAll;}
			set {  }
		}

		public void OnShow()
		{
			mskLogin.Focus();
		}

		public bool HandleSip
		{
			get {return true;}
		}

	}
}
