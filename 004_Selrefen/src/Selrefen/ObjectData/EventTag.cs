/*
 * Event tags are cached serializable objects with a description and an image name. A shared
 * Special tag, keyed -1, is taken from or put into the EventTag cache and sorts before every other
 * tag. FromDescription searches the cache's index on _Description and can create a missing tag.
 * EventTagCache checks its base cache first and falls back to EventTagMapping.
 */
namespace Selrefen.ObjectData {
	using System;

	using Selrefen.Common;
	using Selrefen.Objects;

	[ Author( Authors.Seldaren ) ]
	[ CreationDate( "9/9/2004" ) ]
	[ CacheType (typeof(EventTagCache)) ]
	[ TypeAffinity( "Categories" ) ]
	public class EventTag : SerializableObject {
		/// <summary>
		/// Primary key under which the Special tag is looked up and cached.
		/// </summary>
		private const int SPECIAL_KEY = -1;
		private static EventTag _Special;
		
		// Public interface
		public static EventTag Special {
			get {
				if ( _Special != null ) {
					return _Special;
				}
				// The first access looks up key -1 in the EventTag cache, where
				// EventTagCache.OnLookup may fall back to EventTagMapping; if that finds nothing,
				// a bare tag is built and given the key without Activate.
				_Special = (EventTag)ObjectCache.CacheForType( typeof(EventTag) ).Lookup( SPECIAL_KEY );
				if ( _Special == null ) {
					_Special = new EventTag();
					_Special.SetPrimaryKey( SPECIAL_KEY );
				}
				// Description and image are set even for a cached tag. Later calls return at the
				// check above, so this runs only on the first access.
				_Special.Description = "Special";
				_Special.ImageFileName = "star32";
				ObjectCache.CacheForType( typeof(EventTag) ).Cache( _Special );
				return _Special;
			}
		}
		public bool IsSpecial {
			get {
				// Reference equality with the shared instance.
				return this == Special;
			}
		}
		public string Description {
			get { return _Description; }
			set {
				if ( value != _Description ) {
					_Description = value;
					// The field name passed here matches the one FromDescription queries through
					// IndexForField.
					FieldChanged( "_Description" );
				}
			}
		}
		public string ImageFileName {
			get { return _ImageFileName; }
			set {
				if ( value != _ImageFileName ) {
					_ImageFileName = value;
					MarkDirty();
				}
			}
		}
		public static EventTag FromDescription( string tagDescription ) {
			return FromDescription( tagDescription, true );
		}
		public static EventTag FromDescription( string tagDescription, bool canCreate ) {
			// If several tags share a description, the first one the index returns wins.
			EventTag t = (EventTag)ObjectCache.CacheForType(typeof(EventTag)).IndexForField("_Description").LookupFirst( tagDescription );
			if ( t != null ) {
				return t;
			}
			if ( !canCreate ) {
				return null;
			}
			// The new tag has no image file name and is activated by the constructor.
			return new EventTag( tagDescription, null );
		}
		public override string ToString() {
			return _Description;
		}

		// Protected
		protected override int Compare( SerializableObject obj ) {
			EventTag other = (EventTag)obj;
			if ( other == this ) {
				return 0;
			}
			if ( IsSpecial ) {
				return -1;
			}
			if ( other.IsSpecial ) {
				return 1;
			}
			return _Description.CompareTo( other._Description );
		}		

		// Private
		[ IndexField ] private string _Description;
		private string _ImageFileName;
		protected EventTag() {}
		public EventTag( string tagDescription, string imageFileName ) {
			_Description = tagDescription;
			_ImageFileName = imageFileName;
		
			Activate();
		}
	}

	public class EventTagCache : ObjectCache {
		public EventTagCache( Type t ) : base( t ) {
		}
		
		/// <summary>
		/// Keys the base cache misses are resolved through EventTagMapping.Lookup.
		/// </summary>
		protected override SerializableObject OnLookup(int key) {
			SerializableObject result = base.OnLookup (key);
			if ( result != null ) {
				return result;
			}
			return EventTagMapping.Lookup( key );
		}
	}
}
