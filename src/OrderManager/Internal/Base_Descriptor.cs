/*
 * Holds the shared state of an order descriptor: a fixed primary key, a display name and a deleted
 * flag. The constructors chain from key only, to key and name, to key, name and flag. The name is
 * looked up through the translator, and the raw string is kept when no translation comes back.
 * Update copies a changed name or flag from another Base_Descriptor, fires one update event if
 * anything changed and reports whether it did. The key itself is never changed.
 */
using System;

namespace CALRIRIX.Business.OrderManager.Internal
{
	public class Base_Descriptor<T> : OrderDescriptorEvent<T> where T : Base_Descriptor<T>
	{
		#region constructors

		public Base_Descriptor(string strPrimaryKey, string strDisplayName, bool bDeleted) : this(strPrimaryKey, strDisplayName)
		{
			_bDeleted = bDeleted;
		}

		public Base_Descriptor(string strPrimaryKey, string strDisplayName) : this(strPrimaryKey)
		{
			var tmp = GeneralFunctionLibrary.Translator.Translator.Instance.GetWord(strDisplayName);
			_displayName = tmp == null ? strDisplayName : tmp;
		}

		public Base_Descriptor(string strPrimaryKey)
		{
			this._primaryKey = strPrimaryKey;
		}

		#endregion
		#region properties
		public override string PrimaryKey { get { return _primaryKey; } }
		public override string DisplayName { get { return _displayName; } }
		public override Boolean Deleted { get { return _bDeleted; } }
		#endregion

		#region OrderDescriptorEvent<T> interface methods

		public override bool Update(OrderDescriptorEvent<T> other)
		{
			var bReturn = false;
			if (other is Base_Descriptor<T> OtherBase)
			{
				if (OtherBase.DisplayName != DisplayName)
				{
					_displayName = OtherBase.DisplayName;
					bReturn = true;
				}
				if (OtherBase.Deleted != Deleted)
				{
					_bDeleted = OtherBase.Deleted;
					bReturn = true;
				}
			}

			if (bReturn)
				FireUpdate();
			return bReturn;
		}
		#endregion

		private string _displayName;
		private readonly string _primaryKey;
		private Boolean _bDeleted;
	}
}
