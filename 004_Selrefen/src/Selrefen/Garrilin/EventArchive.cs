/*
 * A saved archive of events, listed on the Archive tab and kept in the "Archives" data file: its
 * name, its file, when it was saved and how many events it holds. Create writes the events' videos
 * and snapshots, and their records with categories and notes, into one FileArchive; Restore puts
 * the events of an archive file back into the event store.
 */
using System;
using System.Collections;
using System.IO;

using Selrefen.Compression;
using Selrefen.ObjectData;
using Selrefen.Objects;

namespace Selrefen.Garrilin {
	[TypeAffinity("Archives")]
	public class EventArchive : SerializableObject {
		// The events' records travel in the archive as this file, next to the event folders.
		private const string RecordsFileName = "Archive.data";

		private string _Name;
		private string _FileName;
		private DateTime _SavedTime;
		private int _EventCount;

		protected EventArchive() {
		}

		private EventArchive(string name, string fileName, int eventCount) {
			_Name = name;
			_FileName = fileName;
			_SavedTime = DateTime.Now;
			_EventCount = eventCount;
			Activate();
		}

		public string Name {
			get { return _Name; }
		}

		public string FileName {
			get { return _FileName; }
		}

		public DateTime SavedTime {
			get { return _SavedTime; }
		}

		public int EventCount {
			get { return _EventCount; }
		}

		/// <summary>
		/// Writes the events into the archive file and lists it, replacing an earlier entry for the
		/// same file; the events are deleted afterwards unless keepEvents. Returns null, and deletes
		/// nothing, when the archive could not be written.
		/// </summary>
		public static EventArchive Create(string fileName, string name, ICollection events, bool keepEvents) {
			string records = Path.Combine(CameraEvent.EventBasePath, RecordsFileName);
			XmlSaver saver = new XmlSaver();
			saver.ShouldSerialize += new ShouldSerializeEventHandler(OnlyEvents);
			FileArchive archive = new FileArchive(CameraEvent.EventBasePath);
			foreach (CameraEvent evt in events) {
				saver.AddObject(evt);
				archive.AddFile(evt.VideoFileName);
				archive.AddFile(evt.ImageFileName);
			}
			try {
				if (File.Exists(fileName))
					File.Delete(fileName);
				saver.Save(records);
				archive.AddFile(records);
				archive.Write(fileName);
			} finally {
				File.Delete(records);
			}
			if (!FileArchive.CanRead(fileName))
				return null;

			foreach (EventArchive old in ObjectCache.FindAll(typeof(EventArchive))) {
				if (string.Compare(old._FileName, fileName, true) == 0)
					old.Delete();
			}
			EventArchive result = new EventArchive(name, fileName, events.Count);
			if (!keepEvents) {
				foreach (CameraEvent evt in new ArrayList(events))
					evt.Delete();
			}
			return result;
		}

		// Only the events themselves are written: their cameras and categories stay where they are
		// and are found again by key.
		private static void OnlyEvents(object sender, ShouldSerializeEventArgs e) {
			e.Cancel = !(e.Object is CameraEvent);
		}

		/// <summary>
		/// Puts the events of an archive file back into the event store, with their files; events
		/// that are there already are left as they are. Returns how many were restored, or -1 when
		/// the file is not an archive that can be read.
		/// </summary>
		public static int Restore(string fileName) {
			if (!FileArchive.CanRead(fileName))
				return -1;

			// Every day is loaded first, so that a day's file written after the restore keeps the
			// events it held, and so that the events present are known.
			DataManager.Active.LoadAllEvents();
			Hashtable present = new Hashtable();
			foreach (CameraEvent evt in ObjectCache.FindAll(typeof(CameraEvent)))
				present[evt.VideoFileName] = evt;

			string records = Path.Combine(CameraEvent.EventBasePath, RecordsFileName);
			ArrayList loaded = null;
			try {
				if (FileArchive.Read(fileName, CameraEvent.EventBasePath) != null)
					loaded = DataManager.Active.Loader.Load(records);
			} finally {
				File.Delete(records);
			}
			if (loaded == null)
				return -1;

			int count = 0;
			foreach (object o in loaded) {
				CameraEvent evt = o as CameraEvent;
				if (evt == null)
					continue;
				if (present.ContainsKey(evt.VideoFileName)) {
					ObjectCache.CacheForType(typeof(CameraEvent)).Forget(evt);
				} else {
					evt.MarkDirty();
					count++;
				}
			}
			return count;
		}
	}
}
