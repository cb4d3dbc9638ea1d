/*
 * Shows a payment screen for a saved favourite payment: provider and title rows sit above the base
 * editor's money input, with a single pay button below. Pressing it checks Valid, calls Complete
 * and then raises CompleteEdit for any listener.
 */
using System;
using System.Windows.Forms;

using IXTADOR.Basics;
using IXTADOR.Core;

namespace IXTADOR.Interface.PPC.PaymentController
{
	public class FavoritePayView : PaymentBaseEditor
	{  
		public override event EventHandler CompleteEdit;

		public FavoritePayView(FavoritePayment payment): base(payment)
		{
			this.CreateHeaderFields();
			this.CreateMoneyInput();
		}

		public override string HeaderText {get {return "Оплата услуг";}set {}}

		public void CreateHeaderFields()
		{
			// A null provider name appears as ParamVal's no-data placeholder rather than failing.
			this.pvProvider=new ParamVal("Провайдер: ",EditedPayment.Recipient.name);
			this.Contents.Controls.Add(pvProvider);
			
			ParamVal pv=new ParamVal("Название: ",EditedPayment.Title);
			this.Contents.Controls.Add(pv);

		}

		#region Overridden Methods

		protected override  ArrangementControl Buttons 
		{
			get 
			{
				if(this.buttons == null)
				{
					this.buttons=new ArrangementControl();
					AlphaImageControl buttonPay=new AlphaImageControl("pay_actv.png","pay_psv.png");					
					buttonPay.Click+=new EventHandler(this.OnPay);
					buttons.Controls.Add(buttonPay);
				}
				return buttons;
			}
		}

		#endregion
		
		private ArrangementControl buttons;
			
		private void OnPay(object sender, System.EventArgs e)
		{
			// Invalid input returns without a message, and CompleteEdit is raised only after
			// Complete has run.
			if(!Valid) 
				return;
			
			Complete();

			if(this.CompleteEdit!=null) this.CompleteEdit(this, EventArgs.Empty);
		}

		protected override void OnGotFocus(EventArgs e) {
			base.OnGotFocus (e);
			// Focus given to the view is passed on to the money editor, so the amount can be typed
			// at once.
			moneyEditor.Focus();
		}
	}
}
