/*
 * Stores the settings of one camera input, either a local capture device or a network camera
 * addressed as "host:port", and builds the HTTP requests used to reach network cameras. Persistent
 * fields are saved through the SerializableObject base, and their setters call MarkDirty or
 * FieldChanged. Runtime-only state (owning camera, formats, connectors, connection flags, previews
 * and caches) is marked NonSerialized. The IP address, port and camera URL are derived lazily from
 * _DevicePath and cached, and each setter that affects them clears the matching cache so the next
 * read rebuilds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Net;

using Selrefen.Images;
using Selrefen.Common;
using Selrefen.Objects;
using Selrefen.DirectShow;

namespace Selrefen.ObjectData
{
	/// <summary>
	/// One saved camera input, tracked by its owning CameraInformation and found by device path
	/// through the object cache index.
	/// </summary>
	[Author( Authors.AJ )]
	// the creation date attribute
	[CreationDate("12/4/2004")]
	[TypeAffinity("Cameras")]
	public class CameraDevice : SerializableObject, IDeserializeInvalidFields
	{
        /// <summary>
        /// The owning camera; the constructor, the Camera setter and OnDelete keep this device in
        /// that camera's CameraDevices list in step with this field.
        /// </summary>
        [NonSerialized]
        internal CameraInformation _Camera;
        /// <summary>
        /// Holds Size values only, since AssignFormats casts the first item to Size; filled by
        /// AssignFormats or lazily by Formats for some web camera types.
        /// </summary>
        [NonSerialized]
        ArrayList _Formats = new ArrayList();
        /// <summary>
        /// Connector types from AssignInputs; null when none were given, which InputCount reports
        /// as zero.
        /// </summary>
        [NonSerialized]
        PhysicalConnectorType[] _Inputs;
        /// <summary>
        /// Starts at -1 and is stored as given; nothing here checks it against InputCount.
        /// </summary>
        int _InputIndex = -1;
        int _DesiredFormat;
		/// <summary>
		/// Together these form the "WxH" resolution text passed to CameraUrlFromIP, so changing
		/// either clears _CameraUrl.
		/// </summary>
		int _CaptureWidth, _CaptureHeight;
		string _Description;
		string _Name;
		/// <summary>
		/// Sent as network credentials on requests, and for one camera type also placed inside the
		/// URL itself.
		/// </summary>
		string _Username, _Password;
        [NonSerialized]
        bool _IsConnected;
        [NonSerialized]
        bool _IsConnecting;
		bool _CanMonitor;
        /// <summary>
        /// Indexed so FindDevice can look devices up by path; the DevicePath setter reports changes
        /// through FieldChanged naming this field.
        /// </summary>
        [IndexField]
        string _DevicePath;
        string _InputDevicePath;
        /// <summary>
        /// Cache of the host part of _DevicePath; null means not yet parsed.
        /// </summary>
        [NonSerialized]
        string _IPAddress;
        /// <summary>
        /// Cache of the port part of _DevicePath; -1 means not yet parsed.
        /// </summary>
        [NonSerialized]
        int _Port = -1;
        [NonSerialized]
        ArrayList _Previews = new ArrayList();
        WebCameraType _WebCameraType;
        /// <summary>
        /// Cache for CameraUrl; null means it is rebuilt on the next read.
        /// </summary>
        [NonSerialized]
        string _CameraUrl;

        protected CameraDevice() : base() 
        {
        }

        public CameraDevice( CameraInformation camera, string name, string description, string ipAddress, int port )
            : this( camera, name, description, string.Format( "{0}:{1}", ipAddress, port ), "" )            
        {
        }

        /// <summary>
        /// Registers with the camera first, then sets fields, enables monitoring, and calls
        /// Activate only once every field holds its value.
        /// </summary>
        public CameraDevice( CameraInformation camera, string name, string description, string devicePath, string inputDevicePath )
            : base()
        {
            _Camera = camera;
            if( _Camera != null )
            {
                _Camera.CameraDevices.Add( this );
            }                
            _Name = name;
			_Description = description;                                    
            _DevicePath = devicePath;
            _InputDevicePath = inputDevicePath;
			_CanMonitor = true;            
            Activate();
        }

        /// <summary>
        /// Unregisters from the owning camera before the base delete runs, so the camera's list no
        /// longer holds a deleted device.
        /// </summary>
        protected override void OnDelete()
        {            
            if( _Camera != null )
            {
                _Camera.CameraDevices.Remove( this );
            }
            base.OnDelete();         
        }

        /// <summary>
        /// Exact match on the indexed _DevicePath field, returning the first hit cast to
        /// CameraDevice.
        /// </summary>
        public static CameraDevice FindDevice( string devicePath )
        {
            return (CameraDevice)ObjectCache.CacheForType( typeof(CameraDevice) ).IndexForField( "_DevicePath" ).LookupFirst( devicePath );                
        }

        public static CameraDevice FindDevice( string ipAddress, int port )
        {
            // Uses the same "address:port" text as the network constructor, so devices built that
            // way are found.
            return FindDevice( string.Format( "{0}:{1}", ipAddress, port ) );
        }

        public CameraInformation Camera
        {
            get
            {
                return _Camera;
            }
            set
            {
                // Moving to another camera removes this device from the old camera's list and adds
                // it to the new one; assigning the same camera does nothing.
                if( value != _Camera )
                {
                    if( _Camera != null )
                    {
                        _Camera.CameraDevices.Remove( this );
                    }
                    _Camera = value;
                    if( _Camera != null )
                    {
                        _Camera.CameraDevices.Add( this );
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy. For Format3 it supplies six built-in sizes, and for
        /// Format4, Format10 and Format23 two sizes, but only when the list is empty, so a list set
        /// by AssignFormats is kept. Other types return whatever the list holds.
        /// </summary>
        public ICollection Formats
        {
            get
            {                
                switch( _WebCameraType )
                {
                    case WebCameraType.Format3:
                        if( _Formats.Count == 0 )
                        {
                            _Formats.Add( new Size( 160, 120 ) );
                            _Formats.Add( new Size( 176, 144 ) );
                            _Formats.Add( new Size( 320, 240 ) );
                            _Formats.Add( new Size( 352, 288 ) );
                            _Formats.Add( new Size( 640, 480 ) );
                            _Formats.Add( new Size( 704, 576 ) );
                        }
                        break;
                    case WebCameraType.Format4:
                    case WebCameraType.Format10:
                    case WebCameraType.Format23:
                        if( _Formats.Count == 0 )
                        {
                            _Formats.Add( new Size( 320, 240 ) );
                            _Formats.Add( new Size( 640, 480 ) );
                        }
                        break;
                }
	            return _Formats;                
            }
        }

        /// <summary>
        /// Replaces the format list. When the capture size is unset (either side zero or below), it
        /// adopts the first format; e.g. a first entry of Size(640,480) sets 640 by 480. A size
        /// already set is kept.
        /// </summary>
        public void AssignFormats( ICollection formats )
        {
            _Formats.Clear();
            _Formats.AddRange( formats );
            if( _Formats.Count > 0 )
            {
                if( _CaptureWidth <= 0 || _CaptureHeight <= 0 )
                {
                    Size s = (Size)_Formats[0];
                    _CaptureWidth = s.Width;
                    _CaptureHeight = s.Height;
                }
            }
        }

        public int InputCount
        {
            get
            {
                if( _Inputs != null )
                    return _Inputs.Length;
                return 0;
            }
        }

        /// <summary>
        /// No range check: a null input array or a bad index throws, so callers should stay below
        /// InputCount.
        /// </summary>
        public PhysicalConnectorType InputType( int index )
        {
            return _Inputs[index];
        }

        /// <summary>
        /// Null or empty input clears the array. Otherwise each item is copied in enumeration
        /// order; the foreach casts each one, so every item must be a PhysicalConnectorType.
        /// </summary>
        public void AssignInputs( ICollection inputTypes )
        {
            if( inputTypes == null || inputTypes.Count == 0 )
            {
                _Inputs = null;
                return;
            }
            _Inputs = new PhysicalConnectorType[inputTypes.Count];
            int index = 0;
            foreach( PhysicalConnectorType physicalType in inputTypes )
            {
                _Inputs[index++] = physicalType;
            }            
        }

        public int InputIndex
        {
            get
            {
                return _InputIndex;
            }
            set
            {
                if( value != _InputIndex )
                {
                    _InputIndex = value;
                    MarkDirty();
                }
            }
        }

        public int DesiredFormat
        {
            get
            {
                return _DesiredFormat;
            }
            set
            {
                if( value != _DesiredFormat )
                {
                    _DesiredFormat = value;
                    MarkDirty();
                }
            }
        }

        /// <summary>
        /// Exposes the live list, so callers add and remove previews directly.
        /// </summary>
        public ArrayList Previews
        {
            get
            {
                return _Previews;
            }
        }

		public int CaptureWidth
		{
			get
			{
				return _CaptureWidth;
			}
			set
			{
				if( value != _CaptureWidth )
				{
					_CaptureWidth = value;
                    // The URL embeds the resolution, so the cached URL is dropped.
                    _CameraUrl = null;
					MarkDirty();
				}
			}
		}

		public int CaptureHeight
		{
			get
			{
				return _CaptureHeight;
			}
			set
			{
				if( value != _CaptureHeight )
				{
					_CaptureHeight = value;
                    _CameraUrl = null;
					MarkDirty();
				}
			}
		}

		public string Description
		{
			get
			{
				return _Description;
			}
			set
			{
				if( value != _Description )
				{
					_Description = value;
					MarkDirty();
				}
			}
		}

		
		public string Name
		{
			get
			{
				return _Name;
			}
			set
			{
				if( value != _Name )
				{
					_Name = value;
					MarkDirty();
				}
			}
		}

		public string Username
		{
			get
			{
				return _Username;
			}
			set
			{
				if( value != _Username )
				{
					_Username = value;
                    // Credentials may be part of the URL for some camera types, so the cached URL
                    // is dropped.
                    _CameraUrl = null;
					MarkDirty();
				}
			}
		}

		public string Password
		{
			get
			{
				return _Password;
			}
			set
			{
				if( value != _Password )
				{
					_Password = value;
                    _CameraUrl = null;
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Falls back to the description when the name is empty.
		/// </summary>
		public string DisplayName
		{
			get
			{
                if( Utils.IsEmpty( _Name ) == false )
					return _Name;
                return _Description;
			}
		}

		/// <summary>
		/// Runtime-only flag; setting it neither marks the object dirty nor notifies anyone.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				return _IsConnected;
			}
			set
			{
				_IsConnected = value;
			}
		}

		public bool IsConnecting
		{
			get
			{
				return _IsConnecting;
			}
			set
			{
				_IsConnecting = value;
			}
		}

		public bool CanMonitor
		{
			get
			{
				return _CanMonitor;
			}
			set
			{
				if( value != _CanMonitor )
				{
					_CanMonitor = value;
                    // The owning camera is told of the change before the object is marked dirty.
                    if( _Camera != null )
                    {
                        _Camera.CanMonitorChanged( this );
                    }
					MarkDirty();
				}
			}
		}

        public string DevicePath
        {
            get
            {
                return _DevicePath;
            }
            set
            {
                // IP address, port and URL are all derived from the path, so each cache is reset
                // and rebuilt from the new value on the next read.
                if( value != _DevicePath )
                {
                    _DevicePath = value;
                    _Port = -1;
                    _IPAddress = null;
                    _CameraUrl = null;
                    FieldChanged( "_DevicePath" );
                }
            }
        }

        public string InputDevicePath
        {
            get
            {
                return _InputDevicePath;
            }
            set
            {
                if( value != _InputDevicePath )
                {
                    _InputDevicePath = value;
                    MarkDirty();
                }
            }
        }

        public string IPAddress
        {
            get
            {
                if( IsWebCamera == false )
                    return "";
                if( _IPAddress == null )
                {
                    int index = _DevicePath.LastIndexOf( ':' );
                    if( index < 0 )
                    {
                        return _DevicePath;
                    }
                    _IPAddress = _DevicePath.Substring( 0, index );
                }
                return _IPAddress;
            }
            set
            {
                if( IsWebCamera == false )
                    return;
                if( value != IPAddress )
                {
                    _IPAddress = value;
                    int index = _DevicePath.LastIndexOf( ':' );
                    if( index < 0 )
                    {
                        DevicePath = _IPAddress;
                    }
                    else
                    {
                        DevicePath = _IPAddress + _DevicePath.Substring( index, _DevicePath.Length - index );
                    }
                }                
            }
        }

        /// <summary>
        /// Non-web devices report -1. Otherwise the text after the last colon is parsed as an
        /// integer through double and truncated, e.g. "cam:8080" gives 8080. With no colon or
        /// unparsable text it returns 80 without caching.
        /// </summary>
        public int Port
        {
            get
            {
                if( IsWebCamera == false )
                    return -1;
                if( _Port < 0 )
                {
                    int index = _DevicePath.LastIndexOf( ':' );
                    if( index < 0 )
                    {
                        return 80;
                    }
                    double doubleValue;
                    if( double.TryParse( _DevicePath.Substring( index + 1, _DevicePath.Length - index - 1 ), NumberStyles.Integer, null, out doubleValue ) == false )
                    {
                        return 80;
                    }
                    _Port = (int)doubleValue;
                }
                return _Port;
            }
            set
            {
                if( IsWebCamera == false )
                    return;
                if( value != _Port )
                {
                    _Port = value;
                    int index = _DevicePath.LastIndexOf( ':' );
                    if( index < 0 )
                    {
                        DevicePath = string.Format( "{0}:{1}", _DevicePath, _Port );
                    }
                    else
                    {
                        DevicePath = _DevicePath.Substring( 0, index + 1 ) + _Port.ToString();
                    }
                }
            }
        }

        public WebCameraType WebCameraType
        {
            get
            {
                return _WebCameraType;
            }
            set
            {
                if( value != _WebCameraType )
                {
                    // The URL depends on the camera type, so the cached URL is dropped.
                    _WebCameraType = value;
                    _CameraUrl = null;
                    MarkDirty();
                }
            }
        }

        /// <summary>
        /// WebCameraType.Invalid marks a local capture device; any other value makes the device a
        /// network camera.
        /// </summary>
        public bool IsWebCamera
        {
            get
            {
                return _WebCameraType != WebCameraType.Invalid;
            }
        }

        public string CameraUrl
        {
            get
            {
                if( _CameraUrl == null )
                {
                    // Resolution is passed as "WxH", e.g. 640 by 480 gives "640x480". A type with
                    // no URL case yields null, which is not cached, so the URL is rebuilt on every
                    // read.
                    _CameraUrl = CameraUrlFromIP( _DevicePath, _Username, _Password, string.Format( "{0}x{1}", _CaptureWidth, _CaptureHeight ), _WebCameraType );
                }
                return _CameraUrl;
            }
        }

        /// <summary>
        /// A connection test requests only the root page of the device path; otherwise the full URL
        /// for the camera type is requested. The same stored credentials are used in both cases.
        /// </summary>
        public HttpWebRequest FormulateRequest( bool testConnection )
        {
            if( testConnection == false )
            {
                return FormulateWebRequest( CameraUrl, _Username, _Password );
            }
            else
            {
                return FormulateRequest( _DevicePath, _Username, _Password );
            }
        }

        public static HttpWebRequest FormulateRequest( string address, string username, string password )
        {
            return FormulateWebRequest( RootCameraUrlFromIP( address ), username, password );
        }

        /// <summary>
        /// Always uses a fixed "320x240" resolution, since no device settings are at hand.
        /// </summary>
        public static HttpWebRequest FormulateRequest( string address, string username, string password, WebCameraType cameraType )
        {
            return FormulateWebRequest( CameraUrlFromIP( address, username, password, "320x240", cameraType ), username, password );
        }

        /// <summary>
        /// The cast holds for http addresses; the request is returned with credentials attached
        /// only when a username is given.
        /// </summary>
        static HttpWebRequest FormulateWebRequest( string address, string username, string password )
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create( address );
        
            return Authenticate( request, username, password );
        }

        static HttpWebRequest Authenticate( HttpWebRequest request, string username, string password )
        {
			// With no username the request goes out without credentials.
			if( Utils.IsEmpty( username ) )
			{
                return request;
			}
            // setup the authorization to use for this request
            request.Credentials = new NetworkCredential( username, password );
  
            // submit pre-authentication information with request
            request.PreAuthenticate = true;
            
            return request;
        }

        public static string RootCameraUrlFromIP( string address )
        {
            return string.Format( "http://{0}/", address );
        }

        /// <summary>
        /// Fixes the base64 text, decodes it, and decrypts the bytes with Encryption.DecryptBytes
        /// under a fixed key. It then uses the result as a composite format string, filling its
        /// placeholders from args in order.
        /// </summary>
        static string Decode( string encoded, params object[] args )
        {
            return string.Format( Encryption.DecryptBytes( Convert.FromBase64String( FileEncryption.CorrectBase64( encoded ) ), "DECODE_PASSWORD_PLACEHOLDER" ), args );
        }

        public static string CameraUrlFromIP( string address, string username, string password, string resolution, WebCameraType cameraType )
        {            
            // One stored URL per camera type. Most pass only the address. Format3, Format4,
            // Format10 and Format23, the types with built-in formats, also pass the resolution.
            // Format2 passes an optional credential prefix before the address. Invalid and any
            // other value fall through to null.
            switch( cameraType )
            {
                case WebCameraType.Format1:
                    return Decode( "xRuoBdmCYzb69523jG1wzf6OjnIMjP6ZtHDqyQvlYpj6Zn+2FwgmMSNkKlcoaYLp", address );
                case WebCameraType.Format2:
                    // The prefix is "" with no username and "user:password@" otherwise, e.g.
                    // "admin:pw@".
                    return Decode( "xRuoBdmCYzb69523jG1wzdJh13R8K703xinP9/bycpOTcfQeI3p0WRUI8UN+sFFIrfejqCi6/4JyEIKnsxXGFg",
                                 Utils.IsEmpty( username ) ? "" : string.Format( "{0}:{1}@", username, password ), address );                
                case WebCameraType.Format3:
                    return Decode( "xRuoBdmCYzb69523jG1wzZSiDj/5zbVV0OQeFwqbZoZ1NVbiGvON+4NRq2+dZc1wM/hvASm+3rhEv0HOIloLITU1YXsfcTFI0L1mRNgJVqhepiwH2qTI3XpP8eoCfeFFN9EboDpGIOc2OTckpunNRjIIpMLdTjkeleTWJR6z4DLiffyFCRxH5Il/r5BtmJ35r89scxdPdBRXIeFPmcrcCWvzsjsf4aYuywzwJMpMx65Yua2YPKkK9ECzu2Wqnc9a/vhl3P/PHC8T5PWr/wrY7Q", address, resolution );
                    
                case WebCameraType.Format4:
                    return Decode( "xRuoBdmCYzb69523jG1wzYMTfTf/34sWPcMqX2vEIN2/ClM+oCn2UOpVsmPWsjEEhU6bi4qIo2WsvN/CHOhu75KIwmNXN3qx19fnrFQvfRHaT91HrR5bIgsrRerW+Lg0DDV9nsvnioInxvNGQ/bUNiaWkLsOxaLDc3+9FkUhBzY", address, resolution );
                case WebCameraType.Format5:
                    return Decode( "xRuoBdmCYzb69523jG1wzVNkuzsasvcZ3YY4qsdxXqkTgsOIin0O0zCyXLX6UDLYtQLKS1exerJ7EEoAo5D7AA", address );
                case WebCameraType.Format6:
                    return Decode( "xRuoBdmCYzb69523jG1wzft6/Fm/ir6TJdXdzfGRZ2L4mTLoraSyLvM2ixdLIQTMPnIgmL5x5GL7PBNB1tc2GlmY7cENfSYKkJwi0FOh9W4", address );
                case WebCameraType.Format7:
                    return Decode( "xRuoBdmCYzb69523jG1wzft6/Fm/ir6TJdXdzfGRZ2JjF3vXP76iZ8/oHVIiCTF+KTq7S7gEQVXfr8vmXfZ/Yw", address );
                case WebCameraType.Format8:
                    return Decode( "xRuoBdmCYzb69523jG1wzSeBzVvwFcCPnzxs5hHcVh6wgdpDy2vXKiQDF/J3++Zi/JcTRrinYtV4+15fKxsSEQ8Sh5XwFmWAwuWsVUExZLSt73BHgYh6fPhogo4blrGX22oui1VSRKSbfHRjKoioEw", address );
                case WebCameraType.Format9:
                    return Decode( "xRuoBdmCYzb69523jG1wzW295sg7h/WB805XOo/khCsCwNfVm/4s9a+2G7faszSJT7YWVBRD2f4jhoyqKbj8xg", address );
                case WebCameraType.Format10:
                    return Decode( "xRuoBdmCYzb69523jG1wzft6/Fm/ir6TJdXdzfGRZ2IiUlCJ+MIquTXhHaB1+/X10YtrX1/TbkTwmRnqRsCjp7bdGa3iZtdwoN3fPyTtuSJgCdl6W/h4RQb7pPR9RkJPQXCIZEmtGfhKjceUay/Ip06uq+izLxLpvqHbjzTsaHkEM/RkRMhsIfDxwOYXaa3uDfvghyhcK7msqfm0p4a4OA", address, resolution );
                case WebCameraType.Format11:
                    return Decode( "xRuoBdmCYzb69523jG1wzft6/Fm/ir6TJdXdzfGRZ2JUh2VsOjZXR7ZcsOhfd44/NCTxA1worq67Qsnjx1ZdDw", address );
                case WebCameraType.Format12:
                    return Decode( "xRuoBdmCYzb69523jG1wzWvvMN+uAZRlzlTZrmnGLUKDOF4a3qLagHHYeMMT69LPXTcvGiBKbmGy5WIia6YYqQ", address );
                case WebCameraType.Format13:
                    return Decode( "xRuoBdmCYzb69523jG1wzft6/Fm/ir6TJdXdzfGRZ2ImdYqt2m3r4Msr1yJAoNpiCsE9TbMUPQytlHePdZe3lVFKd5phvvKs4Pvgv2dHlqs2znMrJO+shtnDGqSHBYKKmEOlXRJPhmLuuwOp958uexRVKItxerD6crPX5XfVn3s", address );
                case WebCameraType.Format14:
                    return Decode( "xRuoBdmCYzb69523jG1wzX8MZmZiou2jYzLm9M5TZWxWr8ICVMCo0P8WjriKk3aH00TX9SsDotyXN3ODI5YDdQ", address );                
                case WebCameraType.Format15:
                    return Decode( "xRuoBdmCYzb69523jG1wzaWb2b4g42oDxh62gEft/6FE8XBQNJD/CWiZX3NwIRE2", address );
                case WebCameraType.Format16:
                    return Decode( "xRuoBdmCYzb69523jG1wzcBlDBb/irDIYjRvihNbuCvDJT9yuORbeVOnSGJ22/Nw", address );
                case WebCameraType.Format17:
                    return Decode( "xRuoBdmCYzb69523jG1wzVNkuzsasvcZ3YY4qsdxXqlVBcjrsfs7athtBasvEIkkT6RdH6GEmrWKnM5Sz5lfnA", address );
                case WebCameraType.Format18:
                    return Decode( "xRuoBdmCYzb69523jG1wzf4EpB1BhIvtYw9Mq9KONWiILd1AO4w8dTG2/pE0G7AR", address );
                case WebCameraType.Format19:
                    return Decode( "xRuoBdmCYzb69523jG1wzVNkuzsasvcZ3YY4qsdxXqmAj0bRb34yrrGGeWgEFIUC", address );
                case WebCameraType.Format20:
                    return Decode( "xRuoBdmCYzb69523jG1wzQ1W1z+kfr8AYOuOmbQXipam+DGhfkdqm3wJIEunJJsbOH6ch2U2YJZeipEmIYDHjg", address );                    
                case WebCameraType.Format21:
                    return Decode( "xRuoBdmCYzb69523jG1wzWTNQL2QX8NUNY41oen4Cttz84RvmWE6r7XPFXQkzQSfKU2aXfmEzsdIMa1nL1cfXA", address );
	            case WebCameraType.Format22:
                    return Decode( "xRuoBdmCYzb69523jG1wzWTNQL2QX8NUNY41oen4Cttz84RvmWE6r7XPFXQkzQSfFyh9U7ZIp/pXv3Hk1kdH/w", address );
                case WebCameraType.Format23:
                    return Decode( "xRuoBdmCYzb69523jG1wzWEYEumkeztsGy4sLquQEk3IUAqUH39lMvg+Tov+ZkE6iPS/NA/GhIihl5sYyk8/soCNmJgQrBsHocwAoa6XaJyhmjEwBhZM26kLuVsSOOf8K5EtHyKBqtIhVserqdjz7A", address, resolution );
                case WebCameraType.Format24:
                    return Decode( "xRuoBdmCYzb69523jG1wzWNfMQtBEve42u28UsLytqlinhzyyjSqzXcQAxqb8g736GWrBcVZ3N3Ag2fBr5niPA", address );
                case WebCameraType.Format25:
                    return Decode( "xRuoBdmCYzb69523jG1wzfJjoEXfedshJBGKrQd9MqaAY8OQVPGJbbctKT2akzK8", address );
                case WebCameraType.Format26:
                    return Decode( "xRuoBdmCYzb69523jG1wzft6/Fm/ir6TJdXdzfGRZ2JjF3vXP76iZ8/oHVIiCTF+a1b0yjdyV0km1/hzOQ+j4Vmp88nggMTM8WMZTJUWe89qrgZ/HgX24/tfugznra6hCQuH2/nyEBoo6DdV/xo2hQ", address );                    
                case WebCameraType.Format27:
                    return Decode( "xRuoBdmCYzb69523jG1wzft6/Fm/ir6TJdXdzfGRZ2JoCLcQjsJNh9FtIOoBb8Mju6xohsmTxIGd5nIXaca81g", address );
                case WebCameraType.Format28:
                    return Decode( "xRuoBdmCYzb69523jG1wzRfNuzFxfAFWoMnlTwFLtxnUA+dGQRBtc+cL4A2ISD4WbJatohU/WmGZkC2FL5BUxg", address );
                case WebCameraType.Format29:
                    return Decode( "xRuoBdmCYzb69523jG1wzX8MZmZiou2jYzLm9M5TZWxVurYJrhLcCgpQVoZ3cLTM", address );
                case WebCameraType.Format30:
                    return Decode( "xRuoBdmCYzb69523jG1wzft6/Fm/ir6TJdXdzfGRZ2JjF3vXP76iZ8/oHVIiCTF+8nWqn7CeAASJTNUVkUa0rPFMYUG1dDuMpXx5K12lKSk", address );                    
                case WebCameraType.Format31:
                    return Decode( "xRuoBdmCYzb69523jG1wzZL92vRxGl65Ac05KT6lvlSvtIed/61ldiAgvPMxJBigav1EURzmnbLPL0CgZtRdzg", address );
            }
 	        return null;
        }

        /// <summary>
        /// The base comparison is used only when either device has no camera; otherwise devices are
        /// ordered by their cameras alone. The cast requires the other object to be a CameraDevice.
        /// </summary>
        protected override int Compare( SerializableObject obj )
        {
            int baseCompare = base.Compare( obj );

            CameraDevice other = (CameraDevice) obj;
            if( other._Camera == null || _Camera == null )
                return baseCompare;

            return _Camera.CompareTo( other._Camera );
        }

        /// <summary>
        /// Only "_Port" values are handled; every other field name is ignored. A value parsed the
        /// same way as the Port getter goes through the Port setter, which rewrites DevicePath for
        /// web cameras and does nothing for local devices.
        /// </summary>
        public void DeserializeField(string fieldName, string value)
        {
            if( fieldName != "_Port" )
            {
                return;
            }
            double doubleValue;
            if( double.TryParse( value, NumberStyles.Integer, null, out doubleValue ) )
            {
                Port = (int)doubleValue;
            }
        }
    }
}
