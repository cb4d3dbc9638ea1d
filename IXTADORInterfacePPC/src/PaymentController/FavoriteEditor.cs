/*
 * Editor for a saved favourite payment: header, title and extra fields, with no amount input.
 * Because no money editor is built, the base Valid skips the amount check and Complete leaves the
 * payment's amounts as they are. The save button validates, completes and raises CompleteEdit; the
 * header text can be changed by the caller.
 */
using System;

using System.Windows.Forms;

using IXTADOR.Interface.PPC;
using IXTADOR.Core;
using IXTADOR.Basics;

namespace IXTADOR.Interface.PPC.PaymentController
{
	public class FavoriteEditor : PaymentBaseEditor
	{
		
		public override event EventHandler CompleteEdit;
		
		
		public FavoriteEditor(FavoritePayment payment) : base(payment)
		{
			CreateHeaderFields();
			CreatePayTitle();
			CreateExtraFields();
			
			// An empty title is replaced with a default built from the recipient's name, and the
			// text is selected so typing replaces it.
			if(tbPayTitle.Text.Trim() == string.Empty)
			{
				tbPayTitle.Text = "Мой платёж на " + payment.Recipient.name;
				tbPayTitle.SelectAll();
			}
		}
		
		protected override bool Valid
		{
			get{
				// A non-blank title is required before the base checks of the fields run.
				if(tbPayTitle.Text.Trim() == string.Empty)
				{
					ScreenManager.ShowMessageBox("Введите название записи", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					tbPayTitle.Focus();
					return false;
				}
				return base.Valid;
			}
		}
		
		private string headerText = "Редактирование платежа";

		public override string HeaderText
		{
			get{return headerText;}
			// Unlike the other screens, this one keeps the assigned header text.
			set
			{
				headerText = value;
			}
		}
		
		private ArrangementControl buttons;
		protected override ArrangementControl Buttons
		{
			get
			{
				if(buttons == null)
				{
					buttons = new ArrangementControl();
					AlphaImageControl save = new AlphaImageControl("save_actv.png", "save_psv.png");
					save.Click += new EventHandler(
						delegate(object sender, EventArgs e)
						{
							if(!Valid)
								return;
							Complete();
							
							if(CompleteEdit != null)
								CompleteEdit(this, EventArgs.Empty);
						}
					);
					buttons.Controls.Add(save);
				}
				return buttons;
			}
		}
	}
}
