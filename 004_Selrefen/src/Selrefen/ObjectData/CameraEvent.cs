/*
 * Represents one recorded camera event. It holds the start and end times, the video and image
 * files the event produced, the rectangle where motion was seen, its tags and comments, and its
 * viewed and recycled flags. File paths are stored relative to a shared base path. Setters mark
 * the object dirty or report the changed field, so persistence and indexes stay current, and file
 * size changes are added to a running disk-usage total. Static queries first load a date range
 * through the active data manager, then read the start-time index, then filter by tags. Deleting
 * an event subtracts its sizes, clears its tags and comments, removes its files and raises a
 * static notification.
 */
using System;
using System.Windows.Forms;

using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;

using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.ObjectData
{
	[Author( Authors.RobertRossney ), CreationDate("9/7/2004")]
	[TypeAffinity( "Garrilin" )]
	public class CameraEvent : SerializableObject
	{
		/// <summary>
		/// Passing this null to FindEvents selects only events that have no tags at all; an empty
		/// tag list instead selects every event in the range.
		/// </summary>
		public const EventTag[] WithoutTags = null;
		
		#region Fields
		
		private CameraDevice _Camera;
		
		/// <summary>
		/// Indexed through EventStartTimeIndex, which EventStartIndex returns and every date-range
		/// query reads.
		/// </summary>
		[IndexField(typeof(EventStartTimeIndex))]
		private DateTime _StartTime;
		
		private DateTime _EndTime;
		private bool _Viewed = false;
		private bool _ManualRecord = false;

		/// <summary>
		/// Indexed so that FindRecycledEvents can look up every event whose flag is true; the
		/// IsRecycled setter reports changes through FieldChanged to keep that index in step.
		/// </summary>
		[IndexField]
		private bool _Recycled = false;

		/// <summary>
		/// Shared by all instances; the IsRecycled setter raises it with the changed event as
		/// sender.
		/// </summary>
		private static EventHandler _EventRecycledChanged;
		
		// Relative paths for both the video and the image
		
		private string _VideoFileName;
		/// <summary>
		/// Both names are resolved against EventBasePath again on every read, so changing the base
		/// path changes where all events are looked for.
		/// </summary>
		private string _ImageFileName;
		
		// Motion area, used to highlight the location where
		// motion was detected
		
		private Int32 _MotionAreaLeft = 0;
		/// <summary>
		/// Stored as left, top, right and bottom edges. All zeros give an empty rectangle, for
		/// which RenderMotionArea draws nothing.
		/// </summary>
		private Int32 _MotionAreaTop = 0;
		private Int32 _MotionAreaRight = 0;
		private Int32 _MotionAreaBottom = 0;
		
		// Size caching

		[NonSerialized]
		private Int64 _SizeOnDisk = -1;
		/// <summary>
		/// Cached byte counts where zero or less means unknown, so the getters measure the file
		/// again. Only _SizeOnDisk is marked NonSerialized, so these two persist with the event.
		/// </summary>
		private Int64 _VideoSize = -1;
		private Int64 _ImageSize = -1;

		private EventTagCollection _Tags;
		private EventCommentCollection _Comments;

		#endregion
		
		/// <summary>
		/// Leaves times, paths and flags at their defaults and only creates the tag and comment
		/// collections, which the other members assume are never null.
		/// </summary>
		protected CameraEvent()
		{
			_Tags = new EventTagCollection( this );
			_Comments = new EventCommentCollection( this );
		}

		/// <summary>
		/// An empty value falls back to the preferences default, and any other value gets a
		/// trailing backslash. The change only affects paths resolved after it is made.
		/// </summary>
		public static string EventBasePath
		{
			get { return _EventBasePath; }
			set 
			{
				if (Utils.IsEmpty( value ))
					_EventBasePath = Selrefen.Garrilin.Preferences.DefaultEventBasePath;
				else
					_EventBasePath = Utils.EnsureTrailingBackslash( value );
			}
		}
		
		#region Constructors
		
		/// <summary>
		/// Both file paths are made relative to the current base path before they are stored, and
		/// the motion rectangle is split into its four edge fields. Activate is called last, after
		/// every field is set.
		/// </summary>
		public CameraEvent( CameraDevice forCamera, DateTime startTime, DateTime endTime, string videoFileName, string imageFileName, Rectangle motionArea, bool manual )
		{
			_Camera = forCamera;
			_StartTime = startTime;
			_EndTime = endTime;
			_VideoFileName = Utils.AbsolutePathToRelativePath(videoFileName, _EventBasePath);
			_ImageFileName = Utils.AbsolutePathToRelativePath(imageFileName, _EventBasePath);
			_MotionAreaLeft = motionArea.Left;
			_MotionAreaTop = motionArea.Top;
			_MotionAreaRight = motionArea.Right;
			_MotionAreaBottom = motionArea.Bottom;
			_ManualRecord = manual;
			_Viewed = false;

			_Tags = new EventTagCollection( this );
			_Comments = new EventCommentCollection( this );
			
			Activate();
		}
		
		#endregion

		#region Public Properties
		
		public CameraDevice Camera
		{
			get
			{
				return _Camera;
			}
		}
		
		public DateTime StartTime 
		{
			get
			{
				return _StartTime;
			}
			set
			{
				if(value != _StartTime) 
				{
					_StartTime = value;
					FieldChanged( "_StartTime" );
				}
			}
			
		}
		
		public DateTime EndTime 
		{
			get
			{
				return _EndTime;
			}
			set
			{
				// An end before the start is clamped to the start, which makes InProgress report
				// true. Example: with a start of 10:00, setting the end to 9:59 gives an end of
				// 10:00 and a Duration of zero.
				if (value < _StartTime)
					value = _StartTime;

				if(value != _EndTime) 
				{
					_EndTime = value;
					// The files may have grown while recording, so both cached sizes are measured
					// again and the disk-usage total is adjusted.
					UpdateVideoSize();
					UpdateImageSize();
					FieldChanged( "_EndTime" );
				}
			}
		}

		public TimeSpan Duration
		{
			get
			{
				return _EndTime - _StartTime;
			}
		}

		public bool InProgress
		{
			get
			{
				//
				// Imprecise technique for determining whether this camera
				// event is still recording or not
				//
				return _EndTime <= _StartTime;
			}
		}
		
		public bool Viewed 
		{
			get
			{
				return _Viewed;
			}
			set
			{
				if(value != _Viewed) 
				{
					_Viewed = value;
					MarkDirty();
				}
			}
		}

		public string TextDescription
		{
			get
			{
				return String.Format( "{0} detected motion at {1}", _Camera.Camera.Name, _StartTime );
			}
		}

		public bool ManualRecord
		{
			get { return _ManualRecord; }
		}

		#region Recycling

		public bool IsRecycled
		{
			get { return _Recycled; }
			set
			{
				if (value != _Recycled)
				{
					_Recycled = value;
					// The field is reported by name so the _Recycled index is updated before
					// listeners are notified.
					FieldChanged("_Recycled");
					if (_EventRecycledChanged != null)
						_EventRecycledChanged( this, EventArgs.Empty );
					MarkDirty();
				}
			}
		}

		public static event EventHandler EventRecycledChanged
		{
			add { _EventRecycledChanged = (EventHandler) Delegate.Combine(_EventRecycledChanged, value); }
			remove { _EventRecycledChanged = (EventHandler) Delegate.Remove(_EventRecycledChanged, value); }
		}

		public static System.Collections.ICollection FindRecycledEvents()
		{
			// Returns the index entries keyed by true, meaning the recycled events held in the
			// object cache.
			return ObjectCache.CacheForType(typeof(CameraEvent)).IndexForField( "_Recycled" ).Lookup( true );
		}

		#endregion

		public string VideoFileName 
		{
			get
			{
				if (Utils.IsEmpty(_VideoFileName))
					return "";

				return Path.Combine(_EventBasePath, _VideoFileName);
			}
			set
			{
				// Compared with the resolved absolute path, so setting the same path again changes
				// nothing.
				if(value != VideoFileName) 
				{
					_VideoFileName = Utils.AbsolutePathToRelativePath(value, _EventBasePath);
					MarkDirty();
					UpdateVideoSize();
				}
			}
		}

		/// <summary>
		/// Takes the old video size out of the disk-usage total, clears the cached sizes, then
		/// reads VideoSize, which measures the file again, and adds that back. Example: an old size
		/// of 500 and a new file of 800 give -500 and then +800.
		/// </summary>
		private void UpdateVideoSize()
		{
			if (_VideoSize > 0)
				DataManager.AddToDiskUsage( -_VideoSize );

			_SizeOnDisk = -1;
			_VideoSize = -1;

			DataManager.AddToDiskUsage( VideoSize );
		}
		
		public string ImageFileName 
		{
			get
			{
				if (Utils.IsEmpty( _ImageFileName ))
					return "";

				return Path.Combine( _EventBasePath, _ImageFileName );
			}
			set
			{
				if(value != ImageFileName) 
				{
					_ImageFileName = Utils.AbsolutePathToRelativePath( value, _EventBasePath );
					MarkDirty();
					UpdateImageSize();
				}
			}
		}

		private void UpdateImageSize()
		{
			if (_ImageSize > 0)
				DataManager.AddToDiskUsage( -_ImageSize );

			_SizeOnDisk = -1;
			_ImageSize = -1;

			DataManager.AddToDiskUsage( ImageSize );
		}

		/// <summary>
		/// Adds an ellipse around the detected motion area
		/// to the bitmap pass in; designed to be called
		/// from within an event handler
		/// </summary>
		/// <param name="image">The event's image</param>
		public void RenderMotionArea( Bitmap image )
		{
			Rectangle area = MotionArea;
			if (area.IsEmpty)
				return;
			
			// Grows the rectangle by 3 pixels on each side, so a 20 by 10 area becomes 26 by 16
			// and the ellipse sits just outside the motion.
			area.Inflate( 3, 3 );

			using (Graphics graphics = Graphics.FromImage(image))
			{
				using (Pen outer = new Pen(Color.LightGreen, 2))
				{
					using (Pen inner = new Pen(Color.FromArgb(128, Color.LightGreen), 4))
					{
						graphics.SmoothingMode = SmoothingMode.AntiAlias;
						// The wide half-transparent stroke is drawn first and the narrow opaque
						// one on top of it, giving a soft edge around a solid line.
						graphics.DrawEllipse(inner, area);
						graphics.DrawEllipse(outer, area);
					}
				}
			} //using(g) 
		}
		
		/// <summary>
		/// Returns an image of the event with the motion
		/// area highlighted by an ellipse
		/// </summary>
		/// <returns>a possibly <c>null</c> Image illustrating the motion area</returns>
		public Bitmap LoadImageAndDrawMotionArea()
		{
			if (!File.Exists(ImageFileName))
				return null;
			
			// The caller receives a new Bitmap and is responsible for disposing it.
			Bitmap bitmap = new Bitmap( ImageFileName );
			
			RenderMotionArea( bitmap );

			return bitmap;
		}

		/// <summary>
		/// Returns 0 for an empty name or a missing file instead of throwing.
		/// </summary>
		private Int64 SafeSize( string fileName )
		{
			if (Utils.IsEmpty(fileName) || !File.Exists( fileName ))
				return 0;

			return new FileInfo( fileName ).Length;
		}

		public Int64 SizeOnDisk
		{
			get
			{
				// Computed from the two sizes and cached until UpdateVideoSize or UpdateImageSize
				// resets it to -1.
				if (_SizeOnDisk < 0)
					_SizeOnDisk = VideoSize + ImageSize;
				return _SizeOnDisk;
			}
		}

		public Int64 VideoSize
		{
			get
			{
				// A missing file measures 0, so it is measured again, and the object marked dirty,
				// on every read until the file exists.
				if (_VideoSize <= 0)
				{
					_VideoSize = SafeSize( VideoFileName );
					MarkDirty();
				}

				return _VideoSize;
			}
		}

		public Int64 ImageSize
		{
			get
			{
				if (_ImageSize <= 0)
				{
					_ImageSize = SafeSize( ImageFileName );
					MarkDirty();
				}
				
				return _ImageSize;
			}
		}

		#region Tags and comments

		public EventTagCollection Tags
		{
			get { return _Tags; }
		}

		public EventCommentCollection Comments
		{
			get { return _Comments; }
		}

		public void AddTag( EventTag tag )
		{
			// A null tag is ignored.
			if (tag == null)
				return;

			_Tags.Insert( tag );
		}

		public void RemoveTag( EventTag tag )
		{
			_Tags.Remove( tag );
		}

		public EventComment AddComment( string comment )
		{
			// The comment is created against this event; this method does not insert it into
			// Comments itself.
			EventComment e = new EventComment( this, comment );
			return e;
		}

		public void RemoveComment( EventComment comment )
		{
			comment.Delete();
		}

		#endregion

		private static EventHandler _CameraEventDeleted;
		public static event EventHandler EventDeleted
		{
			add { _CameraEventDeleted = (EventHandler) Delegate.Combine(_CameraEventDeleted, value); }
			remove { _CameraEventDeleted = (EventHandler) Delegate.Remove(_CameraEventDeleted, value); }
		}

		/// <summary>
		/// An IOException, such as a file still held open, gets one retry after 200 ms. Any failure
		/// of the retry, and access-denied errors, are swallowed, so the file may remain on disk.
		/// </summary>
		private static void TryHardToDelete( string file )
		{
			if (!File.Exists( file ))
				return;

			try
			{
				File.Delete( file );
			}
			catch(IOException)
			{
				Thread.Sleep( 200 );

				try
				{
					File.Delete( file );
				}
				catch
				{
				}
			}
			catch(UnauthorizedAccessException)
			{
			}
		}

		protected override void OnDelete()
		{
			// Sizes are read before the files are removed, because measuring a missing file yields
			// 0.
			DataManager.AddToDiskUsage( -(ImageSize + VideoSize) );

			_Tags.Clear();
			_Comments.Clear();

			TryHardToDelete( ImageFileName );
			TryHardToDelete( VideoFileName );

			// This is sort of a hack, and relies on the fact that
			// EventManagerControl is the only listener for this event

			if (_CameraEventDeleted != null)
				_CameraEventDeleted( this, EventArgs.Empty );
		}

		public Rectangle MotionArea
		{
			get { return Rectangle.FromLTRB( _MotionAreaLeft, _MotionAreaTop, _MotionAreaRight, _MotionAreaBottom ); }
			set
			{
				if (value != MotionArea)
				{
					_MotionAreaLeft = value.Left;
					_MotionAreaTop = value.Top;
					_MotionAreaRight = value.Right;
					_MotionAreaBottom = value.Bottom;
                    
					MarkDirty();
				}
			}
		}

		#endregion

		#region Common Queries
		public static ArrayList EventsToday( params EventTag[] hasTags )
		{
			return FindEvents( DateTime.Today, DateTime.Today + TimeSpan.FromDays(1), hasTags );
		}

		public static ArrayList EventsThisWeek( params EventTag[] hasTags )
		{
			// Subtracting the weekday number lands on Sunday, so on a Wednesday (3) the range
			// starts three days back. The end is midnight at the start of tomorrow.
			DateTime start = DateTime.Today - TimeSpan.FromDays( (int) DateTime.Today.DayOfWeek );
			return FindEvents( start, DateTime.Today + TimeSpan.FromDays(1), hasTags );
		}

		public static ArrayList EventsPastTwoWeeks( params EventTag[] hasTags )
		{
			// Adding 7 reaches the previous week's Sunday, so on a Wednesday the range starts ten
			// days back.
			DateTime start = DateTime.Today - TimeSpan.FromDays( (int) DateTime.Today.DayOfWeek + 7 );
			return FindEvents( start, DateTime.Today + TimeSpan.FromDays(1), hasTags );
		}

		public static ArrayList EventsPastMonth( params EventTag[] hasTags )
		{
			// Subtracting the day of the month lands on the last day of the previous month; on the
			// 15th, the range starts 15 days back.
			DateTime start = DateTime.Today - TimeSpan.FromDays( DateTime.Today.Day );
			return FindEvents( start, DateTime.Today + TimeSpan.FromDays(1), hasTags );
		}

		public static EventStartTimeIndex EventStartIndex
		{
			get
			{
				// Looked up once from the object cache and then kept in a static field.
				if (_StartIndex == null)
					_StartIndex = (EventStartTimeIndex) ObjectCache.CacheForType(typeof(CameraEvent)).IndexForField("_StartTime");

				return _StartIndex;
			}
		}

		public static ArrayList FindEvents( DateTime start, DateTime end )
		{
			// Loads the range into memory first so the index holds those events before it is
			// queried.
			if (DataManager.Active != null)
				DataManager.Active.LoadEvents( start, end );

			EventStartTimeIndex picIndex = EventStartIndex;
			return picIndex.EventsInDateRange( start, end );
		}

		public static ArrayList FindEvents( DateTime start, DateTime end, params EventTag [] hasTags )
		{
			// A params call with WithoutTags passes a null array, which stays null after this cast
			// and so selects untagged events.
			return FindEvents( start, end, (ICollection) hasTags );
		}

		public static ArrayList FindEvents( DateTime start, DateTime end, ICollection hasTags )
		{
			// An empty list means no tag filter. Otherwise the results are copied into a new
			// ArrayList, so removals only affect the copy.
			if (hasTags != null && hasTags.Count == 0)
				return FindEvents( start, end );
	
			// This is a fairly brain-dead implementation that could be dramatically improved, but it
			// doesn't actually turn out to be too terrible.

			ArrayList dateRange = new ArrayList( FindEvents( start, end ) );
			if (hasTags == null)
			{
				// Walks backwards so that RemoveAt does not shift items that still have to be
				// checked.
				for (int i = dateRange.Count - 1; i >= 0; i--)
				{
					CameraEvent evt = (CameraEvent) dateRange[i];
					if (evt.Tags.Count > 0)
						dateRange.RemoveAt( i );
				}
			}
			else
			{
				ArrayList tags = new ArrayList( hasTags );
				// The requested tags are sorted, and the event's tags are scanned with a single
				// position that only moves forward. A match is therefore found only when the
				// event's tags appear in the same order as the sorted list.
				tags.Sort();
                
				int hasCount = tags.Count;

				for (int i = dateRange.Count - 1; i >= 0; i--)
				{
					CameraEvent evt = (CameraEvent) dateRange[i];
					EventTagCollection evtTags = evt.Tags;

					// An event with fewer tags than requested cannot hold them all, so it is
					// dropped early.
					if (evtTags.Count < hasCount)
					{
						dateRange.RemoveAt(i);
						continue;
					}

					int tagIndex = 0;
					for (int j = 0; j < tags.Count; j++)
					{
						EventTag tag = (EventTag) tags[j];
						bool found = false;
						while (tagIndex < evtTags.Count)
						{
							if (evtTags[tagIndex] == tag)
							{
								found = true;
								break;
							}
							tagIndex++;
						}

						// Event didn't have the tag we were looking for
						// Seek it out, destroy it

						if (!found)
						{
							dateRange.RemoveAt(i);
							break;
						}
					}
				}
			}

			return dateRange;
		}

		public static ArrayList FindEventsWithoutTags( DateTime start, DateTime end )
		{
			return FindEvents( start, end, WithoutTags );
		}

		public static ArrayList FindOldEventsWithoutTags( int daysOld )
		{
			// Covers everything from the earliest date up to midnight daysOld days ago; with 30,
			// this means untagged events older than 30 days.
			return FindEvents( DateTime.MinValue, DateTime.Today.AddDays( -daysOld ), WithoutTags );
		}
		#endregion
		
		private static EventStartTimeIndex _StartIndex;
		private static string _EventBasePath = Selrefen.Garrilin.Preferences.DefaultEventBasePath;
	}
}
