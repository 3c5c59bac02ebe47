using System;
using System.Collections;
using System.Reflection;

using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.ObjectData
{
  /// <summary>Maintains an index of all camera events on the local computer by start time.</summary>
  public class EventStartTimeIndex : ObjectIndex
  {
    public EventStartTimeIndex ()
      : base(typeof(CameraEvent), typeof(CameraEvent).GetField("_StartTime", BindingFlags.NonPublic | BindingFlags.Instance))
    {
    }

    public EventStartTimeIndex ( Type objectType, FieldInfo field )
      : base(objectType, field)
    {
    }

    private DateTime _FirstDate = DateTime.MinValue;
    private DateTime _LastDate = DateTime.MinValue;

    /// <summary>Gets the first date loaded into the index.</summary>
    public DateTime FirstLoadedDate
    {
      get { return _FirstDate; }
    }

    /// <summary>Gets the last date loaded into the index.</summary>
    public DateTime LastLoadedDate
    {
      get { return _LastDate; }
    }

    /// <summary>Translate all dates to be date-only, and track the range of index values.</summary>
    protected override object TranslateValue ( object value )
    {
      DateTime date = ((DateTime) value).Date;
      if (date != DateTime.MinValue.Date)
      {
        if (_FirstDate == DateTime.MinValue)
          _FirstDate = _LastDate = date;
        else if (date < _FirstDate)
          _FirstDate = date;
        else if (date > _LastDate)
          _LastDate = date;

      }
      return date;
    }

    /// <summary>Drop all dates except the current date</summary>
    public void DropAllButToday ()
    {
      lock (ObjectCache.GlobalLock)
      {
        DateTime today = DateTime.Today;
        foreach (DictionaryEntry entry in new ArrayList(InnerByValue))
        {
          DateTime date = (DateTime) entry.Key;
          if (date != today)
          {
            ObjectCache cache = ObjectCache.CacheForType(ObjectType);
            CachedList list = (CachedList) entry.Value;

            // remove by time value
            InnerByValue.Remove(date);

            if (list != null)
            {
              foreach (CameraEvent evt in list.List)
              {
                // remove from object index
                InnerByObject.Remove(evt);

                // remove from object cache
                cache.Forget(evt);
              }
            }
          }
        }
      }
    }

    /// <summary>Return a collection of all events on a certain date.</summary>
    public ICollection EventsForDay ( DateTime date )
    {
      return Lookup(date.Date);
    }

    /// <summary>Find events which start in the given date range.</summary>
    public ArrayList EventsInDateRange ( DateTime startDate, DateTime endDate )
    {
      if (startDate.TimeOfDay != TimeSpan.FromSeconds(0) || endDate.TimeOfDay != TimeSpan.FromSeconds(0))
        throw new ArgumentException("Cannot search for events in a specific time range.");

      // check for cases to avoid checking the whole index
      if (_FirstDate == DateTime.MinValue)
        return new ArrayList();
      if (startDate > _LastDate || endDate < _FirstDate)
        return new ArrayList();
      if (startDate.AddDays(1) == endDate)
        return new ArrayList(Lookup(startDate));
      if (startDate < _FirstDate)
        startDate = _FirstDate;
      if (endDate > _LastDate.AddDays(1))
        endDate = _LastDate.AddDays(1);

      // lock
      lock (ObjectCache.GlobalLock)
      {
        // gather the dates
        ArrayList list = new ArrayList();
        ArrayList dates = new ArrayList(InnerByValue.Keys);
        dates.Sort();
        foreach (DateTime date in dates)
          if (date >= startDate && date < endDate)
            list.AddRange(((CachedList) InnerByValue[date]).List);       // array copy is faster
        return list;
      }
    }
  }
}
