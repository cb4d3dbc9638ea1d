/*
 * Keeps the user's favorite payments in a list merged by LocalId, loads and saves it as local XML,
 * and syncs it with the server. Each server call sets reqType, keeps the caller's ProtocolHandler
 * and, for edits and removals, the batch in favorites, then sends this object through a new
 * HTTPConnection. CreateRequest, ReadResponse and HandleResult all branch on the shared reqType,
 * so it must still hold the sent request's type when the result is read. Favorites whose provider
 * is not in Global.Providers go to UnknownFavorites instead of the main list.
 */
using System;
using IXTADOR.Core;
using IXTADOR.Net;

using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Text;

namespace IXTADOR.Basics
{
	public class FavoriteList : PaymentBaseList, IProtocol, IXmlStorable
	{
		#region private

		/// <summary>
		/// Batch passed to RemoveFavoritesFromServer or AddFavoritesToServer; CreateRequest writes
		/// it out, and the EditFavorites response assigns server ids to it by position.
		/// </summary>
		FavoritePayment[] favorites;
		/// <summary>
		/// Becomes true once ReadXml meets a Favorite element or a GetFavorites response has been
		/// parsed; an empty file leaves it false.
		/// </summary>
		bool alreadyLoaded = false;
		/// <summary>
		/// Created on first need by ReadResponse for favorites whose provider id is missing from
		/// Global.Providers; null until then.
		/// </summary>
		FavoriteList unknownFavorites = null;
		RequestType reqType;
		#endregion 

		#region Interface
		
		public FavoriteList(){}
		
		public FavoriteList( FavoriteList favoriteList ) : base( favoriteList ) {} 

		public bool AlreadyLoaded
		{
			get
			{
				return alreadyLoaded;
			}
		}
		
		public FavoriteList UnknownFavorites
		{
			get
			{
				return unknownFavorites;
			}
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// Merges by LocalId: if an item with the same LocalId is present, it is replaced in place
		/// and its index is returned; otherwise fp is appended through the base Add. Replacement
		/// goes through the indexer, so only the append path sets ownerList. Example: adding a
		/// second favorite with LocalId 12 leaves Count unchanged.
		/// </summary>
		public virtual int Add( FavoritePayment fp )
		{
			if ( this[fp.LocalId] != null )
			{
				this[fp.LocalId] = fp;
				for( int index = 0; index<Count; index++)
				{
					if(((FavoritePayment)List[index]).LocalId ==fp.LocalId) return index;
				}
				return -1;
				
			}
			else 
			{
				return base.Add( fp );
			}
		}
		
		public virtual void Remove( FavoritePayment fp )
		{
			base.Remove( fp );
		}
		#endregion 

		#region	IProtocol members

		
		public RequestType ReqType
		{
			set
			{
				reqType = value;
			}
		}

		ProtocolHandler proto;

		/// <summary>
		/// Only reqType and proto are set; a batch left in favorites by an earlier call stays, but
		/// the GetFavorites body does not use it. The handler receives the connection before Send
		/// is called.
		/// </summary>
		public void GetFavoritesFromServer( ProgressDelegate handler , ProtocolHandler proto )
		{
			
			reqType = RequestType.GetFavorites;
			this.proto = proto;
			HTTPConnection conn = new HTTPConnection();
			if (handler != null) handler(conn);
			conn.Send( this );
		}

		public void RemoveFavoritesFromServer( ProgressDelegate handler, ProtocolHandler proto, FavoritePayment[] favorites )
		{
			
			reqType = RequestType.RemoveFavorite;
			this.proto = proto;
			this.favorites = favorites;			
			HTTPConnection conn = new HTTPConnection();
			if (handler != null) handler(conn);
			conn.Send( this );
		}

		/// <summary>
		/// The ids in the reply are written into these favorites' LocalId in order, and the
		/// favorites are then merged into this list.
		/// </summary>
		public void AddFavoritesToServer( ProgressDelegate handler, ProtocolHandler proto , FavoritePayment[] favorites )
		{
			this.proto = proto;
			this.favorites = favorites;
			reqType = RequestType.EditFavorites;
			HTTPConnection conn = new HTTPConnection();
			if (handler != null) handler(conn);
			conn.Send( this );
		}		

		/// <summary>
		/// The numeric value is cast to int and passed to the protocol header in CreateRequest;
		/// GetFavorites uses the same value as User.RequestType.Enter.
		/// </summary>
		public enum RequestType
		{
			GetFavorites = 36,
			RemoveFavorite = 37,
			EditFavorites = 38
		}
		#endregion // IProtocol members

		#region IXmlStorable members
		public string StoreFileName
		{
			get
			{
				return Global.AppSettingsPath + @"\favorites.xml";
			}
		}

		public bool Crypted
		{
			get
			{
				return false;
			}
		}

		#endregion // IXmlStorable members

		#region IXmlSerializable members

		public XmlSchema GetSchema()
		{
			return Global.DefaultXmlSchema;
		}

		public virtual void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("FavoriteList");
			foreach(FavoritePayment fp in this)
			{
				fp.WriteXml(writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Scans until the closing FavoriteList tag. Each Favorite element starts a fresh
		/// FavoritePayment, and every node up to its closing tag is handed to that payment's
		/// ReadXml. The result goes through Add, so a later entry with the same LocalId replaces an
		/// earlier one.
		/// </summary>
		public virtual void ReadXml(XmlReader reader)
		{
			while( reader.Read() && 
				!( reader.Name == "FavoriteList" && reader.NodeType == XmlNodeType.EndElement ))
			{
				if( reader.Name == "Favorite" && reader.NodeType == XmlNodeType.Element )
				{
					alreadyLoaded = true;
					FavoritePayment fp = new FavoritePayment();
					while( reader.Read() && 
						!( reader.Name == "Favorite" && reader.NodeType == XmlNodeType.EndElement ))
					{
						fp.ReadXml(reader);
					}
					Add(fp);
				}
			}
		}


		#endregion

		#region IProtocol members

		/// <summary>
		/// Builds the part after the header for the current reqType and always ends with
		/// &lt;/request&gt;; GetFavorites sends only the header. For EditFavorites, each item
		/// carries the title, LocalId, provider id, amount and account, then every other field as a
		/// named extra, then the comment as an extra named comment. RemoveFavorite sends one
		/// LocalId per item.
		/// </summary>
		public virtual StringBuilder CreateRequest()
		{			
			StringBuilder request = HTTPConnection.GetProtocolHeader( Global.User, (int) reqType );
			
			if( reqType == RequestType.EditFavorites )
			{
				request.Append( "<item-list>" );
				foreach( FavoritePayment fp in favorites )
				{
					request.Append( "<item>" );
					request.Append( "<title>" + EscapeXml( fp.Title ) + "</title>" );
					request.Append(	 "<id>" + fp.LocalId + "</id>" );
					request.Append( "<prv>" + fp.Recipient.id.ToString() + "</prv>" );
					request.Append(	 "<amount>" + fp.FromAmount.ToString() + "</amount>" );
					request.Append(  "<account>" + EscapeXml( fp.Fields.Account.value ) + "</account>" );
					foreach( FieldItem fi in fp.Fields )
					{
						// The account already has its own element, so it is left out of the
						// extras.
						if( fi != fp.Fields.Account )
						{
							request.Append("<extra name=\"" + fi.name + "\">" + EscapeXml( fi.value ) + "</extra>" );
						}

					}
					request.Append("<extra name=\"comment\">" + EscapeXml( fp.Comment ) + "</extra>" );
					request.Append( "</item>" );
		

				}
				request.Append("</item-list>");
			}

			if( reqType == RequestType.RemoveFavorite )
			{
				request.Append( "<item-list>" );
				foreach( FavoritePayment fp in favorites )
				{
					request.Append( "<item>" + fp.LocalId.ToString() + "</item>" );
				}
				request.Append("</item-list>");
			}
			request.Append( "</request>" );
			return request;
		}

		/// <summary>
		/// Returns an empty string for null. The ampersand is replaced first so the entities added
		/// by later replacements are not escaped again: "a&lt;b" becomes "a&amp;lt;b", whereas
		/// replacing &amp; last would give "a&amp;amp;lt;b".
		/// </summary>
		private static string EscapeXml( string text )
		{
			if( text == null ) return "";
			return text.Replace( "&", "&amp;" ).Replace( "<", "&lt;" ).Replace( ">", "&gt;" ).Replace( "\"", "&quot;" ).Replace( "'", "&apos;" );
		}


		
		public virtual void  ReadResponse(XmlReader reader)
		{
			if( reqType == RequestType.GetFavorites )
			{
				// Server data replaces the current contents of the main list.
				List.Clear();
				while( reader.Read() && 
					!( reader.Name == "book-list" && reader.NodeType == XmlNodeType.EndElement ))
				{
					if( reader.Name == "book-item" && reader.NodeType == XmlNodeType.Element)
					{
									
						// Defaults used when the item lacks the matching element; int.MinValue
						// marks an id that was not read.
						int prvID = int.MinValue;
						int LocalID = int.MinValue;
						string Title = "<Без названия>";
						string Account = "<Не указан>";
						Money Amount = null;
						FieldGroup Fields = null;
						Provider prv = null;
						string Comment = "";
						
						while( reader.Read() && 
							!( reader.Name == "book-item" && reader.NodeType == XmlNodeType.EndElement ))
						{
							// A malformed id ends the scan of this item early through break, but
							// the item is still built and stored with whatever was read before
							// that point. The same holds for amount and prv-id.
							if( reader.Name == "id" && reader.NodeType == XmlNodeType.Element)
							{
								try
								{
									LocalID = Int32.Parse( reader.ReadString() );
								}
								catch
								{
									break;
								}
							}
							
							if( reader.Name == "title" && reader.NodeType == XmlNodeType.Element)
							{
								Title = reader.ReadString();
							}

							if( reader.Name == "account" && reader.NodeType == XmlNodeType.Element)
							{
								Account = reader.ReadString();
							}

							if( reader.Name == "amount" && reader.NodeType == XmlNodeType.Element)
							{
								try
								{
									Amount =Money.Parse( reader.ReadString() );
								}
								catch
								{
									break;
								}
							}
							if( reader.Name == "prv-id" && reader.NodeType == XmlNodeType.Element)
							{

								try
								{
									prvID = Int32.Parse( reader.ReadString() );
								}
								catch
								{
									break;
								}
								
						

								// The item's fields start from a clone of the provider's field
								// group; an unknown provider leaves prv and Fields null.
								prv = Global.Providers[ prvID ];
								if( prv != null )
								{
									Fields = new FieldGroup(prv.id, (FieldGroup) prv.Fields.Clone() );
								}
							}
							// Extras fill fields only after prv-id has been read, so an extra
							// placed before prv-id in the item is not kept as a field value. The
							// comment extra is captured whether or not the provider is known.
							if( reader.Name == "extra" && reader.NodeType == XmlNodeType.Element)
							{
								if( prv != null )
								{
									if( Fields[reader.GetAttribute("name")] != null ) 
										Fields[reader.GetAttribute("name")].value = reader.ReadString();
								}
								if( reader.GetAttribute("name") == "comment" )
								{
									Comment = reader.ReadString();
								}
							}
						}
						FavoritePayment fp = new FavoritePayment( Global.Providers.DefaultSender, prv );
						fp.RecipientID = prvID;
						fp.FromAmount = Amount;
						fp.LocalId = LocalID;
						fp.Title = Title;
						fp.Comment = Comment;
						fp.Fields = Fields;
						// With a known provider, the account text goes into the account field and
						// the favorite is merged by LocalId. Otherwise it goes to UnknownFavorites
						// with a fresh field group that holds only a default account field. For
						// example, a prv-id absent from Global.Providers lands there with its
						// account kept.
						if( prv != null && Fields != null )
						{
							fp.Fields.Account.value = Account;
							Add( fp );
						}
						else
						{
							if( unknownFavorites == null ) unknownFavorites = new FavoriteList();
							fp.Fields = new FieldGroup( prvID );
							FieldItem accountField = FieldItem.DefaultAccount;
							accountField.value = Account;
							fp.Fields.Add( accountField );
							unknownFavorites.Add( fp );
						} 


					}
				}
				alreadyLoaded = true;
			}
			
			if( reqType == RequestType.RemoveFavorite )
			{
				// Each id in the reply is removed from this list; an id that fails to parse is
				// skipped without error.
				while( reader.Read() && 
					!( reader.Name == "response" && reader.NodeType == XmlNodeType.EndElement ))
				{
					if( reader.Name == "id" && reader.NodeType == XmlNodeType.Element)
					{
						try
						{
							int id = Int32.Parse( reader.ReadString() );
							Remove( this[id] );
						}
						catch
						{}
					}
				}
				
			}

			if( reqType == RequestType.EditFavorites )
			{
				// Ids in add-list are matched to the sent favorites by position: the i-th id
				// becomes favorites[i].LocalId. i advances in finally even when parsing fails, so
				// with ids 12, bad, 14 the second favorite is skipped and the third still gets 14.
				int i = 0;
				while( reader.Read() && 
					!( reader.Name == "add-list" && reader.NodeType == XmlNodeType.EndElement ))
				{
					if( reader.Name == "id" && reader.NodeType == XmlNodeType.Element)
					{
						try
						{
							favorites[i].LocalId = Int32.Parse( reader.ReadString() );
							Add( favorites[i] );
						}
						catch
						{}
						finally
						{
							i++;
						}
					}
				}
				
			}

		}


		#endregion // IProtocol members
		/// <summary>
		/// Only an OK state with result code 0 parses the response and sets a confirmation message
		/// for edits and removals; GetFavorites gets no message. The caller's handler is invoked in
		/// every case.
		/// </summary>
		public void HandleResult(ProtocolResultEventArgs args)
		{

			if( args.ProtocolState == ProtocolState.OK && args.ResultCode == 0 )
			{
				this.ReadResponse( args.Response );

				switch( reqType )
				{
					case RequestType.EditFavorites:
									args.Message = new DialogMessage("Платеж сохранен","",DialogMessage.IconType.Asterisk);
									break;
					case RequestType.RemoveFavorite:
									args.Message = new DialogMessage("Платёж удалён","",DialogMessage.IconType.Asterisk);
						break;
				}
			}
		
			if( proto != null ) proto(this, args );
		}


		/// <summary>
		/// Caption for the current request type; null if reqType holds none of the three values.
		/// </summary>
		public string ActionTextHeader
		{
			get
			{
				switch( reqType)
				{
					case RequestType.EditFavorites:
						return "Сохраняем платеж";
					case RequestType.GetFavorites:
						return "Загружаем избранные платежи";
					case RequestType.RemoveFavorite:
						return "Удаляем избранный платеж";
				}
				return null;
			}
		}

	}


}
