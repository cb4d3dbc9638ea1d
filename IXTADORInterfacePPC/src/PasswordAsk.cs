/*
 * Shows a prompt for the password to make a payment. Two radio buttons, a masked password field
 * and a "remember password" check box sit in a scrollable contents area that TypicalScreen lays
 * out as a column, with one OK image button at the bottom. Pressing OK runs Validate and raises
 * Complete, with the screen as sender, only when validation passes. The password radio button and
 * the field's text together decide which inputs are enabled.
 */
using System;
using System.Windows.Forms;
using IXTADOR.Core;
using IXTADOR.Net;
using System.Drawing;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Запрос пароля на проведение платежа
    /// </summary>
    public class PasswordAsk : TypicalScreen, IAScreenable, ISipScreenable
    {
        /// <summary>
        /// Backing delegate for Complete; OnAccept invokes it directly and skips the call when no
        /// handler is attached.
        /// </summary>
        private EventHandler OnCompleteEventHandler;

        /// <summary>
        /// Событие "закончен ввод"
        /// </summary>
        public event EventHandler Complete
        {
            add
            {
                OnCompleteEventHandler += value;
            }
            remove
            {
                OnCompleteEventHandler -= value;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public PasswordAsk()
        {
            // contents is set by a field initialiser, so it already exists when the TypicalScreen
            // constructor reads Contents and Buttons; by the time this body runs, both are already
            // on the screen.
            contents.AutoScroll = true;

            // создание контролов
            rbCall.Font = VisualStyle.PlainTextFont;
            rbCall.ForeColor = VisualStyle.PlainTextForeColor;
            rbCall.BackColor = Contents.BackColor;
            rbCall.Checked = false;
            // On VGA each radio button and the check box are 15 pixels taller, and the base layout
            // stacks controls by their heights, so the column grows to match.
            rbCall.Height += (IXTADOR.Core.Device.isVGA) ? 15 : 0;
            contents.Controls.Add(rbCall);

            rbPassword.Text = "Пароль";
            rbPassword.Font = VisualStyle.PlainTextFont;
            rbPassword.ForeColor = VisualStyle.PlainTextForeColor;
            rbPassword.BackColor = Contents.BackColor;
            // This handler is attached before Checked is set to true below, so that assignment
            // fires it and enables the field and check box from the start.
            rbPassword.CheckedChanged += (o, e) => { cbStorePass.Enabled = mskPassword.Enabled = rbPassword.Checked; };
            rbPassword.Checked = true;
            rbPassword.Height += (IXTADOR.Core.Device.isVGA) ? 15 : 0;
            contents.Controls.Add(rbPassword);

            mskPassword.Font = VisualStyle.InputTextFont;
            mskPassword.StdInputMask = MaskedEdit.InputMaskType.RomanOrNumbersOnly;
            mskPassword.PasswordChar = '*';
            // Typing changes only the check box, which is enabled while the field holds text;
            // clearing the field turns it off again.
            mskPassword.TextChanged += (o, e) => { cbStorePass.Enabled = (mskPassword.Text != string.Empty); };
            mskPassword.GotFocus += (o, e) => { ScreenManager.InputPanel.Enabled = true; };
            contents.Controls.Add(mskPassword);

            cbStorePass.Text = "Запомнить пароль";
            cbStorePass.Font = VisualStyle.PlainTextFont;
            cbStorePass.ForeColor = VisualStyle.PlainTextForeColor;
            cbStorePass.BackColor = Contents.BackColor;
            cbStorePass.Checked = false;
            cbStorePass.Height += (IXTADOR.Core.Device.isVGA) ? 15 : 0;
            contents.Controls.Add(cbStorePass);
        }

        // создаём контролы
        private RadioButton rbCall = new RadioButton();
        private RadioButton rbPassword = new RadioButton();
        private MaskedEdit mskPassword = new MaskedEdit();
        private CheckBox cbStorePass = new CheckBox();
        private ScrollableControl contents = new ScrollableControl();

        /// <summary>
        /// Нижние кнопки
        /// </summary>
        private ArrangementControl buttons;

        #region TypicalScreen

        /// <summary>
        /// Заголовок
        /// </summary>
        public override string HeaderText
        {
            get
            {
                // Returning null makes TypicalScreen skip the header and give it zero height, so
                // the contents start just below the top edge.
                return null;
            }
            set
            {
                // заглушка
            }
        }

        /// <summary>
        /// Кнопки
        /// </summary>
        protected override ArrangementControl Buttons
        {
            get
            {
                // Built once, on the first read, which happens inside the TypicalScreen
                // constructor; later reads return the same control.
                if (buttons == null)
                {
                    buttons = new ArrangementControl();

                    // загружаем изображение сообщения о подтверждении
                    AlphaImageControl aOK =
                        new AlphaImageControl("ok_actv.png", "ok_psv.png");

                    // назначаем обработчик нажатия кнопок
                    aOK.Click += OnAccept;

                    // добавляем кнопки
                    buttons.Controls.Add(aOK);
                }
                return buttons;
            }
        }

        /// <summary>
        /// Reached through the image button's Click; an invalid form stops here and Complete is not
        /// raised.
        /// </summary>
        private void OnAccept(Object sender, EventArgs e)
        {
            // проверка
            if (!Validate())
                return;

            // если есть обработчик, то вызываем
            if (OnCompleteEventHandler != null)
                OnCompleteEventHandler(this, EventArgs.Empty);
        }

        private bool Validate()
        {
            // The empty check applies only in password mode; with the other radio button selected,
            // any field content passes.
            if (rbPassword.Checked && mskPassword.Value == string.Empty)
            {
                ScreenManager.ShowMessageBox("Пароль не может быть пустым", "");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Основные элементы представления
        /// </summary>
        protected override Control Contents
        {
            get
            {
                return contents;
            }
        }

        /// <summary>
        /// Режим растяжения элементов
        /// </summary>
        public override ContentsResizeMode ResizeMode
        {
            get
            {
                // ResizeAll makes the base layout stretch each child to the contents width minus
                // 10 and stack the children 3 pixels apart, in the order they were added.
                return ContentsResizeMode.ResizeAll;
            }
            set
            {
                // заглушка
            }
        }

        #endregion

        /// <summary>
        /// Focusing the password field also opens the input panel through its GotFocus handler.
        /// </summary>
        public void OnShow()
        {
            mskPassword.Focus();
        }

        public bool HandleSip
        {
            get { return true; }
        }
    }
}
