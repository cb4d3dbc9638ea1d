/*
 * Describes one extra payment field with its name, input mask, title, length and value, and
 * round-trips it as a single "field" element whose attributes use short names. The two static
 * properties each build a fresh account field named "account", which is the name
 * FieldGroup.Account looks up, so either can serve as a group's account field. FieldGroup.Add sets
 * parentGroup, and FieldGroup.ReadXml creates items and calls ReadXml on them.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Xml.Schema;
using IXTADOR.Core;

namespace IXTADOR.Basics
{
	/// <summary>
	/// любое доп. поле платежа
	/// </summary>
    public class FieldItem: System.ICloneable, IXmlSerializable
    {
		/// <summary>
		/// Set by FieldGroup.Add to the group that holds this field; the factory properties and
		/// Clone leave it null.
		/// </summary>
		public FieldGroup parentGroup = null;

        /// <summary>
        /// имя поля
        /// </summary>
        public string name = String.Empty;

        /// <summary>
        /// строка маска для определения формата поля
        /// </summary>
        public string mask = String.Empty;

        /// <summary>
        /// титл-название поля
        /// </summary>
        public string title = String.Empty;

        /// <summary>
        /// длина поля
        /// </summary>
        public int length = -1;

        /// <summary>
        /// значение поля
        /// </summary>
        public string value = String.Empty;

		/// <summary>
		/// поле для ввода лицевого счета по умолчанию
		/// </summary>
		public static FieldItem DefaultAccount
		{
			get
			{
				// A new instance is built on every access, so a caller can change the returned
				// field without affecting later callers.
				FieldItem fi		= new FieldItem();
				fi.name			= "account";
				fi.title		= "Номер счета/телефона";
				fi.mask			= @"\w+";
				fi.parentGroup  = null;
				fi.length		= -1;
				return fi;
			}
		}
		
		/// <summary>
		/// поле для ввода лицевого счета в ЛК
		/// </summary>
		public static FieldItem LKAccount
		{
			get
			{
				// Same name as DefaultAccount, but with a fixed length of 10 and a digit-group
				// mask.
				FieldItem fi		= new FieldItem();
				fi.name				= "account";
				fi.title			= "Счет в системе Личный кабинет";
				fi.mask			= @"(\d{3})\d{3}-\d{2}-\d{2}";
				fi.parentGroup  	= null;
				fi.length			= 10;
				return fi;
			}
		}

		/// <summary>
		/// Copies the five scalar fields into a new item; the copy is not attached to any group
		/// until it is added to one.
		/// </summary>
		public object Clone()
		{
			FieldItem clone	= new FieldItem();
			clone.name = this.name;
			clone.mask = this.mask;
			clone.title = this.title;
			clone.length = this.length;
			clone.value = this.value;

			if (clone.parentGroup != null) clone.parentGroup.Clone();
			return clone;
		}


		#region IXmlSerializable Implementation
		public XmlSchema GetSchema()
		{
			return IXTADOR.Core.Global.DefaultXmlSchema;
		}

		public void ReadXml(XmlReader reader)
		{
			// Missing fn, fm or ft attributes leave those fields null, while a missing fl makes
			// int.Parse throw.
			name		= reader.GetAttribute("fn");
			mask		= reader.GetAttribute("fm");
			title		= reader.GetAttribute("ft");
			length		= int.Parse(reader.GetAttribute("fl"));
			// A missing v attribute becomes an empty value, matching WriteXml, which omits v when
			// the value is empty.
			string v	= reader.GetAttribute("v");
			value		= v == null ? "" : v;
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("field");
			writer.WriteAttributeString("fn", name);
			writer.WriteAttributeString("fm", mask);
			writer.WriteAttributeString("ft", title);
			writer.WriteAttributeString("fl", length.ToString());
			if (value != "") writer.WriteAttributeString("v", value);
			writer.WriteEndElement();
		}
		#endregion
	}
}
