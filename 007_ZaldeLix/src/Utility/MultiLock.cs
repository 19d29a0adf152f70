using System.Collections.Generic;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Stays locked while any key is held, so separate owners can lock on their own without freeing
	/// each other.
	/// </summary>
	public class MultiLock
	{
		#region Properties
		public bool IsLocked
		{
			get
			{
				return locks.Count > 0;
			}
		}
		#endregion

		#region Variables
		private readonly HashSet<object> locks;
		#endregion

		#region Constructor
		public MultiLock()
		{
			locks = new HashSet<object>();
		}
		#endregion

		#region Methods
		/// <summary>
		/// Attempts to add the lock key.
		/// Returns true if the key isn't used yet (not locked).
		/// </summary>
		public bool Lock(object key)
		{
			// Adding the same key again returns false and does not count twice, so one Unlock with
			// that key fully releases it.
			return locks.Add(key);
		}
		/// <summary>
		/// Attempts to remove the lock key.
		/// Returns true if the key exists (locked).
		/// </summary>
		public bool Unlock(object key)
		{
			return locks.Remove(key);
		}
		public void ResetLock()
		{
			// This drops every key, including keys other owners still think they hold.
			locks.Clear();
		}
		#endregion
	}
}
