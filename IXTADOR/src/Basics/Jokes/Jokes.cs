/*
 * Loads the joke data from an XML settings file into one lazily created shared instance. The
 * protected constructor passes the new object to Core.Storage.Load as its IXmlStorable. ReadXml
 * first builds a ProviderTree from the first nested element, then walks the PhoneJokes and
 * SmsJokes sections and creates one object per Joke element. Phone jokes take their recipient from
 * that tree, so the tree has to be read before the sections. Both lists are sorted once reading
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using IXTADOR.Core;

namespace IXTADOR.Basics.Jokes
{
    public class Jokes : IXmlStorable, IXmlSerializable
    {
        public const int PRV_ID_ANONYMOUS = 469;
        public const int PRV_ID_MYSELF = 199;
        public const int PRV_ID_PERSON = 470;
        public const int PRV_ID_PHONE = 471;

        public const string TAG_JOKE = "Joke";
        public const string TAG_JOKES = "Jokes";
        public const string TAG_PHONE_JOKES = "PhoneJokes";
        public const string TAG_SMS_JOKES = "SmsJokes";

        private List<SmsJoke> smsJokes = new List<SmsJoke>();
		private List<PhoneJoke> phoneJokes = new List<PhoneJoke>();
		private ProviderTree jokesTree;

        private static Jokes instance;

        /// <summary>
        /// The object is built on first access, so the load in the constructor runs then rather
        /// than at program start.
        /// </summary>
        public static Jokes Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Jokes();
                }
                return instance;
            }
        }

        protected Jokes()
		{
			// Loading happens during construction, so Instance hands out an object whose lists and
			// tree have already been filled.
			Core.Storage.Load(this);
		}

		public List<PhoneJoke> PhoneJokes
		{
			get { return phoneJokes; }
		}

        public List<SmsJoke> SmsJokes
		{
			get { return smsJokes; }
		}

        public ProviderTree JokesTree
        {
            get { return jokesTree; }
        }

        #region IXmlStorable

        public string StoreFileName
        {
            get
            {
                // Joins the settings folder and the file name with a backslash, so a folder of
                // "Settings" gives "Settings\Jokes.xml".
                return Global.AppSettingsPath + "\\" + @"Jokes.xml";
            }
        }

        public bool Crypted
        {
            get { return false; }
        }

        public void ReadXml(XmlReader reader)
        {
            // init the jokes-tree
            jokesTree = new ProviderTree();

            // read to the child node
            reader.Read(); // read beyond the initial declaration
            reader.Read(); // read beyond the first element
            reader.Read(); // read beyond the second element

            // use the sub-tree reader method for the jokesTree,
            // then finish reading from the 'main' xml-reader.
            jokesTree.ReadXml(reader.ReadSubtree());

            // read through the xml
            while (reader.Read() &&
                (reader.Name != TAG_JOKES || reader.NodeType != XmlNodeType.EndElement))
            {
                // read phone-jokes
                if (reader.Name == TAG_PHONE_JOKES && reader.NodeType == XmlNodeType.Element)
                {
                    // Consumes everything up to the closing PhoneJokes tag, so the outer loop
                    // resumes after this section. Each joke's ReadXml decides how far the reader
                    // moves within its element.
                    while (reader.Read() &&
                        (reader.Name != TAG_PHONE_JOKES || reader.NodeType != XmlNodeType.EndElement))
                    {
                        if (reader.Name == TAG_JOKE && reader.NodeType == XmlNodeType.Element)
                        {
                            PhoneJoke phonejoke = new PhoneJoke();
                            // Looks up the tree node keyed by PRV_ID_PHONE. That node exists here
                            // only because the tree subtree was read before the loops.
                            phonejoke.Recipient = jokesTree[PRV_ID_PHONE];
                            // the reader will set the rest of the properties
                            phonejoke.ReadXml(reader);
                            phoneJokes.Add(phonejoke);
                        }
                    }
                }

                // read sms-jokes
                if (reader.Name == TAG_SMS_JOKES && reader.NodeType == XmlNodeType.Element)
                {
                    // Works like the phone loop, but SMS jokes receive no recipient from the tree.
                    while (reader.Read() &&
                        (reader.Name != TAG_SMS_JOKES || reader.NodeType != XmlNodeType.EndElement))
                    {
                        if (reader.Name == TAG_JOKE && reader.NodeType == XmlNodeType.Element)
                        {
                            SmsJoke smsjoke = new SmsJoke();
                            // the reader will set the rest of the properties
                            smsjoke.ReadXml(reader);
                            smsJokes.Add(smsjoke);
                        }
                    }
                }
            }

            // With no comparer, List.Sort uses the element type's default comparison.
            phoneJokes.Sort();
            smsJokes.Sort();
        }

        public void WriteXml(XmlWriter writer)
        {
        }

        public XmlSchema GetSchema()
        {
            return Global.DefaultXmlSchema;
        }

        #endregion
    }
}
