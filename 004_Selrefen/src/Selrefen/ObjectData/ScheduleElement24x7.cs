/*
 * Models weekly time windows (a day plus a start and end time of day) and the per-account
 * notification settings attached to a NotifySchedule. ScheduleElement validates and stores a
 * window, calls MarkDirty only when a value really changes, tests whether a DateTime falls inside
 * it and renders it as 12-hour text. AccountSettingCollection, once results are set, sorts its
 * settings, links each one back to the owning schedule and indexes them by account for Find.
 * AccountScheduleSetting removes itself from its schedule's Settings when deleted. An end time of
 * zero ticks counts as "open to midnight" in the setters and in Find, but not in AppliesTo.
 */
using System;
using System.Collections;
using System.Text;

using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.ObjectData
{
 [AuthorAttribute(Authors.Data)]
 [TypeAffinity( "Users" )]
 [CreationDateAttribute( "10/17/2004" )]
 [NonRootAttribute()]
 public class ScheduleElement : SerializableObject
 {
  #region Instance Fields
  
  private TimeSpan	_StartTime;
  private TimeSpan	_EndTime;
  private DayOfWeek _Day;
	
  #endregion
  #region Constructors

  /// <summary>
  /// Leaves every field at its default and, unlike the public constructor, does not call Activate.
  /// </summary>
  protected ScheduleElement()
  {}

  /// <summary>
  /// Stores the values without the start/end ordering check that the setters and SetAll apply.
  /// </summary>
  public ScheduleElement( DayOfWeek day, TimeSpan startTime, TimeSpan endTime )
  {
   _Day = day;
   _StartTime = startTime;
   _EndTime = endTime;
   Activate();
  }

  #endregion
  #region Properties
		
  public TimeSpan	StartTime
  {
   get
   {
    return _StartTime;
   }
   set
   {
    // make sure start time is before end time - unless the end time is set to 00:00:00
    if ( value > _EndTime && _EndTime.Ticks > 0 )
     throw new ArgumentException( "Cannot set start time after end time.", "value" );
    // Assigning the current value leaves the element clean.
    if ( value != _StartTime )
    {
     _StartTime = value;
     MarkDirty();
    }
   }
  }
		
  public TimeSpan EndTime
  {
   get
   {
    return _EndTime;
   }
   set
   {
    // check that start time is before end time - unless the end time is set to 00:00:00
    if ( value < _StartTime && value.Ticks > 0 )
     throw new ArgumentException( "Cannot set end time before start time.", "value" );
    if ( value != _EndTime )
    {
     _EndTime = value;
     MarkDirty();
    }
   }
  }

  public void SetAll( DayOfWeek day, TimeSpan start, TimeSpan end )
  {
   // Same rule as the setters: an end of 00:00:00 passes with any start, e.g. start 22:00 with end
   // 00:00.
   if ( end < start && end.Ticks > 0 )
    throw new ArgumentException( "Cannot set the end time before the start time.", "end" );
   if ( day != _Day || start != _StartTime || end != _EndTime )
   {
    _Day = day;
    _StartTime = start;
    _EndTime = end;
    MarkDirty();
   }
  }

  /// <summary>
  /// Works like SetAll but keeps the current day.
  /// </summary>
  public void SetTimeRange( TimeSpan start, TimeSpan end )
  {
   if ( end < start && end.Ticks > 0 )
    throw new ArgumentException( "Cannot set the end time before the start time.", "end" );
   if ( start != _StartTime || end != _EndTime )
   {
    _StartTime = start;
    _EndTime = end;
    MarkDirty();
   }
  }

  public DayOfWeek Day
  {
   get
   {
    return _Day;
   }
   set
   {
    if ( value != _Day )
    {
     _Day = value;
     MarkDirty();
    }
   }
  }
  #endregion
  #region Methods

  /// <summary>
  /// Both bounds are inclusive and a zero end gets no special case, so a 22:00 to 00:00 window
  /// matches nothing here, while Find accepts 23:00 for it.
  /// </summary>
  public bool AppliesTo( DateTime date )
  {
   return date.DayOfWeek == _Day && date.TimeOfDay >= _StartTime && date.TimeOfDay <= _EndTime;
  }
		
  /// <summary>
  /// Returns the first match in collection order, or null when nothing matches or the collection is
  /// empty.
  /// </summary>
  public static ScheduleElement Find( ScheduleElementCollection elements, DateTime date )
  {
   DayOfWeek day = date.DayOfWeek;
   TimeSpan time = date.TimeOfDay;
   foreach( ScheduleElement element in elements )
    if ( element.Day == day && element.StartTime <= time && ( element.EndTime >= time || element.EndTime.Ticks == 0 ) )
     return element;
   return null;
  }

  public string TimeString()
  {
   bool hourIsBeforeNoon = ( _StartTime.Hours < 12 );
   bool fromMidnight = ( _StartTime.TotalHours == 0 );
   // Only an end of exactly one whole day counts as midnight here; a zero-tick end is printed as
   // 12 instead.
   bool toMidnight = ( _EndTime.TotalHours == 24 );
   if ( fromMidnight && toMidnight )
    return "All Day"; // shortcut

   // test format
   bool crossNoon = ( hourIsBeforeNoon && _EndTime.Hours >= 12 )|| ( !hourIsBeforeNoon && toMidnight );
   // True when the end is printed as pm, that is, when the range crosses noon or starts in the
   // afternoon. Example: 9:30 to 17:00 gives "9:30am - 5pm", 8:00 to 11:00 gives "8 - 11am", and
   // 13:00 to 24:00 gives "1pm - Midnight".
   bool degenerateCase = crossNoon || !hourIsBeforeNoon;

   // construct it...
   StringBuilder sb = new StringBuilder();

   // do from
   if ( fromMidnight )
    sb.Append( "Midnight - " );
   else 
   {
    // Hours 0 and 12 are both printed as 12.
    if ( _StartTime.Hours%12 == 0 ) 
     sb.Append( "12" );
    else  
     sb.AppendFormat( "{0}", hourIsBeforeNoon ? _StartTime.Hours : _StartTime.Hours-12 );
    if ( _StartTime.Minutes != 0 )
     sb.AppendFormat( ":{0:D2}", _StartTime.Minutes );
    if ( crossNoon ) 
    {
     if ( toMidnight )
      sb.Append( "pm - " );
     else 
      sb.Append( "am - " );
    } 
    else  
     sb.Append( " - " );
   }

   // do to
   if ( toMidnight )
    sb.Append( "Midnight" );
   else
   {
    if ( _EndTime.Hours%12 == 0 ) 
     sb.Append( "12" );
    else  
     sb.AppendFormat( "{0}", degenerateCase ? _EndTime.Hours-12 : _EndTime.Hours );
    if ( _EndTime.Minutes != 0 )
     sb.AppendFormat( ":{0:D2}", _EndTime.Minutes );
    if ( degenerateCase ) 
     sb.Append( "pm" );
    else  
     sb.Append( "am" );
   }
   
   return sb.ToString();
  }

  public override string ToString()
  {
   return string.Format( "{0} ({1})", _Day.ToString(), TimeString() );
  }
  
  #endregion
 }
 
 #region AccountSettingCollection
 
 public class AccountSettingCollection : SerializableObjectCollection
 {
     #region Constructors

     internal AccountSettingCollection( NotifySchedule schedule ) : base( schedule, typeof( AccountScheduleSetting ) )
     { _Owner = schedule; }

  #endregion
  #region Methods

  /// <summary>
  /// Links each setting to the owner so that OnDelete can reach the schedule. Settings with no
  /// Account stay in the list but are not indexed. If two settings share an account, the later one
  /// in sorted order wins.
  /// </summary>
  protected override void OnSetResults()
  {
   InnerList.Sort();
   if ( _ByAccount == null )
    _ByAccount = new Hashtable();
   foreach( AccountScheduleSetting setting in InnerList )
   {
    setting._Schedule = _Owner;
    if ( setting.Account != null )
     _ByAccount[ setting.Account ] = setting;
   }
  }

  /// <summary>
  /// Returns null for an account that is not indexed. OnSetResults must run first, because
  /// _ByAccount is only created there.
  /// </summary>
  public AccountScheduleSetting Find( UserAccount account )
  {
      return (AccountScheduleSetting)_ByAccount[account];
  }

  #endregion
  #region Instance Fields

  private NotifySchedule _Owner;
  private Hashtable _ByAccount;

  #endregion
 }
 
 #endregion 

 #region AccountScheduleSetting
 
 [AuthorAttribute(Authors.Data)]
 [TypeAffinity( "Users" )]
 [CreationDateAttribute( "10/17/2004" )]
 [NonRootAttribute()]
 public class AccountScheduleSetting : SerializableObject
 {
  #region Instance Fields

  private UserAccount _Account;
  /// <summary>
  /// Not serialized; the owning collection fills it in OnSetResults.
  /// </summary>
  [NonSerialized()] internal NotifySchedule _Schedule;

  private bool _CellEnabled;
  private bool _EmailEnabled;
  private bool _RemoteEnabled;
  private bool _LiveEnabled;
  
  #endregion
  #region Constructors

  protected AccountScheduleSetting()
  {}

  #endregion
  #region Methods

  /// <summary>
  /// Relies on _Schedule having been set by the collection before deletion.
  /// </summary>
  protected override void OnDelete()
  {
   _Schedule.Settings.Remove( this );
   base.OnDelete();
  }

  #endregion
  #region Properties

  public UserAccount Account
  {
   get
   {
    return _Account;
   }
  }

  public NotifySchedule Schedule
  {
   get
   {
    return _Schedule;
   }
  }

  public bool CellEnabled
  {
   get
   {
    return _CellEnabled;
   }
  }
  
  public bool EmailEnabled
  {
   get
   {
    return _EmailEnabled;
   }
  }
  
  public bool RemoteEnabled
  {
   get
   {
    return _RemoteEnabled;
   }
  }
  
  public bool LiveEnabled
  {
   get
   {
    return _LiveEnabled;
   }
  }

  #endregion	
  #region Comparison

  protected override int Compare( SerializableObject obj )
  {
   AccountScheduleSetting other = obj as AccountScheduleSetting;
   // Orders by account name. A missing account compares as a null name, which string.Compare
   // places before any string. Assumes obj is an AccountScheduleSetting.
   return string.Compare( _Account == null ? null : _Account.Name, other._Account == null ? null : other._Account.Name );
  }

  #endregion
 }
 
 #endregion
}
