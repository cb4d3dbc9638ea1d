/*
 * Quick payment screen for one provider. It wraps a new Payment, builds the header, amount and
 * extra fields but no title or comment, and adds a single pay button. The button validates,
 * completes the payment and raises CompleteEdit for any listener.
 */
using System;

using System.Windows.Forms;

using IXTADOR.Core;
using IXTADOR.Net;
using IXTADOR.Basics;
using IXTADOR.Interface.PPC;

namespace IXTADOR.Interface.PPC.PaymentController
{
	public class FastPayEditor : PaymentBaseEditor
	{
		public override event EventHandler CompleteEdit;
		
		
		public FastPayEditor(Provider provider) : base(new Payment(Provider.ProviderLK, provider))
		{
			// The call order sets the on-screen order: header, amount, then fields.
			CreateHeaderFields();
			CreateMoneyInput();
			CreateExtraFields();
		}
		
		private void OnPay(object sender, EventArgs e)
		{
			// When the payment is invalid, the base Valid has already shown its message and moved
			// focus, so this handler just returns.
			if(!Valid)
				return;
			Complete();
			if(CompleteEdit != null)
				CompleteEdit(this, EventArgs.Empty);
		}
		
		#region Abstract Screen Members
		
		public override string HeaderText
		{
			get{return "Оплата услуг";}
			set{}
		}
		
		#endregion
		
		#region TypicalScreen Members
		
		private ArrangementControl buttons;
		protected override ArrangementControl Buttons
		{
			get
			{
				if(buttons == null){
					buttons = new ArrangementControl();
					AlphaImageControl pay = new AlphaImageControl("pay_actv.png", "pay_psv.png");
					pay.Click += new EventHandler(OnPay);
					buttons.Controls.Add(pay);
				}
				return buttons;
			}
		}
		
		public override void OnShow()
		{
			// The amount gets focus instead of the title or account field. moneyEditor is always
			// non-null here because the constructor builds it, and the base timer calls this
			// method after construction.
			moneyEditor.Focus();
			ScreenManager.InputPanel.Enabled = true;
		}
		
		#endregion
	}
}
