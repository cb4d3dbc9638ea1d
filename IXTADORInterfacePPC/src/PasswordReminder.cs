/*
 * Shows the user how to get a password by SMS. On a device that can send SMS itself, the screen
 * offers No and Yes buttons, and Yes asks the current user object to retrieve the password and
 * reports the result. On any other device it shows only the instruction text, with no buttons and
 * the normal Back menu item.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using IXTADOR.Core;
using IXTADOR.Net;
using IXTADOR.Basics;

namespace IXTADOR.Interface.PPC
{
	public class PasswordReminder : TypicalScreen
	{
		private ArrangementControl buttons;
		
		private ScrollableControl contents = new ScrollableControl();
		
		private SmartLabel lTitle = new SmartLabel();
		
		public PasswordReminder()
		{
			contents.AutoScroll = true;
			
			// The text depends on Device.IsSMSSender: without SMS sending the user is told to send
			// the message by hand, and with it the text ends in a question that the Yes and No
			// buttons answer.
			if(!Device.IsSMSSender)
				lTitle.Text = "Вы можете получить пароль отправив SMS с текстом \"mp\" на номер 1234. Стоимость SMS 0.15$ без НДС.";
			else
				lTitle.Text = "Для того, чтобы получить новый пароль будет отправлена SMS. Стоимость SMS 0.15$ без НДС.\nОтправить SMS?";
			
			lTitle.Font = VisualStyle.PlainTextFont;
			lTitle.ForeColor = VisualStyle.PlainTextForeColor;
			// The background is copied from the scroll container so the label blends into it.
			lTitle.BackColor = contents.BackColor;
			lTitle.TextAlign = ContentAlignment.TopCenter;
			contents.Controls.Add(lTitle);
		}
		
		#region Abstract Screen Members
		public override string HeaderText
		{
			get{return "Восстановление пароля";}
			set{}
		}
		
		#endregion
		
		#region TypicalScreen Members
		
		protected override ArrangementControl Buttons
		{
			get
			{
				// The button row is built once and cached. On a device that cannot send SMS, null
				// is returned on every access and nothing is cached, so the screen has no buttons.
				if(buttons == null){
					if(!Device.IsSMSSender)
						return null;
					
					buttons = new ArrangementControl();
					AlphaImageControl no = new AlphaImageControl("no_actv.png", "no_psv.png", "Нет");
					// No returns to the previous screen without sending anything.
					no.Click += delegate(object sender, EventArgs e){
						ScreenManager.GoBack();
					};
					buttons.Controls.Add(no);
					AlphaImageControl yes = new AlphaImageControl("yes_actv.png", "yes_psv.png", "Да");
					yes.Click += new EventHandler(btnOk_Click);
					buttons.Controls.Add(yes);
				}
				return buttons;
			}
		}
		
		private void btnOk_Click(object sender, EventArgs e)
		{
			// RetrievePassword reports success as a bool. On success a message is shown and the
			// app goes to the home screen; on failure only an error message is shown, so the user
			// stays here and can press Yes again.
			bool rez = Global.User.RetrievePassword();
			if (rez)
			{
				ScreenManager.ShowMessageBox("SMS отправлена!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				ScreenManager.GoHome();
			}
			else ScreenManager.ShowMessageBox("Ошибка при отправке SMS!", "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}
		
		public override MainMenu Menu
		{
			get{
				// On SMS-capable devices the Back item is removed from the base menu, which leaves
				// the No button as the way back. The removal runs on every read of this property.
				if(Device.IsSMSSender)
					base.Menu.MenuItems.Remove(base.MenuItemBack);
				return base.Menu;
			}
		}
		
		protected override Control Contents
		{
			get{return contents;}
		}
		
		public override ContentsResizeMode ResizeMode
		{
			get
			{
				// ResizeAll is returned for every read, and the empty setter ignores assignments.
				return ContentsResizeMode.ResizeAll;
			}
			set
			{
			}
		}
		
		#endregion
	}
}
