/*
 * Lets the user write a message to a ten-digit phone number and send it to the server. The screen
 * puts a label, a masked number field and a multiline text box in its contents, and its own
 * OnResize repositions them after TypicalScreen's column layout. The send button runs Validate and
 * wraps the text, the current time and the number in a UserMessage. It posts that message inside a
 * one-item UserMessages. On success the screen goes back, and the server's message is shown in
 * either case.
 */
using System;
using IXTADOR.Basics;
using IXTADOR.Core;
using System.Windows.Forms;
using System.Drawing;
using IXTADOR.Net;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Редактор письма к администрации сайта
    /// </summary>
    public class UserMessageEditor : TypicalScreen
    {
        ArrangementControl buttons;
        TextBoxClipboard tbEditor = new TextBoxClipboard();
        MaskedEdit mskAddressee = new MaskedEdit();
        Label laAddressee = new Label();
        ScrollableControl contents = new ScrollableControl();
        /// <summary>
        /// Because this text is not empty, TypicalScreen draws the header and reserves height for
        /// it above the contents.
        /// </summary>
        string headerText = "Написать письмо";

        public UserMessageEditor()
        {
            laAddressee.Text = "Кому:";
            laAddressee.Font = VisualStyle.TitleFont;

            // The validation message asks for 10 digits, matching the length argument here;
            // Validate checks the result through IsValid.
            mskAddressee.CreateMask(@"(\d{3})\d{3}-\d{2}-\d{2}", 10);
            mskAddressee.Font = VisualStyle.InputTextFont;
            mskAddressee.GotFocus += (o, e) =>
                {
                    ScreenManager.InputPanel.Enabled = true;
                };

            tbEditor.Multiline = true;
            tbEditor.Font = VisualStyle.InputTextFont;
            tbEditor.GotFocus += (o, e) =>
                {
                    ScreenManager.InputPanel.Enabled = true;
                };

            Contents.Controls.Add(laAddressee);
            Contents.Controls.Add(mskAddressee);
            Contents.Controls.Add(tbEditor);
        }

        /// <summary>
        /// Prefills the editor from an existing message: its text, and its sender, which becomes
        /// the addressee of the new message.
        /// </summary>
        public UserMessageEditor(UserMessage msg)
            : this()
        {
            tbEditor.Text = msg.text;
            mskAddressee.Value = msg.sender;
        }

        /// <summary>
        /// Заголовок
        /// </summary>
        public override string HeaderText
        {
            get
            {
                return headerText;
            }
            set
            {
                headerText = value;
            }
        }

        /// <summary>
        /// Кнопки
        /// </summary>
        protected override ArrangementControl Buttons
        {
            get
            {
                // Created lazily; the first read comes from the TypicalScreen constructor, before
                // this class's constructor body runs.
                if (buttons == null)
                {
                    buttons = new ArrangementControl();

                    // загружаем изображение сообщения о подтверждении
                    AlphaImageControl aSend =
                        new AlphaImageControl("send_actv.png", "send_psv.png");
                    // назначаем обработчик нажатия кнопок
                    aSend.Click += OnSend;

                    // добавляем кнопки
                    buttons.Controls.Add(aSend);
                }
                return buttons;
            }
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

        protected override void OnResize(EventArgs e)
        {
            // The base runs first and stacks all three controls in a column; the bounds set below
            // then replace that layout.
            base.OnResize(e);

            int hOffset = 3;
            int wOffset = 3;

            int lineHeight = 25;
            int contentWidth = Contents.ClientRectangle.Width - 2 * hOffset;

            using (Graphics g = CreateGraphics())
            {
                // The row height is taken from the mask field's current height, replacing the
                // starting value.
                lineHeight = mskAddressee.Height;
                // подгоняем положение дочерних элементов
                laAddressee.Bounds = new Rectangle(hOffset, wOffset + 2,
                    (int)g.MeasureString(laAddressee.Text, laAddressee.Font).Width + 3, lineHeight);
            }
            // Example: with contents 230 wide, contentWidth is 224. A label measured at 40 gets
            // width 43 and ends at x 46, so the field gets width 181 and also ends at x 227.
            mskAddressee.Bounds = new Rectangle(laAddressee.Right, wOffset,
                contentWidth - laAddressee.Width, lineHeight);



            // Placed below the row with a 3-pixel gap: for a 24-pixel row it starts at y 30 and is
            // 72 tall.
            tbEditor.Bounds = new Rectangle(hOffset, lineHeight + 2 * wOffset, contentWidth, 3 * lineHeight);
        }

        /// <summary>
        /// base.OnGotFocus is not called, so the base behaviour of focusing Contents is replaced by
        /// a choice: the number field while it is empty, otherwise the text box.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            if (mskAddressee != null && mskAddressee.Value == "")
                mskAddressee.Focus();
            else
                tbEditor.Focus();
        }

        /// <summary>
        /// The number is checked before the text, so at most one message box appears, and focus
        /// moves to the field that failed.
        /// </summary>
        private bool Validate()
        {
            if (!mskAddressee.IsValid)
            {
                ScreenManager.ShowMessageBox("Введённый номер телефона должен содержать 10 цифр",
                    "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                mskAddressee.Focus();
                return false;
            }

            // Text made only of spaces or line breaks counts as empty.
            if (tbEditor.Text.Trim() == string.Empty)
            {
                ScreenManager.ShowMessageBox("Сообщение не может быть пустым", "",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                tbEditor.Focus();
                return false;
            }
            return true;
        }

        private void OnSend(object sender, EventArgs e)
        {
            // проверяем, всё ли заполнели пользователи
            if (!Validate()) return;

            // создаём сообщение
            UserMessage userMessage = new UserMessage();
            userMessage.text = tbEditor.Text;
            // The time is taken when Send is pressed, after validation has passed.
            userMessage.date = DateTime.Now;
            userMessage.addressee = mskAddressee.Value;

            // создаём хэш с сообщением
            UserMessages msgs = new UserMessages();
            msgs.Add(userMessage);

            // отправляем на сервер
            msgs.AddMessageToServer(
                new ProgressDelegate(ScreenManager.ShowModalWaitScreen),
                (o, pe) =>
                {
                    // The editor closes only when both the protocol state and the result code
                    // report success; the server message below is shown in every case.
                    if (pe.ProtocolState == ProtocolState.OK && pe.ResultCode == 0)
                        ScreenManager.GoBack();

                    ScreenManager.ShowMessageBox(pe.Message);
                },
                msgs);
        }

        /// <summary>
        /// Режим растяжения элементов
        /// </summary>
        public override ContentsResizeMode ResizeMode
        {
            get
            {
                // The ResizeAll layout that this enables in the base OnResize is then overridden
                // by this class's own OnResize.
                return ContentsResizeMode.ResizeAll;
            }
            set
            {
                // заглушка
            }
        }
    }
}
