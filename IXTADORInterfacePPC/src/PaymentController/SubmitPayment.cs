/*
 * Confirmation screen that lists a payment's recipient, amounts, title and custom fields as rows
 * in a scrollable panel, with one pay button whose click raises Accept. A zero commission shows
 * only the amount credited. Otherwise the screen shows the amount charged, the amount credited and
 * the commission as a percentage. Field titles are normalised to end in a colon and a space before
 * they are shown.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using IXTADOR.Basics;
using OpenNETCF.Windows.Forms;

namespace IXTADOR.Interface.PPC.PaymentController
{
    /// <summary>
    /// The constructor only builds rows; nothing is sent until an Accept subscriber acts.
    /// </summary>
    public class SubmitPayment : TypicalScreen, IAScreenable
    {
        ArrangementControl buttons = null;
        ScrollableControl contents = new ScrollableControl();

        CheckBox cbDoNotShowAgain = new CheckBox();

        public event EventHandler Accept;

        public SubmitPayment(PaymentBase pay)
        {
            // Rows can overflow the screen height and are then scrolled.
            this.contents.AutoScroll = true;

            Label label = new Label();
            label.Text = "Вы заказали платёж на оператора: ";
            label.Font = VisualStyle.HeaderFont;
            label.ForeColor = VisualStyle.HeaderForeColor;
            label.TextAlign = ContentAlignment.TopCenter;
            this.contents.Controls.Add(label);

            label = new Label();
            label.Text = pay.Recipient.name;
            label.Font = VisualStyle.HeaderFont;
            label.ForeColor = VisualStyle.ProviderTextForeColor;
            label.TextAlign = ContentAlignment.TopCenter;
            this.contents.Controls.Add(label);

            ParamVal pv;

            // cms is the recipient's commission. At zero, the amount charged and the amount
            // credited are not shown separately.
            if (pay.Recipient.cms == 0)
            {
                pv = new ParamVal("На сумму: ", pay.ToAmount.ToString("full"));
                this.contents.Controls.Add(pv);
            }
            else
            {
                pv = new ParamVal("К списанию: ", pay.FromAmount.ToString("full"));
                this.contents.Controls.Add(pv);


                pv = new ParamVal("К зачислению на счёт: ", pay.ToAmount.ToString("full"));
                this.contents.Controls.Add(pv);


                // The commission is printed as a number followed by a percent sign.
                pv = new ParamVal("Комиссия: ", pay.Recipient.cms.ToString() + "%");
                this.contents.Controls.Add(pv);
            }

            pv = new ParamVal("Название: ", pay.Title);
            this.contents.Controls.Add(pv);

            // Titles get a trailing colon and space, so "Account" and "Account:" both become
            // "Account: ".
            foreach (FieldItem f in pay.Fields)
            {
                string t = f.title;
                if (!f.title.EndsWith(":"))
                    t = f.title + ":";
                if (!t.EndsWith(" "))
                    t += " ";
                
                pv = new ParamVal(t, f.value);
                this.contents.Controls.Add(pv);
            }
        }

        /// <summary>
        /// Raises Accept with the screen as sender, not the clicked button.
        /// </summary>
        protected virtual void OnAccept(object sender, EventArgs e)
        {
            if (this.Accept != null)
                this.Accept(this, EventArgs.Empty);
        }

        #region TypicalScreen impl.

        public override string HeaderText
        {
            get
            {
                // This screen has no header text, and the setter ignores values.
                return null;
            }
            set
            {
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            this.cbDoNotShowAgain.Location = new Point(cbDoNotShowAgain.Location.X, contents.Bottom - cbDoNotShowAgain.Height - 5);
        }

        protected override ArrangementControl Buttons
        {
            get
            {
                // Built once, on first access, with a single pay button that has two images.
                if (buttons == null)
                {
                    buttons = new ArrangementControl();

                    AlphaImageControl accept = new AlphaImageControl("pay_actv.png", "pay_psv.png");
                    accept.Click += new EventHandler(OnAccept);

                    buttons.Controls.Add(accept);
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

        public override TypicalScreen.ContentsResizeMode ResizeMode
        {
            get
            {
                return TypicalScreen.ContentsResizeMode.ResizeAll;
            }
            set
            {
            }
        }

        #endregion

        #region IScreenable impl.

        /// <summary>
        /// Nothing needs to happen when the screen is shown.
        /// </summary>
        public void OnShow()
        {
        }

        public bool HandleSip
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
