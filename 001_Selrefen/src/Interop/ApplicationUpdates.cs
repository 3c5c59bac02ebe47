using System;
using System.IO;
using System.Text;
using System.Reflection;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.Interop
{
	/// <summary>
	/// Available application downloads.
	/// </summary>
	[CreationDate("4/6/2005"), Author(Authors.LorraRel)]
	public class ApplicationUpdates : SerializableObject
	{
		public static event EventHandler UpdatesRetrieved;
		public static event ApplicationUpdateFailedEventHandler UpdatesFailed;

		ApplicationUpdateCollection _AvailableUpdates;

		/// <summary>
		/// Constructs a new application updates class.
		/// </summary>
		public ApplicationUpdates()
		{
			_AvailableUpdates = new ApplicationUpdateCollection(this);
		}

		static byte[] UpdateData = new byte[] { 95, 77, 196, 27, 76, 228, 9, 18, 123, 167, 197, 86, 75, 133, 140, 201, 167, 140, 74, 237, 241, 141, 178, 183, 30, 87, 244, 154, 252, 136, 237, 49, 65, 147, 142, 62, 183, 171, 135, 225, 209, 7, 112, 161, 107, 172, 145, 10, 152, 225, 157, 146, 105, 191, 139, 139, 220, 164, 176, 108, 167, 233, 211, 24, 81, 40, 101, 195, 200, 82, 160, 78, 85, 184, 158, 55, 96, 66, 206, 48, 107, 84, 106, 12, 80, 212, 48, 28, 236, 176, 82, 126, 244, 142, 205, 15 };

		/// <summary>
		/// Retreives the latest updates from the master download site.
		/// </summary>
		public static void RetrieveUpdates()
		{
			try
			{
				AsyncDownloader ad = new AsyncDownloader(Encryption.Decrypt(Convert.ToBase64String(UpdateData), "updates"));
				ad.DownloadComplete += new DownloadCompleteEventHandler(UpdatesComplete);
				ad.DownloadError += new DownloadErrorEventHandler(UpdatesError);
				ad.StartStream(new MemoryStream());
			}
			catch (Exception ex)
			{
				ReportUpdateFailed(ex.Message);
			}
		}
		private static void UnhookDownloader(object sender)
		{
			AsyncDownloader ad = (AsyncDownloader)sender;
			ad.DownloadComplete -= new DownloadCompleteEventHandler(UpdatesComplete);
			ad.DownloadError -= new DownloadErrorEventHandler(UpdatesError);
		}
		private static void UpdatesError(object sender, DownloadErrorEventArgs e)
		{
			UnhookDownloader(sender);
			ReportUpdateFailed(e.Error.Message);
		}
		private static void UpdatesComplete(object sender, DownloadCompleteEventArgs e)
		{
			UnhookDownloader(sender);
			try
			{
				e.Stream.Position = 0;
				XmlLoader loader = new XmlLoader(new Assembly[] { typeof(ApplicationUpdates).Assembly });
				loader.Load(e.Stream);
				ApplicationUpdates updates = (ApplicationUpdates)ObjectCache.CacheForType(typeof(ApplicationUpdates)).Lookup(-1);
				if (updates != null)
				{
					if (UpdatesRetrieved != null)
						UpdatesRetrieved(updates, EventArgs.Empty);
				}
				else
					ReportUpdateFailed("No updates found.");
			}
			catch (Exception ex)
			{
				ReportUpdateFailed(ex.Message);
			}
		}
		private static void ReportUpdateFailed(string reason)
		{
			try
			{
				if (UpdatesFailed != null)
					UpdatesFailed(null, new ApplicationUpdateFailedEventArgs(reason));
			}
			catch
			{
			}
		}
		/// <summary>
		/// Returns the collection of available application updates.
		/// </summary>
		public ApplicationUpdateCollection AvailableUpdates
		{
			get { return _AvailableUpdates; }
		}
		/// <summary>
		/// Gets the application update by name.
		/// </summary>
		public ApplicationUpdate this[string application]
		{
			get
			{
				foreach (ApplicationUpdate au in _AvailableUpdates)
					if (au.Application == application)
						return au;
				return null;
			}
		}
		/// <summary>
		/// Checks to see if the current version of the application has
		/// an updates available?
		/// </summary>
		/// <param name="application">The application to check against.</param>
		/// <param name="currentVersion">The current version of the application.</param>
		/// <returns>True if an update is available, false otherwise.</returns>
		public bool UpdateAvailable(string application, Version currentVersion)
		{
			ApplicationUpdate au = this[application];
			if (au == null)
				return false;
			return au.VersionNumber > currentVersion;
		}
		/// <summary>
		/// Displays all application updates.
		/// </summary>
		/// <returns>The string representation of all app updates.</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (ApplicationUpdate au in _AvailableUpdates)
			{
				sb.Append(au.ToString());
				sb.Append("\r\n");
			}
			return sb.ToString();
		}
	}

	public class ApplicationUpdateFailedEventArgs : EventArgs
	{
		string _Message;

		public ApplicationUpdateFailedEventArgs(string message)
		{
			_Message = message;
		}
		public string Message
		{
			get { return _Message; }
		}
	}

	public class ApplicationUpdateCollection : SerializableObjectCollection
	{
		public ApplicationUpdateCollection(ApplicationUpdates owner)
			: base(owner, typeof(ApplicationUpdate))
		{
		}
	}

	[NonRoot]
	public class ApplicationUpdate : SerializableObject
	{
		string _Application;
		string _Version;
		string _UpdateUrl;
		SerializableStringCollection _Fixes;
		SerializableStringCollection _Features;

		private ApplicationUpdate()
			: this(String.Empty, String.Empty, String.Empty)
		{
		}
		public ApplicationUpdate(string application, string version, string updateUrl)
		{
			_Application = application;
			_Version = version;
			_UpdateUrl = updateUrl;
			_Fixes = new SerializableStringCollection(this);
			_Features = new SerializableStringCollection(this);
		}

		public string Application
		{
			get { return _Application; }
		}
		public string Version
		{
			get { return _Version; }
		}
		public Version VersionNumber
		{
			get { return new Version(_Version); }
		}
		public string UpdateUrl
		{
			get { return _UpdateUrl; }
		}
		public SerializableStringCollection Fixes
		{
			get { return _Fixes; }
		}
		public SerializableStringCollection Features
		{
			get { return _Features; }
		}
		/// <summary>
		/// Displays the application update and all of its changes/fixes.
		/// </summary>
		/// <returns>The application update string.</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("{0} v{1}\r\n", _Application, _Version);
			sb.Append("Fixes:\r\n");
			foreach (string fix in _Fixes)
				sb.AppendFormat(" * {0}\r\n", fix);

			sb.Append("Features:\r\n");
			foreach (string feature in _Features)
				sb.AppendFormat(" * {0}\r\n", feature);

			return sb.ToString();
		}
		/// <summary>
		/// Begins the download process for the update.
		/// </summary>
		/// <param name="localPath">The local file name to save the update to.</param>
		/// <returns>An asynchronous downloading engine.</returns>
		public AsyncDownloader StartDownload(string localPath)
		{
			AsyncDownloader ad = new AsyncDownloader(_UpdateUrl);
			ad.StartFile(localPath);
			return ad;
		}
	}
}
