/*
 * Asks the server to set up a phone call to a given number and stores the reply's transaction id,
 * sum, status and error code on this payment object. CreateCall records the number and the
 * callback, then sends this object through a new HTTPConnection. CreateRequest builds the body,
 * and HandleResult parses the call element and then runs the callback.
 */
using System;
using System.Text;
using System.Security;

using IXTADOR.Core;
using IXTADOR.Net;
using System.Xml;

namespace IXTADOR.Basics.Talk {
	/**  Класс сервиса создания телефонного соединения */
	public class ComutatorService : PaymentBase, IProtocol  {

		public void CreateCall(string callReceiver, ProgressDelegate handler, ProtocolHandler proto) {
			
			// A null or empty number returns at once: no request is sent and the callback is never
			// called.
			if ((callReceiver == null)||(callReceiver == String.Empty))
				return;

			this.curReqType = REQ_CREATE_CALL;

			this.callReceiver = callReceiver;

			this.proto = proto;

			HTTPConnection http = new HTTPConnection();
			if(handler != null) handler(http);
			http.Send(this);
		}

		/** Функция возвращает запрос на создание соединения */
		public StringBuilder CreateRequest() {

			// The header always uses code 61; curReqType only decides whether the phone element is
			// added, and CreateCall is what sets it.
			StringBuilder sb = HTTPConnection.GetProtocolHeader(Global.User, REQ_CREATE_CALL);

			if(this.curReqType == REQ_CREATE_CALL) { //если формируем заявку на создание соединения
				sb.Append("<phone>");
				sb.Append(SecurityElement.Escape(callReceiver));
				sb.Append("</phone>");
			}		

			sb.Append("</request>");			
			
			return sb;
		}

		/** Режим запроса, который задаётся перед запросом к серверу методом CreateCall() */
		private int curReqType = 0;
		private const int REQ_CREATE_CALL = 61;

		string callReceiver = String.Empty;

		ProtocolHandler proto;
		
		#region IProtocol Members

		public void HandleResult(ProtocolResultEventArgs args) {
			if (args.ResultCode == 0 && args.ProtocolState == ProtocolState.OK) {
				#region Анализируем ответ сервера
				XmlReader reader = args.Response;
				while(reader.Read()) {
					if(reader.Name == "call" && reader.NodeType == XmlNodeType.EndElement) {
						break;
					}
					if(reader.Name == "call" && reader.NodeType == XmlNodeType.Element) {
						
						// Attributes are parsed without checks, so a missing or non-numeric one
						// throws.
						this.TransactionId = long.Parse(reader.GetAttribute("txn-id"));
						
						this.FromAmount = Money.Parse(reader.GetAttribute("sum"));						
						
						this.StatusId = int.Parse(reader.GetAttribute("status"));						
						
						this.ResultCode = int.Parse(reader.GetAttribute("error"));
					}
				}
				#endregion				
			}
			// The callback runs whether or not the reply was parsed.
			if(this.proto != null)
				this.proto(this, args);
		}
		
		/** Заголовок для ProgressForm */
		public string ActionTextHeader { get { return String.Empty; } }
		
		#endregion
	}
}
