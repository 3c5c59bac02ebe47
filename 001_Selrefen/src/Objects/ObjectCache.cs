/*
 * One cache per SerializableObject type: the live objects by primary key, one ObjectIndex per
 * [IndexField] field, and the counter that hands out new keys. CacheForType makes the cache
 * the first time a type is asked for, of the class named by [CacheType] when there is one.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Selrefen.Objects
{
	public class ObjectCache
	{
		private static object _GlobalLock = new object();
		private static Hashtable _Caches = new Hashtable();

		private bool _IsCached;
		private int _StartingID = 1;
		private SortedList _Objects = new SortedList();
		private Hashtable _Indexes = new Hashtable();

		protected ObjectCache(Type t)
		{
			_IsCached = NonCachedAttribute.IsCached(t);

			for(Type type = t; type != null && type != typeof(SerializableObject); type = type.BaseType)
			{
				foreach(FieldInfo fi in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					IndexFieldAttribute[] attrs = (IndexFieldAttribute[])fi.GetCustomAttributes(typeof(IndexFieldAttribute), false);

					if(attrs.Length != 0 && !_Indexes.ContainsKey(fi.Name))
						_Indexes[fi.Name] = attrs[0].CreateIndex(t, fi);
				}
			}
		}

		/// <summary>
		/// Lock held by every cache and index while it changes.
		/// </summary>
		public static object GlobalLock
		{
			get { return _GlobalLock; }
		}

		public static ObjectCache CacheForType(Type t)
		{
			lock(_GlobalLock)
			{
				ObjectCache cache = (ObjectCache)_Caches[t];

				if(cache == null)
				{
					CacheTypeAttribute[] attrs = (CacheTypeAttribute[])t.GetCustomAttributes(typeof(CacheTypeAttribute), false);

					if(attrs.Length != 0)
						cache = (ObjectCache)Activator.CreateInstance(attrs[0].CacheType, new object[] { t });
					else
						cache = new ObjectCache(t);

					_Caches[t] = cache;
				}

				return cache;
			}
		}

		/// <summary>
		/// All cached objects of a type, in key order.
		/// </summary>
		public static ArrayList FindAll(Type t)
		{
			ObjectCache cache = CacheForType(t);

			lock(_GlobalLock)
				return new ArrayList(cache._Objects.Values);
		}

		/// <summary>
		/// Raised whenever an object is marked dirty; the sender is the object.
		/// </summary>
		public static event EventHandler Dirty;

		internal static void OnDirty(SerializableObject o)
		{
			EventHandler handler = Dirty;

			if(handler != null)
				handler(o, EventArgs.Empty);
		}

		/// <summary>
		/// Raised when an object is put in this cache; the sender is the object.
		/// </summary>
		public event EventHandler Cached;

		/// <summary>
		/// The next key this cache hands out.
		/// </summary>
		public int StartingID
		{
			get { return _StartingID; }
			set
			{
				lock(_GlobalLock)
					_StartingID = value;
			}
		}

		public int NextID
		{
			get
			{
				lock(_GlobalLock)
					return _StartingID++;
			}
		}

		/// <summary>
		/// Moves the counter past a key that is in use.
		/// </summary>
		public void CheckID(int id)
		{
			lock(_GlobalLock)
			{
				if(id >= _StartingID)
					_StartingID = id + 1;
			}
		}

		public SerializableObject Lookup(int key)
		{
			lock(_GlobalLock)
				return OnLookup(key);
		}

		protected virtual SerializableObject OnLookup(int key)
		{
			return (SerializableObject)_Objects[key];
		}

		internal bool Contains(SerializableObject o)
		{
			lock(_GlobalLock)
				return _Objects[o.PrimaryKey] == o;
		}

		/// <summary>
		/// Puts the object in the cache and its indexes. Objects of [NonCached] types are not kept.
		/// </summary>
		public void Cache(SerializableObject o)
		{
			if(!_IsCached)
				return;

			lock(_GlobalLock)
			{
				_Objects[o.PrimaryKey] = o;

				foreach(ObjectIndex index in _Indexes.Values)
					index.Cache(o);
			}

			EventHandler handler = Cached;
			if(handler != null)
				handler(o, EventArgs.Empty);
		}

		public void Forget(SerializableObject o)
		{
			lock(_GlobalLock)
			{
				if(_Objects[o.PrimaryKey] == o)
					_Objects.Remove(o.PrimaryKey);

				foreach(ObjectIndex index in _Indexes.Values)
					index.Forget(o);
			}
		}

		/// <summary>
		/// The index on the field, or null when the field has no [IndexField].
		/// </summary>
		public ObjectIndex IndexForField(string fieldName)
		{
			return (ObjectIndex)_Indexes[fieldName];
		}
	}
}
