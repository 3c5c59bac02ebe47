using System;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.ObjectData
{
	/// <summary>
	/// Represents a "redirect" from one tag to another.
	/// </summary>
	[Author(Authors.TM)]
	[CreationDate("3/4/2005")]
	[TypeAffinity("Categories")]
	public class EventTagMapping : SerializableObject
	{
		[IndexField]
		int _NewId;

		protected EventTagMapping() { }

		/// <summary>mapping constructor</summary>
		public EventTagMapping(EventTag oldTag, EventTag newTag)
		{
			base.SetPrimaryKey(oldTag.PrimaryKey);
			this._NewId = newTag.PrimaryKey;
			Activate();
		}

		/// <summary>Lookup</summary>
		public static SerializableObject Lookup(int key)
		{
			EventTagMapping my	= (EventTagMapping)ObjectCache.CacheForType(typeof(EventTagMapping)).Lookup(key);
			if (my == null) return null;
			return ObjectCache.CacheForType(typeof(EventTag)).Lookup(my._NewId);
		}

		/// <summary>The old tag id</summary>
		public int OldTagId
		{
			get { return this.PrimaryKey; }
		}

		/// <summary>The new tag id</summary>
		public int NewTagId
		{
			get { return this._NewId; }
		}
	}

	[Author(Authors.TM)]
	[CreationDate("9/9/2004")]
	public class EventTagCollection : SerializableObjectReferenceCollection
	{
		internal EventTagCollection(CameraEvent	owner)
			: base(owner, typeof(EventTag))
		{
		}

		/// <summary>The camera event for which this set of tags was created</summary>
		public CameraEvent ForEvent
		{
			get	{ return (CameraEvent) this.Owner; }
		}

		/// <summary>OnSetResults</summary>
		protected override void OnSetResults()
		{
			base.OnSetResults();

			this.InnerList.Sort();
		}

		/// <summary>
		/// Inserts a new tag into the set of tags, sorting the tags along the way
		/// </summary>
		public int Insert(EventTag tag)
		{
			if (tag == null) return -1;

			string description = tag.Description;	// force to load the tag

			int indexOf = this.InnerList.IndexOf(tag);
			if (indexOf >= 0) return indexOf;

			for (int i=0; i<this.Count; ++i)
			{
				EventTag t		= (EventTag) this.InnerList[i];
				int comp	= t.CompareTo(tag);
				if (comp==0)
				{
					return i;
				}
				if (comp>=0)
				{
					this.InnerList.Insert(i,tag);
					base.MarkDirty();
					return i;
				}
			}

			return this.Add(tag);
		}
	}
}
