/*
 * Models a bill in which both sender and recipient are the LK provider, holding separate copies of
 * both account fields and alarm-SMS and accept-call flags. The numeric StatusId from the base
 * class is mapped onto BillStatus whenever it is set, and StatusValue turns that status into
 * user-facing text.
 */
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Xml.Schema;
using IXTADOR.Core;
using IXTADOR.Basics;


namespace IXTADOR.Core
{
	public enum BillStatus {OK, NoAccount, AlreadyAccepted, Unknown};

	public class Bill : PaymentBase
	{
		private BillStatus status								= BillStatus.Unknown;
		private bool alarmSMS									= false;
		private bool acceptCall									= false;
		private IXTADOR.Basics.FieldItem fromAccount					= null;
		private IXTADOR.Basics.FieldItem toAccount					= null;

		public Bill() : base()
		{
			this.Recipient		= IXTADOR.Basics.Provider.ProviderLK;
			this.Sender			= IXTADOR.Basics.Provider.ProviderLK;
			// Cloning gives the bill its own account fields, so setting their values does not
			// change the provider's fields; reading Account adds a default one if the provider has
			// none.
			this.FromAccount	= this.Sender.Fields.Account.Clone() as IXTADOR.Basics.FieldItem;
			this.ToAccount		= this.Recipient.Fields.Account.Clone() as IXTADOR.Basics.FieldItem;
		}

		public BillStatus Status
		{
			get {return status;}
			set {status = value;}
		}

		public bool AlarmSMS
		{
			get {return alarmSMS;}
			set {alarmSMS = value;}
		}

		public bool AcceptCall
		{
			get {return acceptCall;}
			set {acceptCall = value;}
		}

		public IXTADOR.Basics.FieldItem FromAccount
		{
			get {return fromAccount;}
			set {fromAccount = value;}
		}

		public IXTADOR.Basics.FieldItem ToAccount
		{
			get {return toAccount;}
			set {toAccount = value;}
		}

		public override string StatusValue
		{
			get 
			{
				switch (status)
				{
					case BillStatus.OK:
						return "Счёт оплачен";
					case BillStatus.NoAccount:
						return "Номер счёта не существует";
					case BillStatus.AlreadyAccepted:
						return "Подтверждающий вызов уже отправлен";
					default:
						return "Неизвестный статус";
				}
			}
		}

	    public override int StatusId
	    {   
            get { return base.StatusId; }
		    set
		    {
		        base.StatusId = value;
                // Maps codes 0, 1 and 2 onto statuses and any other code to Unknown; for example,
                // setting 2 yields AlreadyAccepted, whose StatusValue reports that the confirming
                // call was already sent.
                switch (value)
                {
                    case 0: status = BillStatus.OK; break;
                    case 1: status = BillStatus.NoAccount; break;
                    case 2: status = BillStatus.AlreadyAccepted; break;
                    default: status = BillStatus.Unknown; break;
                }
		    }
	    }
	}
}
