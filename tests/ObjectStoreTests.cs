using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Selrefen.ObjectData;
using Selrefen.Objects;
using Xunit;

namespace Garrilin.Tests
{
	public class ObjectStoreTests
	{
		internal static string TempPath(string name)
		{
			string folder = Path.Combine(Path.GetTempPath(), "garrilin-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return Path.Combine(folder, name);
		}

		static string Save(params SerializableObject[] roots)
		{
			string file = TempPath("Store.data");
			XmlSaver saver = new XmlSaver();
			foreach (SerializableObject o in roots)
				saver.AddObject(o);
			saver.Save(file);
			return file;
		}

		// The store keeps one live copy per id; forgetting the saved ones lets the file load under its own ids.
		static ArrayList Reload(string file, params SerializableObject[] saved)
		{
			foreach (SerializableObject o in saved)
				ObjectCache.CacheForType(o.GetType()).Forget(o);
			return new XmlLoader(typeof(UserAccount).Assembly).Load(file);
		}

		static object Find(ArrayList loaded, Type type)
		{
			foreach (object o in loaded)
				if (o.GetType() == type)
					return o;
			return null;
		}

		[Fact]
		public void ReferencesOwnedAndReferenceCollectionsLoadBackWithTheirIds()
		{
			CellProvider provider = new CellProvider("StoreCarrier", "{0}@sms.example.com");
			UserAccount ann = new UserAccount("StoreAnn", "5551234567", provider, "ann@example.com");
			CameraInformation camera = new CameraInformation("StoreCamera");
			UserNotificationSchedule schedule = ann.Schedules.Add(camera);
			schedule.EmailEnabled = true;
			schedule.CustomEmailSubject = "Motion";
			MonitorSchedule watch = MonitorSchedule.New();
			watch.Cameras.Add(camera);

			string file = Save(provider, ann, camera, watch);
			ArrayList loaded = Reload(file, provider, ann, camera, watch, schedule);

			UserAccount ann2 = (UserAccount)Find(loaded, typeof(UserAccount));
			CellProvider provider2 = (CellProvider)Find(loaded, typeof(CellProvider));
			CameraInformation camera2 = (CameraInformation)Find(loaded, typeof(CameraInformation));
			MonitorSchedule watch2 = (MonitorSchedule)Find(loaded, typeof(MonitorSchedule));
			Assert.NotSame(ann, ann2);
			Assert.Equal(ann.PrimaryKey, ann2.PrimaryKey);
			Assert.Equal("ann@example.com", ann2.EmailAddress);
			Assert.Same(provider2, ann2.Provider);
			Assert.Equal(provider.PrimaryKey, provider2.PrimaryKey);
			Assert.Equal(1, ann2.Schedules.Count);
			UserNotificationSchedule schedule2 = (UserNotificationSchedule)ann2.Schedules[0];
			Assert.Equal("Motion", schedule2.CustomEmailSubject);
			Assert.True(schedule2.EmailEnabled);
			Assert.Same(camera2, schedule2.Camera);
			Assert.Equal(1, watch2.Cameras.Count);
			Assert.Same(camera2, watch2.Cameras[0]);
		}

		[Fact]
		public void IndexFindsByFieldIgnoringCaseAndDeletedObjectsAreGoneAfterReload()
		{
			UserAccount bob = new UserAccount("IndexBob");
			UserAccount carl = new UserAccount("IndexCarl");
			Assert.Same(bob, UserAccount.Find("indexbob"));
			bob.Name = "IndexRobert";
			Assert.Null(UserAccount.Find("IndexBob"));
			Assert.Same(bob, UserAccount.Find("INDEXROBERT"));

			carl.Delete();
			Assert.Null(UserAccount.Find("IndexCarl"));
			string file = Save(bob, carl);
			ArrayList loaded = Reload(file, bob);
			Assert.Single(loaded);
			Assert.Equal("IndexRobert", ((UserAccount)loaded[0]).Name);
			Assert.NotNull(UserAccount.Find("indexrobert"));
			Assert.Null(UserAccount.Find("IndexCarl"));
		}

		[Fact]
		public void SavingAgainReplacesALongerTempFileLeftByAnEarlierSave()
		{
			UserAccount dee = new UserAccount("TempDee");
			string file = Save(dee);
			File.WriteAllText(Path.ChangeExtension(file, ".temp"), new string('x', 100000));
			XmlSaver saver = new XmlSaver();
			saver.AddObject(dee);
			saver.Save(file);
			Assert.Equal("TempDee", ((UserAccount)Assert.Single(Reload(file, dee))).Name);
		}

		[Fact]
		public void AFileCutShortLoadsNothing()
		{
			UserAccount dan = new UserAccount("BrokenDan");
			string file = Save(dan);
			string text = File.ReadAllText(file);
			File.WriteAllText(file, text.Substring(0, text.Length / 2));
			ObjectCache.CacheForType(typeof(UserAccount)).Forget(dan);

			ArrayList loaded = new XmlLoader(typeof(UserAccount).Assembly).Load(file);
			Assert.Empty(loaded);
			Assert.Null(UserAccount.Find("BrokenDan"));
		}
	}
}
