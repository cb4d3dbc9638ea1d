/*
 * Payments are saved to and loaded from XML and copied with Clone. WriteXml wraps the base class
 * output in a Payment element, and FavoritePayment wraps that again in a Favorite element with id
 * and title first. ReadXml takes one node at a time: each override handles the nodes it
 * recognises, then passes the node to its base.
 */
using System;
using System.Xml;
using IXTADOR.Core;
using System.Windows.Forms;

namespace IXTADOR.Basics
{
	public class Payment: PaymentBase, ICloneable
	{		
		public  Int32   contactCode = 0;
		
		public bool finalStatus = false;
		
		public bool fatalError = false;
		
		public Payment(): base()
		{
		}
		
		public Payment(Provider sender, Provider recipient): base(sender, recipient)
		{
		}

		override public void ReadXml(XmlReader reader)
		{
		    // On a Payment start element every node up to the matching end element goes to the
		    // base reader; any other node is one of them, handed over by a caller that reads the
		    // Payment element itself.
		    if (reader.Name == "Payment" && reader.NodeType == XmlNodeType.Element)
		        while (reader.Read())
					if (reader.Name == "Payment" && reader.NodeType == XmlNodeType.EndElement)
						break;
					else
						base.ReadXml(reader);
		    else
		        base.ReadXml(reader);
		}
		
		override public void WriteXml(XmlWriter writer)
		{
			// The matching Payment end element is where ReadXml's loop stops reading.
			writer.WriteStartElement("Payment");
			base.WriteXml(writer);
			writer.WriteEndElement();
		}
	
		public Object Clone()
		{
			Payment payment = new Payment(Sender, Recipient);
			payment.TransactionId = TransactionId;
			payment.Fields = (FieldGroup)Fields.Clone();
			payment.FromAmount = FromAmount;
			payment.ToAmount = (Money)ToAmount.Clone();
			payment.Comment = Comment;
			payment.payDate = payDate;

			payment.ResultCode = ResultCode;
			payment.StatusId = StatusId;

			// The constructor was given the original providers; these lines replace them with
			// copies, so the clone shares no Provider with the source.
			payment.Sender = (Provider)Sender.Clone();
			payment.Recipient = (Provider)Recipient.Clone();
			
			return payment;
		}
	}
	
	public class FavoritePayment: Payment
	{

		public FavoritePayment(): base()
		{
		}
		
		public FavoritePayment(Provider sender, Provider recipient): base(sender, recipient)
		{
		}
	
		override public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Favorite");
			
			writer.WriteStartElement("id");
			// Read back at the ReadXml below with Int32.Parse, so the text here must stay a plain
			// integer.
			writer.WriteString(LocalId.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("title");
			writer.WriteString(Title);
			writer.WriteEndElement();
			
			base.WriteXml(writer);

			writer.WriteEndElement();
		}

		override public void ReadXml(XmlReader reader)
		{
			if (reader.Name == "id" && reader.NodeType == XmlNodeType.Element)
			{
				// Int32.Parse throws if the id text is not an integer.
				LocalId = Int32.Parse(reader.ReadString());
			}

			if (reader.Name == "title" && reader.NodeType == XmlNodeType.Element)
			{
				Title = reader.ReadString();
			}

			base.ReadXml(reader);
		}
	}
}
