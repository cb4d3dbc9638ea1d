/*
 * Abstract base for screens that edit a PaymentBase. A subclass calls the Create* builders in its
 * constructor, and the order of those calls is the order of the fields on screen; each builder
 * appends controls to the shared scrolling contents and keeps them in protected fields. Before a
 * subclass calls Complete, Valid checks the extra fields and the amount; Complete then copies the
 * control values back into the payment and generates its txn. A one-shot timer calls OnShow soon
 * after construction to set the first focus and enable the input panel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using IXTADOR.Core;
using IXTADOR.Net;
using IXTADOR.Basics;

namespace IXTADOR.Interface.PPC
{
	public abstract class PaymentBaseEditor : TypicalScreen, IAScreenable, ISipScreenable
	{
		/// <summary>
		/// These prefixes are for the commission warning and the total-with-commission line. They
		/// are protected and not readonly, so a subclass may replace them.
		/// </summary>
		protected string MSG_CMS = "Внимание! Комиссия: ";
		protected string MSG_TOAMOUNT = "С учётом комиссии: ";
		protected ScrollableControl contents = new ScrollableControl();
		
		private PaymentBase payment;
		
		private Timer timer = new Timer();
		
		protected Label lPayTitle;
		protected TextBoxClipboard tbPayTitle;
		protected ParamVal pvProvider;
		
		protected SmartLabel lProviderComment = new SmartLabel();
		
		
		protected MoneyEditor moneyEditor;
		protected Label lMoneyEdit;
		
		protected List<MaskedEdit> extras;
		protected List<Label> extrasTitles;
		
		
		protected Label lCmsWarning;
		protected ParamVal pvFromAmount;
		/// <summary>
		/// This stays null unless the recipient charges a commission. Complete uses that null to
		/// decide whether the paid and received amounts differ.
		/// </summary>
		protected Money fromAmount;
		
		protected Label lComment;
		protected TextBoxClipboard tbComment;
		
		/// <summary>
		/// This flag decides whether Complete stores each field's masked Text or its raw Value.
		/// </summary>
		protected bool isMaskValue = true;
		
		public PaymentBaseEditor(PaymentBase payment)
		{
			this.payment = payment;
			
			extras = new List<MaskedEdit>(payment.Fields.Count);
			extrasTitles = new List<Label>(payment.Fields.Count);
			
			contents.AutoScroll = true;
			
			// The timer ticks once: after 100 ms it calls OnShow and then disables itself. Because
			// the tick runs from the message loop, it comes after the whole constructor chain,
			// including the subclass builders, has finished.
			timer.Enabled = true;
			timer.Interval = 100;
			timer.Tick += delegate(object o, EventArgs e)
			{
				OnShow();
				timer.Enabled = false;
			};
		}
		
		
		public virtual void CreateHeaderFields()
		{
			pvProvider = new ParamVal("Провайдер: ", payment.Recipient.name);
			pvProvider.BackColor = contents.BackColor;
			contents.Controls.Add(pvProvider);
			
			// The full name is added below the short name only when the two differ, ignoring case.
			if(payment.Recipient.name.ToLower() != payment.Recipient.fullName.ToLower())
			{
				lProviderComment.Text = payment.Recipient.fullName;
				lProviderComment.Font = VisualStyle.InfoFont;
				lProviderComment.ForeColor = VisualStyle.PlainTextForeColor;
				lProviderComment.BackColor = contents.BackColor;
				contents.Controls.Add(lProviderComment);
			}
		}
		
		public virtual void CreatePayTitle()
		{
			lPayTitle = new Label();
			lPayTitle.Text = "Название: ";
			lPayTitle.Font = VisualStyle.TitleFont;
			lPayTitle.BackColor = contents.BackColor;
			contents.Controls.Add(lPayTitle);
			
			tbPayTitle = new TextBoxClipboard();
			tbPayTitle.Text = payment.Title;
			tbPayTitle.Font = VisualStyle.InputTextFont;
			tbPayTitle.KeyUp += new KeyEventHandler(
				delegate(object o, KeyEventArgs kea)
				{
					// Enter in the title box moves focus to extras[0], which CreateExtraFields
					// makes the account field when one exists.
					if(kea.KeyCode == Keys.Return && extras != null && extras.Count != 0)
						extras[0].Focus();
				}
			);
			contents.Controls.Add(tbPayTitle);
		}
		
		public virtual void CreateMoneyInput()
		{
			lMoneyEdit = new Label();
			lMoneyEdit.Text = "Сумма: ";
			lMoneyEdit.Font = VisualStyle.TitleFont;
			// A nonzero fixed sum disables both the label and the editor and prefills the editor
			// with that sum; otherwise the amount is editable and starts at zero.
			lMoneyEdit.Enabled = payment.Recipient.fixedSum.Value == 0;
			contents.Controls.Add(lMoneyEdit);
			
			// Editor
			moneyEditor = new MoneyEditor();
			moneyEditor.Enabled = payment.Recipient.fixedSum.Value == 0;
			moneyEditor.Value = (payment.Recipient.fixedSum.Value == 0)? new Money(0, 0) : payment.Recipient.fixedSum;
			moneyEditor.Font = VisualStyle.InputTextFont;
			moneyEditor.BackColor = contents.BackColor;
			moneyEditor.GotFocus += new EventHandler(
				delegate(object sender, EventArgs e)
				{
					ScreenManager.InputPanel.Enabled = true;
				}
			);
			contents.Controls.Add(moneyEditor);
			
			// The commission block appears only when cms is nonzero. It adds a red warning, the
			// max and min limits when they are set, and a line showing the amount with commission.
			// That line is recomputed by CommissionUp on every change to the editor's value, using
			// the cms value captured here.
			if(payment.Recipient.cms != 0)
			{
				float cms = payment.Recipient.cms;
				
				lCmsWarning = new Label();
				pvFromAmount = new ParamVal();
				
				moneyEditor.ValueChanged +=
					new EventHandler(
					delegate(object sender, EventArgs e)
					{
						pvFromAmount.Param = MSG_TOAMOUNT;
						// fromAmount is refreshed on each change, so Complete always sees the
						// total for the last amount entered.
						fromAmount = moneyEditor.Value.CommissionUp(cms,	payment.Recipient.maxAmount, payment.Recipient.minAmount);
						pvFromAmount.Value = fromAmount.ToString("full");
						pvFromAmount.Refresh();
					}
				);
				
				lCmsWarning.Text = MSG_CMS + cms.ToString() + "%";
				lCmsWarning.ForeColor = Color.Red;
				lCmsWarning.BackColor = contents.BackColor;
				lCmsWarning.Font = VisualStyle.TitleFont;
				contents.Controls.Add(lCmsWarning);
				
				// A zero limit counts as no limit, and no line is added for it.
				if(payment.Recipient.maxAmount.Value != 0)
				{
					Label lmaxAmount = new Label();
					lmaxAmount.Text = "Не более: " + payment.Recipient.maxAmount.ToString("full");
					lmaxAmount.BackColor = contents.BackColor;
					lmaxAmount.Font = VisualStyle.TitleFont;
					contents.Controls.Add(lmaxAmount);
				}
				
				if(payment.Recipient.minAmount.Value != 0)
				{
					Label lminAmount = new Label();
					lminAmount.Text = "Не менее: " + payment.Recipient.minAmount.ToString("full");
					lminAmount.BackColor = contents.BackColor;
					lminAmount.Font = VisualStyle.TitleFont;
					contents.Controls.Add(lminAmount);
				}
				
				// The first calculation runs here so the total is visible before the user edits
				// anything.
				pvFromAmount.Param = MSG_TOAMOUNT;
				fromAmount = moneyEditor.Value.CommissionUp(cms, payment.Recipient.maxAmount, payment.Recipient.minAmount);
				pvFromAmount.Value = fromAmount.ToString("full");
				contents.Controls.Add(pvFromAmount);
			}
		}
		
		public virtual void CreateExtraFields()
		{
			// Both lists are cleared first so repeated calls do not grow them. Controls that were
			// already added to contents are not removed.
			extras.Clear();
			extrasTitles.Clear();
			
			MaskedEdit extra;
			Label lTitle;
			
			foreach(FieldItem fi in payment.Fields)
			{
				extra = new MaskedEdit();
				extra.CreateMask(fi.mask, fi.length);
				extra.ErrorInvalid = true;
				// The stored value is first assigned as masked Text with ErrorInvalid on. If that
				// throws, the catch turns ErrorInvalid off and assigns the value through Value
				// instead.
				try{
					extra.Text = fi.value;
				}
				catch{
					extra.ErrorInvalid = false;
					extra.Value = fi.value;
				}
				extra.Font = VisualStyle.InputTextFont;
				// The Tag links each edit back to its FieldItem; Complete and the contact check
				// below find the field by this reference.
				extra.Tag = fi;
				extra.KeyUp +=
					new KeyEventHandler(OnExtraKeyUp);
				
				lTitle = new Label();
				lTitle.Text = fi.title;
				// ": " is appended unless the title already ends with a colon.
				if(!lTitle.Text.EndsWith(":"))
					lTitle.Text += ": ";
				
				lTitle.Font = VisualStyle.TitleFont;
				
				// The account field is inserted at index 0, so it comes first on screen and is
				// extras[0]. The Enter handlers, OnShow and the bank callback all rely on that
				// position.
				if(fi == payment.Fields.Account)
				{
					extrasTitles.Insert(0, lTitle);
					extras.Insert(0, extra);
				}
				else
				{
					extrasTitles.Add(lTitle);
					extras.Add(extra);
				}
			}
			// The second pass adds each title and edit in list order; the loop over Fields only
			// serves as a counter of the same length. For example, fields Name, Account, Phone
			// appear as Account, Name, Phone.
			int i = 0;
			foreach(FieldItem fi in payment.Fields)
			{
				contents.Controls.Add(extrasTitles[i]);
				contents.Controls.Add(extras[i]);
				// For the contact provider, a select button is placed right after the account
				// field.
				if((extras[i].Tag as FieldItem) == payment.Fields.Account && payment.Recipient.id == Provider.CONTACT_ID)
				{
					PutContactItems();
				}
				i++;
			}
		}
		
		
		private void PutContactItems()
		{
			Button btn = new Button();
			btn.Text = "Выбрать";
			contents.Controls.Add(btn);
			
			btn.Click += new EventHandler(
				delegate(object sender, EventArgs e)
				{
					// The handler opens the bank selector and then, if the selector instance
					// exists, sets its callback. When a bank is chosen, the callback goes back to
					// this screen and writes the bank's Id into extras[0], the account field.
					ScreenManager.GoForward(ContactBankSelector.Instance);
					if(ContactBankSelector.Instance == null)
						return;
					
					ContactBankSelector.Instance.BankSelectedHandler =
						new EventHandler(
						delegate(object obank, EventArgs ea)
						{
							ScreenManager.GoBack();
							ContactBankItem bank = (ContactBankItem)obank;
							extras[0].Text = bank.Id;
						});
				});
		}
		
		private void OnExtraKeyUp(object sender, KeyEventArgs kea)
		{
			if(kea.KeyCode == Keys.Return)
			{
				MaskedEdit edit = (MaskedEdit)sender;
				// Enter moves focus to the next field in the list. On the last field nothing
				// happens.
				int i = extras.IndexOf(edit);
				if(i < extras.Count - 1)
					extras[i + 1].Focus();
			}
		}
		
		public virtual void CreateComment()
		{
			lComment = new Label();
			lComment.Text = "Комментарий";
			lComment.Font = VisualStyle.TitleFont;
			
			tbComment = new TextBoxClipboard();
			// The comment is read through EditedPayment, so an override of that property supplies
			// the value.
			tbComment.Text = this.EditedPayment.Comment;
			tbComment.Font = VisualStyle.InputTextFont;
			
			contents.Controls.Add(lComment);
			contents.Controls.Add(tbComment);
		}
		
		protected virtual bool Valid
		{
			get{
				// The first invalid field shows a message, gets focus and makes the result false.
				// Because of these message boxes, reading this property has visible effects.
				foreach(MaskedEdit me in extras)
				{
					if(!me.IsValid)
					{
						ScreenManager.ShowMessageBox("Неверно введены реквезиты.",
						                             "Внимание",
						                             MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
						me.Focus();
						return false;
					}
				}
				
				// The amount check runs only on screens that built a money editor, and it rejects
				// zero and negative amounts.
				if(moneyEditor != null && moneyEditor.Value.Value <= 0)
				{
					ScreenManager.ShowMessageBox("Укажите сумму.", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					moneyEditor.Focus();
					return false;
				}
				
				return true;
			}
		}
		
		protected virtual void Complete()
		{
			if(tbPayTitle != null)
				payment.Title = tbPayTitle.Text;
			
			if(tbComment != null)
				payment.Comment = tbComment.Text;
			
			if(moneyEditor != null)
			{
				// Without commission, both amounts are set to the entered value. With commission,
				// FromAmount gets the total from CommissionUp and ToAmount gets the entered
				// amount.
				if(fromAmount == null)
				{
					payment.FromAmount = 
						payment.ToAmount = moneyEditor.Value;
				}
				
				else
				{
					payment.FromAmount = fromAmount;
					payment.ToAmount = moneyEditor.Value;
				}
			}
			
			// The txn is generated after the title, comment and amounts are set and before the
			// field values are written back.
			payment.GenerateTxn();
			
			foreach(MaskedEdit me in extras)
			{
				// Each edit finds its FieldItem by reference through the Tag. The inner loop stops
				// at the first match.
				foreach(FieldItem fi in payment.Fields)
					if((me.Tag as FieldItem) == fi)
					{
						if(isMaskValue)
							fi.value = me.Text;
						else
							fi.value = me.Value;
						break;
					}
			}
		}
		
		
		#region IArrangedScreenable Members

		
		protected override Control Contents
		{
			get{return contents;}
		}
		#endregion
		
		public virtual PaymentBase EditedPayment
		{
			get
			{
				return payment;
			}
			set
			{
				// The setter only swaps the reference; controls that were already built keep
				// showing the old payment's values.
				if(payment != value)
					payment = value;
			}
		}
		
		public virtual void OnShow()
		{
			// Focus goes to the title box when one exists, otherwise to the first extra field, if
			// there is one.
			if(tbPayTitle != null)
				tbPayTitle.Focus();
			else
				if(extras.Count > 0 && extras[0] != null)
					extras[0].Focus();
			
			ScreenManager.InputPanel.Enabled = true;
		}	
		
		
		public abstract event EventHandler CompleteEdit;
		
		
		#region ISipScreenable Members
		
		/// <summary>
		/// This is always true.
		/// </summary>
		public bool HandleSip
		{
			get { return true; }
		}
		#endregion
		
		public override ContentsResizeMode ResizeMode
		{
			get
			{
				// ResizeLabelsOnly is returned for every read, and assignments are ignored.
				return ContentsResizeMode.ResizeLabelsOnly;
			}
			set
			{
			}
		}
	}
}
