using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Selrefen.DirectShow.WindowsMedia;
using Selrefen.Garrilin;
using Selrefen.Mail;
using Selrefen.ObjectData;
using Selrefen.Objects;
using Xunit;

namespace Garrilin.Tests
{
	public class DataTests
	{
		// One start of the program's data store. ObjectCache is static, so each start runs in its own
		// AppDomain and a second start sees only what the first one wrote to disk.
		public class DataRun : MarshalByRefObject
		{
			DataManager _Data;

			public void Start(string basePath)
			{
				Startup.BasePath = basePath;
				CameraEvent.EventBasePath = Path.Combine(basePath, "Events");
				_Data = new DataManager();
				_Data.Initialize(basePath);
			}

			public void Stop()
			{
				_Data.Shutdown();
			}

			// Two cameras, one watched at night on Mondays, a user told by e-mail about it on Saturdays, a category.
			public void SetUp()
			{
				MonitorSchedule nights = MonitorSchedule.New();
				nights.Elements.Add(DayOfWeek.Monday, new TimeSpan(20, 0, 0), TimeSpan.Zero);
				CameraInformation porch = new CameraInformation("Porch");
				porch.TrailingSeconds = 7;
				porch.Schedule = nights;
				new CameraDevice(porch, "Porch camera", "USB", "stub:porch", "");
				new CameraDevice(new CameraInformation("Yard"), "Yard camera", "USB", "stub:yard", "");
				UserAccount ann = new UserAccount("Ann", "555-123-4567", new CellProvider("Carrier", "{0}@sms.example.com"), "ann@example.com");
				UserNotificationSchedule s = ann.Schedules.Add(porch);
				s.Elements.Add(DayOfWeek.Saturday, new TimeSpan(8, 0, 0), new TimeSpan(17, 30, 0));
				s.EmailEnabled = true;
				s.CustomEmailSubject = "Someone at the porch";
				new EventTag("Visitors", null);
			}

			// Records an event as CameraManager does: its video, then the event that points at it.
			public void Record(string camera, DateTime start, int seconds, string tag, string comment)
			{
				CameraDevice device = (CameraDevice)CameraInformation.Find(camera).CameraDevices[0];
				string name = Path.Combine(DataManager.EventPath(start), CameraManager.EventFileName(start, device.PrimaryKey));
				Directory.CreateDirectory(DataManager.EventPath(start));
				using (AsfWriter writer = new AsfWriter(name + ".asf", 32, 24))
				{
					writer.WriteFrame(new byte[] { 1, 2, 3 }, start);
					writer.WriteFrame(new byte[] { 4, 5, 6 }, start.AddSeconds(seconds));
				}
				CameraEvent e = new CameraEvent(device, start, start.AddSeconds(seconds), name + ".asf", name + ".jpg", new Rectangle(5, 6, 7, 8), false);
				if (tag != null)
					e.AddTag(EventTag.FromDescription(tag));
				if (comment != null)
					e.AddComment(comment);
			}

			public string Describe()
			{
				StringBuilder sb = new StringBuilder();
				foreach (CameraInformation c in Sorted(typeof(CameraInformation)))
				{
					sb.AppendFormat("camera {0} {1} {2}s schedule {3}:", c.PrimaryKey, c.Name, c.TrailingSeconds, c.Schedule == null ? 0 : c.Schedule.PrimaryKey);
					foreach (CameraDevice d in c.CameraDevices)
						sb.AppendFormat(" {0} {1} {2};", d.PrimaryKey, d.Name, d.DevicePath);
					sb.AppendLine();
				}
				foreach (MonitorSchedule m in Sorted(typeof(MonitorSchedule)))
				{
					sb.AppendFormat("schedule {0} {1}:", m.PrimaryKey, m.Elements);
					foreach (CameraInformation c in m.Cameras)
						sb.Append(" " + c.Name);
					sb.AppendLine();
				}
				foreach (UserAccount u in Sorted(typeof(UserAccount)))
				{
					sb.AppendFormat("user {0} {1} {2} {3}:", u.PrimaryKey, u.Name, u.EmailAddress, u.FormattedCellAddress);
					foreach (UserNotificationSchedule s in u.Schedules)
						sb.AppendFormat(" {0} {1} {2} {3};", s.Camera.Name, s.Elements, s.EmailEnabled, s.CustomEmailSubject);
					sb.AppendLine();
				}
				foreach (EventTag t in Sorted(typeof(EventTag)))
					sb.AppendLine("tag " + t.PrimaryKey + " " + t.Description);
				return sb.ToString();
			}

			// The day's events as the event list shows them; withKeys adds what only the day file keeps.
			public string Events(DateTime day, bool withKeys)
			{
				StringBuilder sb = new StringBuilder();
				foreach (CameraEvent e in CameraEvent.FindEvents(day, day.AddDays(1)))
				{
					if (withKeys)
					{
						sb.AppendFormat("{0} {1} ", e.PrimaryKey, e.MotionArea);
						foreach (EventComment c in e.Comments)
							sb.Append(c.Comment + " ");
						foreach (EventTag t in e.Tags)
							sb.Append(t.Description + " ");
					}
					sb.AppendFormat("{0:s} {1:s} {2} {3}", e.StartTime, e.EndTime, e.Camera.PrimaryKey, e.VideoFileName);
					sb.AppendLine();
				}
				return sb.ToString();
			}

			static ICollection Sorted(Type type)
			{
				SortedList list = new SortedList();
				foreach (SerializableObject o in ObjectCache.FindAll(type))
					if (o.PrimaryKey > 0)
						list[o.PrimaryKey] = o;
				return list.Values;
			}
		}

		static readonly DateTime Day = new DateTime(2024, 5, 6);

		// Writes the set-up and one day of events; returns what the program showed before it ended.
		static string[] WriteDay(string basePath)
		{
			string[] shown = null;
			MonitorTests.Run<DataRun>(basePath, delegate(DataRun run)
			{
				run.SetUp();
				run.Record("Porch", Day.AddHours(10.5), 4, "Visitors", "Mail carrier");
				run.Record("Yard", Day.AddHours(22), 6, null, null);
				shown = new string[] { run.Describe(), run.Events(Day, true), run.Events(Day, false) };
			});
			Assert.Contains("user 1 Ann ann@example.com 5551234567@sms.example.com: Porch Saturday", shown[0]);
			Assert.Contains("Mail carrier Visitors 2024-05-06T10:30:00 2024-05-06T10:30:04 1 ", shown[1]);
			return shown;
		}

		[Fact]
		public void DataWrittenByOneStartIsReadBackByTheNext()
		{
			string basePath = ObjectStoreTests.TempPath("Garrilin");
			string[] written = WriteDay(basePath);
			MonitorTests.Run<DataRun>(basePath, delegate(DataRun run)
			{
				Assert.Equal(written[0], run.Describe());
				Assert.Equal(written[1], run.Events(Day, true));
			});
		}

		[Fact]
		public void EventsWhoseDayFileIsLostAreRebuiltFromTheirVideos()
		{
			string basePath = ObjectStoreTests.TempPath("Garrilin");
			string[] written = WriteDay(basePath);
			string[] dayFiles = Directory.GetFiles(basePath, "Garrilin.data", SearchOption.AllDirectories);
			Assert.Single(dayFiles);
			File.Delete(dayFiles[0]);
			MonitorTests.Run<DataRun>(basePath, delegate(DataRun run)
			{
				Assert.Equal(written[2], run.Events(Day, false));
			});
		}

		[Fact]
		public void DeletingAMonitorScheduleUnschedulesOnlyItsOwnCameras()
		{
			MonitorSchedule days = MonitorSchedule.New();
			MonitorSchedule nights = MonitorSchedule.New();
			CameraInformation door = new CameraInformation("ScheduleDoor");
			CameraInformation hall = new CameraInformation("ScheduleHall");
			door.Schedule = nights;
			hall.Schedule = days;
			hall.Schedule = nights;
			door.Schedule = days;

			days.Delete();
			Assert.Null(door.Schedule);
			Assert.Same(nights, hall.Schedule);
			Assert.Equal(new object[] { hall }, new ArrayList(nights.Cameras).ToArray());
		}

		[Fact]
		public void ScheduleRangeEndingAtMidnightHoldsTheLateEvening()
		{
			MonitorSchedule schedule = MonitorSchedule.New();
			schedule.Elements.Add(DayOfWeek.Monday, new TimeSpan(8, 0, 0), new TimeSpan(12, 0, 0));
			ScheduleElement evening = schedule.Elements.Add(DayOfWeek.Monday, new TimeSpan(20, 0, 0), TimeSpan.Zero);

			Assert.Same(evening, schedule.Elements.Find(Day.AddHours(23.9)));
			Assert.Null(schedule.Elements.Find(Day.AddHours(19)));
			Assert.Null(schedule.Elements.Find(Day.AddHours(12.5)));
			Assert.Null(schedule.Elements.Find(Day.AddDays(1).AddHours(23.9)));
		}

		// Debian's python3-aiosmtpd, with the handler in tests/data, on 127.0.0.1.
		internal static Process StartMailServer(string folder, int port, string user = null)
		{
			string python = File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3";
			string arguments = user == null ? "-m aiosmtpd -n -l 127.0.0.1:" + port + " -c mailsink.Handler \"" + folder + "\""
				: "-m mailsink \"" + folder + "\" " + port + " " + user + " secret";
			ProcessStartInfo info = new ProcessStartInfo(python, arguments);
			info.UseShellExecute = false;
			info.EnvironmentVariables["PYTHONPATH"] = ErrorReportTests.RepoPath("tests/data");
			Process server = Process.Start(info);
			ErrorReportTests.WaitForPort(port);
			return server;
		}

		internal static void Stop(Process server)
		{
			server.Kill();
			server.WaitForExit();
		}

		static MailSentEventArgs Send(Mail mail, int port, string user = null)
		{
			MailSentEventArgs result = null;
			ManualResetEvent sent = new ManualResetEvent(false);
			mail.MailSent += delegate(object sender, MailSentEventArgs e) { result = e; sent.Set(); };
			if (user == null)
				mail.BeginSend("127.0.0.1", port);
			else
				mail.BeginSend("127.0.0.1", port, user, "secret");
			Assert.True(sent.WaitOne(20000), "MailSent was not raised");
			return result;
		}

		static Mail NewMail(string to, string body)
		{
			Mail mail = new Mail();
			mail.From = "garrilin@example.com";
			mail.To = to;
			mail.Subject = "Motion at the porch";
			mail.Body = body;
			return mail;
		}

		static string Received(string folder)
		{
			return File.ReadAllText(Path.Combine(folder, "message.txt")).Replace("\r\n", "\n").TrimEnd('\n');
		}

		[Fact]
		public void MailWithAnAttachmentArrivesWhole()
		{
			string folder = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			string snapshot = ObjectStoreTests.TempPath("porch.jpg");
			byte[] bytes = new byte[1000];
			new Random(7).NextBytes(bytes);
			File.WriteAllBytes(snapshot, bytes);
			Process server = StartMailServer(folder, 8825);
			try
			{
				Mail mail = NewMail("\"Ann\" <ann@example.com>", "Porch detected motion.\r\nSee the picture.");
				mail.AddAttachment(new Attachment(snapshot, "Porch.jpg"));
				MailSentEventArgs result = Send(mail, 8825);
				Assert.True(result.Successful, result.Message);
				Assert.Equal("Motion at the porch\nPorch detected motion.\nSee the picture.", Received(folder));
				Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "Porch.jpg")));
			}
			finally
			{
				Stop(server);
			}
		}

		[Fact]
		public void MailLogsInToAServerThatOffersOnlyPlainAuthentication()
		{
			string folder = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			Process server = StartMailServer(folder, 8829, "ann");
			try
			{
				MailSentEventArgs result = Send(NewMail("ann@example.com", "Hello"), 8829, "ann");
				Assert.True(result.Successful, result.Message);
				Assert.Equal("Motion at the porch\nHello", Received(folder));
			}
			finally
			{
				Stop(server);
			}
		}

		[Fact]
		public void MailToARefusedRecipientEndsWithTheServersError()
		{
			string folder = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			Process server = StartMailServer(folder, 8826);
			try
			{
				MailSentEventArgs result = Send(NewMail("ann@example.com, bob@refused.example.com", "Hello"), 8826);
				Assert.False(result.Successful);
				Assert.Contains("550 5.1.1 <bob@refused.example.com>: Recipient address rejected", result.Message);
				Assert.False(File.Exists(Path.Combine(folder, "message.txt")));
			}
			finally
			{
				Stop(server);
			}
		}

		[Fact]
		public void BodyLinesStartingWithADotArriveUnchanged()
		{
			string folder = Path.GetDirectoryName(ObjectStoreTests.TempPath("x"));
			string snapshot = ObjectStoreTests.TempPath("porch.jpg");
			File.WriteAllBytes(snapshot, new byte[] { 1, 2, 3 });
			Process server = StartMailServer(folder, 8827);
			try
			{
				string body = "Porch:\r\n.\r\n..two dots\r\n.one dot";
				Assert.True(Send(NewMail("ann@example.com", body), 8827).Successful);
				Assert.Equal("Motion at the porch\n" + body.Replace("\r\n", "\n"), Received(folder));

				Mail withSnapshot = NewMail("ann@example.com", body);
				withSnapshot.AddAttachment(new Attachment(snapshot));
				Assert.True(Send(withSnapshot, 8827).Successful);
				Assert.Equal("Motion at the porch\n" + body.Replace("\r\n", "\n"), Received(folder));
			}
			finally
			{
				Stop(server);
			}
		}
	}
}
