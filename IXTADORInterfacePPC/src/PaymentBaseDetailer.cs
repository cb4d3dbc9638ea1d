/*
 * Shows the known details of one payment as a scrolling column of label and value rows, built once
 * in the constructor. Rows appear only for data that is present, so their number and positions
 * vary from payment to payment.
 */
using	System.Drawing;
using	System.Windows.Forms;
using	IXTADOR.Basics;
using	IXTADOR.Core;

namespace IXTADOR.Interface.PPC
{
	public class PaymentBaseDetailer : TypicalScreen, ISipScreenable
	{
		#region Contents
		private ScrollableControl contents = new ScrollableControl();
		#endregion
		private PaymentBase payment;
		private int leftMargin;
		public PaymentBaseDetailer(PaymentBase payment)
		{
			this.payment = payment;
			contents.AutoScroll = true;
			leftMargin = 0;
			RefreshItems();
		}

		/// <summary>
		/// Rows are stacked 20 pixels apart by h*cnt++, so each added row takes the next slot. With
		/// a recipient and a nonzero transaction id, provider sits at y 0, transaction at 20 and
		/// account at 40. Layout is suspended while the rows are added.
		/// </summary>
		private void RefreshItems()
		{
			SuspendLayout();
			ParamVal pv1 = null;
			int h = 20;
			int cnt = 0;
			if(payment.Recipient!=null)
			{
				pv1 = new ParamVal("Провайдер: ", payment.Recipient.name);
				pv1.Location = new Point(leftMargin, h*cnt++);
				contents.Controls.Add(pv1);
			}
			// A zero transaction id is treated as none, and its row is skipped.
			if(payment.TransactionId != 0)
			{
				pv1 = new ParamVal("Транзакция: ", payment.TransactionId.ToString());
				pv1.Location = new Point(leftMargin, h*cnt++);
				contents.Controls.Add(pv1);
			}
			// The account title comes from the recipient's field description, while the value
			// comes from the payment's own fields.
			if(payment.Recipient!=null && payment.Recipient.Fields!=null)
			{
				pv1 = new ParamVal(payment.Recipient.Fields.Account.title+":", payment.Fields.Account.value);
				pv1.Location = new Point(leftMargin, h*cnt++);
				contents.Controls.Add(pv1);
			}
			if(payment is Payment)
			{
				Payment p = payment as Payment;
				// A contact code row is added only when the recipient is the provider with
				// CONTACT_ID.
				if(p.Recipient!=null && p.Recipient.id==Provider.CONTACT_ID)
				{
					pv1 = new ParamVal("Код для получения: ", p.contactCode.ToString());
					pv1.Location = new Point(leftMargin, h*cnt++);
					contents.Controls.Add(pv1);
				}
			}
			if(payment.Fields!=null)
			{
				foreach(FieldItem item in payment.Fields)
				{
					pv1 = new ParamVal(item.title + ": ", item.value);
					pv1.Location = new Point(leftMargin, h*cnt++);
					contents.Controls.Add(pv1);
				}
			}
			// The accepted amount appears only for Direction 1 with a nonzero value.
			if(payment.Direction == 1 && payment.FromAmount.Value!=0)
			{
				pv1 = new ParamVal("Принято: ", payment.FromAmount.ToString("full"));
				pv1.Location = new Point(leftMargin, h*cnt++);
				contents.Controls.Add(pv1);
			}
			if(payment.ToAmount.Value!=0)
			{
				string sIfPayed = "Зачислено: ", sIfNot = "К зачислению: ";
				// The label depends on state: "Зачислено" once the payment is Payed, "К
				// зачислению" otherwise.
				pv1 = new ParamVal(payment.State == PaymentState.Payed ? sIfPayed : sIfNot, payment.ToAmount.ToString("full"));
				pv1.Location = new Point(leftMargin, h*cnt++);
				contents.Controls.Add(pv1);
			}
			// The date, status and state rows are always added; the comment and error code rows
			// only when they are set or nonzero.
			pv1 = new ParamVal("Дата: ", payment.payDate.ToString(Global.DateTimeFormat));
			pv1.Location = new Point(leftMargin, h*cnt++);
			contents.Controls.Add(pv1);
			pv1 = new ParamVal("Статус: ", payment.StatusValue);
			pv1.Location = new Point(leftMargin, h*cnt++);
			contents.Controls.Add(pv1);
			if(payment.Comment!=null && payment.Comment!=string.Empty)
			{
				pv1 = new ParamVal("Комментарий: ", payment.Comment);
				pv1.Location = new Point(leftMargin, h*cnt++);
				contents.Controls.Add(pv1);
			}
			pv1 = new ParamVal("Состояние: ", payment.ResultValue);
			pv1.Location = new Point(leftMargin, h*cnt++);
			contents.Controls.Add(pv1);
			if(payment.ResultCode!=0)
			{
				pv1 = new ParamVal("Код ошибки: ", payment.ResultCode);
				pv1.Location = new Point(leftMargin, h*cnt++);
				contents.Controls.Add(pv1);
			}
			ResumeLayout();
		}

		#region Overrides
		public override string HeaderText
		{
			set{}
			get{return "Детально";}
		}
		protected override ArrangementControl Buttons
		{
			get{return null;}
		}
		protected override Control Contents
		{
			get{return contents;}
		}
		#endregion
		#region SipScreenable
		public bool HandleSip
		{
			get
			{
				return false;
			}
		}
		#endregion
		public override ContentsResizeMode ResizeMode
		{
			get {return ContentsResizeMode.ResizeAll;}
			set{}
		}
	}
}
