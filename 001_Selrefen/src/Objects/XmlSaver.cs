/*
 * Collects a graph of serializable objects and writes them to XML, grouped by their runtime type.
 * AddObject walks each accepted object's object fields and reference collections recursively,
 * filing every object under a per-type record that also holds a unique XML element name.
 * Save(Stream) then sorts those records and emits a "types" section mapping element names to type
 * names, followed by an "objects" section with one element per object. Save raises SaveProgress
 * before any work and after each type and object, so a handler can read Progress or cancel.
 * Save(string) wraps this with a temporary file so a cancelled or failed save leaves an existing
 * file in place.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

using Selrefen.Common;

namespace Selrefen.Objects
{
    [CreationDate("11/25/2004")]
    [Author( Authors.LorraRel )]
    public class XmlSaver
    {
        // fields
        private Hashtable _ByType = new Hashtable();
        /// <summary>
        /// Maps each assigned XML element name to its TypeInfo, so two types whose XML names
        /// collide still get distinct element names.
        /// </summary>
        private Hashtable _TypeNames = new Hashtable();
        /// <summary>
        /// Acts as a visited set keyed by object; only the keys matter, and the stored value is
        /// always null.
        /// </summary>
        private Hashtable _Objects = new Hashtable();
        // get an arraylist wit hall the objects of a type
        private ArrayList ByType(Type t)
        {
            // Lazily creates the TypeInfo. If another type has already claimed the XML name,
            // digits are appended starting at 1. For example, if "Item" is taken, the next tries
            // are "Item1", then "Item2", until a free name is found.
            TypeInfo ti = (TypeInfo)_ByType[ t ];
            if( ti == null )
            {
                ti = new TypeInfo();
                _ByType[ t ] = ti;

                string Name = XmlHelper.XmlNameOfType( t );
                int num = 1;
                string s = Name;
                while( _TypeNames[ s ] != null )
                {
                    s = String.Format( "{0}{1}", Name, num++ );
                }
                _TypeNames[ s ] = ti;
                ti.Type = t;
                ti.TypeName = s;
            }
            return ti.Objects;
        }
        // add an object that should be saved
        public void AddObject(SerializableObject o)
        {
            // Marking the object as visited before recursing lets cyclic references end. Rejected
            // objects are not recorded, so they are checked again, and the event is raised again,
            // each time they are reached.
            if( o == null || _Objects.ContainsKey( o ) )
                return;
            if( !ShouldSerializeObject(o) )
                return;
            _Objects[ o ] = null; // jic
            Type t = o.GetType();
            ByType( t ).Add( o );
            FieldInfo fi;
            // find all member fields
            foreach( MemberInfo mi in SerializableObject.FindSerializedFields( t ) )
            {
                fi = (FieldInfo)mi;
                if( typeof( SerializableObject ).IsAssignableFrom( fi.FieldType ) )
                {
                    // add them.
                    AddObject( (SerializableObject)ObjectIndex.GetValue( o, fi ) );
                }
            }
            ICollection ie;
            // find all collection fields
            foreach( MemberInfo mi in SerializableObject.FindCollectionFields( t ) )
            {
                fi = (FieldInfo)mi;
                if( typeof( SerializableObjectReferenceCollection ).IsAssignableFrom( fi.FieldType ) )
                {
                    ie = ObjectIndex.GetValue( o, fi ) as ICollection;
                    // add them.
                    foreach( SerializableObject so in ie )
                    {
                        AddObject( so );
                    }
                }
            }
        }

        private bool ShouldSerializeObject(SerializableObject o)
        {
            // The cheap checks run first, so ShouldSerialize handlers only see objects that are
            // not deleted and are of a root type.
            if( o.IsDeleted )
                return false;
            if( !NonRootAttribute.IsRoot( o.GetType() ) )
                return false;
            ShouldSerializeEventArgs e = new ShouldSerializeEventArgs( o );
            OnShouldSerialize( e );
            return !e.Cancel;
        }

        public event ShouldSerializeEventHandler ShouldSerialize;

        protected virtual void OnShouldSerialize(ShouldSerializeEventArgs e)
        {
            // if there are no subscribers, the value
            // of ShouldSerialize will be null
            if (ShouldSerialize != null)
                ShouldSerialize(this, e);
        }

        /// <summary>
        /// Resets all collected objects and progress so the same saver can build a new set.
        /// </summary>
        public void Clear()
        {
            _ByType.Clear();
            _TypeNames.Clear();
            _Objects.Clear();
            _Total = _Saved = 0;
        }

        /// <summary>
        /// Writes the object's PrimaryKey as a "__id" attribute. This is what reference-collection
        /// items use to point back to a top-level object.
        /// </summary>
        private void SaveId(SerializableObject o, XmlDocument doc, XmlNode node)
        {
            XmlAttribute xa = (XmlAttribute)doc.CreateNode( XmlNodeType.Attribute, "__id", null );
            xa.InnerText = o.PrimaryKey.ToString();
            node.Attributes.Append( xa );
        }
        /// <summary>
        /// GetObjectData returns the values in the same order as the member array, so index i pairs
        /// each field name with its value. This yields one attribute per field, named after the
        /// field.
        /// </summary>
        private void SaveFields(Type t, SerializableObject o, XmlDocument doc, XmlNode node)
        {
            MemberInfo[] mi = SerializableObject.FindSerializedFields( t );
            object[] values =
                FormatterServices.GetObjectData( o, mi );
            for( int i = 0 ; i < mi.Length ; i++ )
            {
                XmlAttribute xa = (XmlAttribute)doc.CreateNode( XmlNodeType.Attribute, mi[ i ].Name, null );
                xa.InnerText = XmlHelper.ToString( values[ i ] );
                node.Attributes.Append( xa );
            }
        }

        /// <summary>
        /// Builds the element, appends it to toNode and returns it. This method is also called
        /// recursively for embedded collection items, which use the name "item".
        /// </summary>
        private XmlNode ObjectToNode(SerializableObject o, string name, XmlDocument doc, XmlNode toNode)
        {
            Type t = o.GetType();
            XmlNode tn = doc.CreateNode( XmlNodeType.Element, name, null );
            // write the unique id
            if( NonRootAttribute.IsRoot( t ) )
                SaveId( o, doc, tn );
            // write the common fields
            SaveFields( t, o, doc, tn );
            // now write the collection ones
            MemberInfo[] mi = SerializableObject.FindCollectionFields( t );
            object[] values = FormatterServices.GetObjectData( o, mi );
            for( int i = 0 ; i < mi.Length ; i++ )
            {
                ICollection ic = values[ i ] as ICollection;
                // Empty collections produce no element at all, so a missing element stands for an
                // empty collection.
                if( ic.Count != 0 ) // only save none empty collections
                {
                    XmlNode xn = doc.CreateNode( XmlNodeType.Element, mi[ i ].Name, null );
                    Type ct = ((FieldInfo)mi[ i ]).FieldType;
                    if( typeof( SerializableObjectReferenceCollection ).IsAssignableFrom( ct ) )
                    {
                        // in this case, we simply reference the object.
                        foreach( SerializableObject so in ic )
                        {
                            XmlNode xsn = doc.CreateNode( XmlNodeType.Element, "item", null );
                            SaveId( so, doc, xsn );
                            xn.AppendChild( xsn );
                        }
                    }
                    else if( typeof( SerializableStringCollection ).IsAssignableFrom( ct ) )
                    {
                        // in this case, we only save the string, no node
                        foreach( string s in ic )
                        {
                            XmlNode xsn = doc.CreateNode( XmlNodeType.Element, "item", null );
                            XmlAttribute xa = (XmlAttribute)doc.CreateNode( XmlNodeType.Attribute, "__value", null );
                            xa.InnerText = s;
                            xsn.Attributes.Append( xa );
                            xn.AppendChild( xsn );
                        }
                    }
                    else if( typeof( SerializableObjectCollection ).IsAssignableFrom( ct ) )
                    {
                        // in this case, we embed the complete node.
                        foreach( SerializableObject so in ic )
                        {
                            ObjectToNode( so, "item", doc, xn );
                        }
                    }
                    // attach the finished node to our node
                    tn.AppendChild( xn );
                }
            }
            // append the finished node
            toNode.AppendChild( tn );
            return tn;
        }

        // keep track of save progress
        private class TypeInfo : IComparable
        {
            public Type Type;
            public string TypeName;
            public ArrayList Objects = new ArrayList();
            public int CompareTo(object obj)
            {
                TypeInfo o = obj as TypeInfo;
                // A non-TypeInfo argument makes this instance compare as greater.
                if( o == null )
                    return 1;
                return TypeName.CompareTo( o.TypeName );
            }
        }
        /// <summary>
        /// Counts the units of save work: one per type plus one per object. It is set in
        /// Save(Stream).
        /// </summary>
        private int _Total;
        private int _Saved;
        /// <summary>
        /// Returns an integer percentage. For example, with two types holding 3 and 5 objects,
        /// _Total is 4 + 6 = 10, and after the first type and its 3 objects, _Saved is 4, so
        /// Progress is 40.
        /// </summary>
        public int Progress 
        {
            get 
            { 
                if(_Total> 0 )
                    return _Saved * 100 / _Total;
                return 0;
            }
        }

        /// <summary>
        /// Set Cancel in a handler to abort the save. Nothing is written to the stream in that
        /// case, because the document is saved only at the end.
        /// </summary>
        public event CancelEventHandler SaveProgress;

        protected void OnSaveProgress(CancelEventArgs e)
        {
            if( SaveProgress != null )
                SaveProgress( this, e );
        }
        // save the worlds data to an open stream
        public bool Save(Stream stream)
        {
            CancelEventArgs cea = new CancelEventArgs();
            // Returns false without writing anything when no object was accepted.
            if( _ByType.Count == 0 )
                return false;
            XmlDocument doc = new XmlDocument();
            doc.AppendChild( doc.CreateElement( "root" ) );
            // create a section for the type names
            XmlNode types = doc.DocumentElement.AppendChild( doc.CreateNode( XmlNodeType.Element, "types", null ) );
            // create a section for the saved objets
            XmlNode objects = doc.DocumentElement.AppendChild( doc.CreateNode( XmlNodeType.Element, "objects", null ) );
            ArrayList al = new ArrayList( _ByType.Values );
            al.Sort();
            _Total = 0;
            _Saved = 0;
            // tally total number of objects + types
            foreach( TypeInfo ti in al )
            {
                _Total += ti.Objects.Count + 1;
            }
            // This first notification happens before any work, while Progress is still 0.
            OnSaveProgress( cea );
            if( cea.Cancel )
                return false;
            XmlNode n;
            foreach( TypeInfo ti in al )
            {
                n = types.AppendChild( doc.CreateNode( XmlNodeType.Element, ti.TypeName, null ) );
                n.Attributes.Append( (XmlAttribute)doc.CreateNode( XmlNodeType.Attribute, "name", null ) ).InnerText = XmlHelper.NameOfType( ti.Type );
                // ArrayList.Sort uses the objects' own IComparable implementation to order objects
                // within a type.
                ti.Objects.Sort();
                // update progress
                _Saved++;
                OnSaveProgress( cea );
                if( cea.Cancel )
                    return false;

                foreach( SerializableObject o in ti.Objects )
                {
                    // Each top-level object becomes an element named after its type's assigned XML
                    // name, placed under "objects".
                    ObjectToNode( o, ti.TypeName, doc, objects );
                    // update progress
                    _Saved++;
                    OnSaveProgress( cea );
                    if( cea.Cancel )
                        return false;
                }
            }
            doc.Save( stream );
            return true;
        }
        // save the worlds data to a specified file
        public bool Save( string fileName )
        {
            // With nothing to save, any existing file is removed rather than left with stale data.
            if( _ByType.Count == 0 )
            {
                if( File.Exists( fileName ) )
                    File.Delete( fileName );
                return false;
            }
            string fileTemp = fileName;
            // When the target exists, the new data goes to a sibling file with the extension
            // changed to ".temp" (for example, "world.xml" becomes "world.temp"). The original is
            // replaced only after a successful save.
            bool saveAsTemp = File.Exists( fileName );
            if( saveAsTemp )
                fileTemp = Path.ChangeExtension( fileTemp, ".temp" );
            bool saved = false;
            using( FileStream fs = File.Create( fileTemp ) )
            {
                saved = Save( fs );
            }
            // On success, the temporary file replaces the original. On cancel or empty output, the
            // temporary file is deleted and the original stays. If no original existed, the partly
            // created target is deleted.
            if( saveAsTemp )
                if( saved )
                {
                    File.Delete( fileName );
                    File.Move( fileTemp, fileName );
                }
                else
                    File.Delete( fileTemp );
            else if( !saved )
                File.Delete( fileName );
            return saved;

       }
    }


    /// <summary>
    /// Carries the candidate object to ShouldSerialize handlers. Setting Cancel to true excludes
    /// that object, and everything reachable only through it, from the save.
    /// </summary>
    public class ShouldSerializeEventArgs : CancelEventArgs
    {
        private SerializableObject _Object;
        public ShouldSerializeEventArgs(SerializableObject o)
        {
            _Object = o;
        }
        public SerializableObject Object
        {
            get { return _Object; }
        }
    }
}
