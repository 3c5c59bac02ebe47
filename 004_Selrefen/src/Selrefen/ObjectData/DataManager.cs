/*
 * Loads the application's object data from XML files into the shared object cache at startup and
 * writes changes back to disk on a background worker thread. Initialize loads IDs, then cameras,
 * users, categories and archives in a fixed order, adjusts stored camera paths, and starts
 * DataWriterThread. Cached objects raise Dirty, and ObjectCache_Dirty records the changed type
 * (and, for camera events, the day) in dirty tables that FlushAll swaps out and saves, one file
 * per data source and one file per day for events. Camera events load lazily by day or all at once
 * from a year/month/day folder tree, with ASF recordings that have no saved event recovered. Most
 * cache access happens under ObjectCache.GlobalLock.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Collections;
using System.Text.RegularExpressions;
using System.Drawing;

using Selrefen.Common;
using Selrefen.Interop;
using Selrefen.Objects;
using Selrefen.Garrilin;
using Selrefen.DirectShow.WindowsMedia;

using WIN32_FIND_DATA = Win32.WIN32_FIND_DATA;

namespace Selrefen.ObjectData
{
	[Author(Authors.Jonathan)]
	[CreationDate("1/1/2005")]
	public class DataManager
	{
		private const string DataExtension = "data";
		/// <summary>
		/// Matches a lowercased file name such as "2005-03-07 [01.02.03pm]-4", with optional am/pm
		/// and an optional trailing "-" plus camera number; TimeForEventFile reads the named
		/// groups.
		/// </summary>
		private const string EventTimeFormat = @"^(?<year>\d{4})\-(?<month>\d{2})\-(?<day>\d{2}) \[(?<hour>\d{2})\.(?<minute>\d{2})\.(?<second>\d{2})(?<ampm>(am|pm))?\](\-(?<camera>\d+))?";

		/// <summary>
		/// Set by ObjectCache_Dirty and consumed by the worker, which calls FlushAll when it sees
		/// the signal.
		/// </summary>
		private AutoResetEvent _DirtyData = new AutoResetEvent(false);	// flag for each write iteration
		/// <summary>
		/// Set by Shutdown; the worker leaves its loop when it sees this and does one last
		/// FlushAll.
		/// </summary>
		private AutoResetEvent _FlushData = new AutoResetEvent(false);	// flag for end of process
		private AutoResetEvent _CalculateDiskUsage = new AutoResetEvent(false);	// flag for recalculation of disk space
		/// <summary>
		/// Keys are types and values are unused; each key has an entry in _TypeAffinity because
		/// ObjectCache_Dirty returns before adding types that have none.
		/// </summary>
		private Hashtable _DirtyTypes = new Hashtable();	// hash of all types that are dirty
		/// <summary>
		/// Keys are midnight dates of camera events changed since the last flush; FlushAll rewrites
		/// one event file per key.
		/// </summary>
		private Hashtable _DirtyDates = new Hashtable();	// hash of all events that are dirty (days)

		/// <summary>
		/// -1 means never calculated and -2 means a calculation is running; any other value is a
		/// byte count that AddToDiskUsage adjusts.
		/// </summary>
		private static long _TotalDiskUsage = -1;
		public static long TotalDiskUsage
		{
			get{ return _TotalDiskUsage; }
		}

		public const int MinimumFreeSpaceMB = 30;

		public DataManager()
		{
			InitializeTypeAffinity();
		}

		private static DataManager _Active;
		public static DataManager Active
		{
			get{ return _Active; }
		}

		private string _BasePath;
		public string BasePath
		{
			get{ return _BasePath; }
		}

		/// <summary>
		/// Maps a data source name to its file; "Preferences" uses Preferences.FileName, and any
		/// other name gives basePath\Data\name.data, e.g. "Cameras" gives ...\Data\Cameras.data.
		/// </summary>
		private static string DataPath(string basePath, string dataName)
		{
			if(dataName == "Preferences")
				return Preferences.FileName;

			return Path.Combine( basePath, String.Format(@"Data\{0}.{1}", dataName, DataExtension) );
		}

		private bool _CanWrite = true;

		private Thread _Worker;

		private XmlLoader _Loader;
		public XmlLoader Loader
		{
			get{ return _Loader; }
		}

		/// <summary>
		/// Load order matters: IDs come first, devices are adjusted before Users loads, schedules
		/// are converted after Users, and the worker starts only after Active is set. Dirty is
		/// subscribed before any loading, so Dirty events raised by the adjustments below reach the
		/// dirty tables.
		/// </summary>
		public void Initialize(string basePath)
		{
			_BasePath = basePath;

			if(!Directory.Exists(basePath))
				Directory.CreateDirectory(basePath);

			string dataPath = Path.Combine(basePath, "Data");

			if(!Directory.Exists(dataPath))
			{
				Directory.CreateDirectory(dataPath);
			}

			DirectoryInfo dataDirInfo = new DirectoryInfo(dataPath);
			// The Data folder is hidden after creation; this also runs when it already existed.
			dataDirInfo.Attributes |= FileAttributes.Hidden;

			XmlIDs.Load(DataPath(basePath, "IDs"), new Assembly[]{ GetType().Assembly });

			ObjectCache.Dirty += new EventHandler(ObjectCache_Dirty);
			_Loader = new XmlLoader(new Assembly[]{ GetType().Assembly });
			_Loader.Load(DataPath(basePath, "Cameras"));

			//This will take care of any existing empty entries. It doesnt happen anymore but it did previously.
			foreach(CameraInformation ci in ObjectCache.FindAll(typeof(CameraInformation)))
				if(ci.CameraDevices.Count==0)
					ci.Delete();

			// Records device paths already seen in this pass, so a second device with the same
			// path gets an "old_" prefix.
			Hashtable loadedPaths = new Hashtable();

			foreach(CameraDevice device in ObjectCache.FindAll( typeof( CameraDevice ) ) )
			{
				try
				{

					//This part is no longer used but it remains for backwards compatibility!

					if ( device.DevicePath.StartsWith( @"http://" ) )
					{
						String[] parts = device.DevicePath.Remove(0,7).Split('/');
						device.DevicePath = parts[0];
					}

					if(device.WebCameraType == WebCameraType.Invalid && Common.Utils.IsValidIPAddress(device.DevicePath))
						device.WebCameraType = WebCameraType.Format1;

					// A web camera path without a port gets ":80"; if another device already has
					// that path, this one is prefixed "old_" so the two stay distinct.
					if(device.IsWebCamera && device.DevicePath.IndexOf(':') < 0)
					{
						string newPath = device.DevicePath + ":80";
						
						if(CameraDevice.FindDevice(newPath) != null)
							newPath = "old_" + newPath;

						device.DevicePath = newPath;
					}

					if(loadedPaths.ContainsKey(device.DevicePath))
						device.DevicePath = "old_" + device.DevicePath;

					loadedPaths[device.DevicePath] = null;
				}
				catch
				{
				}
			}

			_Loader.Load(DataPath(basePath, "Users"));

			// bad dependencies - must resolve devices first, then assigned to ensure consistency
			foreach(NotifySchedule schedule in ObjectCache.FindAll( typeof( NotifySchedule ) ) )
				schedule.Convert();

			_Loader.Load(DataPath(basePath, "Categories"));
			_Loader.Load(DataPath(basePath, "Archives"));

			// From here on, each camera event added to the cache marks its start day as loaded,
			// via CameraEvent_Cached.
			ObjectCache.CacheForType(typeof(CameraEvent)).Cached += new EventHandler(CameraEvent_Cached);

			_Active = this;

			Restart();
		}

		private void Restart()
		{
			_Worker = new Thread(new ThreadStart(DataWriterThread));
			_Worker.Name = "DataManager Worker Thread";
			_Worker.Start();
		}

		public void FlushAndForget()
		{
		}

		private ManualResetEvent _ShuttingDown = new ManualResetEvent(false);

		public void ShuttingDown()
		{
			_ShuttingDown.Set();
		}

		public void Shutdown()
		{
			if(_Worker == null)
				return;

			InteropUtils.StopCalculation();

			// Writing is resumed before the flush signal so the worker is not left in a suspended
			// state.
			ResumeWriting();

			_FlushData.Set();
			// Blocks until the worker has run its final FlushAll.
			_Worker.Join();
			_Worker=null;
		}

		public void SuspendWriting()
		{
			if(!_CanWrite)
				return;

			// Changing the flag under the global lock makes this call wait for any FlushAll
			// currently holding that lock.
			lock(ObjectCache.GlobalLock)
			{
				_CanWrite = false;
			}
		}

		public void ResumeWriting()
		{
			if(_CanWrite)
				return;

			lock(ObjectCache.GlobalLock)
			{
				_CanWrite = true;
			}
		}

		/// <summary>
		/// Builds EventBasePath\yyyy\MM\dd, e.g. 7 March 2005 gives ...\2005\03\07.
		/// </summary>
		public static string EventPath(DateTime date)
		{
			return Path.Combine(CameraEvent.EventBasePath, date.Year.ToString(), date.Month.ToString("D2"), date.Day.ToString("D2"));
		}

		public static string EventFile(DateTime date)
		{
			return Path.Combine(EventPath(date), "Garrilin.data");
		}

		public bool YearContainsEvents(DateTime date)
		{
			return Directory.Exists(Path.Combine(CameraEvent.EventBasePath, date.Year.ToString()));
		}

		public bool MonthContainsEvents(DateTime date)
		{
			return Directory.Exists(Path.Combine(CameraEvent.EventBasePath, date.Year.ToString(), date.Month.ToString("D2")));
		}

		/// <summary>
		/// Moves date forward past folders with no events: it is first clamped to 1 January 2004,
		/// then moved a year at a time while no year folder exists and the year is before last's
		/// year, then a month at a time while no month folder exists, up to December.
		/// </summary>
		public void AdjustStartDateForFirstEvent(ref DateTime date, DateTime last)
		{
			if(date.Year < 2004)
				date = new DateTime(2004, 1, 1);

			while(date.Year < last.Year && !YearContainsEvents(date))
				date = new DateTime(date.Year+1, 1, 1);

			while(date.Month < 12 && !MonthContainsEvents(date))
				date = new DateTime(date.Year, date.Month+1, 1);
		}

		public bool IsDayLoaded(DateTime date)
		{
			return _LoadedEvents.ContainsKey(date.Date);
		}

		/// <summary>
		/// Lowercasing before matching lets "PM" or "AM" match the pattern. Example "2005-03-07
		/// [01.02.03PM]-4.asf": hour 1 with pm becomes 13, cameraID is 4, giving 7 March 2005
		/// 13:02:03. A name that does not match gives DateTime.MinValue and cameraID -1; parse
		/// errors are logged and rethrown.
		/// </summary>
		public static DateTime TimeForEventFile(string fileName, out int cameraID)
		{
			try
			{
				fileName = Path.GetFileNameWithoutExtension(fileName).ToLower();
			
				Match m = Regex.Match(fileName, EventTimeFormat);

				if(m.Success)
				{
					int year	= Int32.Parse(m.Groups["year"].Value);
					int month	= Int32.Parse(m.Groups["month"].Value);
					int day		= Int32.Parse(m.Groups["day"].Value);
					int hour	= Int32.Parse(m.Groups["hour"].Value);
					int minute	= Int32.Parse(m.Groups["minute"].Value);
					int second	= Int32.Parse(m.Groups["second"].Value);
					string ampm = m.Groups["ampm"].Value;
					bool pm		= ampm == "pm";
					bool am		= ampm == "am";

					// 12am maps to hour 0 and 12pm stays 12; 24-hour names without am/pm are left
					// unchanged.
					if(am && hour >= 12)
						hour -= 12;
					else if(pm && hour < 12)
						hour += 12;

					if(!Common.Utils.TryParse( m.Groups["camera"].Value, out cameraID))
						cameraID = -1;

					return new DateTime( year, month, day, hour, minute, second );
				}
				else
				{
					cameraID = -1;
					return DateTime.MinValue;
				}
			}
			catch( Exception e )
			{
				GlobalExceptionHandler.LogException( "Unable to parse filename.", e, false );
				throw;
			}
		}

		/// <summary>
		/// Once a day is loaded, the in-memory index is asked; otherwise only the existence of that
		/// day's data file is checked.
		/// </summary>
		public bool EventsExistForDay(DateTime date)
		{
			date = date.Date;

            if(_LoadedEvents.ContainsKey(date))
                return CameraEvent.EventStartIndex.EventsForDay(date).Count > 0;

			return File.Exists(DataManager.EventFile(date));
		}

		public event EventLoadEventHandler LoadEventsStart;

		private void OnLoadEventsStart(int total)
		{
			if(LoadEventsStart != null)
				LoadEventsStart(typeof(CameraEvent), new EventLoadEventArgs(total, 0));
		}

		public event EventLoadEventHandler LoadEventsProgress;

		private void OnLoadEventsProgress(int total, int progress)
		{
			if(LoadEventsProgress != null)
				LoadEventsProgress(typeof(CameraEvent), new EventLoadEventArgs(total, progress));
		}

		public event EventLoadEventHandler LoadEventsEnd;

		private void OnLoadEventsEnd(int total)
		{
			if(LoadEventsEnd != null)
				LoadEventsEnd(typeof(CameraEvent), new EventLoadEventArgs(total, total));
		}

		/// <summary>
		/// Parses a folder name as an integer and returns -1 when it does not parse, so non-numeric
		/// folders are skipped by the &gt;= 0 checks; a signed name such as "-5" also fails those
		/// checks.
		/// </summary>
		private int ParseStr(string name)
		{
			double d;
			return Double.TryParse( name, System.Globalization.NumberStyles.Integer, null, out d ) ? (int) d : -1;
		}

		/// <summary>
		/// Uses Win32 FindFirstFile with "*.*", so subfolders count as entries too; only the "."
		/// and ".." entries are skipped. A handle value of -1 is INVALID_HANDLE_VALUE, meaning
		/// nothing was found.
		/// </summary>
		public static bool AnyFilesExist( string path )
		{
			WIN32_FIND_DATA fd = new WIN32_FIND_DATA();
			IntPtr searchHandle = Win32.Api.FindFirstFile( Path.Combine( path, "*.*" ), ref fd );

			if ( (int) searchHandle == -1 )
				return false;

			try 
			{
				while ( fd.cFileName == "." || fd.cFileName == ".." )
				{
					if ( !Win32.Api.FindNextFile( searchHandle, ref fd ) )
						return false;
				}
			}
			finally
			{
				Win32.Api.FindClose( searchHandle );
			}

			return true;
		}

		private class DatePath
		{
			public DateTime Date;
			public string Path;

			public DatePath(DateTime date, string path)
			{
				this.Date = date;
				this.Path = path;
			}
		}

		private bool _LoadedAll = false;
		/// <summary>
		/// Works in two phases: it walks the year/month/day folders to collect unloaded days, then
		/// loads each day under the global lock while reporting progress. A shutdown during either
		/// phase returns early, leaving _LoadedAll false so a later call can continue.
		/// </summary>
		public void LoadAllEvents()
		{
			if(_LoadedAll)
				return;

			if(!Directory.Exists(CameraEvent.EventBasePath))
				return;

			ArrayList paths = new ArrayList();

			string fileName = null;
			string path = null;
			using(DirectoryEnumerator root = new DirectoryEnumerator(CameraEvent.EventBasePath))
			{
				while(root.Next(ref path, ref fileName))
				{
					int year = ParseStr(fileName);

					if(year >= 0)
					{
						string pathM = null;
						string fileNameM = null;
						using(DirectoryEnumerator monthRoot = new DirectoryEnumerator(path))
						{
							while(monthRoot.Next(ref pathM, ref fileNameM))
							{
								int month = ParseStr(fileNameM);

								if(month >= 0)
								{
									string pathD = null;
									string fileNameD = null;
									using(DirectoryEnumerator dayRoot = new DirectoryEnumerator(pathM))
									{
										while(dayRoot.Next(ref pathD, ref fileNameD))
										{
											int day = ParseStr(fileNameD);

											if(day >= 0)
											{
												DateTime date = new DateTime(year, month, day);

												// Checks the shutdown event without blocking, so a
												// long folder scan stops promptly.
												if(_ShuttingDown.WaitOne(0, true))
													return;

												if(!_LoadedEvents.ContainsKey(date))
													paths.Add(new DatePath(date, pathD));
											}
										}
									}
								}
							}
						}
					}
				}
			}
			
			int total = paths.Count;
			int progress = 0;

			OnLoadEventsStart(total);
			
			try
			{
				lock(ObjectCache.GlobalLock)
				{
					foreach(DatePath path2 in paths)
					{
						// Checked again because other calls may have loaded some days between the
						// scan and taking the lock.
						if(!_LoadedEvents.ContainsKey(path2.Date))
						{
							// Marking the day loaded before reading its file keeps
							// LoadEventsForDay from loading the same day again.
							CacheDate(path2.Date);

							//only open the data if files exist in that directory
							if( AnyFilesExist( path2.Path ) )
								_Loader.Load(Path.Combine(path2.Path, "Garrilin.data"));
							else
							{
								// get rid of the empty directory
								try
								{
									Directory.Delete(path2.Path);
								}
								catch
								{
								}
							}
						}

						OnLoadEventsProgress(total, ++progress);

						if(_ShuttingDown.WaitOne(0, true))
							return;
					}
				}
			}
			finally
			{
				// LoadEventsEnd is raised even when loading throws or stops early for shutdown.
				OnLoadEventsEnd(total);
			}

			_LoadedAll = true;
		}

		private DateTime _FirstDate = DateTime.MaxValue;
		private DateTime _LastDate = DateTime.MinValue;

		/// <summary>
		/// The first call sets both bounds to the date; later calls widen one bound. Every call
		/// marks the date as loaded.
		/// </summary>
		private void CacheDate(DateTime date)
		{
			if(_FirstDate == DateTime.MaxValue)
			{
				_FirstDate = date;
				_LastDate = date;
			}
			else if(date < _FirstDate)
				_FirstDate = date;
			else if(date > _LastDate)
				_LastDate = date;

			_LoadedEvents[date] = null;
		}

		/// <summary>
		/// Returns without loading when everything is loaded, when the event folder is missing, or
		/// when the range lies inside the known first/last days and each day in it is loaded. A
		/// start of DateTime.MinValue loads everything. End is exclusive: start 1 March 10:00 and
		/// end 4 March gives total 3 and loads 1, 2 and 3 March.
		/// </summary>
		public void LoadEvents(DateTime start, DateTime end)
		{
			if(_LoadedAll)
				return;

			if(!Directory.Exists(CameraEvent.EventBasePath))
				return;

			if(start >= _FirstDate && end <= _LastDate.AddDays(1) && AllDaysLoaded(start, end))
				return;

			if(start == DateTime.MinValue)
			{
				LoadAllEvents();
				return;
			}
		
			int total;
			int progress;
			TimeSpan span = end.Date - start.Date;

			total = (int) span.TotalDays;
			progress = 0;

			// A one-day range is loaded directly, without progress events.
			if(total == 1)
			{
				LoadEventsForDay( start.Date );
				return;
			}

			lock(ObjectCache.GlobalLock)
			{
			
				OnLoadEventsStart(total);

				try
				{
					DateTime cur = start.Date;
					while(cur < end)
					{
						LoadEventsForDay( cur );
						cur = cur.AddDays(1);

						OnLoadEventsProgress(total, ++progress);

						if(_ShuttingDown.WaitOne(0, true))
							return;
					}
				}
				finally
				{
					OnLoadEventsEnd(total);
				}
			}
		}

		private bool AllDaysLoaded(DateTime start, DateTime end)
		{
			// Walks whole days from start's date while d is before end, so a day counts only when
			// its date key is present.
			for(DateTime d = start.Date; d < end; d = d.AddDays(1))
			{
				if(!_LoadedEvents.ContainsKey(d))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Recovers events for .asf recordings in path and its subfolders that have no saved event,
		/// using the recordings' full paths as keys. Files timestamped within the last 10 seconds
		/// are skipped as still recording. The camera comes from the ID in the file name, or
		/// defaultCamera if there is none or the lookup fails. A folder with no recordings, no
		/// remaining subfolders and no files is deleted.
		/// </summary>
		private void LoadMissingEvents( Hashtable fileNames, CameraDevice defaultCamera, string path )
		{
			int count = 0;

			// load missing events, one camera could have incremented (crash)
			WIN32_FIND_DATA fd = new WIN32_FIND_DATA();
			IntPtr searchHandle = Win32.Api.FindFirstFile( Path.Combine( path, "*.asf" ), ref fd );
			// Only a positive handle is treated as a successful search here.
			if ( (int) searchHandle > 0 )
			{
				try 
				{
					do
					{
                        
						// Counts every recording found, including ones that already have events,
						// so a folder holding recordings is never deleted.
						count++;

						string name = Path.Combine( path, fd.cFileName );

						if ( !fileNames.ContainsKey( Path.GetFullPath( name ) ) )
						{
							string thumb = Path.ChangeExtension( name, ".jpg" );
							int cameraID;
							DateTime time = DataManager.TimeForEventFile( name, out cameraID );

							if ( time >= DateTime.Now.AddSeconds( -10 ) )
								continue; // still recording

							CameraDevice camera = defaultCamera;

							if ( cameraID >= 0 )
							{
								camera = (CameraDevice) ObjectCache.CacheForType( typeof( CameraDevice ) ).Lookup( cameraID );

                              if ( camera == null )
                                 camera = defaultCamera;
							}

							// The event's end time is its start plus the duration read from the
							// ASF file.
							TimeSpan duration = new AsfFileInfo( name ).Duration;

							CameraEvent e = new CameraEvent( camera, time, time + duration, name, thumb, Rectangle.Empty, false );

							using(Log log = Log.Open("Events"))
							{
								log.WriteLine( "Event for file \"{0}\" was missing. Created event starting at {1}.", name, time );
							}
						}
					}
					while ( Win32.Api.FindNextFile( searchHandle, ref fd ) );
				}
				finally
				{
					Win32.Api.FindClose( searchHandle );
				}
			}

			// recursion at deeper levels
			int remainingDirs = 0;
			string[] subdirs = Directory.GetDirectories( path );
			foreach ( string subdir in subdirs )
			{
				LoadMissingEvents( fileNames, defaultCamera, subdir );
				// A subfolder that the recursive call deleted is not counted, so its parent may be
				// deleted too.
				if ( Directory.Exists( subdir ) )
					remainingDirs++;
			}

			if ( count == 0 && remainingDirs == 0 && !AnyFilesExist( path ) )
			{
				// empty directory, get rid of it
				Directory.Delete( path, true );
			}
		}

		/// <summary>
		/// Loads one day's event file and then recovers recordings without events in that day's
		/// folder. Errors are logged rather than thrown, and the day stays marked as loaded.
		/// </summary>
		public void LoadEventsForDay(DateTime date)
		{
			if(_LoadedAll)
				return;

			date = date.Date;

			if(_LoadedEvents.ContainsKey(date))
				return;

			lock(ObjectCache.GlobalLock)
			{
				// A day with no folder is left unmarked, so it is checked again on a later call.
				if(!Directory.Exists(EventPath(date)))
					return;

				// cache missing day
				_LoadedEvents[date] = null;

				try
				{
					// load the data from disk for cached events
					string fileName = EventFile(date);

					ArrayList list = _Loader.Load(fileName);

					Hashtable fileNames = new Hashtable();
					CameraDevice cameraDevice = null;

					if(list != null)
					{
						foreach(object o in list)
						{
							CameraEvent cameraEvent = o as CameraEvent;

							if(cameraEvent != null)
							{
								// startup problem - events saved before the end of the video file
								if(cameraEvent.EndTime <= cameraEvent.StartTime)
									cameraEvent.EndTime = cameraEvent.StartTime.AddSeconds(1);
							
								// Keys use full paths so they match the Path.Combine(...) names
								// that LoadMissingEvents checks with GetFullPath.
								fileNames[Path.GetFullPath(cameraEvent.VideoFileName)] = cameraEvent;

								if(cameraDevice == null)
									cameraDevice = cameraEvent.Camera;
							}
						}
					}

					// If the file had no events, recovered recordings without a camera ID are
					// given the last device in the cache, or null if there are no devices.
					if(cameraDevice == null)
					{
						ArrayList devices = ObjectCache.FindAll(typeof(CameraDevice));

						if(devices.Count > 0)		
							cameraDevice = (CameraDevice)devices[devices.Count - 1];
					}

					LoadMissingEvents( fileNames, cameraDevice, Path.GetDirectoryName( fileName ) );
				}
				catch(Exception e)
				{
					GlobalExceptionHandler.LogException( String.Format("Loading events for date {0} encountered an error.", date), e, false );
				}
			}
		}

		private Hashtable _TypeAffinityBySource = new Hashtable();
		private Hashtable _TypeAffinity = new Hashtable();
		private AsyncInvoker _Invoker = new AsyncInvoker();

		/// <summary>
		/// The dirty tables are replaced under the lock, so Dirty notifications that arrive while
		/// this saves go into fresh tables for the next pass. Each pass takes the source of the
		/// first dirty type and removes every type of that source, so each source is written at
		/// most once.
		/// </summary>
		private void FlushAll()
		{
				try
				{
					// we must record which specific data we're writing so the other
					// thread may freely add to dirty lists
					Hashtable actualDirtyTypes = _DirtyTypes;
					Hashtable actualDirtyDates = _DirtyDates;
				
					lock(ObjectCache.GlobalLock)
					{
						_DirtyTypes = new Hashtable();
						_DirtyDates = new Hashtable();
					
						XmlIDs.Save(DataPath(_BasePath, "IDs"), new Assembly[]{GetType().Assembly});
						
						ArrayList dataSources = new ArrayList(actualDirtyTypes.Keys);

						while(dataSources.Count > 0)
						{
							string dataSource = (string) _TypeAffinity[dataSources[0]];
							
							// Read by OnShouldSerialize to drop objects that belong to other data
							// sources from this file.
							_CurrentDataSource = dataSource;

							XmlSaver saver = new XmlSaver();
							saver.ShouldSerialize += new ShouldSerializeEventHandler(OnShouldSerialize);

							// The event data source is saved as one file per dirty day, holding
							// events from midnight up to the next midnight.
							if ( dataSource == "Garrilin" )
							{
								// events are divided by day, extra special code needed
								foreach(object o in BySource(dataSource))
									dataSources.Remove(o);

								foreach ( DateTime dt in actualDirtyDates.Keys )
								{
									string fileName = EventFile(dt);

									Directory.CreateDirectory(Path.GetDirectoryName(fileName));

									foreach(CameraEvent cevent in CameraEvent.FindEvents(dt, dt.AddDays(1)))
										saver.AddObject(cevent);

									// Writing a day also marks it as loaded and widens the
									// first/last date bounds.
									CacheDate(dt);

									try
									{
										saver.Save(fileName);
									}
									catch(Exception e)
									{
										using(Log log = Log.Open("Errors"))
										{
											log.WriteLine("DataManager failed to write data:\r\n{0}", e);
										}
									}

									if ( File.Exists( fileName ))
									{
										// hide file - do this after saving since we won't create the directory when removing all events...
										FileInfo fileInfo = new FileInfo( fileName );
										fileInfo.Attributes |= FileAttributes.Hidden;
									}
								
									saver.ShouldSerialize -= new ShouldSerializeEventHandler(OnShouldSerialize);
									
									// A new saver for each day keeps one day's events out of the
									// next day's file.
									saver = new XmlSaver();
									saver.ShouldSerialize += new ShouldSerializeEventHandler(OnShouldSerialize);
								}
							}
							else
							{
								// Other sources rewrite their whole file with every cached object
								// of each root type in the source, not just the changed ones.
								foreach(Type type in BySource(dataSource))
								{
									if ( NonRootAttribute.IsRoot( type ) )
									{
										foreach(SerializableObject o in ObjectCache.FindAll(type))
											saver.AddObject(o);
									}
								
									dataSources.Remove(type);
								}

								saver.Save(DataPath(_BasePath, dataSource));
							}

							saver.ShouldSerialize -= new ShouldSerializeEventHandler(OnShouldSerialize);
						}
					}
				}
				catch(Exception e)
				{
					GlobalExceptionHandler.LogException("Data Manager failed to save.", e, true);
				}
		}

		private string _CurrentDataSource;
		private void OnShouldSerialize(object sender, ShouldSerializeEventArgs e)
		{
			// Cancels serializing any object whose type maps to a data source other than the one
			// being written; types with no mapping give null, which also differs from the source
			// name.
			e.Cancel = (string) _TypeAffinity[e.Object.GetType()] != _CurrentDataSource;
		}

		/// <summary>
		/// Only the first request is queued; while a calculation is running (-2) or finished,
		/// further calls do nothing.
		/// </summary>
		public void CalculateDiskUsage()
		{
			if(_TotalDiskUsage == -1)
				_CalculateDiskUsage.Set();
		}

		private void CalculateDiskUsageInternal()
		{
			// Marks the calculation as running so CalculateDiskUsage and AddToDiskUsage ignore
			// calls until the total is known.
			_TotalDiskUsage = -2;
			_TotalDiskUsage = InteropUtils.TotalFileSize(CameraEvent.EventBasePath, true);

			// Notification goes through the invoker rather than being raised on the worker thread.
			_Invoker.AsyncInvoke(new EventHandler(OnTotalDiskUsageCalculated), null, EventArgs.Empty);
		}

		public static event EventHandler TotalDiskUsageChanged;

		/// <summary>
		/// Deltas arriving before the first total is known are dropped, because the calculation
		/// will count those bytes anyway.
		/// </summary>
		internal static void AddToDiskUsage(long delta)
		{
			if(_TotalDiskUsage < 0)
				return;

			_TotalDiskUsage += delta;

			OnTotalDiskUsageChanged(null, EventArgs.Empty);
		}

		internal static void OnTotalDiskUsageChanged(object sender, EventArgs e)
		{
			if(TotalDiskUsageChanged != null)
				TotalDiskUsageChanged(sender, e);
		}

		public static event EventHandler TotalDiskUsageCalculated;

		internal static void OnTotalDiskUsageCalculated(object sender, EventArgs e)
		{
			if(TotalDiskUsageCalculated != null)
				TotalDiskUsageCalculated(sender, e);

			OnTotalDiskUsageChanged(sender, e);
		}

		public static bool EnoughFreeSpace
		{
			get
			{
				// Requires more than 30 MB; exactly 30 MB counts as not enough.
				return FreeSpaceMB > DataManager.MinimumFreeSpaceMB;
			}
		}

		public static int FreeSpaceMB
		{
			get
			{
				long freeBytesAvailable;
				long totalNumberOfBytes;
				long totalNumberOfFreeBytes;

				if ( Win32.Api.GetDiskFreeSpaceEx(CameraEvent.EventBasePath, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes) ) 
				{      				
					// Converts bytes to megabytes with rounding, e.g. 52,428,800 bytes gives 50.
					return (int) Math.Round( freeBytesAvailable / 1024.0 / 1024.0 );
				}
				else
					return 500;
			}
		}

		/// <summary>
		/// Each pass waits up to 0.5 s for dirty data when writing is allowed, runs a requested
		/// disk usage calculation, then waits up to 5 s for the shutdown signal, so a change can
		/// wait about five seconds before it is written. Errors inside a pass are logged and the
		/// loop continues. While writing is suspended, the dirty signal stays set until writing
		/// resumes.
		/// </summary>
		private void DataWriterThread()
		{
			try
			{
				while(true)
				{
					try
					{
						if(_CanWrite && _DirtyData.WaitOne(500, false))
							FlushAll();

						if(_CalculateDiskUsage.WaitOne(0, false))
							CalculateDiskUsageInternal();

						if(_FlushData.WaitOne(5 * 1000, false))
							break;
					}
					catch(Exception e)
					{
						GlobalExceptionHandler.LogException( "Data Manager thread encountered an error.", e, true );
					}
				}

				// Runs after the flush signal whether or not writing is suspended.
				FlushAll();
			}
			catch(Exception e)
			{
				GlobalExceptionHandler.LogException( "Data Manager thread encountered an error.", e, true );
			}
		}

		/// <summary>
		/// Runs for each object the cache reports as dirty; holds the global lock so it cannot run
		/// while FlushAll is swapping the dirty tables.
		/// </summary>
		private void ObjectCache_Dirty(object sender, EventArgs e)
		{
			string dataSource;
			DateTime date;

			lock(ObjectCache.GlobalLock)
			{
				// if event starttime has not yet been set, never mark it as dirty. It will
				// be naturally dirty and serialized the next time it actually serializes
				if(sender is CameraEvent && ((CameraEvent)sender).StartTime == DateTime.MinValue)
					return;

				dataSource = (string) _TypeAffinity[sender.GetType()];

				// Types without a TypeAffinity attribute are never saved by this class.
				if(dataSource == null)
					return;

				_DirtyTypes[sender.GetType()] = null;

				if(dataSource == "Garrilin")
				{
					// Objects of the event source that are not camera events are recorded as dirty
					// types but return here without signalling a write.
					if(sender is CameraEvent)
						date = ((CameraEvent) sender).StartTime.Date;
					else
						return;

					// sanity
					_LoadedEvents[date] = null;
					_DirtyDates[date] = null;
				}

				_DirtyData.Set();
			}
		}

		/// <summary>
		/// Keys are midnight dates whose events are in memory or were checked; values are unused.
		/// </summary>
		private Hashtable _LoadedEvents = new Hashtable();

		private void CameraEvent_Cached(object sender, EventArgs e)
		{
			CameraEvent cameraEvent = sender as CameraEvent;

			if(cameraEvent != null)
				_LoadedEvents[cameraEvent.StartTime.Date] = null;
		}

		/// <summary>
		/// Returns the live list for a source, creating and storing an empty one on first use.
		/// </summary>
		private ArrayList BySource(string source)
		{
			ArrayList list = (ArrayList) _TypeAffinityBySource[source];

			if(list != null)
				return list;

			list = new ArrayList();
			_TypeAffinityBySource[source] = list;

			return list;
		}

		/// <summary>
		/// Scans this assembly for SerializableObject subclasses with a TypeAffinity attribute and
		/// maps each one both ways, type to source and source to types; only the first attribute is
		/// used.
		/// </summary>
		private void InitializeTypeAffinity()
		{
			foreach(Type type in GetType().Assembly.GetTypes())
			{
				if(type.IsSubclassOf( typeof( SerializableObject ) ) )
				{
					TypeAffinityAttribute[] attributes = (TypeAffinityAttribute[]) type.GetCustomAttributes( typeof( TypeAffinityAttribute ), false );

					if(attributes.Length != 0)
					{
						_TypeAffinity[type] = attributes[0].DataSource;
						BySource(attributes[0].DataSource).Add( type );
					}
				}
			}
		}
	}
}
