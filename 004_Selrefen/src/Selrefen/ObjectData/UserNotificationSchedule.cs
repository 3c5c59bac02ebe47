/*
 * A notification schedule belongs to one user account and one camera. It combines time elements
 * with enable flags for the cell, email and remote channels and with optional custom subjects and
 * bodies. Each setter calls MarkDirty only when the value actually changes. The account's
 * collection creates schedules bound to that account, restores their unserialized account link
 * after loading, and deletes all schedules for a given camera. FindAll scans the cached schedules
 * for those whose elements match a time.
 */
using System;
using System.Collections;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.ObjectData
{
	[Author(Authors.Michael), CreationDate("12/10/2005")]
	[TypeAffinity("Users"), NonRoot]
	public class UserNotificationSchedule : SerializableObject
	{
		/// <summary>
		/// This field is not serialized; UserNotificationScheduleCollection.OnSetResults sets it
		/// again once results are loaded.
		/// </summary>
		[NonSerialized]
		internal UserAccount _Account;
		CameraInformation _Camera;
		ScheduleElementCollection _Elements;

		bool _CellEnabled;
		bool _EmailEnabled;
		bool _RemoteEnabled;

		string _CustomEmailSubject;
		string _CustomEmailBody;
		string _CustomCellSubject;
		string _CustomCellBody;

		/// <summary>
		/// Unlike the internal constructor, this one leaves the account and camera null and does
		/// not call Activate.
		/// </summary>
		protected UserNotificationSchedule()
		{
			_Elements = new ScheduleElementCollection(this);
		}
		internal UserNotificationSchedule(UserAccount account, CameraInformation camera)
		{
			_Account = account;
			_Camera = camera;
			_Elements = new ScheduleElementCollection(this);
			// Activate is called only after the account, camera and elements are set.
			Activate();
		}

		public UserAccount Account { get { return _Account; } }
		public CameraInformation Camera
		{
			get { return _Camera; }
			set
			{
				if (value != _Camera) {
					_Camera = value;
					MarkDirty();
				}
			}
		}
		protected override void OnDelete() 
		{
			_Elements.Clear();
			// The null check covers schedules whose account link was never restored.
			if (_Account != null)
				_Account.Schedules.Remove(this);
		}

		public ScheduleElementCollection Elements { get { return _Elements; } }

		public bool CellEnabled
		{
			get {return _CellEnabled;}
			set 
			{
				if (value != _CellEnabled) {
					_CellEnabled = value;
					MarkDirty();
				}
			}
		}
		public bool EmailEnabled
		{
			get {return _EmailEnabled;}
			set 
			{
				if (value != _EmailEnabled) {
					_EmailEnabled = value;
					MarkDirty();
				}
			}
		}
		public bool RemoteEnabled
		{
			get {return _RemoteEnabled;}
			set 
			{
				if (value != _RemoteEnabled) {
					_RemoteEnabled = value;
					MarkDirty();
				}
			}
		}

		public string CustomEmailSubject
		{
			get {return _CustomEmailSubject;}
			set 
			{
				// Strings compare by value here, so assigning equal text does not mark the object
				// dirty.
				if (value != _CustomEmailSubject) {
					_CustomEmailSubject = value;
					MarkDirty();
				}
			}
		}
		public string CustomEmailBody
		{
			get {return _CustomEmailBody;}
			set 
			{
				if (value != _CustomEmailBody) {
					_CustomEmailBody = value;
					MarkDirty();
				}
			}
		}
		public string CustomCellSubject
		{
			get {return _CustomCellSubject;}
			set 
			{
				if (value != _CustomCellSubject) {
					_CustomCellSubject = value;
					MarkDirty();
				}
			}
		}
		public string CustomCellBody
		{
			get {return _CustomCellBody;}
			set 
			{
				if (value != _CustomCellBody) {
					_CustomCellBody = value;
					MarkDirty();
				}
			}
		}

		/// <summary>
		/// Find all notification schedules for a given time
		/// </summary>
		/// <param name="forTime">The time to find schedules for</param>
		/// <returns>All schedules containing the time</returns>
		public static ICollection FindAll(DateTime forTime)
		{
			ArrayList schedules = new ArrayList();
			// Only schedules in ObjectCache are considered. A non-null result from Find means one
			// of the schedule's elements matches the time.
			foreach (UserNotificationSchedule schedule in ObjectCache.FindAll(typeof(UserNotificationSchedule))) {
				if (schedule._Elements.Find(forTime) != null)
					schedules.Add(schedule);
			}

			return schedules;
		}
	}

	[Author(Authors.Michael), CreationDate("12/10/2005")]
	public class UserNotificationScheduleCollection : SerializableObjectCollection
	{
		UserAccount _Owner;

		internal UserNotificationScheduleCollection(UserAccount account)
			: base(account, typeof(UserNotificationSchedule))
		{
			_Owner = account;
		}

		public UserNotificationSchedule Add(CameraInformation camera)
		{
			UserNotificationSchedule sched = new UserNotificationSchedule(_Owner, camera);
			base.Add(sched);
			return sched;
		}

		protected override void OnSetResults()
		{
			// Each loaded schedule gets its account back-reference, which serialization does not
			// keep.
			foreach (UserNotificationSchedule sched in this.InnerList)
				sched._Account = _Owner;

			base.OnSetResults ();
		}

		public void RemoveAll(CameraInformation camera)
		{
			// The loop walks a copy because Delete runs OnDelete, which removes the schedule from
			// its account's Schedules and so can change this list. Cameras are matched by
			// reference.
			ArrayList schedules = new ArrayList(this.InnerList);
			foreach (UserNotificationSchedule sched in schedules)
				if (sched.Camera == camera)
					sched.Delete();
		}
	}
}
