/*
 * Keeps a list of bills and runs four server exchanges on it: issuing a bill, fetching unpaid
 * bills, paying bills and rejecting bills. Each public request method stores the request kind and
 * the caller's callback in instance fields, builds an HTTPConnection, shows it to the optional
 * progress delegate, and passes this object to Send. CreateRequest, ReadResponse, HandleResult and
 * ActionTextHeader all branch on that stored kind, so it has to stay unchanged until the exchange
 * finishes. A static flag with an event announces that new unpaid bills exist.
 */
using System;

using IXTADOR.Core;
using IXTADOR.Net;
using System.Xml;
using System.Text;
using System.Security;

namespace IXTADOR.Basics {
	/** Коллекция платёжных операций */
	public class BillList: PaymentBaseList, IProtocol {
		
		public void Add(Bill bill) { base.Add(bill); }
		public void Remove(Bill bill) { base.Remove(bill); }
		
		#region Создание счёта
		
		/// <summary>
		/// Kind of the exchange in progress. It starts as zero, which matches no member, so before
		/// any request ActionTextHeader returns null and CreateRequest writes only the header and
		/// the closing tag.
		/// </summary>
		RequestType reqType;

		/// <summary>
		/// Callback set by the last request method; HandleResult calls it after every exchange,
		/// whether or not the exchange succeeded.
		/// </summary>
		ProtocolHandler proto;
		
		/// <summary>
		/// Sends a request with no body; the account elements in the reply are parsed into new Bill
		/// objects and appended to this list.
		/// </summary>
		public void GetUnpayedBillsFromServer(ProgressDelegate handler, ProtocolHandler proto) {
			
			this.reqType = RequestType.GetUnpayedBills;
			
			this.proto = proto;

			// The progress delegate receives the connection before Send is called; a null delegate
			// is skipped.
			HTTPConnection http = new HTTPConnection();
			if(handler != null) handler(http);
			http.Send(this);
		} //	Запрос на получение списка несовершённых платежей

		//Оплата платежа
		public void PayBillsToServer(ProgressDelegate handler, ProtocolHandler proto) {
			
			// Sends the LocalId of every bill in the list; the reply sets each bill's StatusId.
			this.proto = proto;
			this.reqType = RequestType.PayBills;

			HTTPConnection http = new HTTPConnection();
			if(handler != null) handler(http);
			http.Send(this);
		} 
		

		/// <summary>
		/// Only the first bill in the list is sent; with an empty list the request carries no bill
		/// fields.
		/// </summary>
		public void CreateBill(ProgressDelegate handler, ProtocolHandler proto) {
			this.reqType = RequestType.CreateBill;
			
			this.proto = proto;
			
			HTTPConnection http = new HTTPConnection();
			if(handler != null) handler(http);
			http.Send(this);
		} //	Запрос на выставление счёта

		//Отклонение счетов на сервере
		public void RejectBills(ProgressDelegate progress, ProtocolHandler proto) {
			
			// Works like PayBillsToServer, but with request code 53 and a b-list element in place
			// of bill-list.
			this.reqType = RequestType.RejectBill;
			this.proto = proto;

			HTTPConnection http = new HTTPConnection();
			if(progress != null) progress(http);
			http.Send(this);
		}

		#endregion
		
		#region IProtocol
		
		#region Constants------------------------
		/// <summary>
		/// The values are the numeric request codes passed to GetProtocolHeader.
		/// </summary>
		enum RequestType: int { CreateBill = 30, GetUnpayedBills = 47, PayBills = 48, RejectBill = 53 }
		#endregion

		public StringBuilder CreateRequest() {
						
			StringBuilder sb = HTTPConnection.GetProtocolHeader(Global.User, (int)this.reqType);
						
			Bill b;
			
			switch (this.reqType) {
				
				case RequestType.CreateBill:
					#region Создаём счёт-->
					
					if(this.List.Count > 0) {

						b = (this.List[0] as Bill);

						// Called before TransactionId is read for the trm-id element below.
						b.GenerateTxn();
					
						// Account and comment are free text, so SecurityElement.Escape turns
						// characters such as < and & into entities; amount, flags and transaction
						// id are written unescaped.
						sb.Append("<extra name=\"to-account\">" + SecurityElement.Escape(b.Fields.Account.value) + "</extra>");

						sb.Append("<extra name=\"amount\">" + b.ToAmount.ToString() + "</extra>");

						// Booleans become 1 or 0: with AlarmSMS true and AcceptCall false, the two
						// elements carry 1 and 0.
						sb.Append("<extra name=\"ALARM_SMS\">" + (b.AlarmSMS ? "1" : "0") + "</extra>");

						sb.Append("<extra name=\"ACCEPT_CALL\">" + (b.AcceptCall ? "1" : "0") + "</extra>");

						sb.Append("<extra name=\"trm-id\">" + b.TransactionId + "</extra>");

						sb.Append("<extra name=\"comment\">" + SecurityElement.Escape(b.Comment) + "</extra>");
					}
					
					#endregion
					break;
				case RequestType.PayBills:
					#region Список платежей, кот создали <--
					
					sb.Append("<bill-list>");
					
					// Each bill adds one id element holding its LocalId; an empty list gives an
					// empty bill-list.
					foreach(PaymentBase bill in this) {
						sb.Append("<id>");
						sb.Append(bill.LocalId);
						sb.Append("</id>");
					}
					
					sb.Append("</bill-list>");
					
					#endregion
					break;
					
				case RequestType.RejectBill:
				#region список оплат на расторжение-->
				
					sb.Append("<b-list>");
					
					foreach(PaymentBase bill in this) {
						sb.Append("<id>");
						sb.Append(bill.LocalId);
						sb.Append("</id>");
					}
					
					sb.Append("</b-list>");

				#endregion
					break;
					
				// No body: this request is only the header and the closing tag.
				case RequestType.GetUnpayedBills:
					break;
				
				default: break;
			}
			
			// The closing tag is appended in every case, including request kinds with no body.
			sb.Append("</request>");

			return sb;
		}

		/// <summary>
		/// Parses the reply for the stored request kind; CreateBill replies are not read here.
		/// </summary>
		public void ReadResponse(XmlReader reader) {
			
			switch(this.reqType) {
				case RequestType.GetUnpayedBills:
					#region Получение непроведённых-->
					
					// The outer loop stops at the end of account-list. Each account element starts
					// a fresh Bill, which the inner loop fills until the matching end tag and then
					// adds to this list.
					while(reader.Read()) {
						
						if(reader.Name == "account-list" && reader.NodeType == XmlNodeType.EndElement)
							break;

						if(reader.Name == "account" && reader.NodeType == XmlNodeType.Element) {
							Bill bill = new Bill();

							while(reader.Read()) {

								// Numeric fields use int.Parse and long.Parse, so a non-numeric
								// value throws out of this method; nothing in it catches the
								// exception.
								if(reader.Name == "id" && reader.NodeType == XmlNodeType.Element)
									bill.LocalId = int.Parse(reader.ReadString());
									
								if(reader.Name == "term-ransaction" && reader.NodeType == XmlNodeType.Element)
									bill.TransactionId = long.Parse(reader.ReadString());

								// The from and to elements each get their own loop that ends at
								// their end tag, so the prv and trm-id children of one are not
								// mistaken for those of the other.
								if(reader.Name == "from" && reader.NodeType == XmlNodeType.Element) {
									while (reader.Read()) {
										if(reader.Name == "from" && reader.NodeType == XmlNodeType.EndElement) 
											break;

										if(reader.Name == "prv" && reader.NodeType == XmlNodeType.Element) {
											int providerId = int.Parse(reader.ReadString());
											// The sender is looked up in Global.Providers by id,
											// whereas the recipient below comes from
											// Provider.GetInvisibleProvider.
											bill.Sender = Global.Providers[providerId];
										}

										if(reader.Name == "trm-id" && reader.NodeType == XmlNodeType.Element) {

											bill.FromAccount = FieldItem.DefaultAccount;
											bill.FromAccount.value = reader.ReadString();
										}
									}
								}
								
								if(reader.Name == "to" && reader.NodeType == XmlNodeType.Element) {
									while (reader.Read()) {
										if(reader.Name == "to" && reader.NodeType == XmlNodeType.EndElement) 
											break;

										if(reader.Name == "prv" && reader.NodeType == XmlNodeType.Element) {
											int providerId = int.Parse(reader.ReadString());
											bill.Recipient = Provider.GetInvisibleProvider(providerId);
										}

										if(reader.Name == "trm-id" && reader.NodeType == XmlNodeType.Element) {
									
											// The account field is cloned from bill.Recipient, so
											// inside to this needs prv to come before trm-id; the
											// text value is then set on the clone.
											bill.ToAccount = bill.Recipient.Fields.Account.Clone() as FieldItem;
											bill.ToAccount.value = reader.ReadString();
										}
									}
								}

								if(reader.Name == "amount" && reader.NodeType == XmlNodeType.Element)
									bill.ToAmount = Money.Parse(reader.ReadString());
									
								if(reader.Name == "bill-date" && reader.NodeType == XmlNodeType.Element)
									bill.payDate = DateTime.ParseExact(reader.ReadString(), "g", Global.DateTimeFormatTimeStamp);

								if(reader.Name == "comment" && reader.NodeType == XmlNodeType.Element)
									bill.Comment = reader.ReadString();
							
								if(reader.Name == "status" && reader.NodeType == XmlNodeType.Element)
									bill.StatusId = int.Parse(reader.ReadString());

								if(reader.Name == "direct" && reader.NodeType == XmlNodeType.Element)
									bill.Direction = int.Parse(reader.ReadString());

							
								// Only the account end tag adds the bill; if the reader runs out
								// before it, the bill is not added.
								if(reader.Name == "account" && reader.NodeType == XmlNodeType.EndElement) {
									this.Add(bill);
									break;
								}								
							}	
						}		
					}//while
					#endregion
					break;

				case RequestType.PayBills:
					#region Описание результата совершения оплаты -->

					// Each bill element carries id and status attributes; the status is written to
					// the entry that this[billId] returns.
					while (reader.Read()) {
						if(reader.Name == "bill-list" && reader.NodeType == XmlNodeType.EndElement)
							break;
						
						if (reader.Name == "bill" && reader.NodeType == XmlNodeType.Element) {
							int billId = int.Parse(reader.GetAttribute("id"));
							int stateId = int.Parse(reader.GetAttribute("status"));
							this[billId].StatusId = stateId;
						}
					}
					
				#endregion
					break;
				
				case RequestType.RejectBill:
				#region Описание результата расторжения-->
					
					// Same parsing as the payment reply, but it ends at b-list instead of
					// bill-list.
					while(reader.Read()) {
						if(reader.Name == "b-list" && reader.NodeType == XmlNodeType.EndElement)
							break;
						if(reader.Name == "bill" && reader.NodeType == XmlNodeType.Element) {
						
							int billId = int.Parse(reader.GetAttribute("id"));
							int stateId = int.Parse(reader.GetAttribute("status"));
						
							this[billId].StatusId = stateId;
						}
					}
					
				#endregion
					break;
				
				default: break;
			} //switch
		} //ReadResponse
		
		public void HandleResult(ProtocolResultEventArgs args) {

			// The reply is parsed only when the protocol state is OK and ResultCode is 0. A dialog
			// message is then set for every kind except GetUnpayedBills.
			if(args.ProtocolState == ProtocolState.OK && args.ResultCode == 0) {
				this.ReadResponse(args.Response);
				if(this.reqType != RequestType.GetUnpayedBills) {
					switch(this.reqType) {
						case RequestType.CreateBill:
							args.Message = new DialogMessage("Счёт успешно выставлен", "", DialogMessage.IconType.Asterisk);
							break;
						case RequestType.PayBills:
							// The dialog shows the status text of the first bill only, even when
							// several bills were paid.
							Bill bill = (Bill)List[0];
							args.Message = new DialogMessage(bill.StatusValue, "", DialogMessage.IconType.Asterisk);
							break;
						case RequestType.RejectBill:
							args.Message = new DialogMessage("Счёт отменён.", "", DialogMessage.IconType.Asterisk);
							break;
					}
				}
			}
				
			// The callback runs in every case, including failures, and receives the same args.
			if(this.proto != null)
				this.proto(this, args);
			
		}

		/// <summary>
		/// Text for the exchange in progress, or null when no known request kind has been set.
		/// </summary>
		public string ActionTextHeader {
			get {
				switch(this.reqType) {
					case RequestType.CreateBill:
						return "Выставляется счёт";
					case RequestType.GetUnpayedBills:
						return "Получаем список счетов";
					case RequestType.PayBills:
						return "Оплачиваем счёт";
					case RequestType.RejectBill:
						return "Отклоняем счет";
					
					default:
						return null;
				}
			}
		}

		#endregion
		
		#region static
		private static EventHandler newUnpayedBillsHandler;
		
		private static bool newUnpayedBillsExist = false;

		public static event EventHandler NewUnpayedBills {
			add { newUnpayedBillsHandler += value; } remove { newUnpayedBillsHandler -= value; }
		}

		/// <summary>
		/// Setting the flag raises NewUnpayedBills, with a null sender, only on a change from false
		/// to true; setting true again or setting false raises nothing.
		/// </summary>
		public static bool NewUnpayedBillsExist {
			get { return BillList.newUnpayedBillsExist; }
			set { if (BillList.newUnpayedBillsExist != value) {
					BillList.newUnpayedBillsExist = value;
					if (BillList.newUnpayedBillsExist == true && newUnpayedBillsHandler != null)
						newUnpayedBillsHandler(null, EventArgs.Empty);
				}
			}
		}
		#endregion
	}
}
