using System;
using System.Collections;
using System.IO;
using System.Text;
using Selrefen.Garrilin;
using Selrefen.ObjectData;
using Selrefen.Objects;
using Xunit;

namespace Garrilin.Tests
{
	public class ArchiveTests
	{
		// The data store of DataTests, with what the Archive tab does to the events of a day.
		public class ArchiveRun : DataTests.DataRun
		{
			// A snapshot for each event, as CameraManager writes one beside its video.
			public void WriteSnapshots(DateTime day)
			{
				foreach (CameraEvent e in CameraEvent.FindEvents(day, day.AddDays(1)))
					File.WriteAllText(e.ImageFileName, "snapshot of " + e.StartTime);
			}

			public bool Save(string fileName, DateTime day)
			{
				return EventArchive.Create(fileName, "Spring", CameraEvent.FindEvents(day, day.AddDays(1)), false) != null;
			}

			public int Restore(string fileName)
			{
				return EventArchive.Restore(fileName);
			}

			public string Archives()
			{
				StringBuilder sb = new StringBuilder();
				foreach (EventArchive a in ObjectCache.FindAll(typeof(EventArchive)))
					sb.AppendFormat("{0} {1} {2};", a.Name, a.EventCount, Path.GetFileName(a.FileName));
				return sb.ToString();
			}
		}

		static readonly DateTime Day = new DateTime(2024, 5, 6);

		static SortedList Files(string basePath)
		{
			SortedList files = new SortedList();
			foreach (string file in Directory.GetFiles(Path.Combine(basePath, "Events"), "*", SearchOption.AllDirectories))
				if (Path.GetFileName(file) != "Garrilin.data")
					files[file] = Convert.ToBase64String(File.ReadAllBytes(file));
			return files;
		}

		[Fact]
		public void ArchivedEventsLeaveTheStoreAndComeBackWithTheirFilesCategoriesAndNotes()
		{
			string basePath = ObjectStoreTests.TempPath("Garrilin");
			string archive = ObjectStoreTests.TempPath("Spring" + ArchivePage.ArchiveExtension);
			string events = null;
			SortedList files = null;
			MonitorTests.Run<ArchiveRun>(basePath, run =>
			{
				run.SetUp();
				run.Record("Porch", Day.AddHours(10.5), 4, "Visitors", "Mail carrier");
				run.Record("Yard", Day.AddHours(22), 6, null, null);
				run.WriteSnapshots(Day);
				events = run.Events(Day, true);
				files = Files(basePath);
				Assert.Equal(4, files.Count);

				Assert.True(run.Save(archive, Day));
				Assert.Equal("", run.Events(Day, false));
				Assert.Empty(Files(basePath));
			});

			MonitorTests.Run<ArchiveRun>(basePath, run =>
			{
				Assert.Equal("", run.Events(Day, false));
				Assert.Equal("Spring 2 Spring.archive;", run.Archives());
				Assert.Equal(2, run.Restore(archive));
				Assert.Equal(events, run.Events(Day, true));
				Assert.Equal(files, Files(basePath));
				Assert.Equal(0, run.Restore(archive));
			});

			MonitorTests.Run<ArchiveRun>(basePath, run => Assert.Equal(events, run.Events(Day, true)));
		}

		[Fact]
		public void FileThatIsNotAnArchiveIsRefused()
		{
			string basePath = ObjectStoreTests.TempPath("Garrilin");
			string notAnArchive = ObjectStoreTests.TempPath("Notes" + ArchivePage.ArchiveExtension);
			File.WriteAllText(notAnArchive, "These are not the events you are looking for.");
			MonitorTests.Run<ArchiveRun>(basePath, run =>
			{
				Assert.Equal(-1, run.Restore(notAnArchive));
				Assert.Equal(-1, run.Restore(notAnArchive + ".missing"));
			});
		}
	}
}
