/*
 * Base of every object that XmlSaver writes and XmlLoader reads. Holds the primary key and the
 * dirty and deleted flags; Activate gives a new object its key and caches it, MarkDirty raises
 * ObjectCache.Dirty, FieldChanged re-indexes the object on an indexed field, Delete drops it from
 * its cache. The static Find* methods tell the saver and loader which fields to write.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Selrefen.Objects
{
	public abstract class SerializableObject : IComparable
	{
		private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static Hashtable _SerializedFields = new Hashtable();
		private static Hashtable _CollectionFields = new Hashtable();

		[NonSerialized]
		private int _PrimaryKey;
		[NonSerialized]
		private bool _IsDirty;
		[NonSerialized]
		private bool _IsDeleted;

		protected SerializableObject()
		{
		}

		public int PrimaryKey
		{
			get { return _PrimaryKey; }
		}

		protected internal void SetPrimaryKey(int key)
		{
			_PrimaryKey = key;
		}

		public bool IsDirty
		{
			get { return _IsDirty; }
		}

		public bool IsDeleted
		{
			get { return _IsDeleted; }
		}

		/// <summary>
		/// Called last by the constructors of new objects: gives the object a key (unless one was
		/// set already), caches it and marks it dirty.
		/// </summary>
		protected void Activate()
		{
			ObjectCache cache = ObjectCache.CacheForType(GetType());

			if(_PrimaryKey == 0)
				_PrimaryKey = cache.NextID;
			else
				cache.CheckID(_PrimaryKey);

			cache.Cache(this);
			MarkDirty();
		}

		public void MarkDirty()
		{
			_IsDirty = true;
			ObjectCache.OnDirty(this);
		}

		/// <summary>
		/// Called after a field has changed; updates the index on that field, if there is one.
		/// </summary>
		protected void FieldChanged(string fieldName)
		{
			ObjectCache cache = ObjectCache.CacheForType(GetType());
			ObjectIndex index = cache.IndexForField(fieldName);

			if(index != null && cache.Contains(this))
				index.Cache(this);

			MarkDirty();
		}

		public void Delete()
		{
			// Deleting may come back here through the owner's collection
			if(_IsDeleted)
				return;

			_IsDeleted = true;
			OnDelete();
			ObjectCache.CacheForType(GetType()).Forget(this);
			MarkDirty();
		}

		protected virtual void OnDelete()
		{
		}

		protected virtual int Compare(SerializableObject obj)
		{
			return _PrimaryKey.CompareTo(obj._PrimaryKey);
		}

		public int CompareTo(object obj)
		{
			SerializableObject other = obj as SerializableObject;

			if(other == null)
				return 1;
			if(other == this)
				return 0;

			return Compare(other);
		}

		private static bool IsCollectionType(Type t)
		{
			return typeof(SerializableObjectCollection).IsAssignableFrom(t)
				|| typeof(SerializableObjectReferenceCollection).IsAssignableFrom(t)
				|| typeof(SerializableStringCollection).IsAssignableFrom(t);
		}

		/// <summary>
		/// Instance fields of the type and its bases below SerializableObject, without
		/// [NonSerialized] ones and events; collections or not, as asked.
		/// </summary>
		private static MemberInfo[] FindFields(Type t, bool collections)
		{
			ArrayList fields = new ArrayList();
			Hashtable names = new Hashtable();

			for(Type type = t; type != null && type != typeof(SerializableObject); type = type.BaseType)
			{
				foreach(FieldInfo fi in type.GetFields(FieldFlags))
				{
					if(fi.IsNotSerialized || names.ContainsKey(fi.Name))
						continue;
					if(typeof(Delegate).IsAssignableFrom(fi.FieldType))
						continue;
					if(IsCollectionType(fi.FieldType) != collections)
						continue;

					names[fi.Name] = null;
					fields.Add(fi);
				}
			}

			return (MemberInfo[])fields.ToArray(typeof(MemberInfo));
		}

		public static MemberInfo[] FindSerializedFields(Type t)
		{
			lock(_SerializedFields)
			{
				MemberInfo[] fields = (MemberInfo[])_SerializedFields[t];
				if(fields == null)
				{
					fields = FindFields(t, false);
					_SerializedFields[t] = fields;
				}
				return fields;
			}
		}

		public static MemberInfo[] FindCollectionFields(Type t)
		{
			lock(_CollectionFields)
			{
				MemberInfo[] fields = (MemberInfo[])_CollectionFields[t];
				if(fields == null)
				{
					fields = FindFields(t, true);
					_CollectionFields[t] = fields;
				}
				return fields;
			}
		}

		public static ConstructorInfo FindPrimaryKeyConstructor(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
		}
	}
}
