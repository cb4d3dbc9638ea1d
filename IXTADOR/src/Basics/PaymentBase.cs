using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using IXTADOR.Core;

namespace IXTADOR.Basics
{
	/// <summary>
	/// Contains information about one transaction
	/// </summary>
	public abstract class PaymentBase : IXmlSerializable, IComparable
	{
		private long txnId;
		private int local_id;
		private string title = string.Empty;
		private int status_id;
		private Money from_amount = new Money(), to_amount;
		private Provider sender;
		private Provider recipient;
		private int recipientID = -1;
		private FieldGroup fields;
		public DateTime payDate = DateTime.Now;
		private int direction = 1;
		private int result_code;
		private string result_value = string.Empty;
		private string comment = string.Empty;
		internal PaymentBaseList ownerList;

		/// <summary>
		/// Payment constructor
		/// </summary>
		/// <param name="sender">Source of payment</param>
		/// <param name="recipient">Destination of payment</param>
		public PaymentBase(Provider sender, Provider recipient)
		{
			// A null sender falls back to the shared default sender, so Sender is never null after
			// construction.
			if(sender == null) this.sender = Global.Providers.DefaultSender;
			else this.sender = sender;
			this.recipient = recipient;
			if(recipient != null)
			{
				// Directory providers only group other providers and cannot receive money.
				if(recipient.isDir) throw new ArgumentException("Can't pay on this provider: "+ recipient.name);
				// Fields are cloned so that values typed into this payment never change the
				// provider's template.
				this.fields = (FieldGroup) recipient.Fields.Clone();
			}
		}

		/// <summary>
		/// Used by XML deserialization, which fills the rest of the state from ReadXml.
		/// </summary>
		public PaymentBase()
		{
			sender = Global.Providers.DefaultSender;
		}
		
		/// <summary>
		/// Generates transaction id and sets date of payment
		/// </summary>
		public virtual void GenerateTxn()
		{
			payDate = DateTime.Now;
			// ToFileTime counts 100 ns ticks, so dividing by 10,000,000 gives whole seconds since
			// 1601. Two payments generated within the same second get the same id.
			txnId = DateTime.Now.ToFileTime() / 10000000;
		}

		#region Public Properties
		/// <summary>
		/// Source of payment
		/// </summary>
		public virtual Provider Sender
		{
			get {if(sender != null) return sender; else return Global.Providers.DefaultSender;} 
			set
			{
				sender = value;
				if(sender != null && sender.Fields != null)
				{
					// Setting a sender replaces the current fields with a copy of the sender's
					// fields.
					this.Fields = sender.Fields.Clone() as FieldGroup;
				}
			}
		}
		
		/// <summary>
		/// Destination of payment
		/// </summary>
		public virtual Provider Recipient
		{
			get
			{
				// A recipient known only by id is looked up lazily in the provider tree. If the
				// lookup finds nothing it is retried on each get.
				if(recipient == null) recipient = Global.Providers[recipientID];
				return recipient;
			}
			set
			{
				recipient = value;
				// The recipient's fields are copied only when none exist yet, so values the user
				// already entered survive a change of recipient.
				if( recipient != null && recipient.Fields != null && fields == null)
				{
					this.Fields = recipient.Fields.Clone() as FieldGroup;
				}
			}
		}
		
		public int RecipientID
		{ 
			get 
			{
				// The cached id follows the resolved recipient; it stays -1 only while no
				// recipient can be found.
				if(Recipient != null) recipientID = Recipient.id;
				return recipientID;
			} 
			set 
			{
				recipientID = value;
				// The setter also resolves and assigns the recipient. Through the Recipient setter
				// this may copy that provider's fields.
				Recipient = Global.Providers[recipientID];
			}
		}
		
		/// <summary>
		/// list of provider fields
		/// </summary>
		public virtual FieldGroup Fields
		{
			get
			{
				// Fields are created lazily from the recipient's template when none were given or
				// read.
				if(fields == null && Recipient != null && Recipient.Fields != null)
					fields = (FieldGroup) Recipient.Fields.Clone();
				return fields;
			}
			set {fields = value;}
		}
		
		/// <summary>
		/// Money sent from user
		/// </summary>
		public virtual Money FromAmount
		{ 
			get {return from_amount;} 
			set {from_amount = value;} 
		}
		
		/// <summary>
		/// Money received by destination, depends on CommissionUp
		/// </summary>
		public virtual Money ToAmount
		{
			get
			{
				Money m = null;
				// When no explicit amount has been set, it is derived on each get. A provider's
				// fixed sum takes priority; otherwise the commission is applied to FromAmount
				// within the provider's max and min limits.
				if(to_amount == null)
				{
					if(Recipient != null) 
					{
						if(Recipient.fixedSum.Value != 0)
							m = (Money)Recipient.fixedSum.Clone();
						else
							m = (Money) from_amount.CommissionUp(Recipient.cms, Recipient.maxAmount, Recipient.minAmount).Clone();
					}
					// With no recipient, the received amount equals the sent amount.
					if(m == null) m = (Money) from_amount.Clone();
				}
				else m = to_amount;
				return m;
			}
			set {to_amount = value;}
		}

		/// <summary>
		/// IN = 1 or OUT = -1
		/// </summary>
		public virtual int Direction
		{ 
			get {return direction;} 
			set {direction = value;} 
		}
		
		/// <summary>
		/// Result of payment processing
		/// </summary>
		public virtual int ResultCode
		{
			get {return result_code;} 
			set {result_code = value;}
		}
		
		/// <summary>
		/// Text description of result code
		/// </summary>
		public virtual string ResultValue
		{
			get {return Net.HTTPConnection.GetResultValue(result_code);}
		}
		
		/// <summary>
		/// Unique identixifer of transaction
		/// </summary>
		public virtual long TransactionId
		{ 
			get {return txnId;} 
			set {txnId = value;}
		}

		/// <summary>
		/// Id of local transaction
		/// </summary>
		public virtual int LocalId
		{
			get {return local_id;}
			set {local_id = value;}
		}

		/// <summary>
		/// Title of transaction
		/// </summary>
		public virtual string Title
		{ 
			get {return title;} 
			set {title = value;}
		}

		/// <summary>
		/// comment to transaction
		/// </summary>
		public virtual string Comment
		{ 
			get {return comment;} 
			set {comment = value;}
		}

		/// <summary>
		/// Id of transaction status
		/// </summary>
		public virtual int StatusId
		{
			get {return status_id;}
			set {status_id = value;}
		}

		/// <summary>
		///  Transaction status (return string)
		/// </summary>
		public virtual string StatusValue
		{
			get
			{
				// Status 9 is checked first because it also falls in the 0–49 "not processed"
				// range.
				if(status_id == 9)
					return "Платеж ожидает подтверждения";
				else if(status_id >= 0 && status_id < 50)
					return "Не обработан";
				else if(status_id >= 50 && status_id <= 59)
					return "В обработке";
				else if(status_id >= 60 && status_id <= 99)
					return "Проведен";
				else if(status_id >= 100)
					return "Не проведен";
				else return status_id.ToString();
			}
		}
		
		/// <summary>
		/// transform status to SMSState
		/// </summary>
		public PaymentState State
		{
			get
			{
				// Statuses 5 and 9 are special waiting states and must be tested before the
				// general 0–49 range. Negative statuses count as not processed.
				if(status_id == 5)
					return PaymentState.WaitSms;
				else if(status_id == 9)
					return PaymentState.WaitCall;
				else if(status_id >= 0 && status_id < 50)
					return PaymentState.NotProcessed;
				else if(status_id >= 50 && status_id <= 59)
					return PaymentState.Processing;
				else if(status_id >= 60 && status_id <= 99)
					return PaymentState.Payed;
				else if(status_id >= 100)
					return PaymentState.Fail;
				else return PaymentState.NotProcessed;
			}
		}

		/// <summary>
		/// Payment list that contains this payment or null if the object doesn't connected with any list
		/// </summary>
		public virtual PaymentBaseList OwnerList
		{
			get {return ownerList;}
		}
		
		#endregion Public Properties

		/// <summary>
		/// XML schema that describe schema of object
		/// </summary>
		/// <returns></returns>
		public XmlSchema GetSchema()
		{
			return Global.DefaultXmlSchema; //we don't realy serialize it
		}

		/// <summary>
		/// Use this method for compatibility with xml serialization.<br/>
		/// 
		/// Works with <c>ws_xml_payment-history.txt</c>.
		/// <code>
		/// &lt;transaction-number&gt;2036062002;&lt;/transaction-number&gt;
		/// &lt;txn-date&gt;24.06.2007 6:24:30&lt;/txn-date&gt;
		/// &lt;status-id&gt;60</status-id&gt;
		/// &lt;result-code&gt;0&lt;/result-code&gt;
		/// &lt;from&gt;
		///   &lt;service-id&gt;1&lt;/service-id&gt;
		///   &lt;amount&gt;300.0&lt;/amount&gt;
		/// &lt;/from&gt;
		/// &lt;to&gt;
		///   &lt;service-id&gt;722&lt;/service-id&gt;
		///   &lt;amount&gt;295.5&lt;/amount&gt;
		///   &lt;prvfgrp&gt;
		///     &lt;prvfld&gt;
		///        &lt;position&gt;35&lt;/position&gt;
		///        &lt;title&gt;Номер счета пользователя&lt;/title&gt;
		///        &lt;id&gt;3&lt;/id&gt;
		///        &lt;term-id&gt;1&lt;/term-id&gt;
		///        &lt;fild-value&gt;123456789&lt;/field-value&gt;
		///     &lt;/prvfld&gt;
		///   &lt;/prvfgrp&gt;
		///  &lt;/to&gt;
		/// </code>
		/// </summary>
		/// <param name="reader"><c>XmlReader</c> to read from</param>
		public virtual void ReadXml(XmlReader reader)
		{
			// Each check reads only the element the reader is positioned on. The caller must
			// advance the reader and call this method once per element.
			if(reader.Name == "transaction-number" && reader.NodeType == XmlNodeType.Element)
			{
				txnId = long.Parse(reader.ReadString());
			}
			if(reader.Name == "txn-date" && reader.NodeType == XmlNodeType.Element)
			{
				// Expects the "g" pattern of Global.DateTimeFormat, for example "24.06.2007
				// 06:24:30".
				payDate = DateTime.ParseExact(reader.ReadString(), "g", Global.DateTimeFormat);
			}
			if(reader.Name == "status-id" && reader.NodeType == XmlNodeType.Element)
			{
				status_id = Int32.Parse(reader.ReadString());
			}
			if(reader.Name == "result-code" && reader.NodeType == XmlNodeType.Element)
			{
				ResultCode = Int32.Parse(reader.ReadString());
			}
			if(reader.Name == "from" && reader.NodeType == XmlNodeType.Element)
			{
				// Reads children until the matching end tag; unknown children are skipped.
				while(reader.Read() && !(reader.Name == "from" && reader.NodeType == XmlNodeType.EndElement))
				{
					if(reader.Name == "service-id" && reader.NodeType == XmlNodeType.Element)
					{
						int id = Int32.Parse(reader.ReadString());
						this.sender = Global.Providers[id];
					}
					if(reader.Name == "amount" && reader.NodeType == XmlNodeType.Element)
					{
						this.from_amount = Money.Parse(reader.ReadString());
					}
				}
			}
			if(reader.Name == "to" && reader.NodeType == XmlNodeType.Element)
			{
				while(reader.Read() && !(reader.Name == "to" && reader.NodeType == XmlNodeType.EndElement))
				{
					if(reader.Name == "service-id" && reader.NodeType == XmlNodeType.Element)
					{
						int id = Int32.Parse(reader.ReadString());
						this.recipient = Global.Providers[id];
						// The recipient is assigned directly and again through RecipientID, which
						// keeps the cached id and the lookup consistent.
						RecipientID = id;
					}
					if(reader.Name == "amount" && reader.NodeType == XmlNodeType.Element)
					{
						this.to_amount = Money.Parse(reader.ReadString());
					}
					if(reader.Name == "prvfgrp" && reader.NodeType == XmlNodeType.Element)
					{
						// Any previously copied fields are replaced by the group read from the
						// history.
						fields = new FieldGroup();
						fields.ReadXml(reader);
					}
				}
			}
		}

		/// <summary>
		/// Used with xml serialization
		///  <code>
		/// &lt;transaction-number&gt;2036062002;&lt;/transaction-number&gt;
		/// &lt;txn-date&gt;24.06.2007 6:24:30&lt;/txn-date&gt;
		/// &lt;status-id&gt;60</status-id&gt;
		/// &lt;result-code&gt;0&lt;/result-code&gt;
		/// &lt;from&gt;
		///   &lt;service-id&gt;1&lt;/service-id&gt;
		///   &lt;amount&gt;300.0&lt;/amount&gt;
		/// &lt;/from&gt;
		/// &lt;to&gt;
		///   &lt;service-id&gt;722&lt;/service-id&gt;
		///   &lt;amount&gt;295.5&lt;/amount&gt;
		///   &lt;prvfgrp&gt;
		///     &lt;prvfld&gt;
		///        &lt;position&gt;35&lt;/position&gt;
		///        &lt;title&gt;Номер счета пользователя&lt;/title&gt;
		///        &lt;id&gt;3&lt;/id&gt;
		///        &lt;term-id&gt;1&lt;/term-id&gt;
		///        &lt;fild-value&gt;123456789&lt;/field-value&gt;
		///     &lt;/prvfld&gt;
		///   &lt;/prvfgrp&gt;
		///  &lt;/to&gt;
		/// </code>
		/// </summary>
		/// <param name="writer"></param>
		public virtual void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("transaction-number");
			writer.WriteString(txnId.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("txn-date");
			writer.WriteString(payDate.ToString("g", Global.DateTimeFormat));
			writer.WriteEndElement();
			writer.WriteStartElement("status-id");
				writer.WriteString(status_id.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("result-code");
			writer.WriteString(ResultCode.ToString());
			writer.WriteEndElement();
			writer.WriteStartElement("from");
				writer.WriteStartElement("service-id");
				writer.WriteString(Sender.id.ToString());
				writer.WriteEndElement();
				writer.WriteStartElement("amount");
				writer.WriteString(from_amount.ToString());
				writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteStartElement("to");
				writer.WriteStartElement("service-id");
					writer.WriteString(RecipientID.ToString());
				writer.WriteEndElement();
				writer.WriteStartElement("amount");
					// Writes the derived amount when none was read or set, which includes
					// commission or a fixed sum.
					writer.WriteString(ToAmount.ToString());
				writer.WriteEndElement();
				if(Fields != null) Fields.WriteXml(writer);
			writer.WriteEndElement();
		}
		
		/// <summary>
		/// Compares two payment objects by date - descending order
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public virtual int CompareTo(object obj)
		{
			// The argument and this are swapped so that sorting puts the newest payments first. A
			// non-payment argument throws a null reference error.
			return (obj as PaymentBase).payDate.CompareTo(this.payDate);
		}
	}
}
