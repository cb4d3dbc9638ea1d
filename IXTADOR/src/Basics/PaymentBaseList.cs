/*
 * Base collection for payments that wraps the ArrayList in elems, which members use directly or
 * through List. Add sets each payment's ownerList before storing it. Two indexers search linearly:
 * a long argument matches TransactionId and an int argument matches LocalId. Both getters return
 * null on a miss, and both setters replace the first match or throw ArgumentOutOfRangeException
 * named after the id.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace IXTADOR.Basics
{

	public abstract class PaymentBaseList : ICollection
	{
		#region private

		protected ArrayList elems;

		#endregion

		#region Constructors

		public PaymentBaseList() : base() { elems = new ArrayList(); }
		public PaymentBaseList( PaymentBaseList collection )
		{
			// Copies element references straight into a new ArrayList without calling Add, so each
			// item's ownerList is left unchanged.
			elems=new ArrayList( collection );
		}
		#endregion // Constructors

		#region ICollection members

		protected virtual IList List
		{
			get
			{
				return elems;
			}
		}

		protected virtual int Add( PaymentBase pay )
		{
			pay.ownerList = this;
			return List.Add( pay );
		}

		protected virtual void Remove( PaymentBase pay )
		{
			List.Remove( pay );
		}

		#endregion // ICollection members

		#region methods

		public PaymentBase this[long txnId]
		{
			get
			{
				foreach( PaymentBase pay in this )
					if ( pay.TransactionId == txnId )
						return pay;
				return null;
			}
			set
			{
				for( int i=0; i<Count; i++ )
				{
					if( ((PaymentBase)elems[i]).TransactionId == txnId )
					{
						elems[i] = value;
						return;
					}
				}
				throw new ArgumentOutOfRangeException(txnId.ToString());
			}
		}

		public PaymentBase this[int local_id]
		{
			get
			{
				foreach( PaymentBase pay in this )
					if ( pay.LocalId == local_id )
						return pay;
				return null;
			}
			set
				{
					for( int i=0; i<Count; i++ )
					{
						if( ((PaymentBase)elems[i]).LocalId == local_id )
						{
							elems[i] = value;
							return;
						}
					}
					throw new ArgumentOutOfRangeException(local_id.ToString());
				}
		}

		public PaymentBase GetByIndex( int index )
		{
			return List[index] as PaymentBase;
		}

		public void Sort( IComparer comparer )
		{
			elems.Sort( comparer );
		}

		public void Reverse()
		{
			elems.Reverse();
		}

		public void CopyTo(Array array, int index)
		{
			elems.CopyTo(array, index); 
		}


		#endregion // Methods

		#region Properties

		public int Count
		{
			get
			{
				return elems.Count;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return elems.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return elems.SyncRoot;
			}
		}


		#endregion // Properties

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return elems.GetEnumerator();
		}


		#endregion // IEnumerable Members

		#region Known comparers

		public static IComparer ComparerByDate
		{
			get
			{
				return new SortByDate();
			}
		}

		#endregion 

		#region private classes

		/// <summary>
		/// Compares b to a, so sorting puts the latest payDate first. An item that is not a
		/// PaymentBase becomes null after the as cast.
		/// </summary>
		class SortByDate : IComparer
		{
			public int Compare( object x, object y )
			{
				PaymentBase a = x as PaymentBase;
				PaymentBase b = y as PaymentBase;
				return b.payDate.CompareTo( a.payDate );
			}
		}

		#endregion // private classes
	}

}
