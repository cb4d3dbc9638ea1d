/*
 * Shows a notice and, when the forward button is pressed, registers the user on the server so that
 * a PIN is sent by SMS. OnOkClick sets Global.User.Password and calls Register with the modal wait
 * screen and a result callback. A successful result saves WaitPasswordSMS as the user state, shows
 * a confirmation, saves settings, stops plugins and exits the application. Any other result shows
 * the server message and leaves the dialog open.
 */
using System;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using System.Drawing;
using IXTADOR.Core;
using IXTADOR.Net;
using IXTADOR.Basics;

namespace IXTADOR.Interface.PPC
{
    public class RegisterPinDialog : TypicalScreen
    {
        Label lInfo = new Label();
        ScrollableControl contents = new ScrollableControl();

        #region Конструкторы

        public RegisterPinDialog()
        {
            contents.AutoScroll = true;
            lInfo.Text = 
				"После того как Вы нажмёте кнопку \"Вперёд\", Вам бесплатно будет выслан персональный PIN-код для доступа в \"Личный кабинет\"";
            lInfo.TextAlign = ContentAlignment.TopCenter;
            lInfo.Font = VisualStyle.PlainTextFont;
            lInfo.ForeColor = VisualStyle.PlainTextForeColor;
            lInfo.BackColor = VisualStyle.InfoDialogBackColor;
            Contents.Controls.Add(lInfo);
            // The panel and label share InfoDialogBackColor, so the label blends into its
            // background.
            Contents.BackColor = VisualStyle.InfoDialogBackColor;
        }

        #endregion

        #region Переопределяемые методы / свойства
        public override string HeaderText
        {
            get
            {
                return "Регистрация";
            }
            set { }
        }
        ArrangementControl buttons = null;
        protected override ArrangementControl Buttons
        {
            get
            {
                // The panel is built once, so OnOkClick is attached only a single time.
                if (buttons == null)
                {
                    buttons = new ArrangementControl();
                    AlphaImageControl b = new AlphaImageControl("go_actv.png", "go_psv.png", "Вперёд");
                    b.Click += new EventHandler(OnOkClick);
                    buttons.Controls.Add(b);
                }
                return buttons;
            }
        }

        void OnOkClick(object sender, EventArgs e)
        {
			// The password is set before Register is called, so the request is made with this
			// value on the user.
			Global.User.Password = "0000";
            Global.User.Register(
                ScreenManager.ShowModalWaitScreen, 
                (o, pe) =>
                    {
                        // Success needs a protocol state of OK and a ResultCode of 0. Anything
                        // else, including a non-zero ResultCode with an OK protocol state, goes to
                        // the else branch.
                        if (pe.ProtocolState == ProtocolState.OK && pe.ResultCode == 0)
                        {
                            // WaitPasswordSMS is saved so that on the next start the user is taken to
                            // entry of the SMS PIN.
                            Global.User.State = User.Status.WaitPasswordSMS;
                            Storage.Save(Global.User);
                            ScreenManager.ShowMessageBox("Ваша регистрация успешно завершена, дождитесь SMS сообщение, затем используйте полученный PIN-код для входа в систему.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
							// Settings are saved and plugins stopped ahead of Application.Exit, so
							// these steps run before the application closes.
							Global.SaveSettings();
							Global.Plugins.StopPlugins();
                            Application.Exit();
                        }
                        else
                            ScreenManager.ShowMessageBox(pe.Message);
                    });
        }
        
        protected override Control Contents
        {
            get { return contents; }
        }

        public override ContentsResizeMode ResizeMode
        {
            get { return ContentsResizeMode.ResizeLabelsOnly; }
            set { }
        }
        #endregion

    }
}
