/*
 * Edits a bill payment and submits it. The constructor builds the form, and the overridden money
 * input adds a choice of how the payer is notified. The OK button validates the form, copies that
 * choice onto the bill and sends the bill in a one-item BillList. The reply goes to HandleResult,
 * which leaves the top screen and shows the message.
 */
using System;
using System.Windows.Forms;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Net;
using IXTADOR.Interface.PPC;

namespace IXTADOR.Interface.PPC{
	public class BillEditor: PaymentBaseEditor{
		private Bill bill;
		public BillEditor(Bill bill)
			:base(bill){
			// Typed copy of the payment handed to the base, which Complete uses to set the
			// notification flags.
			this.bill = bill;
			CreateExtraFields();
			// Calls the override below, so the notification options are laid out right after the
			// base money fields.
			CreateMoneyInput();
			CreateComment();
			isMaskValue = false;
		}

		private RadioButton rbNoNotify;
		private RadioButton rbSMSNotify;
		private RadioButton rbAlarmNotify;

		public override void CreateMoneyInput(){
			base.CreateMoneyInput();

			Label label = new Label();
			label.Text = "Способ уведомления:";
			label.Font = VisualStyle.TitleFont;
			contents.Controls.Add(label);

			rbNoNotify = new RadioButton();
			rbNoNotify.Text = "Без подтверждения";
			rbNoNotify.Checked = true;
			// On VGA screens each option gets 15 extra pixels of height.
			rbNoNotify.Height += (Device.isVGA)? 15 : 0;
			contents.Controls.Add(rbNoNotify);

			rbSMSNotify = new RadioButton();
			rbSMSNotify.Text = "Уведомить по SMS";
			rbSMSNotify.Checked = false;
			rbSMSNotify.Height += (Device.isVGA) ? 15 : 0;
			contents.Controls.Add(rbSMSNotify);

			label = new Label();
			label.Text = "(стоимость 1 руб. 50 коп.)";
			contents.Controls.Add(label);

			rbAlarmNotify = new RadioButton();
			rbAlarmNotify.Text = "Голосовое уведомление";
			rbAlarmNotify.Checked = false;
			rbAlarmNotify.Height += (Device.isVGA) ? 15 : 0;
			contents.Controls.Add(rbAlarmNotify);

			label = new Label();
			label.Text = "(стоимость 2 руб.)";
			contents.Controls.Add(label);
		}

		#region Events
		private EventHandler completeEdit;
		public override event EventHandler CompleteEdit {
			add { completeEdit += value; }
			remove { completeEdit -= value; }
		}
		#endregion

		#region HeaderText
		public override String HeaderText{
			get {return "Выставить счёт";}
			set { }
		}
		#endregion
		#region Buttons
		private ArrangementControl buttons;
		protected override ArrangementControl Buttons{
			get{
				// Built on first request and cached, so the OK button is wired to OnCreate only
				// once.
				if (buttons == null){
					buttons = new ArrangementControl();

					AlphaImageControl btn = new AlphaImageControl("ok_actv.png", "ok_psv.png");
					btn.Click += new EventHandler(OnCreate);
					buttons.Controls.Add(btn);
				}
				return buttons;
			}
		}
		protected override void Complete(){
			base.Complete();
				// Only the SMS and voice options set flags, so the default option leaves both
				// false.
				bill.AlarmSMS = rbSMSNotify.Checked;
				bill.AcceptCall = rbAlarmNotify.Checked;
		}

		private void OnCreate(object sender, EventArgs e){
			// Invalid input stops here, so nothing is copied or sent.
			if (!Valid)
				return;

			Complete();

			BillList billList = new BillList();
			billList.Add(EditedPayment as Bill);
			billList.CreateBill(ScreenManager.ShowModalWaitScreen, HandleResult);
		}

		private void HandleResult(object sender, ProtocolResultEventArgs args){
			// Pops the top screen before the reply text is shown.
			ScreenManager.GoBack();
			ScreenManager.ShowMessageBox(args.Message);
		}
		#endregion

	}
}
