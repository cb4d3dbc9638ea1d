/*
 * Asks for a PIN and, depending on the Mode passed to the constructor, stores it as the user's
 * password, changes it on the server, or requests a new one by SMS. The constructor fills a
 * scrolling panel with a title label, the masked PIN field and, for ChangePin and RetrievePin, an
 * info label. In RetrievePin on a device that cannot send SMS, the field is never added and only
 * instructions are shown. The OK button built by Buttons runs Validate and then the matching mode
 * branch in OnOK. HeaderText, Buttons and OnShow also switch on the mode, so they must agree on
 * which modes show an input field.
 */
using System;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using System.Drawing;
using IXTADOR.Net;
using IXTADOR.Core;
using IXTADOR.Basics;

namespace IXTADOR.Interface.PPC
{
	public class PinEditor : TypicalScreen, IAScreenable, ISipScreenable
    {
        /// <summary>
        /// The mode is set once in the constructor and fixes the label text, the header, the OK
        /// action and whether a PIN field is shown.
        /// </summary>
        public enum Mode { WaitPin, Registred, RetrievePin, ChangePin }

        Mode mode;
        ArrangementControl buttons;

        Label lPin = new Label();
        MaskedEdit mskPin = new MaskedEdit();
        LinkLabel llNoPin = new LinkLabel();
        ScrollableControl contents = new ScrollableControl();

        #region Конструкторы

		public PinEditor(Mode mode)
		{
			this.mode = mode;
			contents.AutoScroll = true;
			
			switch (mode)
			{
                case Mode.WaitPin:
                    {
                        InitInputPin();
                        lPin.Text = "Введите полученный по SMS секретный PIN-код";
                        break;
                    }
                case Mode.Registred:
                    {
                        InitInputPin();
                        lPin.Text = "Введите Ваш секретный PIN-код";
                        break;
                    }
				case Mode.ChangePin:
					{
						InitInputPin();
                        lPin.Text = "Введите новый PIN-код";
						Label lInfo = new Label();
						lInfo.Text = "Просим запомнить новый PIN-код - он используется для работы с \"Личным кабинетом\".";
                        for (Int32 i = 0; i < 16; i++)
                            lInfo.Text += " ";
                        lInfo.Font = VisualStyle.InfoFont;
                        lInfo.ForeColor = VisualStyle.PlainTextForeColor;
                        // Contents returns the same panel as contents, so the info label goes
                        // below the title and PIN field that InitInputPin added.
                        Contents.Controls.Add(lInfo);
						break;
					}
				case Mode.RetrievePin:
					{
						lPin.Text = "Создайте новый PIN-код";
						Label lInfo = new Label();
                        // Only a device that can send SMS gets the PIN field. Otherwise the label
                        // tells the user to send the SMS by hand, and Buttons later returns no
                        // button.
                        if (Device.IsSMSSender)
                        {
                            InitInputPin();
                            lInfo.Text = "  После того, как Вы нажмёте кнопку \"OK\", приложение отправит SMS (стоимость SMS 0.15$ без НДС) с запросом на смену PIN-кода. Просим запомнить новый PIN-код - он используется для работы с \"Личным кабинетом\"."; 
                            for (Int32 i = 0; i < 16; i++)
                                lInfo.Text += " ";
                        }
                        else
                        {
                            lInfo.Text = "  Для того, чтобы сменить PIN-код необходимо отправить SMS (стоимость SMS 0.15$ без НДС) на номер \"4443\" с текстом \"LK XXXX\", где XXXX - новый PIN-код. \n";
                            for (int i = 0; i < 10; i++)
                                lInfo.Text += " ";
                        }
						lInfo.Font = VisualStyle.InfoFont;
						lInfo.ForeColor = VisualStyle.PlainTextForeColor;
						contents.Controls.Add(lInfo);
						// This replaces the ten-position mask set by InitInputPin with four "0"
						// positions. When no field was added, it only changes the unused control.
						mskPin.InputMask = "0000";
						break;
					}
			}
        }
		
		void InitInputPin()
		{
            lPin.Font = VisualStyle.TitleFont;
            lPin.TextAlign = ContentAlignment.TopCenter;
            lPin.ForeColor = VisualStyle.PlainTextForeColor;
			contents.Controls.Add(lPin);
			
			mskPin.Font = VisualStyle.InputTextFont;
			mskPin.ForeColor = VisualStyle.PlainTextForeColor;
            // The mask is four "0" positions followed by six "9" positions, ten in all. The
            // Validate message describes this as four to ten digits.
            mskPin.InputMask = "0000999999";
			contents.Controls.Add(mskPin);
		}

        #endregion

        #region Обработчики событий

        private bool Validate()
        {
            // Text is checked for a leading zero in addition to the mask, so "0123" fails even
            // though it fills the mask.
            if (!mskPin.IsValid || mskPin.Text.StartsWith("0"))
            {
				// RetrievePin uses the four-position mask, so it gets the shorter message.
				if ( mode == Mode.RetrievePin )
					ScreenManager.ShowMessageBox("PIN-код введён неверно. Он должен состоять из четырёх цифр и не может начинаться с нуля", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				else
					ScreenManager.ShowMessageBox("PIN-код введён неверно. Он должен состоять минимум из четырех цифр (и не более 10) и не может начинаться с нуля", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                mskPin.Focus();
                return false;
            }
            return true;
        }

		void OnOK(object sender, EventArgs e)
		{
            if (!Validate())
                return;

            switch (mode)
            {
                // WaitPin and Registred both store the PIN locally with no server call. They mark
                // the user Registred, clear the screen stack and open the main screen.
                case Mode.WaitPin:
                    {
                        Global.User.Password = mskPin.Value;
                        Global.User.State = User.Status.Registred;
                        Storage.Save(Global.User);
                        ScreenManager.Clear();
                        ScreenManager.GoForward(MainScreen.Instance);
                        break;
                    }
                case Mode.Registred:
                    {
                        Global.User.State = User.Status.Registred;
                        Global.User.Password = mskPin.Value;
                        Storage.Save(Global.User);
                        ScreenManager.Clear();
                        ScreenManager.GoForward(MainScreen.Instance);
                        break;
                    }
				case Mode.ChangePin:
					{
						// The password is replaced and saved only when the protocol state is OK
						// and ResultCode is 0. The server message is shown either way, and on
						// failure the screen stays open for another try.
						Global.User.ChangePINOnServer(
							ScreenManager.ShowModalWaitScreen,
							(o, pe) => 
								{
									if (pe.ProtocolState == ProtocolState.OK && pe.ResultCode == 0 )
									{
										Global.User.Password = mskPin.Value;
										Storage.Save(Global.User);
										ScreenManager.GoHome();
									}
									ScreenManager.ShowMessageBox(pe.Message);
								},
							mskPin.Value);
						break;
					}
                case Mode.RetrievePin:
                    {
                        // This branch is reached only on an SMS-capable device, because otherwise
                        // Buttons provides no OK button. On success the new PIN is stored locally
                        // before going home.
                        Boolean fres = Global.User.RetrievePin(mskPin.Value);
                        if (fres)
                        {
                            Global.User.Password = mskPin.Value;
                            Storage.Save(Global.User);
                            ScreenManager.GoHome();
                            ScreenManager.ShowMessageBox("SMS успешно отправлена!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        }
                        else
                            ScreenManager.ShowMessageBox("Ошибка при отправке SMS!", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        break;
                    }
            }
		}
		#endregion

		#region Переопределяемые свойства / методы

		public override string HeaderText
		{
			get
			{
                switch (mode)
                {
                    case Mode.Registred:
                        return "Добро пожаловать!";
                    case Mode.ChangePin:
                        return "Смена PIN-кода";
                    case Mode.RetrievePin:
                        return "Восстановление PIN-кода";
                    default:
                        return "Авторизация";
                }
			}
            set { }
		}

		protected override ArrangementControl Buttons
		{
			get
			{
                // In RetrievePin mode on a device that cannot send SMS, any button panel already
                // on the form is removed and dropped. Null is then returned, so no button is
                // shown.
                if (!Device.IsSMSSender && mode == Mode.RetrievePin)
                {
                    if (Controls.Contains(buttons))
                    {
                        Controls.Remove(buttons);
                        Refresh();
                    }
                    buttons = null;
                    return null;
                }
                // The panel is cached after the first build, so OnOK is attached only once.
                if (buttons == null)
                {
                    buttons = new ArrangementControl();
                    AlphaImageControl b = new AlphaImageControl("ok_actv.png", "ok_psv.png", "OK");
                    b.Click += new EventHandler(OnOK);
                    buttons.Controls.Add(b);
                }
                return buttons;
			}
		}
	
		protected override Control Contents
		{
			get { return contents; }
		}

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            using (Graphics g = CreateGraphics())
                mskPin.Width = 2 * ((Int32)g.MeasureString("12345", mskPin.Font).Width + 5);
            // The field is centred within the Contents panel, not the form. With a 230 px panel
            // and a 90 px field, the left edge is 115 - 45 = 70.
            mskPin.Location = new Point(Contents.ClientRectangle.Width / 2 - mskPin.Width / 2, mskPin.Location.Y);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Passing focus on means typing goes to the PIN field whenever the screen itself gets
            // focus.
            mskPin.Focus();
        }

		#endregion

        #region IAScreenable Members

        public void OnShow()
        {
            // The input panel stays off only for RetrievePin on a device without SMS, the one case
            // with no PIN field to type into.
            ScreenManager.InputPanel.Enabled = Device.IsSMSSender || (mode != Mode.RetrievePin);
        }

        public bool HandleSip { get { return true; } }

        #endregion

        public override ContentsResizeMode ResizeMode
        {
            get { return ContentsResizeMode.ResizeLabelsOnly; }
            set { }
        }
    }
}
