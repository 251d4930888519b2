/*
 * Gives each derived cache type one lazily created instance and a keyed dictionary whose add,
 * remove and clear calls all lock on one shared object.
 */
using System.Collections.Generic;
using System.Reflection;

namespace CALRIRIX.Business.Positions.Repository
{
	public abstract class CacheBase<T, TKey, TValue> where T : CacheBase<T, TKey, TValue>
	{
		#region singleton helper
		private sealed class Creator
		{
			/// <summary>
			/// An explicit static constructor keeps the type from being marked beforefieldinit, so
			/// _instance is built on first access to Creator.
			/// </summary>
			static Creator() { }
			/// <summary>
			/// Reflection lets T keep a non-public parameterless constructor, so T does not need a
			/// public one.
			/// </summary>
			internal static readonly T _instance = (T)typeof(T).InvokeMember
				(typeof(T).Name, BindingFlags.Instance | BindingFlags.NonPublic |
				BindingFlags.CreateInstance, null, null, null);

			internal static T Singleton
			{
				get { return _instance; }
			}
		}

		internal static T Instance
		{
			get { return Creator.Singleton; }
		}
		#endregion

		private readonly Dictionary<TKey, TValue> _dataCache = new Dictionary<TKey, TValue>();

		public Dictionary<TKey, TValue> DataCache
		{
			get { return _dataCache; }
		}

		private readonly object _dataCacheLock = new object();

		internal object DataCacheLock
		{
			get { return _dataCacheLock; }
		}

		internal void AddToCache(TKey key, TValue position)
		{
			lock (DataCacheLock)
			{
				// An existing key keeps its first value, and a second add is ignored rather than
				// overwriting or throwing.
				if (!_dataCache.ContainsKey(key))
				{
					_dataCache.Add(key, position);
				}
			}
		}

		internal void RemoveFromCache(TKey key)
		{
			lock (DataCacheLock)
			{
				_dataCache.Remove(key);
			}
		}

		public void ClearDataCache()
		{
			lock (DataCacheLock)
			{
				_dataCache.Clear();
			}
		}
	}
}
