/*
 * Holds a list of UserMessage objects and exchanges messages with the server: sending, fetching
 * and deleting. Send and delete requests work on a separate UserMessages passed in by the caller,
 * whose entries get their statuses from the reply, while a fetch appends the received messages to
 * this object's own list. Each request method stores the request kind and the callback, and
 * CreateRequest, ReadResponse, HandleResult and ActionTextHeader branch on that kind. A static
 * flag with an event announces new messages, and the ICollection members forward to the inner
 * ArrayList.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;
using System.Security;

using IXTADOR.Core;
using IXTADOR.Net;

namespace IXTADOR.Basics {
	public class UserMessages: IProtocol, ICollection {

		#region Static

		private static EventHandler newMessageHandler;
		public static event EventHandler NewMessage {
			add { newMessageHandler += value; } remove { newMessageHandler -= value; }
		}

		private static bool newMessageExist = false;

		/// <summary>
		/// NewMessage is raised, with a null sender, only when the flag changes from false to true.
		/// </summary>
		public static bool NewMessageExist {
			get { return UserMessages.newMessageExist; }
			set { 
				if(UserMessages.newMessageExist != value) {
					UserMessages.newMessageExist = value;
					if(UserMessages.newMessageExist == true && newMessageHandler != null) {
						newMessageHandler(null, EventArgs.Empty);
					}
				}
			}
		}

		#endregion
		protected ArrayList elems;

		public UserMessages() { elems = new ArrayList(); }

		public int Add(UserMessage msg) { return this.elems.Add(msg); }
		public void Remove(UserMessage msg) { this.elems.Remove(msg); }

		public IList List { get { return this.elems; } }

		/// <summary>
		/// Linear search that returns the first message with this addressee, or UserMessage.Null
		/// when none matches, so callers compare against that sentinel rather than null.
		/// </summary>
		public UserMessage this[string addressee] {
			get {
				foreach(UserMessage msg in this) {
					if(msg.addressee == addressee)
						return msg;
				}
				return UserMessage.Null;
			}
		}

		/// <summary>
		/// Same search, by id; when several messages share an id, the first is returned.
		/// </summary>
		public UserMessage this[int id] {
			get {
				foreach(UserMessage msg in this) {
					if(msg.id == id)
						return msg;
				}
				return UserMessage.Null;
			}
		}


		/// <summary>
		/// Collection sent by Add and Remove requests; Get does not use it and fills this object
		/// itself.
		/// </summary>
		UserMessages messages;

		ProtocolHandler proto;

		RequestType reqType;

		//отправка UserMessages на сервер
		public void AddMessageToServer(ProgressDelegate handler, ProtocolHandler proto, UserMessages messages) {
			this.messages = messages;

			this.proto = proto;

			this.reqType = RequestType.Add;


			HTTPConnection http = new HTTPConnection();
			if(handler != null) handler(http);
			http.Send(this);
		}
		//получение UserMessages от сервера
		public void GetMessagesFromServer(ProgressDelegate handler, ProtocolHandler proto) {
			
			// Fetched messages are appended to the entries already held; this method clears
			// nothing first.
			this.reqType = RequestType.Get;
			this.proto = proto;

			HTTPConnection http = new HTTPConnection();
			if(handler != null) handler(http);
			http.Send(this);
		}
		//удаление UserMessages на сервере
		public void RemoveMessagesFromServer(ProgressDelegate handler, ProtocolHandler proto, UserMessages messages) {
			
			this.messages = messages;

			this.proto = proto;

			this.reqType = RequestType.Remove;


			HTTPConnection http = new HTTPConnection();
			if(handler != null) handler(http);
			http.Send(this);
		}

		#region IProtocol Members

		/** Функция возвращает запрос для получения/отправки/удаления пользовательских сообщений */
		public StringBuilder CreateRequest() {
			
			StringBuilder sb = HTTPConnection.GetProtocolHeader(Global.User, (int)reqType);

			// Get has no case here, so its request is only the header and the closing tag.
			switch(reqType) {
				case RequestType.Add:
					#region
					sb.Append("<msg-list>");
					// Addressee and text are escaped so that markup characters become entities
					// inside the XML body.
					foreach(UserMessage msg in this.messages) {
						sb.Append("<msg>");
						sb.Append("<to>");
						sb.Append(SecurityElement.Escape(msg.addressee));
						sb.Append("</to>");
						sb.Append("<text>");
						sb.Append(SecurityElement.Escape(msg.text));
						sb.Append("</text>");
						sb.Append("</msg>");
					}
					sb.Append("</msg-list>");
					#endregion
					break;
				case RequestType.Remove:
					#region
					sb.Append("<id-list>");
					foreach(UserMessage msg in this.messages) {
						// Entries equal to UserMessage.Null are skipped and produce no id element.
						if(msg != UserMessage.Null) {
							sb.Append("<id>");
							sb.Append(msg.id.ToString());
							sb.Append("</id>");
						}
					}
					sb.Append("</id-list>");
					#endregion
					break;
			}

			sb.Append("</request>");			

			return sb;
		}

		/** Метод для разбора ответов сервера на запросы по пользовательским сообщениям */
		public void ReadResponse(XmlReader reader) {
			switch(this.reqType) {
				case RequestType.Add:
					#region
					while(reader.Read()) {
						if(reader.Name == "msg-list" && reader.NodeType == XmlNodeType.EndElement)
							break;

						if(reader.Name == "msg" && reader.NodeType == XmlNodeType.Element) {

							string to = reader.GetAttribute("to");

							if(to != null) {

								// Replies are matched by addressee through the string indexer, so
								// when two sent messages share an addressee, each reply updates
								// the first of them. A reply with no to attribute, or with no
								// match, is ignored.
								UserMessage msg = this.messages[to];

								if(msg != UserMessage.Null) {
									msg.statusId = int.Parse(reader.GetAttribute("status"));
								}
							}
						}	
					}
					#endregion
					break;
				case RequestType.Get:
					#region
					while(reader.Read()) {
						if(reader.Name == "msg-list" && reader.NodeType == XmlNodeType.EndElement)
							break;
						
						if(reader.Name == "msg" && reader.NodeType == XmlNodeType.Element) {
							// Any failure while reading one message, such as a missing or
							// malformed date or id, drops that message silently, and parsing goes
							// on with the next.
							try {
								
								string from = reader.GetAttribute("from");
						
								// Only the value 1 marks a message as new; a missing attribute or
								// any other value gives false.
								bool isNew = reader.GetAttribute("new") == "1" ? true : false;
						
								// The date has to match the g pattern (short date plus short time)
								// of Global.DateTimeFormat.
								DateTime date = DateTime.ParseExact(reader.GetAttribute("date"), "g", Global.DateTimeFormat);
								int id = int.Parse(reader.GetAttribute("id"));
								string msg = reader.ReadString();
								
								UserMessage um = new UserMessage(id);
								um.sender = from;
								um.IsNew = isNew;
								um.date = date;
								um.text = msg;
		
								this.Add(um);
							} catch {}
						}	
					}

					#endregion
					break;
				// The delete reply is not read.
				case RequestType.Remove:
					break;
			}
		}


		public void HandleResult(ProtocolResultEventArgs args) {

			if(args.ProtocolState == ProtocolState.OK && args.ResultCode == 0) {
				this.ReadResponse(args.Response);

				// For Add the dialog appears if any message was sent; the status shown is that of
				// the first message sent.
				if(this.reqType == RequestType.Add && this.messages.Count > 0) {
					UserMessage msg = (UserMessage)this.messages.List[0];
					
					// Status 0 means the message was sent; any other status shows its StatusValue
					// as a warning.
					if(msg.statusId == 0)
						args.Message = new DialogMessage("Пиcьмо отправлено!", "", DialogMessage.IconType.Asterisk);
					else
						args.Message = new DialogMessage(msg.StatusValue, "Внимание", DialogMessage.IconType.Exclamation);
				}
			}
			
			// The callback runs after every exchange, including failed ones.
			if(this.proto != null)
				this.proto(this, args);
		}



		public string ActionTextHeader {
			get {
				switch(this.reqType) {
					case RequestType.Add:
						return "Отправляем сообщение";
					case RequestType.Get:
						return "Загружаем сообщения";
					case RequestType.Remove:
						return "Удаляем сообщение";
					default:
						return null;
				}
			}
		}

		#endregion

		/// <summary>
		/// Numeric request codes passed to GetProtocolHeader.
		/// </summary>
		enum RequestType: int { Add = 49, Get = 50, Remove = 51 }


		#region ICollection Members

		/// <summary>
		/// These members forward to elems, so enumeration and Count cover only messages added to
		/// this object.
		/// </summary>
		public void CopyTo(Array array, int index) { this.elems.CopyTo(array, index); }
		public int Count { get { return this.elems.Count; } }
		public bool IsSynchronized { get { return this.elems.IsSynchronized; } }
		public object SyncRoot { get { return this.elems.SyncRoot; } }
		public IEnumerator GetEnumerator() { return this.elems.GetEnumerator(); }
		#endregion
	}
}
