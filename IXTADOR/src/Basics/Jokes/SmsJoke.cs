/*
 * Defines an SMS joke whose sender kind, chosen through Person, also sets its Recipient from the
 * shared Jokes tree. For the Person kind, DoJoke stores LocalId in a "type" field. It then submits
 * the joke alone in a PaymentList and pays it with the given progress and protocol handlers.
 * ReadXml loads LocalId from the id attribute and the description from the element text.
 */
using IXTADOR.Core;
using IXTADOR.Net;
using IXTADOR.Basics.Jokes;
using System.Xml;

namespace IXTADOR.Basics.Jokes
{
    public class SmsJoke : Joke
    {
        private JokePerson person;

        public JokePerson Person
        {
            get { return person; }
            set
            {
                person = value;
                // Enum values outside these three cases leave Recipient as it was.
                switch (person)
                {
                    case JokePerson.Anonimous:
                        Recipient = Jokes.Instance.JokesTree[Jokes.PRV_ID_ANONYMOUS];
                        break;
                    case JokePerson.Myself:
                        Recipient = Jokes.Instance.JokesTree[Jokes.PRV_ID_MYSELF];
                        break;
                    case JokePerson.Person:
                        Recipient = Jokes.Instance.JokesTree[Jokes.PRV_ID_PERSON];
                        break;
                }
            }
        }

        public override void DoJoke(ProgressDelegate progressHandler, ProtocolHandler protoHandler)
        {
            switch (Person)
            {
                case JokePerson.Person:
                    // Reuses the "type" field when Fields returns one and adds it otherwise, so
                    // repeated calls update one field instead of adding more.
                    FieldItem fieldItem = Fields["type"];
                    if (fieldItem == null)
                    {
                        fieldItem = new FieldItem();
                        fieldItem.name = "type";
                        Fields.Add(fieldItem);
                    }
                    fieldItem.value = this.LocalId.ToString();
                    break;
                case JokePerson.Myself:
                    break;
                case JokePerson.Anonimous:
                    break;
            }
            
            PaymentList list = new PaymentList();
            list.Add(this);
            list.SuccessMessage = "Сообщение отправлено!";
            list.Pay(progressHandler, protoHandler);
        }
        public void ReadXml(XmlReader reader)
        {
            // The attribute must be read before ReadString, which moves the reader past the
            // element's start tag; a missing or non-numeric id makes int.Parse throw.
            LocalId = int.Parse(reader.GetAttribute("id"));
            this.description = reader.ReadString();
        }
    }
}
