/*
 * Holds a batch of payments and acts as the IProtocol passed to HTTPConnection.Send, either to pay
 * the batch or to fetch a payment report. Pay and GetReports store the request type, the result
 * callback and the report period in fields; CreateRequest and ReadResponse switch on that stored
 * request type, so it chooses both the request body and how the reply is parsed. HandleResult
 * reads the reply only on protocol success, sets a dialog message for payments and then passes the
 * arguments on to the stored callback. The list also round-trips itself as a PaymentList XML
 * element.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Text;
using IXTADOR.Core;
using IXTADOR.Net;


namespace IXTADOR.Basics
{
	/// <summary>
	/// проведение одного или нескольких платежей
	/// </summary>
	public class PaymentList : PaymentBaseList, IXmlSerializable, IProtocol
	{
		/// <summary>
		/// сообщение об успешном платеже
		/// </summary>
		private string succMessage = "Платёж отправлен";

		public PaymentList() : base()
		{
		}
		
		public virtual int Add(Payment pay)
		{
			return base.Add(pay);
		}
		
		public virtual void Remove(Payment pay)
		{
			base.Remove(pay);
		}

        public enum Period {Week, Yesterday, Today}

		#region IProtocol Implementation

		/// <summary>
		/// Shared by CreateRequest, ReadResponse, HandleResult and ActionTextHeader; it only
		/// changes when Pay or GetReports is called.
		/// </summary>
		private RequestType reqType;
		
		private ProtocolHandler proto;
	    private Period period;

	    /// <summary>
		/// делем запрос серверу на проведение  платежа с использованием паролей
		/// </summary>
		public virtual void Pay(ProgressDelegate handler, ProtocolHandler proto)
		{
			this.reqType = RequestType.PayWithPassword;
			this.proto = proto;

			HTTPConnection 	conn = new HTTPConnection();
			// The progress handler gets the connection before Send, so it can attach to it before
			// the request goes out.
			if (handler != null) handler(conn);
			
			conn.Send(this);
		}

		public virtual void GetReports(ProgressDelegate handler, ProtocolHandler proto, Period period)
		{
			this.reqType = RequestType.GetReports;
			this.proto = proto;
		    this.period = period;

			HTTPConnection 	conn = new HTTPConnection();
			if (handler != null) handler(conn);
			
			conn.Send(this);
		}

		/// <summary>
		/// These numbers are cast to int and passed to GetProtocolHeader as the request type.
		/// </summary>
		private enum RequestType 
		{
			PayWithPin = 39, 
			PayWithPassword = 10, 
			GetReports = 54
		}

		public virtual StringBuilder CreateRequest()
		{
			StringBuilder sb = HTTPConnection.GetProtocolHeader(Global.User, (int)reqType); 
        	      
			switch (this.reqType)
			{
				case RequestType.PayWithPassword:
				case RequestType.PayWithPin:
					// Sums the receiving amounts of all payments for the to-amount attribute; for
					// example, payments of 100.00 and 50.50 give 150.50 with count 2.
					Money amount = new Money(0, 0);
					foreach (Payment p in elems)
						amount.Value += p.ToAmount.Value;
					sb.Append("<auth count=\"" + Count.ToString() + "\" to-amount=\"" + amount.ToString() + "\">");
					foreach (Payment pay in elems)
					{
						sb.Append("<payment>");
						sb.Append("<transaction-number>" + pay.TransactionId + "</transaction-number>");
						sb.Append("<from>");
						sb.Append("<amount>" + pay.FromAmount.ToString() + "</amount>");
						sb.Append("<service-id>" + pay.Sender.id.ToString() + "</service-id>");
						sb.Append("</from>");
						sb.Append("<to>");
						sb.Append("<amount>" + pay.ToAmount.ToString() + "</amount>");
						sb.Append("<service-id>" + pay.Recipient.id.ToString() + "</service-id>");
						// Reading Fields.Account adds a default account field to a payment that
						// has none, so building the request can change the payment.
						sb.Append("<account-number>" + System.Security.SecurityElement.Escape(pay.Fields.Account.value) + "</account-number>");
						sb.Append("</to>");
						// Every field except the account becomes an escaped extra element, and the
						// payment comment is appended after them as its own extra.
						foreach (FieldItem fi in pay.Fields)
							if (fi != pay.Fields.Account)
								sb.Append(  " <extra name=\"" + System.Security.SecurityElement.Escape(fi.name) + "\">" + System.Security.SecurityElement.Escape(fi.value) + "</extra>");

						sb.Append("<extra name=\"comment\">" + System.Security.SecurityElement.Escape(pay.Comment) + "</extra>");
						sb.Append("</payment>");
					}
					sb.Append("</auth>");
					break;
				case RequestType.GetReports:
				    sb.Append("<period>");
                        // A period value without a case leaves the period element empty.
                        switch (period)
                        {
                            case Period.Today:
                                sb.Append("today");
                                break;
                            case Period.Week:
                                sb.Append("week");
                                break;
                            case Period.Yesterday:
                                sb.Append("yesterday");
                                break;
                        }
				    sb.Append("</period>");
                 break;
			}
			// Both branches end by appending the closing request tag after the header.
			sb.Append("</request>");
			return sb;
		}

		public virtual void ReadResponse(XmlReader reader)
		{
			int statId, resCode;
		    bool finalStatus, fatalError;
			long transactionId;
			Payment pay;
			switch (this.reqType)
			{
				case RequestType.PayWithPassword:
				case RequestType.PayWithPin:
				    // Scans nodes until the closing response element; payment status,
				    // configuration id and balance may come in any order.
				    while (!(reader.Name == "response" && reader.NodeType == XmlNodeType.EndElement))
                    {
                        if (reader.Name == "payment" && reader.NodeType == XmlNodeType.Element)
                        {
                            try
                            {
                                // A missing or malformed attribute throws here, and the empty
                                // catch skips only that payment and keeps its old status.
                                statId = int.Parse(reader.GetAttribute("status"));
                                transactionId = long.Parse(reader.GetAttribute("transaction-number"));
                                resCode = int.Parse(reader.GetAttribute("result-code"));
                                finalStatus = bool.Parse(reader.GetAttribute("final-status"));
                                fatalError = bool.Parse(reader.GetAttribute("fatal-error"));

                                // Finds the sent payment by transaction number; replies for
                                // unknown numbers are ignored.
                                pay = (Payment)this[transactionId];
                                if (pay != null)
                                {
                                    pay.StatusId = statId;
                                    pay.ResultCode = resCode;
                                    pay.finalStatus = finalStatus;
                                    pay.fatalError = fatalError;
                                    this[transactionId] = pay;
                                }
                            }
                            catch
                            {
                            }
                        }  
                        // ReadString consumes the element text, and the reader.Read below then
                        // moves on to the next node.
                        if (reader.Name == "configuration-id" && reader.NodeType == XmlNodeType.Element)
                            Global.User.ConfigId = Int64.Parse(reader.ReadString());
                        if (reader.Name == "extra" && reader.NodeType == XmlNodeType.Element && reader.GetAttribute("name") == "BALANCE" )
                            Global.User.Balance = Money.Parse(reader.ReadString());
                        reader.Read();
                    }
					break;
				case RequestType.GetReports:
				    // Previous contents are dropped, so after a report the list holds only the
				    // report rows.
				    List.Clear();
                    while (reader.Read() && !(reader.Name == "p-list" && reader.NodeType == XmlNodeType.EndElement))
                    {
                        if (reader.Name == "p" && reader.NodeType == XmlNodeType.Element)
                        {
                            try
                            {
                                // A direction of "-" maps to 1, and anything else, including a
                                // missing attribute, maps to 0.
                                int direction = reader.GetAttribute("d") == "-" ? 1 : 0;
                                // The time must match the general "g" pattern of
                                // Global.DateTimeFormat, or the row is skipped.
                                DateTime dateTime = DateTime.ParseExact(reader.GetAttribute("t"), "g", Global.DateTimeFormat);
                                string name = reader.GetAttribute("p");
                                string account = reader.GetAttribute("a");
                                Money amount = Money.Parse(reader.GetAttribute("s"));
                                Money toAmount = Money.Parse(reader.GetAttribute("rs"));
                                int status = int.Parse(reader.GetAttribute("st"));
                                int resultCode = int.Parse(reader.GetAttribute("e"));
                                Payment newPay = new Payment();
                                newPay.Recipient = new Provider(0, null);
                                newPay.Recipient.name = name;
                                newPay.payDate = dateTime;
                                // A fresh group gets a default account field from the Account
                                // getter, which then receives the report's account value.
                                newPay.Fields = new FieldGroup();
                                newPay.Fields.Account.value = account;
                                newPay.Direction = direction;
                                newPay.FromAmount = amount;
                                newPay.ToAmount = toAmount;
                                newPay.StatusId = status;
                                newPay.ResultCode = resultCode;
                                Add(newPay);
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Rows arrive in server order and are sorted by date once all of them are
                    // read.
                    Sort(ComparerByDate);
                    break;
			}
		}

		/// <summary>
		/// сообщение об успешном платеже
		/// </summary>
		public virtual string SuccessMessage
		{
			get {return succMessage;}
			set {succMessage = value;}
		}

		public void HandleResult(ProtocolResultEventArgs args)
		{
			// The response is parsed only on protocol success with a zero result code; otherwise
			// the arguments go to the callback unchanged.
			if (args.ProtocolState == ProtocolState.OK && args.ResultCode == 0)
			{
				this.ReadResponse(args.Response);
				// For payments the message reflects only the first payment, so elems must not be
				// empty here; a zero result code shows the success text, and any other code shows
				// that payment's ResultValue as a warning.
				if (reqType != RequestType.GetReports)
					args.Message = ((Payment)elems[0]).ResultCode == 0 ? new DialogMessage(succMessage, "", DialogMessage.IconType.Asterisk)
						: new DialogMessage(((Payment)elems[0]).ResultValue, "Внимание", DialogMessage.IconType.Exclamation);
			}

			// The callback runs on every result, including failures and cancels, whenever one was
			// given.
			if (proto != null) proto(this, args);
		}

		public string ActionTextHeader
		{
			get
			{
				// Returns null for a request type that has no header text.
				switch (reqType)
				{
					case RequestType.PayWithPassword:
					case RequestType.PayWithPin:
						return "Проводим платёж";
				}
			    if (reqType == RequestType.GetReports)
			        return "Загружаем отчёт";
			    return null;
			}
		}
		#endregion

		#region IXmlSerializable Implementation
		public virtual XmlSchema GetSchema()
		{
			return IXTADOR.Core.Global.DefaultXmlSchema;
		}

		public virtual void ReadXml(XmlReader reader)
		{
			// Expects the reader to sit on the PaymentList start element; otherwise nothing is
			// read.
			if (reader.Name == "PaymentList" && reader.NodeType == XmlNodeType.Element)
			{ 
				while (reader.Read() && !(reader.Name == "PaymentList" && reader.NodeType == XmlNodeType.EndElement))
				{
					if (reader.Name == "Payment" && reader.NodeType == XmlNodeType.Element)
					{
						Payment pay = new Payment();
						// Every node inside a Payment element is passed to Payment.ReadXml until
						// its end tag, and only then is the payment added.
						while (reader.Read() && !(reader.Name == "Payment" && reader.NodeType == XmlNodeType.EndElement))
						{ // читаем до конца хвост Payment-а, если добавятся другие женерики
							pay.ReadXml(reader);
						}
						this.Add(pay);
					}
				}
			}
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("PaymentList");
			foreach (Payment pay in this)
			{
				pay.WriteXml(writer);
			}
			writer.WriteEndElement();
		}
		#endregion
	}
}
