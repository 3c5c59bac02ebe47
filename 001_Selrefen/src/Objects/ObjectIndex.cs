using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;

using Selrefen.Common;

namespace Selrefen.Objects {
    /// <summary>
    /// Indexes cached objects on their values by a particular field.
    /// </summary>
    [Author(Authors.LorraRel)]
    [CreationDate("1/1/2005")]
    public class ObjectIndex {
        private Type       _ObjectType;
        private string     _FieldName;
        private FieldInfo  _Field;

        /// <summary>
        /// Wraps an object, so we can sort its parent list by its value.
        /// </summary>
        protected class CachedList : IComparable {
            /// <summary>
            /// The value of the objects in the list.
            /// </summary>
            public object   Value;
            /// <summary>
            /// A list of cached objects with this value on the field.
            /// </summary>
            public ArrayList   List = new ArrayList();

            /// <summary>
            /// Creates a new cache index wrapper.
            /// </summary>
            /// <param name="value">The value of the objects in the list.</param>
            public CachedList( object value ) {
                Value = value;
            }

            /// <summary>
            /// Compares that cache list to this one.
            /// Will return 0 if the values are not comparable.
            /// </summary>
            /// <param name="obj">The other object to compare to.</param>
            /// <returns>Less than, equal, or greater than zero.</returns>
            public int CompareTo( object obj ) {
                IComparable Me    = Value as IComparable;
                if (Me == null)
                    return 0;
                IComparable Other = ((CachedList)obj).Value as IComparable;
                return Me.CompareTo(Other);
            }
        }

 
        private Hashtable _ByValue  = new Hashtable();
        private Hashtable _ByObject = new Hashtable();

        /// <summary>
        /// Creates a new index around a field.
        /// </summary>
        /// <param name="objectType">The type of object to index.</param>
        /// <param name="field">The field to index on.</param>
        public ObjectIndex( Type objectType, FieldInfo field ) {
            // Validate the arguments.
            if (objectType == null || !objectType.IsSubclassOf(typeof(SerializableObject)))
                throw new ArgumentException("Cannot index objects not derived from SerializableObject.", "objectType");
 
            _ObjectType = objectType;

            // Validate the field info.
            if (field == null)
                throw new ArgumentNullException("field", "A valid field must be supplied to the index.");
            _Field      = field;
            _FieldName  = field.Name;
        }

        /// <summary>
        /// Gets the type of object this index caches.
        /// </summary>
        public Type ObjectType {
            get {
                return _ObjectType;
            }
        }

        /// <summary>
        /// Gets the name of the field to index on.
        /// </summary>
        public string FieldName {
            get {
                return _FieldName;
            }
        }

        /// <summary>
        /// Gets the field info of the field to index on.
        /// </summary>
        public FieldInfo Field {
            get {
                return _Field;
            }
        }

        /// <summary>
        /// Gets the inner collection of cache list objects, which is indexed by value.
        /// </summary>
        protected IDictionary InnerByValue {
            get {
                return _ByValue;
            }
        }

        /// <summary>
        /// Gets the inner collection of cache list objects, which is indexed by the
        /// object being cached.
        /// </summary>
        protected IDictionary InnerByObject {
            get {
                return _ByObject;
            }
        }

        /// <summary>
        /// Finds the value in the index, and returns the corresponding cache list.
        /// </summary>
        /// <param name="value">The value to find.</param>
        /// <returns>The cached list.</returns>
        protected CachedList Find( object value ) {
            // Translate the value.
            value = TranslateValue(value);

            // Attempt to load up the object.
            CachedList result = (CachedList)_ByValue[value];
            if (result != null)
                return result;

            // Create a new cache list.
            result = new CachedList(value);
            _ByValue[value] = result;

            return result;
        }

        /// <summary>
        /// Called when attempting to cache an object, to validate the object type.
        /// </summary>
        /// <param name="o">The object to validate.</param>
        protected virtual void ValidateObject( SerializableObject o ) {
            // Ensure we don't attempt to cache a null object.
            if (o == null)
                throw new ArgumentNullException("o", "Null objects cannot be cached.");

            // Verify the type.
            if (o.GetType() != _ObjectType) {
                throw new System.Exception("Object cannot be cached, because it is not of the correct type.");
            }
        }

        /// <summary>
        /// Called when attempting to lookup an object, to validate the value type.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        protected virtual void ValidateValue( object value ) {
            if (value == null)
                return;

            if (!_Field.FieldType.IsInstanceOfType(value))
                throw new ArgumentException("Invalid search parameter.", "value");
        }

        /// <summary>
        /// Gets the value for an object, which uses this index's object type and field name.
        /// </summary>
        /// <param name="o">The object to obtain the value from.</param>
        /// <returns>The value of the object.</returns>
        protected virtual object GetValue( SerializableObject o ) {
            return GetValue ( o, _Field );
        }

        /// <summary>
        /// Obtains a member value from an object.
        /// </summary>
        /// <param name="obj">The object to obtain the value from.</param>
        /// <param name="field">The field to obtain the value of.</param>
        /// <returns>The member's value.</returns>
        public static object GetValue( object obj, FieldInfo field ) {
            return FormatterServices.GetObjectData(obj, new MemberInfo[] { field })[0];
        }

        /// <summary>
        /// Sets a member value of an object.
        /// </summary>
        /// <param name="obj">The object to set the member value of.</param>
        /// <param name="field">The field to set the member value of.</param>
        /// <param name="val">The new value of the member.</param>
        public static void SetValue( object obj, FieldInfo field, object val ) {
            FormatterServices.PopulateObjectMembers(obj, new MemberInfo[] { field }, new object[] { val });
        }

        /// <summary>
        /// Called when translating a value before it is cached, since DBNull and null
        /// are the same and C# doesn't like the DBNull type.
        /// </summary>
        /// <param name="value">The value to translate.</param>
        /// <returns></returns>
        protected virtual object TranslateValue( object value ) {
            // Convert null to DBNull.
            return (value == null ? DBNull.Value : value);
        }

        /// <summary>
        /// Caches an object for quick retrieval.  Thread Safe.  Does NOT replace access
        /// to the database.
        /// </summary>
        /// <param name="o">The object to cache.</param>
        /// <returns>True if something was actually inserted.</returns>
        public bool Cache( SerializableObject o ) {
            ValidateObject(o);
            lock (ObjectCache.GlobalLock ) {
                return OnCache(o);
            }
        }

        /// <summary>
        /// Called to add an object into the cache, after a cache request is validated
        /// and the global lock is aquired.
        /// </summary>
        /// <param name="o">The object to cache.</param>
        /// <returns>True if something was actually inserted.</returns>
        protected virtual bool OnCache( SerializableObject o ) {
            // Figure out if it is already cached.
            object value = TranslateValue(this.GetValue(o));
            bool   newObj = !_ByObject.ContainsKey(o);

            // Forget this object.
            if (!newObj)
                Forget(o);

            // Get a list, and add this object.
            CachedList list = Find(value);
            list.List.Add(o);

            // Re-cache us.
            _ByObject[o] = list;

            return true;
        }
 
        /// <summary>
        /// Looks for objects in the cache, returning an empty ArrayList if none exist.  Thread Safe.
        /// </summary>
        /// <param name="value">The value for objects to have.</param>
        /// <returns>An ArrayList containing instances of the cached objects.</returns>        
        public ICollection Lookup( object value ) {
            ValidateValue(value);
            value = TranslateValue(value);
            lock (ObjectCache.GlobalLock) {
                return OnLookup(value);
            }
        }

        /// <summary>
        /// Called to get the list of objects that have a value, after translating
        /// the value, validating it, and aquiring the global lock.
        /// </summary>
        /// <param name="value">The value for objects to have.</param>
        /// <returns>An ICollection of cached objects.</returns>
        protected virtual ICollection OnLookup( object value ) {
            // First, try to find an exact match.
            CachedList list = (CachedList)_ByValue[value];
            if (list == null) {
                // There are no objects in this list.
                list = new CachedList(value);
                _ByValue[value] = list;
            }

            // Return a copy of what was found, which could be the empty list.
            return new ArrayList(list.List);
        }
        
        /// <summary>
        /// Gets a copy of the list, sorted by value.
        /// </summary>
        /// <returns></returns>
		protected ArrayList SortedValues() {
            ArrayList result;
            lock (ObjectCache.GlobalLock) {
                result = new ArrayList(_ByValue.Values);
            }
            result.Sort();
            return result;
        }

        /// <summary>
        /// Gets the first matching object from the cache.
        /// </summary>
        /// <param name="value">The value for the object to have.</param>
        /// <returns>The first matching cached object, or null if none exists.</returns>
        public SerializableObject LookupFirst( object value ) {
            ValidateValue(value);
            return OnLookupFirst(TranslateValue(value));
        }

        /// <summary>
        /// Called on LookupFirst, after the value is validated and translated, and aquires a lock on
        /// the global lock.
        /// </summary>
        /// <param name="value">The value for the object to have.</param>
        /// <returns>The first matching SerializableObject, or null if there isn't one.</returns>
        protected virtual SerializableObject OnLookupFirst( object value ) {
            lock (ObjectCache.GlobalLock) {
                // Attempt to load up an object.
                CachedList list = (CachedList)_ByValue[value];
                if (list == null || list.List.Count == 0)
                    return null;

                // Needs to be casted...
                return (SerializableObject) list.List[0];
            }
        }

        /// <summary>
        /// Removes an object from the cache.  Thread-Safe.
        /// </summary>
        /// <param name="o">The object to remove.</param>
        public void Forget( SerializableObject o ) {
            ValidateObject(o);
            lock (ObjectCache.GlobalLock) {
                OnForget(o);
            }
        }

        /// <summary>
        /// Called to remove an item from the list, after validation and aquiring a
        /// lock oin the global lock.
        /// </summary>
        /// <param name="o">The object to remove.</param>
        protected virtual void OnForget( SerializableObject o ) {
            // Get the list.
            CachedList list = (CachedList)_ByObject[o];
            if (list == null)
                return;

            // Remove it.
            list.List.Remove(o);
            _ByObject.Remove(o);

            // Remove the list, if theres nothing left in it.
            if (list.List.Count == 0)
                _ByValue.Remove(list.Value);
        }
    }
}
