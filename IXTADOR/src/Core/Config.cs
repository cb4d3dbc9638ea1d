/*
 * Holds user settings as public fields plus the Notify property, and reads and writes them as
 * child elements of a Config element. Notify raises NotifyStateChanged only when its setter
 * changes the value; ReadXml assigns the field directly, so loading raises no event. Values are
 * stored with ToString and parsed back with the matching Parse calls.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace IXTADOR.Core
{
	public class Config : IXmlSerializable 
	{
	


		public static readonly string STARTTAG_CONFIG = "Config";

		public static readonly string TAG_AUTOENTER = "AutoEnter";
		public static readonly string TAG_NOTIFY = "Notify";
		public static readonly string TAG_CHECKUPDATES = "CheckUpdates";
		public static readonly string TAG_UPDATEPERIOD = "UpdatePeriod";
		public static readonly string TAG_LASTUPDATE = "LastUpdate";
		public static readonly string TAG_SHOWSYSHEADER = "ShowSysHeader";
		public static readonly string TAG_SHAREDREGION = "SharedRegion";
		public static readonly string TAG_DONOTSHOWSUBMITPAYMENT = "DoNotShowSubmitPayment";
		public static readonly string TAG_SHOWPASSTIP = "ShowPassTip";
	
		/// <summary>
		/// These defaults stand until ReadXml overwrites them; any element missing from the file
		/// keeps its default value.
		/// </summary>
		public bool autoEnter = true;	
		public bool Notify
		{
			get
			{
				return notify;
			}
			set
			{
				if( value != notify )
				{
					notify = value;
					if( NotifyStateChanged != null )
					{
						NotifyStateChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		private bool notify = true;
		public event EventHandler NotifyStateChanged;
		public bool checkForUpdates = false;
		public int updatePeriod = 7;
		/// <summary>
		/// Defaults to the time the object is created, so a file without LastUpdate leaves the load
		/// time.
		/// </summary>
		public DateTime lastUpdate = DateTime.Now;
		public bool showSysHeader = true;
		public bool showSharedRegion = true;
		
		public bool showPassTip = true;

		#region IXmlSerializable members
		public XmlSchema GetSchema()
		{
			return Global.DefaultXmlSchema;
		}


		
		/// <summary>
		/// Reads until the closing Config tag and acts only on element nodes; unknown element names
		/// are skipped. Malformed text makes Boolean.Parse, Int32.Parse or DateTime.Parse throw,
		/// and fields read before the bad element keep their new values. The reader is left on the
		/// closing Config tag.
		/// </summary>
		public virtual void ReadXml(XmlReader reader)
		{
			while( reader.Read() && 
				!( reader.Name == STARTTAG_CONFIG && reader.NodeType == XmlNodeType.EndElement ))
			{
				if( reader.NodeType == XmlNodeType.Element )
				{
					if( reader.Name == TAG_AUTOENTER )
					{
						autoEnter = Boolean.Parse( reader.ReadString() );
					}
					if( reader.Name == TAG_NOTIFY)
					{
						notify = Boolean.Parse( reader.ReadString() );
					}
					if( reader.Name == TAG_CHECKUPDATES)
					{
						checkForUpdates = Boolean.Parse( reader.ReadString() );
					}

					if( reader.Name == TAG_UPDATEPERIOD)
					{
						updatePeriod = Int32.Parse( reader.ReadString() );
					}
					
					if( reader.Name == TAG_LASTUPDATE)
					{
						lastUpdate = DateTime.Parse( reader.ReadString() );
					}
					if( reader.Name == TAG_SHOWSYSHEADER)
					{
						showSysHeader = Boolean.Parse( reader.ReadString() );
					}
					if( reader.Name == TAG_SHAREDREGION)
					{
						showSharedRegion = Boolean.Parse( reader.ReadString() );
					}
					if( reader.Name == TAG_SHOWPASSTIP)
					{
						showPassTip = Boolean.Parse( reader.ReadString() );
					}
				}
			}
			return;
		}
		/// <summary>
		/// Writes every setting in a fixed order inside one Config element; ReadXml matches
		/// elements by name, so it does not depend on that order.
		/// </summary>
		public virtual void WriteXml(XmlWriter writer)
		{						
			writer.WriteStartElement( STARTTAG_CONFIG );

			writer.WriteStartElement( TAG_AUTOENTER );
			writer.WriteString( autoEnter.ToString() );
			writer.WriteEndElement();
	
			
			writer.WriteStartElement( TAG_NOTIFY );
			writer.WriteString( notify.ToString() );
			writer.WriteEndElement();
			
			writer.WriteStartElement( TAG_CHECKUPDATES );
			writer.WriteString( checkForUpdates.ToString() );
			writer.WriteEndElement();

			writer.WriteStartElement( TAG_UPDATEPERIOD );
			writer.WriteString( updatePeriod.ToString() );
			writer.WriteEndElement();

			// DateTime.ToString and DateTime.Parse both use the current culture here, so the
			// stored text is read back in that same format.
			writer.WriteStartElement( TAG_LASTUPDATE );
			writer.WriteString( lastUpdate.ToString() );
			writer.WriteEndElement();
			
			writer.WriteStartElement( TAG_SHOWSYSHEADER );
			writer.WriteString( showSysHeader.ToString() );
			writer.WriteEndElement();
			
			writer.WriteStartElement( TAG_SHAREDREGION );
			writer.WriteString( showSharedRegion.ToString() );
			writer.WriteEndElement();
			
			writer.WriteStartElement( TAG_SHOWPASSTIP );
			writer.WriteString( showPassTip.ToString() );
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		#endregion
	}
}
