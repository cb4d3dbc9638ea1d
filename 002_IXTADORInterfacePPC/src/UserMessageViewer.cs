using System;
using System.Windows.Forms;
using IXTADOR.Basics;
using System.Drawing;

namespace IXTADOR.Interface.PPC
{
    public class UserMessageViewer : TypicalScreen
    {
        IXTADOR.Basics.UserMessage msg;

        ScrollableControl contents = new ScrollableControl();
        ArrangementControl buttons;
        Label lMessage;
        string headerText = string.Empty;

        public UserMessageViewer(IXTADOR.Basics.UserMessage msg)
        {
            this.msg = msg;
            
            contents.AutoScroll = true;

            lMessage = new Label();
            lMessage.Text = msg.text;
            lMessage.Font = VisualStyle.InputTextFont;
            contents.Controls.Add(lMessage);
        }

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

        protected override ArrangementControl Buttons
        {
            get
            {
                if (buttons == null)
                {
                    buttons = new ArrangementControl();
                    AlphaImageControl buttonReply = new AlphaImageControl("rep_actv.png", "rep_psv.png");
                    buttonReply.Click += new EventHandler(OnReply);
                    buttons.Controls.Add(buttonReply);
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

        /// <summary>
        /// Estimates the label height from the width of "X" times the text length, divided by the
        /// line height, with a minimum of 30. It does not use the label width.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            if (lMessage != null)
            {
                lMessage.Width = contents.ClientSize.Width;
                Graphics grf = CreateGraphics();
                try
                {
                    Size sCharSize = grf.MeasureString("X", lMessage.Font).ToSize();
                    int iCount = lMessage.Text.Length;
                    int iHeight = sCharSize.Height;
                    int iSize = (sCharSize.Width + 1) * iCount;
                    lMessage.Height = iSize / iHeight;
                    if (lMessage.Height < 30)
                        lMessage.Height = 30;
                }
                finally
                {
                    if (grf != null)
                        grf.Dispose();
                }
            }
        }

        private void OnReply(object sender, System.EventArgs e)
        {
            UserMessageEditor umed = new UserMessageEditor(msg);
            umed.HeaderText = "Ответить";

            ScreenManager.GoForward(umed);
        }

        public override ContentsResizeMode ResizeMode
        {
            get
            {
                return ContentsResizeMode.None;
            }
            set
            {
            }
        }
    }
}
