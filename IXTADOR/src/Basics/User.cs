/*
 * Holds the user's login, password, registration state, balance and settings, stores them as XML,
 * and issues Enter, GetBalance and Register requests. Setters for State, Login, Balance and Rang
 * raise their change events only when the value differs. Each request method stores reqType and
 * the caller's handler and sends this object; CreateRequest and ReadResponse branch on that
 * reqType. An Enter response is parsed further as the favorites list. EncryptionKey derives a key
 * from the login and password through MD5.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Text;
using IXTADOR.Core;
using IXTADOR.Net;
using System.Security.Cryptography;

namespace IXTADOR.Basics
{
	public class User : IXmlStorable, IProtocol

	{
		#region Constants
		public enum RequestType
		{
			GetBalance = 3,
			Enter = 36,
			Register = 76
		}

		public enum Status
		{
			NotRegister = 0,
			WaitPasswordSMS = 1,
			WaitInputPassword = 2,
			Registred = 3,
			RegistredWithPin = 4
		}

		public const string AnonymousPin = "666";
		public const string MagicPin = "0000";
		#endregion

		#region Events

		public event EventHandler LoginChanged;
		public event EventHandler BalanceChanged;
		public event EventHandler RangChanged;
		public event EventHandler StateChanged;

		#endregion // Events

		#region Private data members

		private string login = "";
		private string password = "";
		private Status state;
		private string rang = "";
		Money balance = new Money(0, 0);
		private bool hasPassword;
		private bool authByPassword;
		private bool storePassword;
		private bool startup;
		private Config config;
		private bool needCheckToExist;
		/// <summary>
		/// Read by CreateRequest, ReadResponse and ActionTextHeader, so it must still hold the sent
		/// request's type when the result arrives.
		/// </summary>
		public RequestType reqType;
		private string _pass = "";

		#endregion

		#region Constructor

		public User()
		{
			// Goes through the property, but state already defaults to NotRegister, so no
			// StateChanged is raised here.
			State = Status.NotRegister;

		}

		#endregion // Constructor

		#region Properties

		public Status State
		{
			get
			{
				return state;
			}

			set
				{
				if( state != value )
				{
					state = value;
					if( StateChanged != null )
					{
						StateChanged( this, EventArgs.Empty );
					}
				}
				
			}
		}

		public string Login
		{
			get
			{
				return login;
			}

			set
			{
				if ( login != value )
				{
					login = value;
					if( LoginChanged != null )
					{
						LoginChanged( this, EventArgs.Empty );
					}
				}
			}
		}
		/// <summary>
		/// Unlike the other setters, Password raises no event.
		/// </summary>
		public string Password
		{
			get
			{
				return password;
			}

			set
			{
				password = value;
			}
		}
		
		public Money Balance
		{
			get
			{
				return balance;
			}

			set
			{
				if ( balance != value )
				{
					balance = value;
					if( BalanceChanged != null )
					{
						BalanceChanged( this, EventArgs.Empty );
					}
				}
			}
		}
		
		public string Rang
		{
			get
			{
				return rang;
			}

			set
			{
				if ( rang != value )
				{
					rang = value;
					if( RangChanged != null )
					{
						RangChanged( this, EventArgs.Empty );
					}
				}
			}
		}

		/// <summary>
		/// Created on first read, so WriteXml always has a Config to write.
		/// </summary>
		public Config Config
		{
			get
			{
				if (config == null) 
				{
					config = new Config();
				}
				return config;
			}
		}

		#endregion // Properties

		#region Public methods
		ProtocolHandler proto;
		public void Enter( ProgressDelegate handler, ProtocolHandler proto)
		{
			reqType = RequestType.Enter;
			this.proto = proto;
			HTTPConnection conn = new HTTPConnection();

			if (handler != null) handler(conn);
			conn.Send( this );

		}

		public void GetBalanceFromServer(ProgressDelegate handler, ProtocolHandler proto)
		{
			reqType = RequestType.GetBalance;
		this.proto = proto;

			HTTPConnection conn = new HTTPConnection();
			if (handler != null) handler(conn);
			conn.Send( this );
		}
		public void Register(ProgressDelegate handler, ProtocolHandler proto)
		{
			reqType = RequestType.Register;
			this.proto = proto;

		
			HTTPConnection conn = new HTTPConnection();
			if (handler != null) handler(conn);
			conn.Send( this );
		}

		/// <summary>
		/// Sends a Register request with a wrapping handler. On an OK protocol state, result code
		/// 299 sets State to Registred and any other code sets NotRegister. The caller's handler is
		/// then invoked either way.
		/// </summary>
		public void CheckToExist(ProgressDelegate handler, ProtocolHandler proto, bool needCheckToExist)
		{
			this.needCheckToExist = needCheckToExist;
			Register(handler, delegate(object o, ProtocolResultEventArgs args)
			{
				if (args.ProtocolState == ProtocolState.OK)
					State = args.ResultCode == 299 ? Status.Registred : Status.NotRegister;
				if (proto != null) proto(o, args);
			});
		}

		private string newPassword;
		/// <summary>
		/// The new PIN is held in newPassword only for the length of the Enter call, where
		/// CreateRequest adds it as a new-password extra. It is cleared once Enter returns.
		/// </summary>
		public void ChangePINOnServer(ProgressDelegate handler, ProtocolHandler proto, string newPin)
		{
			newPassword = newPin;
			Enter(handler, proto);
			newPassword = null;
		}


		#endregion // Public methods



		#region IXmlStorable members

		public XmlSchema GetSchema()
		{
			return Global.DefaultXmlSchema;
		}

		/// <summary>
		/// Reads until the closing User tag. Login and State go through their properties and raise
		/// events, while the password is set on the field directly. An unknown State text falls
		/// back to NotRegister. After reading, a stored password with state RegistredWithPin is
		/// lowered to Registred. A non-numeric configuration id makes Int64.Parse throw.
		/// </summary>
		public virtual void ReadXml(XmlReader reader)
		{
			while( reader.Read() &&
				!( reader.Name == "User" && reader.NodeType == XmlNodeType.EndElement ))
			{
				if( reader.Name == "Login" && reader.NodeType == XmlNodeType.Element)
				{
					Login = reader.ReadString();
				}

				if( reader.Name == "Password" && reader.NodeType == XmlNodeType.Element)
				{
					password = reader.ReadString();
				}
				
				if( reader.Name == "State" && reader.NodeType == XmlNodeType.Element)
				{
					string buf = reader.ReadString();
					switch( buf )
					{
						case "NotRegister":
							State = Status.NotRegister;
							break;
						case "Registred":
							State = Status.Registred;
							break;
						case "RegistredWithPin":
							State = Status.RegistredWithPin;
							break;
						case "WaitInputPassword":
							State = Status.WaitInputPassword;
							break;
						case "WaitPasswordSMS":
							State = Status.WaitPasswordSMS;
							break;
						default:
							State = Status.NotRegister;
							break;
					}
				}
				
				if( reader.Name == TAG_CONFIGURATION_ID && reader.NodeType == XmlNodeType.Element)
				{
					configId = Int64.Parse(reader.ReadString());
				}
				
				if( reader.Name == Config.STARTTAG_CONFIG && reader.NodeType == XmlNodeType.Element)
				{
					config = new Config();
					config.ReadXml(reader);
				}
				
				
			}
			if( password.Length != 0 && state == Status.RegistredWithPin ) State = Status.Registred;
		}

		/// <summary>
		/// Writes Login, Password, State as its enum name, the configuration id and the Config
		/// element inside one User element, using the names ReadXml looks for.
		/// </summary>
		public virtual void WriteXml(XmlWriter writer)
		{						
			writer.WriteStartElement( "User" );
			
			writer.WriteStartElement( "Login" );
			writer.WriteString( Login );
			writer.WriteEndElement();

			writer.WriteStartElement( "Password" );
			writer.WriteString( Password );
			writer.WriteEndElement();

			writer.WriteStartElement( "State" );
			switch( state )
			{
				case Status.NotRegister:
					writer.WriteString( "NotRegister" );
					break;
				case Status.Registred:
					writer.WriteString( "Registred" );
					break;
				case Status.RegistredWithPin:
					writer.WriteString( "RegistredWithPin" );
					break;
				case Status.WaitInputPassword:
					writer.WriteString( "WaitInputPassword" );
					break;
				case Status.WaitPasswordSMS:
					writer.WriteString( "WaitPasswordSMS" );
					break;
			}
			writer.WriteEndElement();

			writer.WriteStartElement( TAG_CONFIGURATION_ID );
			writer.WriteString( configId.ToString() );
			writer.WriteEndElement();

			Config.WriteXml( writer );
			writer.WriteEndElement();
		}

		public virtual string StoreFileName
		{
			get
			{
				return Global.AppSettingsPath + @"\User.xml";
			}
		}

		public bool Crypted
		{
			get
			{
				return true;
			}
		}
		#endregion // IXmlStorable members

		#region IProtocol members

		/// <summary>
		/// Appends only the part specific to reqType after the header. GetBalance names the default
		/// sender's service id, Register sends the escaped login as the phone extra, and Enter adds
		/// new-password only during ChangePINOnServer. Every request ends with &lt;/request&gt;.
		/// </summary>
		public StringBuilder CreateRequest()
		{

			StringBuilder request = HTTPConnection.GetProtocolHeader( this, (int) reqType );

			switch( reqType )
			{
				case RequestType.GetBalance:
					request.Append( "<from>" );
					request.Append( "<service-id>" );
					request.Append( Global.Providers.DefaultSender.id.ToString() );
					request.Append( "</service-id>" );
					request.Append( "</from>" );
					break;
				case RequestType.Register:
					request.Append("<extra name=\"phone\">" + EscapeXml( this.Login ) + "</extra>");
					break;
				case RequestType.Enter:
					if (newPassword != null)
						request.Append("<extra name=\"new-password\">" + EscapeXml(newPassword) + "</extra>");
					break;
			}
			request.Append( "</request>" );
			
			return request;
		}

		private static string EscapeXml( string text )
		{
			if( text == null ) return "";
			return text.Replace( "&", "&amp;" ).Replace( "<", "&lt;" ).Replace( ">", "&gt;" ).Replace( "\"", "&quot;" ).Replace( "'", "&apos;" );
		}


		
		/// <summary>
		/// Only Enter carries data read here. When providers are loaded, the rest of the response
		/// is parsed by Global.Favorites as a GetFavorites reply, which also switches that list's
		/// reqType.
		/// </summary>
		public void  ReadResponse(XmlReader reader)
		{
			switch( reqType )
			{
				case RequestType.Enter:
					if(Global.Providers.Count!= 0)
					{
						Global.Favorites.ReqType =  FavoriteList.RequestType.GetFavorites;
						Global.Favorites.ReadResponse(reader);
					}
					break;
				case RequestType.GetBalance:
					break;
				case RequestType.Register:
					break;
			}
		}

		/// <summary>
		/// Unlike FavoriteList, this parses on any OK protocol state without checking ResultCode,
		/// and it always invokes the caller's handler afterwards.
		/// </summary>
		public void HandleResult(ProtocolResultEventArgs args)
		{
			if(args.ProtocolState == ProtocolState.OK)
			{
				ReadResponse(args.Response);
			}	
			if(proto != null) proto(this, args);
		}

		public string ActionTextHeader
		{
			get
			{
				switch( this.reqType )
				{
					case User.RequestType.Enter:
						return "Вход в Личный кабинет";
					case User.RequestType.GetBalance:
						return "Обновление баланса";
					case User.RequestType.Register:
						return "Проверка регистрации";
				}
				return null;
			}
		}



		#endregion // IProtocol members

		#region Retrieves


		/// <summary>
		/// Sends the PIN in a text message to a fixed number; any exception during creation or
		/// sending yields false.
		/// </summary>
		public bool RetrievePin( string retrNewPin )
		{
			try
			{
				OpenNETCF.Phone.Sms.Sms sms = new OpenNETCF.Phone.Sms.Sms( OpenNETCF.Phone.Sms.SmsMode.Send );
				sms.SendMessage( new OpenNETCF.Phone.Sms.SmsAddress( "4443" ), "LK " + retrNewPin );
			}
			catch
			{
				return false;
			}
			return true;
		}

		private const string TAG_NEED_CHECK_EXIST = "NeedCheckExist";

		private const string TAG_CONFIGURATION_ID = "ConfigurationId";
		
		/// <summary>
		/// configIdChanged becomes true only when a nonzero id is replaced by a different value.
		/// The user is saved whenever the id changed or the new id is nonzero: 0→5 saves with the
		/// flag false, 5→5 saves with it false, 5→0 saves with it true, and 0→0 does not save.
		/// </summary>
		public long ConfigId
		{
			set
			{
				if(configId !=0 && configId != value) 	configIdChanged =true;
				else configIdChanged = false;
				configId = value;
				if(configIdChanged || configId != 0)
					Storage.Save(this);
			}

		}
		private long configId  = 0;
		public bool configIdChanged;
		
		/// <summary>
		/// Unlike RetrievePin, the Sms object is constructed outside the try, so a failure there
		/// propagates instead of returning false.
		/// </summary>
		public bool RetrievePassword()
		{
			
			OpenNETCF.Phone.Sms.Sms sms = new OpenNETCF.Phone.Sms.Sms( OpenNETCF.Phone.Sms.SmsMode.Send );
			try
			{
				sms.SendMessage( new OpenNETCF.Phone.Sms.SmsAddress( "4443" ), "mp" );
			}
			catch
			{
				return false;
			}
			return true;
		}

		#endregion

		#region Security

		/// <summary>
		/// Ключ для шифрования и расшифрования XMLфайлов - сконструирован по хитрому алгоритму.
		/// </summary>
		public byte[] EncryptionKey
		{
			// Builds 24 bytes. data1 is MD5 of the password, and data2 is MD5 of the login
			// followed by data1 in lowercase hex. Bytes 0–15 are data1, with bytes 8–15 XORed with
			// data2[0..7], and bytes 16–23 are data2[8..15]. Any change to the login or password
			// changes the key.
			get
			{
				string lgn = login;
				string pwd = password;

				
				byte[] data1 = CalculateMD5( pwd );

				string catStr =  lgn + ToHex( data1 );
				
				byte[] data2 = CalculateMD5( catStr );

				byte[] key1 = new byte[ 24 ];
				Array.Copy( data1, 0, key1, 0,  16);
				Array.Copy( data2, 8, key1, 16, 8);

				for( int i=8; i<16; i++)
					key1[i] ^= data2[i-8];								
				return key1;
			}

		}

		private byte[] CalculateMD5( string source )
		{
			MD5 md5 = MD5.Create();
			byte[] mdByte = md5.ComputeHash(Encoding.UTF8.GetBytes(source));
			md5.Clear();
			return mdByte;
		}

		/// <summary>
		/// Two lowercase hex digits per byte, so a 16-byte hash becomes 32 characters.
		/// </summary>
		private string ToHex( byte[] source )
		{
			StringBuilder strB = new StringBuilder();

			int size = source.Length;        
			for( int i=0; i<size; i++ )
				strB.Append( source[i].ToString( "x2" ) );			
			
			
			return strB.ToString();
		}
		#endregion // Security

	}

}
