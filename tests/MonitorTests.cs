using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Selrefen.Controls;
using Selrefen.DirectShow.WindowsMedia;
using Selrefen.Garrilin;
using Selrefen.ObjectData;
using Selrefen.Objects;
using Xunit;

namespace Garrilin.Tests
{
	public class MonitorTests
	{
		// The data store of DataTests, with what the Monitor tab does to its events.
		public class MonitorRun : DataTests.DataRun
		{
			static CameraEvent Find(DateTime start)
			{
				foreach (CameraEvent e in CameraEvent.FindEvents(start.Date, start.Date.AddDays(1)))
					if (e.StartTime == start)
						return e;
				return null;
			}

			public void AddTag(DateTime start, string tag)
			{
				Find(start).AddTag(EventTag.FromDescription(tag));
			}

			// The events the list shows for the days and the category buttons: no tags is no filter,
			// null is "uncategorised".
			public string Filter(DateTime first, DateTime last, string[] tags)
			{
				ArrayList selected = null;
				if (tags != null)
				{
					selected = new ArrayList();
					foreach (string tag in tags)
						selected.Add(EventTag.FromDescription(tag));
				}
				SortedList found = new SortedList();
				foreach (CameraEvent e in CameraEvent.FindEvents(first, last.AddDays(1), (ICollection)selected))
					found[e.StartTime] = e.StartTime.ToString("ddd HH:mm", CultureInfo.InvariantCulture);
				return string.Join(", ", (string[])new ArrayList(found.Values).ToArray(typeof(string)));
			}

			public void Recycle(DateTime start, bool recycled)
			{
				Find(start).IsRecycled = recycled;
			}

			// Deletes a category through its button's menu on the Monitor tab, moving its events to the
			// category chosen in the dialog that follows (none when null).
			public void DeleteCategory(string tag, string replacement)
			{
				using (Form form = new Form())
				using (Timer answer = new Timer())
				{
					CategoryButtonList categories = new CategoryButtonList();
					form.Controls.Add(categories);
					form.Show();
					categories.LoadTags();
					GelButton button = ControlTests.Find<GelButton>(categories, b => b.Text == tag);
					answer.Interval = 100;
					answer.Tick += delegate
					{
						foreach (Form f in new ArrayList(Application.OpenForms))
							if (f.Text == "Confirm Category Deletion")
							{
								if (replacement != null)
									ControlTests.Find<ComboBox>(f, c => true).SelectedItem = EventTag.FromDescription(replacement, false);
								((Button)f.AcceptButton).PerformClick();
							}
					};
					answer.Start();
					// Once the menu is open: its Delete item, then Escape (WM_KEYDOWN) to close the menu.
					form.BeginInvoke((MethodInvoker)delegate
					{
						button.ContextMenu.MenuItems[2].PerformClick();
						Win32.Api.PostMessage(form.Handle, 0x100, (int)Keys.Escape, 0);
					});
					button.ContextMenu.Show(button, Point.Empty);
				}
			}

			public string Recycled(DateTime day)
			{
				SortedList found = new SortedList();
				foreach (CameraEvent e in CameraEvent.FindEvents(day, day.AddDays(1)))
					found[e.StartTime] = e.StartTime.ToString("HH:mm ", CultureInfo.InvariantCulture) + e.IsRecycled;
				return string.Join(", ", (string[])new ArrayList(found.Values).ToArray(typeof(string)));
			}
		}

		// One start of the store in its own AppDomain; it is shut down however the body ends, so that
		// its writer thread ends.
		internal static void Run<T>(string basePath, Action<T> body) where T : DataTests.DataRun
		{
			AppDomain domain = AppDomain.CreateDomain("Garrilin " + Guid.NewGuid(), null, AppDomain.CurrentDomain.SetupInformation);
			T run = (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
			run.Start(basePath);
			try
			{
				body(run);
			}
			finally
			{
				run.Stop();
			}
		}

		static readonly DateTime Day = new DateTime(2024, 5, 6);

		static string Filters(MonitorRun run)
		{
			DateTime last = Day.AddDays(1);
			return string.Join(" | ", new string[] {
				run.Filter(Day, last, new string[0]),
				run.Filter(Day, last, new string[] { "Visitors" }),
				run.Filter(Day, last, new string[] { "Visitors", "Deliveries" }),
				run.Filter(Day, last, null) });
		}

		[Fact]
		public void CategoryFilterShowsAllEventsThoseWithEverySelectedCategoryOrTheUncategorised()
		{
			string basePath = ObjectStoreTests.TempPath("Garrilin");
			string expected = "Mon 10:30, Mon 22:00, Tue 08:00, Tue 23:00 | Mon 10:30, Tue 08:00 | Tue 08:00 | Mon 22:00";
			Run<MonitorRun>(basePath, run =>
			{
				run.SetUp();
				run.Record("Porch", Day.AddHours(10.5), 4, "Visitors", null);
				run.Record("Yard", Day.AddHours(22), 6, null, null);
				run.Record("Porch", Day.AddHours(32), 3, "Visitors", null);
				run.AddTag(Day.AddHours(32), "Deliveries");
				run.Record("Yard", Day.AddHours(47), 3, "Deliveries", null);
				run.Record("Yard", Day.AddHours(57), 3, null, null);
				Assert.Equal(expected, Filters(run));
			});
			Run<MonitorRun>(basePath, run => Assert.Equal(expected, Filters(run)));
		}

		[Fact]
		public void DeletingACategoryMovesItsEventsToTheChosenCategoryOrToTheUncategorised()
		{
			Run<MonitorRun>(ObjectStoreTests.TempPath("Garrilin"), run =>
			{
				run.SetUp();
				run.Record("Porch", Day.AddHours(10.5), 4, "Visitors", null);
				run.Record("Yard", Day.AddHours(22), 6, null, null);
				run.Record("Yard", Day.AddHours(32), 3, "Deliveries", null);
				run.AddTag(Day.AddHours(32), "Parcels");
				run.Record("Porch", Day.AddHours(47), 3, "Parcels", null);
				run.DeleteCategory("Deliveries", "Visitors");
				run.DeleteCategory("Parcels", null);
				Assert.Equal("Mon 10:30, Tue 08:00 | Mon 22:00, Tue 23:00", run.Filter(Day, Day.AddDays(1), new string[] { "Visitors" }) + " | " + run.Filter(Day, Day.AddDays(1), null));
			});
		}

		[Fact]
		public void EventMovedToTheTrashStaysThereUntilRestored()
		{
			string basePath = ObjectStoreTests.TempPath("Garrilin");
			Run<MonitorRun>(basePath, run =>
			{
				run.SetUp();
				run.Record("Porch", Day.AddHours(10.5), 4, null, null);
				run.Record("Yard", Day.AddHours(22), 6, null, null);
				run.Recycle(Day.AddHours(10.5), true);
			});
			Run<MonitorRun>(basePath, run =>
			{
				Assert.Equal("10:30 True, 22:00 False", run.Recycled(Day));
				run.Recycle(Day.AddHours(10.5), false);
			});
			Run<MonitorRun>(basePath, run => Assert.Equal("10:30 False, 22:00 False", run.Recycled(Day)));
		}

		static byte[] Jpeg(Color color)
		{
			using (Bitmap frame = new Bitmap(32, 24))
			using (MemoryStream ms = new MemoryStream())
			{
				using (Graphics g = Graphics.FromImage(frame))
					g.Clear(color);
				frame.Save(ms, ImageFormat.Jpeg);
				return ms.ToArray();
			}
		}

		[Fact]
		public void PlayingAnEventToItsEndRaisesPlaybackCompleteAndRepeats()
		{
			string video = ObjectStoreTests.TempPath("2024-05-06 [10.30.00]-1.asf");
			DateTime start = Day.AddHours(10.5);
			using (AsfWriter writer = new AsfWriter(video, 32, 24))
			{
				writer.WriteFrame(Jpeg(Color.Blue), start);
				writer.WriteFrame(Jpeg(Color.Green), start.AddSeconds(0.3));
				writer.WriteFrame(Jpeg(Color.Red), start.AddSeconds(0.6));
			}
			CameraEvent evt = new CameraEvent(null, start, start.AddSeconds(0.6), video, Path.ChangeExtension(video, ".jpg"), Rectangle.Empty, false);

			using (Form form = new Form())
			{
				MovieControl movie = new MovieControl();
				movie.Dock = DockStyle.Fill;
				form.Controls.Add(movie);
				form.Show();
				movie.DisplayEvent = evt;
				int completed = 0;
				DateTime played = DateTime.Now, ended = DateTime.MinValue;
				movie.PlaybackComplete += delegate
				{
					if (completed++ == 0)
						ended = DateTime.Now;
				};
				movie.Play();
				Assert.True(SocketTests.WaitUntil(() => completed > 0, 5), "PlaybackComplete was not raised");
				Assert.InRange((ended - played).TotalSeconds, 0.6, 2);
				Assert.True(movie.IsPlaying);
			}
			ObjectCache.CacheForType(typeof(CameraEvent)).Forget(evt);
		}
	}
}
