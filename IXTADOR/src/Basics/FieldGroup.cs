using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Xsl;

namespace IXTADOR.Basics
{
	/// <summary>
	/// коллекция полей
	/// </summary>
	public class FieldGroup : System.ICloneable, ICollection, IEnumerable, IXmlSerializable
	{
		/// <summary>
		/// список поле платежа
		/// </summary>
		ArrayList elems;
		/// <summary>
		/// Id группу полей, не обязат. св-во, но может понадобиться
		/// </summary>
		public int		id				= 0;

		public FieldGroup()
		{
			elems = new ArrayList();
		}
		
		public FieldGroup(int id)
		{
			this.id = id;
			elems = new ArrayList();
		}
		
		public FieldGroup(int id, ICollection collection)
		{
			this.id = id;
			elems = new ArrayList(collection);
		}
		
		/// <summary>
		/// добавляет поле класса FieldItem
		/// </summary>
		/// <param name="field">поле</param>
		public int Add(FieldItem field)
		{
			field.parentGroup = this;
			return elems.Add(field);
		}

		/// <summary>
		/// удаляет все внутреник объекты
		/// </summary>
		public void Clear()
		{
			elems.Clear();
		}

		/// <summary>
		/// доступ к FieldItem-ам по имени-идентификатору
		/// </summary>
		/// <param name="name">имя FieldItem-а</param>
		/// <returns>Значение, содержащиеся в FieldItem-а</returns>
		public FieldItem this[string name]
		{
			get 
			{
				foreach (FieldItem fi in this)
					if (fi.name == name)
						return fi;
				return null;
			}
			set 
			{
				for (int i = 0; i < Count; i++)
				{
					if (((FieldItem)elems[i]).name == name)
					{
						elems[i] = value;
						return;
					}
				}
				throw new ArgumentOutOfRangeException(name);
			}
		}

		/// <summary>
		/// лицевой счет поля платежа, если его не существует, то создает
		/// </summary>
		public FieldItem Account 
		{
			get 
			{
				FieldItem res = this["account"];
				if (res == null)
				{
					FieldItem tmpFI = FieldItem.DefaultAccount;
					Add(tmpFI);
					return tmpFI;
				}
				return res;
			}
		}

		/// <summary>
		/// возвращает значения групппы полей, за исключением FieldItem-а AcccountField
		/// имен-идентификаторов и значений полей, причем каждое поле в отдельной строке
		/// </summary>
		public string ToProtocolXml()
		{
			System.Text.StringBuilder resElem = new System.Text.StringBuilder();
			foreach (FieldItem fi in this)
			{
				if (fi != this["account"])
				{
					resElem.Append("<extra name=\"");
					resElem.Append(System.Security.SecurityElement.Escape(fi.name));
					resElem.Append("\">");
					resElem.Append(System.Security.SecurityElement.Escape(fi.value));
					resElem.Append("</extra>");
				}
			}
			return resElem.ToString();
		}

		#region ICollection Implementation
		public object Clone()
		{
			FieldGroup res = new FieldGroup();
			res.id			= id;
			foreach (FieldItem fi in this) res.elems.Add(fi.Clone());

			return res;
		}
		
		public void CopyTo(Array array, int index)
		{
			elems.CopyTo(array, index);
		}
		
		public int Count
		{
			get 
			{ return elems.Count; }
		}
		
		public bool IsSynchronized
		{
			get 
			{ return elems.IsSynchronized; }
		}
		
		public object SyncRoot
		{
			get 
			{ return elems.SyncRoot; }
		}
		#endregion

		#region IEnumerable Implementation
		public IEnumerator GetEnumerator()
		{
			return elems.GetEnumerator();
		}

		#endregion

		#region IXmlSerializable Members
		public XmlSchema GetSchema()
		{
			return IXTADOR.Core.Global.DefaultXmlSchema;
		}

		public void ReadXml(XmlReader reader)
		{
			if (reader.Name == "prvfgrp" && reader.NodeType == XmlNodeType.Element)
			{
				id					= int.Parse(reader.GetAttribute("id"));
				if (reader.IsEmptyElement) return;
				while (!(reader.Name == "prvfgrp" && reader.NodeType == XmlNodeType.EndElement))
				{
					if (reader.Name == "field" && reader.NodeType == XmlNodeType.Element)
					{
						FieldItem fi	= new FieldItem();
						fi.ReadXml(reader);
						this.Add(fi);
					}
					reader.Read();
				}
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement ("prvfgrp");
			writer.WriteAttributeString("id", id.ToString());
			foreach (FieldItem f in this)
			{
				f.WriteXml(writer);
			}
			writer.WriteEndElement();
		}
		#endregion
	}
}
