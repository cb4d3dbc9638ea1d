using System;

using IXTADOR.Core;
using IXTADOR.Net;

namespace IXTADOR.Basics.Jokes
{
	/// <summary>
	/// A prank: a payment to one of the prank providers, described by its text
	/// </summary>
	public abstract class Joke : Payment
	{
		protected string description = "";

		public Joke()
		{
		}

		public string Description
		{
			get {return description;}
		}

		/// <summary>
		/// Jokes.cs sorts its lists by this: by description, not by the payment date
		/// </summary>
		public override int CompareTo(object obj)
		{
			return string.Compare(description, ((Joke)obj).description);
		}

		/// <summary>
		/// Sends the prank as a payment
		/// </summary>
		public abstract void DoJoke(ProgressDelegate progressHandler, ProtocolHandler protoHandler);
	}
}
