using System;

using IXTADOR.Net;

namespace IXTADOR.Basics
{
	/// <summary>
	/// A message of the personal account, sent to or received from another user
	/// </summary>
	public class UserMessage
	{
		/// <summary>
		/// The empty message that the lookups of UserMessages return when nothing matches
		/// </summary>
		public static readonly UserMessage Null = new UserMessage(-1);

		public int id;
		public string addressee = "";
		public string sender = "";
		public string text = "";
		public DateTime date = DateTime.Now;
		public int statusId = -1;
		private bool isNew;

		public UserMessage()
		{
		}

		public UserMessage(int id)
		{
			this.id = id;
		}

		public bool IsNew
		{
			get {return isNew;}
			set {isNew = value;}
		}

		/// <summary>
		/// Text of the sending status that the server returned
		/// </summary>
		public string StatusValue
		{
			get {return HTTPConnection.GetResultValue(statusId);}
		}
	}
}
