/*
 * Converts typed field values to and from strings for XML persistence, saves and restores a
 * starting ID per serializable type, and rebuilds SerializableObject graphs from an XML document.
 * XmlHelper.ToString writes values in the invariant culture, and ToObject reverses that with a
 * retry in the current culture. XmlLoader.Load maps the document's type list to Types, builds each
 * object and its nested collections through LoadObject, and defers references to objects not yet
 * loaded. It then resolves those references and hands each gathered collection its result list.
 * Loaded objects are registered in the per-type ObjectCache, and every later lookup during the
 * load depends on that shared state.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Globalization;

using Selrefen.Common;
using Selrefen.Controls;

using System.Drawing;
using System.Text.RegularExpressions;

namespace Selrefen.Objects
{
	public class XmlHelper
	{
		public static string NameOfType(Type t)
		{
			// Nested types have '+' in FullName, so "A.Outer+Inner" becomes "A.Outer.Inner"; this
			// string is the key that XmlIDs and XmlLoader use to match types.
			return t.FullName.Replace('+', '.');
		}

		public static string XmlNameOfType(Type t)
		{
			// Replaces the dots as well, so "A.Outer+Inner" becomes "A_Outer_Inner".
			return NameOfType(t).Replace('.', '_');
		}

		private static object ToObjectCulture(string value, Type expectedType, CultureInfo culture)
		{
			// Types are tested in a fixed order and any unlisted type throws at the end. The bool,
			// TimeSpan, enum, char and Guid branches do not use the culture.
			if(expectedType == typeof(int))
				return Int32.Parse(value, culture.NumberFormat);

			if(expectedType == typeof(string))
				return value;

			if(expectedType == typeof(DateTime))
			{
				// A string made only of digits is read as a tick count, which is the form ToString
				// writes; "0" gives new DateTime(0). Any other text is parsed as a formatted date.
				if(Regex.IsMatch(value, @"^\d+$"))
					return new DateTime(Int64.Parse(value, culture.NumberFormat));
				else
					return DateTime.Parse(value, culture.DateTimeFormat);
			}

			if(expectedType == typeof(long))
				return Int64.Parse(value, culture.NumberFormat);

			if(expectedType == typeof(bool))
				return Boolean.Parse(value);

			if(expectedType == typeof(TimeSpan))
				return TimeSpan.Parse(value);

			if(expectedType.IsEnum)
			{
				try
				{
					// An unknown enum name falls back to the first element returned by
					// Enum.GetValues instead of throwing.
					return Enum.Parse(expectedType, value);
				}
				catch
				{
					return Enum.GetValues(expectedType).GetValue(0);
				}
			}

			if(expectedType == typeof(char))
				return value[0];

			if(expectedType == typeof(double))
				return Double.Parse(value, culture.NumberFormat);

			if(expectedType == typeof(short))
				return Int16.Parse(value, culture.NumberFormat);

			if(expectedType == typeof(byte))
				return Byte.Parse(value, culture.NumberFormat);

			if(expectedType == typeof(Guid))
				return new Guid(value);

			if(expectedType == typeof(Rectangle))
			{
				// Expects "x,y,width,height", the same layout that ToString writes; "1,2,30,40"
				// gives X=1, Y=2, Width=30, Height=40. Fewer than four pieces throws.
				string[] pieces = value.Split(',');
				return new Rectangle(
						Int32.Parse(pieces[0], culture),
						Int32.Parse(pieces[1], culture),
						Int32.Parse(pieces[2], culture),
						Int32.Parse(pieces[3], culture));
			}

			if(expectedType == typeof(Color))
				return ControlUtils.ParseColor(value);

			throw new Exception(string.Format("Unknown type {0}: Could not convert \"{1}\"", expectedType.ToString(), value));
		}

		public static object ToObject(string value, Type expectedType)
		{
			try
			{
				// If the current-culture retry also fails, that exception propagates to the
				// caller.
				return ToObjectCulture(value, expectedType, CultureInfo.InvariantCulture);
			}
			catch
			{
				// If this conversion failed, then we'll try it again just to see if it is recoverable since
				// we may have serialized using the culture on another machine

				return ToObjectCulture(value, expectedType, CultureInfo.CurrentCulture);
			}
		}

		public static string ToString(object value)
		{
			if(value == null)
				return "";

			// Serializable objects are written as their primary key, and LoadFields reads that key
			// back with Int32.Parse.
			if(value is SerializableObject)
				return ((SerializableObject)value).PrimaryKey.ToString();

			Type t = value.GetType();
			CultureInfo c = CultureInfo.InvariantCulture;

			if ( t == typeof(int) )
				return ((int)value).ToString( c.NumberFormat );
			if ( t == typeof(string) )
				return (string)value;
			if ( t == typeof(DateTime) )
				return ((DateTime)value).Ticks.ToString( c.NumberFormat );
			if ( t == typeof(short) )
				return ((short)value).ToString( c.NumberFormat );
			if ( t == typeof(long) )
				return ((long)value).ToString( c.NumberFormat );
			if ( t == typeof(double) )
				return ((double)value).ToString( c.NumberFormat );
			if ( t == typeof(Rectangle) )
			{
				Rectangle r = (Rectangle)value;
				return string.Format( c, "{0},{1},{2},{3}", r.X, r.Y, r.Width, r.Height );
			}

			if ( t == typeof( Color ) )
				return ControlUtils.ColorToString((Color)value);

			// Types without a branch here use their own ToString.
			return value.ToString();
		}
	}

	public class XmlIDs
	{
		private XmlIDs()
		{
		}

		/// <summary>
		/// Writes one element under "root" for each SerializableObject subclass that
		/// NonRootAttribute.IsRoot accepts, named by NameOfType and holding that type's cache
		/// StartingID.
		/// </summary>
		public static void Save(string fileName, params Assembly[] assemblies)
		{
			XmlDocument doc = new XmlDocument();

			// Root Element
			doc.AppendChild(doc.CreateElement("root"));

			foreach(Assembly assembly in assemblies)
			{
				foreach(Type t in assembly.GetTypes())
				{
					if(t.IsSubclassOf(typeof(SerializableObject)))
					{
						if(NonRootAttribute.IsRoot(t))
						{
							XmlNode node = doc.DocumentElement.AppendChild(
									doc.CreateNode(XmlNodeType.Element, XmlHelper.NameOfType(t), null)
								);

							node.InnerText = ObjectCache.CacheForType(t).StartingID.ToString();
						}
					}
				}
			}

			doc.Save(Utils.EnsureFolderExists(fileName));
		}

		/// <summary>
		/// A missing file leaves every starting ID unchanged. The name table covers all
		/// SerializableObject subclasses, not only root ones, and any parse error is swallowed, so
		/// elements applied before the failure stay applied.
		/// </summary>
		public static void Load(string fileName, params Assembly[] assemblies)
		{
			if(!File.Exists(fileName))
				return;

			Hashtable types = new Hashtable();
			foreach(Assembly assembly in assemblies)
			{
				foreach(Type t in assembly.GetTypes())
				{
					if(t.IsSubclassOf(typeof(SerializableObject)))
						types[XmlHelper.NameOfType(t)] = t;
				}
			}

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(fileName);

				XmlNode root = doc["root"];
				foreach(XmlNode node in root.ChildNodes)
				{
					string t = node.Name;
					int id = Int32.Parse(node.InnerText);

					Type collectionOfType = (Type)types[t];
					// An element naming an unknown type is logged and skipped, and the rest of the
					// file is still read.
					if(collectionOfType == null)
					{
						using(Log log = Log.Open("Errors"))
							log.WriteLine("Could not set starting ID for type \"{0}\"; type not found", t);
						continue;
					}

					ObjectCache.CacheForType(collectionOfType).StartingID = id;
				}
			}
			catch
			{
			}
		}
	}

	[Author(Authors.NateObnolia)]
	[CreationDate("11/25/2004")]
	public class XmlLoader
	{
		/// <summary>
		/// Pairs a type with its primary-key constructor, so the lookup happens once per type entry
		/// rather than once per object.
		/// </summary>
		private class LoadedType
		{
			public Type Type;
			public ConstructorInfo Constructor;

			public LoadedType(Type t)
			{
				Type = t;
				Constructor = SerializableObject.FindPrimaryKeyConstructor(t);
			}
		}

		/// <summary>
		/// A deferred assignment. Key is an int ID for a single-object field, or the collection's
		/// XmlNode for a collection field.
		/// </summary>
		private class Reference
		{
			public SerializableObject Object;
			public FieldInfo Field;
			public object Key;

			public Reference(SerializableObject obj, FieldInfo fi, object key)
			{
				Object = obj;
				Field = fi;
				Key = key;
			}
		}

		/// <summary>
		/// _TypeNames maps NameOfType strings to Types. _SerializableFields caches each type's
		/// field list across loads.
		/// </summary>
		private Hashtable _TypeNames = new Hashtable();
		private Hashtable _SerializableFields = new Hashtable();

		public XmlLoader(params Assembly[] assemblies)
		{
			CacheTypes(assemblies);
		}

		private void CacheTypesForAssembly(Assembly assembly)
		{
			foreach(Type t in assembly.GetTypes())
			{
				if(t.IsSubclassOf(typeof(SerializableObject)))
					_TypeNames[XmlHelper.NameOfType(t)] = t;
			}
		}

		private void CacheTypes(params Assembly[] assemblies)
		{
			foreach(Assembly assembly in assemblies)
				CacheTypesForAssembly(assembly);
		}

		public ArrayList Load(string fileName)
		{
			// A missing or zero-length file returns null, whereas the stream overload returns an
			// empty list for malformed XML.
			if(!File.Exists(fileName) || new FileInfo(fileName).Length == 0)
				return null;

			using(FileStream fs = File.OpenRead(fileName))
				return Load(fs);
		}

		private void LoadFields(Type type, SerializableObject obj, XmlNode node, ArrayList toResolve)
		{
			MemberInfo[] members = (MemberInfo[])_SerializableFields[type];

			if(members == null)
			{
				members = SerializableObject.FindSerializedFields(type);
				_SerializableFields[type] = members;
			}

			// Records which attributes were consumed, including __id, so that any leftovers can be
			// passed to IDeserializeInvalidFields afterwards.
			Hashtable attributesLoaded = new Hashtable();

			XmlAttribute attrPrimaryKey = node.Attributes["__id"];
			if(attrPrimaryKey != null)
				attributesLoaded[attrPrimaryKey] = null;

			foreach(FieldInfo fi in members)
			{
				// A field with no matching attribute keeps whatever value the constructor gave it.
				XmlAttribute attrField = node.Attributes[fi.Name];

				if(attrField != null)
				{
					attributesLoaded[attrField] = null;

					string value = attrField.InnerText;

					if(fi.FieldType.IsSubclassOf(typeof(SerializableObject)))
					{
						// Serializable fields will be serialized with their ID

						if(value == "")
						{
							// An empty value clears the reference.
							ObjectIndex.SetValue(obj, fi, null);
						}
						else
						{
							int id = Int32.Parse(value);

							// A target not yet cached, for example one that appears later in the
							// file, is queued for the resolution pass with its int ID.
							SerializableObject cached = ObjectCache.CacheForType(fi.FieldType).Lookup(id);

							if(cached == null)
								toResolve.Add(new Reference(obj, fi, id));
							else
								ObjectIndex.SetValue(obj, fi, cached);
						}
					}
					else
					{
						try
						{
							ObjectIndex.SetValue(obj, fi, XmlHelper.ToObject(value, fi.FieldType));
						}
						catch(Exception e)
						{
							// A value that fails conversion leaves the field as constructed and
							// marks the object dirty; the error is logged rather than ending the
							// load.
							obj.MarkDirty();

							GlobalExceptionHandler.LogException(string.Format("Unable to load field \"{0}\" for object \"{1}\" (value = \"{2}\")", fi.Name, type.Name, value), e, true);
						}
					}
				}
			}

			if(attributesLoaded.Count != node.Attributes.Count)
			{
				IDeserializeInvalidFields df = obj as IDeserializeInvalidFields;

				if(df != null)
				{
					foreach(XmlAttribute attr in node.Attributes)
					{
						if(!attributesLoaded.ContainsKey(attr))
							df.DeserializeField(attr.Name, attr.InnerText);
					}
				}
			}
		}

		/// <summary>
		/// Builds one object from its node, registers it in the cache and recurses into owned
		/// collections. For cached types, an __id already in the cache makes the object take
		/// cache.NextID and be marked dirty at the end. An unused __id is passed to CheckID and
		/// then applied, and a missing __id takes NextID. Non-cached types get no key here.
		/// </summary>
		private SerializableObject LoadObject(Type t, ConstructorInfo ci, XmlNode node, Hashtable resultCollections, ArrayList objectsLoaded, ArrayList toResolve)
		{
			SerializableObject obj;

			ObjectCache cache = ObjectCache.CacheForType(t);
			bool validId = false;

			if( NonCachedAttribute.IsCached( t ) )
			{
				XmlAttribute attr = node.Attributes["__id"];
				if(attr != null)
				{
					int id = int.Parse(attr.InnerText);

					SerializableObject cached = cache.Lookup(id);

					if( cached != null )
					{
						obj = (SerializableObject)ci.Invoke(Utils.EmptyObjects);
						obj.SetPrimaryKey(cache.NextID);
						validId = true;
					}
					else
					{
						cache.CheckID(id);
						obj = (SerializableObject)ci.Invoke(Utils.EmptyObjects);
						obj.SetPrimaryKey(id);
					}
				}
				else
				{
					obj = (SerializableObject)ci.Invoke(Utils.EmptyObjects);
					obj.SetPrimaryKey(cache.NextID);
				}
			}
			else
			{
				obj = (SerializableObject)ci.Invoke(Utils.EmptyObjects);
			}

			// objectsLoaded receives parents before their nested children.
			objectsLoaded.Add(obj);

			LoadFields(t, obj, node, toResolve);

			// Caching happens before collections are loaded, so nested children whose fields point
			// back at this object find it in the cache straight away.
			cache.Cache(obj);

			foreach(FieldInfo fi in SerializableObject.FindCollectionFields(t))
			{
				XmlNode collNode = node[fi.Name];

				// Absent or empty collection nodes leave the collection untouched.
				if(collNode != null && collNode.ChildNodes.Count != 0)
				{
					if(typeof(SerializableObjectReferenceCollection).IsAssignableFrom(fi.FieldType))
					{
						// We need to resolve references once all objects are completely loaded
						toResolve.Add(new Reference(obj, fi, collNode));
					}
					else if(typeof(SerializableStringCollection).IsAssignableFrom(fi.FieldType))
					{
						SerializableStringCollection col = ObjectIndex.GetValue(obj, fi) as SerializableStringCollection;

						ArrayList stringResults = new ArrayList();
						foreach(XmlNode childNode in collNode.ChildNodes)
							stringResults.Add(childNode.Attributes["__value"].InnerText);

						col.SetResults(stringResults);
					}
					else
					{
						SerializableObjectCollection col = ObjectIndex.GetValue(obj, fi) as SerializableObjectCollection;

						Type type = col.CollectionOfType;
						ConstructorInfo constructor = SerializableObject.FindPrimaryKeyConstructor(type);

						ArrayList results = new ArrayList();
						foreach(XmlNode childNode in collNode.ChildNodes)
						{
							// A child with only an __id makes the whole node a reference list, so
							// the node is deferred and the loop stops. The resolution pass later
							// overwrites this collection's entry, because both use the collection
							// object as the key.
							if(childNode.Attributes.Count == 1 && childNode.Attributes[0].Name == "__id")
							{
								// Reference to an object
								toResolve.Add(new Reference(obj, fi, collNode));
								break;
							}

							results.Add(LoadObject(type, constructor, childNode, resultCollections, objectsLoaded, toResolve));
						}

						resultCollections[col] = results;
					}
				}
			}

			// validId is set only in the duplicate-ID branch above.
			if(validId)
				obj.MarkDirty();

			return obj;
		}

		public ArrayList Load(Stream stream)
		{
			ArrayList unresolvedObjects = new ArrayList();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;

			try
			{
				// Malformed XML returns the still empty list.
				doc.Load(stream);
			}
			catch(XmlException)
			{
				return unresolvedObjects;
			}

			XmlNode root = doc["root"];

			Hashtable loadedTypes = new Hashtable();

			// Each child's element name is the alias that object nodes use, and its "name"
			// attribute is the NameOfType string. Unknown types are skipped, and their object
			// nodes are then ignored.
			foreach(XmlNode typeNode in root["types"].ChildNodes)
			{
				string name = typeNode.Attributes["name"].InnerText;

				Type t = (Type)_TypeNames[name];
				if(t == null)
					continue;

				LoadedType lt = new LoadedType(t);

				loadedTypes[typeNode.Name] = lt;
			}

			ArrayList toResolve = new ArrayList();

			Hashtable resultCollections = new Hashtable();

			foreach(XmlNode objectNode in root["objects"].ChildNodes)
			{
				LoadedType lt = (LoadedType)loadedTypes[objectNode.Name];

				if(lt != null)
					LoadObject(lt.Type, lt.Constructor, objectNode, resultCollections, unresolvedObjects, toResolve);
			}

			// By this point every object in the document is cached, so lookups that failed during
			// construction can now succeed.
			foreach(Reference r in toResolve)
			{
				object key = r.Key;

				if(key is XmlNode)
				{
					// This is a reference collection

					XmlNode collNode = (XmlNode)key;

					object o = ObjectIndex.GetValue(r.Object, r.Field);

					SerializableObjectReferenceCollection li = o as SerializableObjectReferenceCollection;
					SerializableObjectCollection dlo = o as SerializableObjectCollection;

					Type type = (li != null ? li.CollectionOfType : dlo.CollectionOfType);

					ArrayList results = new ArrayList();

					// Children with a missing or unparsable __id, or an ID absent from the cache,
					// are dropped silently.
					foreach(XmlNode node in collNode.ChildNodes)
					{
						try
						{
							int id = int.Parse(node.Attributes["__id"].InnerText);

							SerializableObject obj = ObjectCache.CacheForType(type).Lookup(id);
							if(obj != null)
								results.Add(obj);
						}
						catch
						{
						}
					}

					// Sorting relies on the loaded objects' own comparison.
					results.Sort();

					resultCollections[o] = results;
				}
				else
				{
					// An ID that is still uncached assigns null.
					ObjectIndex.SetValue(r.Object, r.Field, ObjectCache.CacheForType(r.Field.FieldType).Lookup((int)r.Key));

					// The field changed after the object was cached, so its per-field index is
					// refreshed.
					ObjectIndex cache = ObjectCache.CacheForType(r.Object.GetType()).IndexForField(r.Field.Name);
					if(cache != null)
						cache.Cache(r.Object);

					if(r.Object.IsDirty)
						r.Object.MarkDirty();
				}
			}

			// Results are applied last, so each collection receives its final list only once.
			foreach(DictionaryEntry de in resultCollections)
			{
				SerializableObjectReferenceCollection li = de.Key as SerializableObjectReferenceCollection;
				SerializableObjectCollection dlo = de.Key as SerializableObjectCollection;
				ArrayList results = de.Value as ArrayList;

				if(li != null)
					li.SetResults(results);
				else
					dlo.SetResults(results);
			}

			// Returns every constructed object, nested collection members included, in creation
			// order.
			return unresolvedObjects;
		}
	}
}
