/*
 * Sends a joke as a one-item payment: DoJoke writes LocalId into the sms_text field and pays it
 * through a fresh PaymentList. ReadXml takes LocalId from the id attribute and the description
 * from the element text.
 */
using System;
using System.Xml;

using IXTADOR.Core;
using IXTADOR.Net;

namespace IXTADOR.Basics.Jokes
{
	public class PhoneJoke : Joke
	{
		public PhoneJoke()
		{
		}

		public override void DoJoke(ProgressDelegate progressHandler, ProtocolHandler protoHandler)
		{
			this.Fields["sms_text"].value = LocalId.ToString();
			PaymentList pl = new PaymentList();
			pl.Add( this );
			pl.SuccessMessage = "Розыгрыш отправлен!";
			pl.Pay( progressHandler, protoHandler );
		}

		public void ReadXml(XmlReader reader)
		{
			LocalId	=	Int32.Parse( reader.GetAttribute( "id") );
			description = reader.ReadString();
		}

	}
}
