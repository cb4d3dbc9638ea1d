using System;
using System.Windows.Forms;
using System.Xml;
using IXTADOR.Basics;

namespace IXTADOR.Net
{
	public class ProtocolResultEventArgs: NetworkResultEventArgs
	{
		private ProtocolState 		protocolState;
		private XmlReader	 		response;
		private int					resultCode;
		private DialogMessage	message;
		private bool				handled = false;


		public ProtocolResultEventArgs(ProtocolState protocolState, Exception exception, XmlReader response, 
			int resultCode) : base(protocolState == ProtocolState.Cancel, exception)
		{
			this.protocolState = protocolState;
			this.response = response;
			this.resultCode = resultCode;
		}

		/// <summary>
		/// состояние протокола 
		/// </summary>
		public ProtocolState ProtocolState
		{get{return protocolState;}}

		/// <summary>
		/// ответ сервера если ProtocolState.OK, иначе null
		/// </summary>
		public XmlReader Response
		{get{return response;}}

		/// <summary>
		/// код результата обработки ответа
		/// </summary>
		public int ResultCode
		{
			get{return resultCode;} 
			set{resultCode = value;}
		}

		/// <summary>
		/// код результата обработки ответа или пустая строка, если нет данных
		/// </summary>
		public string ResultValue
		{get{return HTTPConnection.GetResultValue(resultCode);}}

		public bool Handled
		{get{return handled;} set{handled = value;}}

		/// <summary>
		/// один из классов ошибок уровня протокола 
		/// </summary>
		public new DialogMessage Message
		{
			get
			{
				if (message == DialogMessage.Empty) return null;
				if (message != null) return message;

				message = HTTPConnection.GetReason(ProtocolState, Exception);
				if (message == null && resultCode != 0 && ProtocolState != ProtocolState.Cancel) 
					message = new DialogMessage(ResultValue, "Внимание", 
						DialogMessage.IconType.Exclamation);
				return message;
			}
			set {message = value;}
		}

	}
}
