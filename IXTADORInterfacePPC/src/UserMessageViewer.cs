/*
 * Screen that shows one user message's text in a scrollable label, with a single reply button. The
 * button opens a UserMessageEditor for the same message and moves forward to it through
 * ScreenManager.
 */
using System;
using System.Windows.Forms;
using IXTADOR.Basics;
using System.Drawing;

namespace IXTADOR.Interface.PPC
{
    public class UserMessageViewer : TypicalScreen
    {
        IXTADOR.Basics.UserMessage msg;

        /// <summary>
        /// Returned as the screen's content area; AutoScroll lets a long message scroll inside it.
        /// </summary>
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
                // Created on first access and reused afterwards, so the reply handler is attached
                // only once.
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
        /// The label height is that of its text wrapped at the label width, with a minimum of 30.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // The label is created in the constructor body, so a resize before that finds it null.
            if (lMessage != null)
            {
                lMessage.Width = contents.ClientSize.Width;
                Graphics grf = CreateGraphics();
                try
                {
                    // The cast truncates the measured height and one pixel is added, so 47.6
                    // becomes 48.
                    lMessage.Height = (int)grf.MeasureString(lMessage.Text, lMessage.Font, lMessage.Width).Height + 1;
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
            // The reply editor is built from the same message object shown here.
            UserMessageEditor umed = new UserMessageEditor(msg);
            umed.HeaderText = "Ответить";

            ScreenManager.GoForward(umed);
        }

        public override ContentsResizeMode ResizeMode
        {
            get
            {
                // Always reports None, and assignments are ignored.
                return ContentsResizeMode.None;
            }
            set
            {
            }
        }
    }
}
