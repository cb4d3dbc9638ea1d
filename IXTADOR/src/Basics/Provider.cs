using System;
using IXTADOR.Core;

namespace IXTADOR.Basics
{
	public class Provider: ICloneable, IComparable
	{
		
		public int id;
		internal int parentId;
		public string name;
		public string fullName = string.Empty;
		/// <summary>
		/// A zero fixed sum means the amount is derived from the commission rather than fixed.
		/// </summary>
		public Money fixedSum = new Money(0, 0);
		public int pos;
		public Money maxAmount = new Money();
		public Money minAmount = new Money();
		public float cms;
		public bool isDir;
		public string bankItemName;
		public string bankItemId;

		internal ProviderTree tree;
		internal FieldGroup fields;

		public Provider(int id, FieldGroup fields)
		{
			this.id = id;
			this.fields = fields;
		}
		
		/// <summary>
		/// Return Provider from ProviderTree that is parent to this object
		/// </summary>
		public Provider ParentProvider
		{
			get
			{
				if(tree == null) return null;
				// Searches the whole tree linearly; a provider outside any tree has no parent.
				foreach(Provider prv in tree)
				{
					if(parentId == prv.id) return prv;
				}
				return null;
			}
		}
		
		/// <summary>
		/// Gets parent ProviderTree
		/// </summary>
		public ProviderTree ParentTree
		{
			get
			{
				return tree;
			}
		}
		
		/// <summary>
		/// Returns Providers that has this Provide as parent
		/// </summary>
		public ProviderTree ChildProviders
		{
			get
			{
				// A new tree is built on each call, and it is empty when this provider has no
				// tree.
				ProviderTree chld = new ProviderTree();
				if(tree == null) return chld;
				foreach(Provider prv in tree)
				{
					if(id == prv.parentId) chld.Add(prv);
				}
				return chld;
			}
		}
		
		/// <summary>
		/// Gets fields of provider
		/// </summary>
		public FieldGroup Fields
		{
			get 
			{
				return fields;
			}
		}
		
		#region ICloneable Members

		/// <summary>
		/// Makes copy of Provider
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			// The copy leaves tree, parentId, min and max amounts and the bank fields at their
			// defaults.
			Provider prv = new Provider(id, fields == null ? null : (FieldGroup) fields.Clone());
			prv.name = name;
			prv.pos = pos;
			prv.fullName = fullName;
			prv.fixedSum = (Money) fixedSum.Clone();
			prv.cms = cms;
			prv.isDir = isDir;
			return prv;
		}

		#endregion
		
		public static int CONTACT_ID = 501;
		
		private static Provider prvLK;
		private static Provider prvMW;

		public static Provider GetInvisibleProvider(int id)
		{
			// Id 4 maps to the wallet provider; every other id falls back to the personal account
			// provider.
			switch(id)
			{
				case 4:
					return Provider.ProviderMW;
				default:
					return Provider.ProviderLK;
			}
		}

		/// <summary>
		/// Gets <c>Provider</c> that describes field of <c>User.Account</c>
		/// </summary>
		public static Provider ProviderLK
		{
			get
			{
				if(prvLK == null)
				{
					FieldItem item = new FieldItem();
					item.title = "Адресат";
					item.mask = @"(\d{3})\d{3}-\d{2}-\d{2}";
					item.name = "account";
					// Ten digits match the mask (ddd)ddd-dd-dd.
					item.length = 10;
					item.parentGroup = null;
					item.value = string.Empty;
					
					FieldGroup grp = new FieldGroup();
					grp.Add(item);
					
					// Each of these is built once and then shared; callers must clone its fields
					// before editing them.
					prvLK = new Provider(7, grp);
					prvLK.name = "Личный кабинет";
				}
				return prvLK;
			}
		}
		
		/// <summary>
		/// Gets <c>Provider</c> that describes field of <c>User.Phone</c>
		/// </summary>
		public static Provider ProviderMW
		{
			get
			{
				if(prvMW == null)
				{
					FieldItem item = new FieldItem();
					item.title = "Адресат";
					item.mask = @"(\d{3})\d{3}-\d{2}-\d{2}";
					item.name = "account";
					item.length = 10;
					item.parentGroup = null;
					item.value = string.Empty;
					
					FieldGroup grp = new FieldGroup();
					grp.Add(item);
					
					prvMW = new Provider(4, grp);
					prvMW.name = "Мобильный кошелек";
				}
				return prvMW;
			}
		}

		#region IComparable Members

		/// <summary>
		/// Compares two provoders by position - ascending order
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public int CompareTo(object obj)
		{
			// Sorts ascending by pos. Equal positions compare as equal, so their relative order
			// after sorting is not fixed.
			return this.pos.CompareTo(((Provider)obj).pos);
		}

		#endregion
	}
}
