/*
 * Defines two screens on the shared TypicalScreen layout, and each puts a fixed message label
 * inside an auto-scrolling panel that it returns as Contents. ReminderView reports a wrong
 * password with a red header and an OK button that opens a PasswordReminder screen. Both its own
 * back action and a back request from that reminder screen return to the home screen. PasswordInfo
 * shows fixed text about the password and has an empty header.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using IXTADOR.Net;
using IXTADOR.Core;
using IXTADOR.Basics;

namespace IXTADOR.Interface.PPC
{
	/// <summary>
	/// Сообщение на случай если пароль введён с ошибками
	/// </summary>
	public class ReminderView : TypicalScreen
	{
		private ArrangementControl buttons;
		private ScrollableControl contents = new ScrollableControl();
		private System.Windows.Forms.Label lTitle = new System.Windows.Forms.Label();

		public ReminderView() : base()
		{
			this.contents.AutoScroll = true;
            headerColor = Color.Red;
			lTitle.Text = "Неверный пароль.\n";
			lTitle.Text += "Вы можете получить новый пароль нажав кнопку \"OK\"";
			lTitle.Font = VisualStyle.PlainTextFont;
			lTitle.ForeColor = VisualStyle.PlainTextForeColor;
            lTitle.TextAlign = ContentAlignment.TopCenter;
			contents.Controls.Add(lTitle);
		}

		public override string HeaderText
		{
			get
			{
				return "Ошибка доступа!";				
			}
			// The setter ignores assigned values, so the header always reads the fixed text from
			// the getter.
			set
			{
			}
		}

        protected override void OnBack(object sender, EventArgs e)
        {
            ScreenManager.GoHome();
        }

		protected override ArrangementControl Buttons
		{
			get
			{
				// The button bar is built on first access and then cached, so the OK button and
				// its Click handler are attached only once, however often Buttons is read.
				if(this.buttons == null)
				{
					this.buttons = new ArrangementControl();			
					AlphaImageControl imageOk = new AlphaImageControl("ok_actv.png","ok_psv.png","Создать");
					imageOk.Click+=new EventHandler(btnCreate_Click);
					this.buttons.Controls.Add(imageOk);
				}
				return this.buttons;
			}
		}

		private void btnCreate_Click(object sender, System.EventArgs e)
		{
			PasswordReminder ps = new PasswordReminder();
			// When the reminder screen asks to go back, navigation jumps straight home instead of
			// returning to this screen. Handled is then set to report that the request has been
			// dealt with.
			ps.GoBackEvent+=new CompleteEventHandler(delegate(object sender0, CompleteEventArgs ce0)
				{
					ScreenManager.GoHome();
					ce0.Handled = true;
				});
			ScreenManager.GoForward(ps);
		}

		protected override Control Contents
		{
			get 
			{
				return contents;
			}
		}	

		public override ContentsResizeMode ResizeMode
		{
			get
			{
				// ResizeAll is returned whatever value is assigned, because the setter does
				// nothing.
				return ContentsResizeMode.ResizeAll;
			}
			set
			{
			}
		}

	}

	/// <summary>
	/// Описание пароля
	/// </summary>
	public class PasswordInfo : TypicalScreen
	{
		private ArrangementControl buttons;
		private ScrollableControl contents = new ScrollableControl();
		private System.Windows.Forms.Label lMessage = new System.Windows.Forms.Label();

		public PasswordInfo() : base()
		{
			this.contents.AutoScroll = true;
			lMessage.Text = "  Пароль позволит Вам оплачивать услуги без платных подтверждающих звонков. "+
						"Пароль обеспечивает дополнительную защиту вместе с PIN-кодом.\n"+
						"  Внимание! Никому не сообщайте этот пароль! "+
						"Он используется только в этом приложении или на сайте.";
			lMessage.Font = VisualStyle.PlainTextFont;
			lMessage.ForeColor = VisualStyle.PlainTextForeColor;
			contents.Controls.Add(lMessage);
		}

		public override string HeaderText
		{
			get
			{
				return String.Empty;
			}
			// Assigned values are discarded, so the header stays empty.
			set
			{
			}
		}

		protected override ArrangementControl Buttons
		{
			get
			{
				return this.buttons;
			}
		}

		protected override Control Contents
		{
			get 
			{
				return contents;
			}
		}	

		public override ContentsResizeMode ResizeMode
		{
			get
			{
				return ContentsResizeMode.ResizeAll;
			}
			set
			{
			}
		}

	}	
}
