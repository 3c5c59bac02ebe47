/*
 * A notification schedule as older versions stored it: one camera, its weekly time ranges and, per
 * user account, how that user is told (cell, e-mail, remote). Nothing creates these any more;
 * after the users are loaded, Convert() carries each one into the users' UserNotificationSchedules
 * and deletes it.
 */
using System;
using System.Collections;

using Selrefen.Objects;

namespace Selrefen.ObjectData
{
	[TypeAffinity("Users")]
	public class NotifySchedule : SerializableObject
	{
		private CameraInformation _Camera;
		private ScheduleElementCollection _Elements;
		private AccountSettingCollection _Settings;

		protected NotifySchedule()
		{
			_Elements = new ScheduleElementCollection(this);
			_Settings = new AccountSettingCollection(this);
		}

		public AccountSettingCollection Settings
		{
			get { return _Settings; }
		}

		public void Convert()
		{
			foreach (AccountScheduleSetting setting in new ArrayList(_Settings))
			{
				if (setting.Account == null || _Camera == null)
					continue;

				UserNotificationSchedule schedule = setting.Account.Schedules.Add(_Camera);
				foreach (ScheduleElement element in _Elements)
					schedule.Elements.Add(element.Day, element.StartTime, element.EndTime);

				schedule.CellEnabled = setting.CellEnabled;
				schedule.EmailEnabled = setting.EmailEnabled;
				schedule.RemoteEnabled = setting.RemoteEnabled;
			}

			Delete();
		}

		protected override void OnDelete()
		{
			_Elements.Clear();
			_Settings.Clear();
		}
	}
}
