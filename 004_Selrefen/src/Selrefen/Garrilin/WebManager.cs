/*
 * Publishes camera snapshots and motion events to a web location, either a local folder or an FTP
 * server. WebManager keeps one FrameQueue per camera in a synchronized table, fed by QueueFrame
 * and by camera event callbacks. A background worker waits for a stop signal or an "actions
 * changed" signal. On each pass it opens the destination and lets each camera's queue reconcile
 * with the existing files and run its file actions. The template then queues its pages into a
 * shared primary queue. CameraFrame holds one JPEG snapshot or names an existing file, and turns
 * itself into create, delete or rename actions; failures are logged, notified once and retried
 * after five minutes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Selrefen.Common;
using Selrefen.Controls;
using Selrefen.ObjectData;
using Selrefen.Notifications;
using Selrefen.Ftp;
using static Selrefen.Garrilin.Startup;

namespace Selrefen.Garrilin {
	/// <summary>
	/// Owns the worker thread, the per-camera frame queues and the selected template. Its public
	/// methods are called from capture code, event handlers and the settings UI, and they reach the
	/// worker only through the two wait handles.
	/// </summary>
	[CreationDate("10/23/2005")]
	[Author(Authors.Chris)]
	public class WebManager {
		/// <summary>
		/// Starts false whatever the preferences say; only the Enabled setter changes it, and the
		/// worker leaves its loop when it reads false.
		/// </summary>
		private bool _Enabled = false;
		private Thread _Worker = null;
		/// <summary>
		/// Auto-reset, so each Set wakes the worker for one pass; several Sets made before the
		/// worker waits collapse into a single pass.
		/// </summary>
		private AutoResetEvent _ActionsChanged = new AutoResetEvent(false);
		/// <summary>
		/// Manual-reset, so once set it stays visible to every wait that shares it, including the
		/// FtpActionQueues, until StartUploader resets it.
		/// </summary>
		private ManualResetEvent _StopThread = new ManualResetEvent(false);
		private WebTemplate _Template = null;
		/// <summary>
		/// Receives the template's page actions, which run from the publishing root after all
		/// camera folders are done.
		/// </summary>
		private FtpActionQueue _PrimaryQueue;
		private FtpSession _CurrentSession = null;
		/// <summary>
		/// These make notifications edge-triggered: a failure is shown once until a success follows
		/// it, and a success is shown only after a shown failure.
		/// </summary>
		private bool _NotifiedOfFailure, _NotifiedOfSuccess;
		private AsyncInvoker _Invoker = new AsyncInvoker();
		/// <summary>
		/// Maps CameraDevice to FrameQueue; its keys also serve as the set of cameras the worker
		/// publishes and the template is told about.
		/// </summary>
		private Hashtable _CameraFrames = Hashtable.Synchronized(new Hashtable());
		
		/// <summary>
		/// Subscribes to static CameraEvent events, so Close must run to unsubscribe. The uploader
		/// does not start here; the instance stays disabled until Enabled is set true.
		/// </summary>
		public WebManager() {
			CameraEvent.EventDeleted += new EventHandler(OnCameraEventDeleted);
			CameraEvent.EventRecycledChanged += new EventHandler(OnCameraEventRecycled);

			// The primary queue gets the same stop handle as the camera queues, so template
			// uploads also see a stop request.
			this._PrimaryQueue = new FtpActionQueue(this._StopThread);
			this._Enabled = false;
			// The templates are refreshed first so the lookup by the saved preference sees the
			// current set; if that fails, Find(null) is used.
			WebTemplate.RefreshTemplates();
			this._Template = WebTemplate.Find(Preferences.PreferencesMain.WebTemplate);
			if(this._Template == null)
				this._Template = WebTemplate.Find(null);
		}

		public void Close() {
			// Unsubscribing with newly built delegates works because delegates compare equal by
			// target and method.
			CameraEvent.EventDeleted -= new EventHandler(OnCameraEventDeleted);
			CameraEvent.EventRecycledChanged -= new EventHandler(OnCameraEventRecycled);
			this.StopUploader();
			if(this._Worker != null) {
				this._Worker.Abort();
				this._Worker = null;
			}
		}

		/// <summary>
		/// Enabled or disabled the web manager.
		/// </summary>
		public bool Enabled {
			get { return this._Enabled; }
			// Acts only on a real change, so assigning the current value neither persists nor
			// restarts anything; the preference is saved before the thread is started or stopped.
			set {
				if(value != this._Enabled) {
					StartupMain.Preferences.WebPublishingEnabled = value;
					this._Enabled = value;
					if(!this._Enabled)
						this.StopUploader();
					else
						this.StartUploader();
				}
			}
		}

		/// <summary>
		/// Returns true if web publishing is setup.
		/// </summary>
		public bool IsSetupComplete() {
			// Local mode needs an existing folder. Remote mode needs a server, a root path, a user
			// name and a positive port; the password is not checked, so a port of 0 gives false.
			Preferences prefs = Preferences.PreferencesMain;
			switch(prefs.WebPublishingMode) {
				case WebPublishingMode.None:
					return false;
				case WebPublishingMode.Local:
					return Directory.Exists(prefs.LocalWebPath);
				case WebPublishingMode.Remote:
					return !Utils.IsEmpty(prefs.FtpServer) && !Utils.IsEmpty(prefs.FtpRootPath) && !Utils.IsEmpty(prefs.FtpUsername) && prefs.FtpPort > 0;
			}
			return false;
		}

		/// <summary>
		/// Get-or-create: the first mention of a camera creates its queue, and that is also how the
		/// camera joins the set the worker publishes.
		/// </summary>
		private FrameQueue QueueForCamera(CameraDevice camera) {
			FrameQueue queue = (FrameQueue)this._CameraFrames[camera];
			if(queue != null)
				return queue;
			queue = new FrameQueue(camera, this._StopThread);
			this._CameraFrames[camera] = queue;
			return queue;
		}

		public ArrayList PublishedEvents(CameraDevice camera) {
			FrameQueue queue = this.QueueForCamera(camera);
			return queue.PublishedEvents;
		}

		public ArrayList CameraFrames(CameraDevice camera) {
			FrameQueue queue = this.QueueForCamera(camera);
			return queue.CameraFrames;
		}

		/// <summary>
		/// Compared by reference. The old template is detached and reset, and the new one is
		/// attached and given the current cameras. Restart then clears every queue so everything is
		/// republished through the new template.
		/// </summary>
		public WebTemplate WebTemplate {
			get { return this._Template; }
			set {
				if(value != this._Template) {
					if(this._Template != null) {
						this._Template.Manager = null;
						this._Template.Reset();
					}
					this._Template = value;
					if(this._Template != null) {
						this._Template.Manager = this;
						this._Template.Reset();
						this._Template.SetCameras(this._CameraFrames.Keys);
					}
					this.Restart();
				}
			}
		}

		private delegate void ProcessFrameHandler(CameraDevice camera);

		/// <summary>
		/// Runs through the invoker after each queued frame. It passes the template the current
		/// camera set, which may have just gained a camera, then wakes the worker.
		/// </summary>
		private void ProcessFrame(CameraDevice camera) {
			if(this._Template != null)
				this._Template.SetCameras(this._CameraFrames.Keys);
			this._ActionsChanged.Set();
		}

		/// <summary>
		/// The CameraFrame constructor encodes the bitmap to JPEG on the calling thread and
		/// disposes it. The index of -1 is replaced inside FrameQueue.QueueFrame.
		/// </summary>
		public void QueueFrame(CameraDevice camera, Bitmap frame, DateTime frameTime) {
			this.QueueForCamera(camera).QueueFrame(new CameraFrame(camera, frame, frameTime, -1));
			this._Invoker.AsyncInvoke(new ProcessFrameHandler(this.ProcessFrame), new object[] {camera});
		}

		/// <summary>
		/// Only wakes the worker; ProcessQueue then picks up recycled or reassigned events on its
		/// next pass.
		/// </summary>
		public void EventsChanged() {
			this._ActionsChanged.Set();
		}

		/// <summary>
		/// Events without a camera are ignored. The event goes into the queue's pending set and is
		/// uploaded on the next worker pass; this call does not wake the worker itself.
		/// </summary>
		public void EventCreated(CameraEvent evt) {
			if(evt.Camera == null)
				return;
			this.QueueForCamera(evt.Camera).AddEvent(evt);
		}

		public void EventDeleted(CameraEvent evt) {
			if(evt.Camera == null)
				return;
			this.QueueForCamera(evt.Camera).RemoveEvent(evt);
		}

		/// <summary>
		/// Draws the frame time in place, with a shadow, in the bottom-right corner 4 pixels in
		/// from the edges. Nothing is drawn for a null bitmap or for DateTime.MinValue, the time
		/// given to frames loaded from files.
		/// </summary>
		public static void DecorateFrame(Bitmap frame, DateTime frameTime) {
			if(frame == null || frameTime == DateTime.MinValue)
				return;
			using(Font f = new System.Drawing.Font("Lucida Console", 8.75f, FontStyle.Bold)) {
				using(StringFormat format = new StringFormat(StringFormat.GenericTypographic)) {
					using(Graphics g = Graphics.FromImage(frame)) {
						g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
						g.SmoothingMode = SmoothingMode.AntiAlias;
						format.Alignment = StringAlignment.Far;
						format.LineAlignment = StringAlignment.Far;
						Rectangle rectFrame = new Rectangle(Point.Empty, frame.Size);
						rectFrame.Inflate(-4, -4);
						ControlUtils.DrawStringWithShadow(g, frameTime.ToString(), f, Brushes.White, rectFrame, format, 2, false, 0.8f);
					}
				}
			}
		}

		/// <summary>
		/// Restarts the uploader thread, which publishes every camera anew to the place now set.
		/// </summary>
		public void Restart() {
			// The uploader is stopped first so the worker is not using the queues while they are
			// cleared. Clearing drops the frames, events and listing flags, so the next pass reads
			// each folder again. StartUploader does nothing while disabled.
			this.StopUploader();
			this._CameraFrames.Clear();
			this.StartUploader();
		}

		/// <summary>
		/// Starts the uploader.
		/// </summary>
		private void StartUploader() {
			// Does nothing if disabled or already running. The stop event must be reset before
			// starting or the worker would exit at once; setting ActionsChanged makes the first
			// pass run without waiting for a frame.
			if(!this._Enabled || this._Worker != null)
				return;
			this._StopThread.Reset();
			this._ActionsChanged.Set();
			this._Worker = new Thread(new ThreadStart(this.UploaderExecute));
			this._Worker.Name = "Web Management Thread";
			if(this._Template != null)
				this._Template.Reset();
			this._Worker.Start();
		}

		/// <summary>
		/// Stops the uploader.
		/// </summary>
		private void StopUploader() {
			// Signals stop and also wakes the worker. _Worker is cleared before the join so
			// StartUploader can create a fresh thread, and the thread is aborted if it has not
			// ended within 5 seconds. Exceptions are ignored.
			if(this._Worker != null) {
				try {
					this._StopThread.Set();
					BandwidthRegulator.Reset();
					this._ActionsChanged.Set();
					Thread t = this._Worker;
					this._Worker = null;
					if(t != null && t.IsAlive && !t.Join(5000))
						t.Abort();
				}
				catch {}
			}
		}

		/// <summary>
		/// Called on the worker thread; the notification is shown through the invoker instead of on
		/// the worker.
		/// </summary>
		private void NotifyFailure() {
			this._Invoker.AsyncInvoke(new MethodInvoker(this.OnNotifyFailure));
		}

		/// <summary>
		/// Shows once per run of failures. The message depends on the publishing mode read at the
		/// moment it is shown.
		/// </summary>
		private void OnNotifyFailure() {
			if(this._NotifiedOfFailure)
				return;
			this._NotifiedOfFailure = true;
			this._NotifiedOfSuccess = false;
			if(Preferences.PreferencesMain.WebPublishingMode == WebPublishingMode.Local)
				NotificationForm.ShowNotification(
					new NotificationMessage(
						"There was a problem publishing your cameras to a local folder.\r\n" +
						"Please check your web publishing settings to ensure you can write to the given folder.",
						MessageBoxIcon.Warning,
						false,
						"Web Publishing...",
						new ActionClickEventHandler(this.OnWebSettingsClick),
						"troubleshoot_noweb.html",
						null
						)
					);
			else
				NotificationForm.ShowNotification(
					new NotificationMessage(
						"There was a problem publishing your cameras to an FTP server.\r\n" +
						"Please check your web publishing settings to ensure you can connect to your FTP server.",
						MessageBoxIcon.Warning,
						false,
						"Web Publishing...",
						new ActionClickEventHandler(this.OnWebSettingsClick),
						"troubleshoot_noweb.html",
						null
						)
					);
		}

		private void NotifySuccess() {
			this._Invoker.AsyncInvoke(new MethodInvoker(this.OnNotifySuccess));
		}

		/// <summary>
		/// Nothing is shown unless a failure was shown earlier, so normal passes never produce a
		/// notification.
		/// </summary>
		private void OnNotifySuccess() {
			if(!this._NotifiedOfFailure || this._NotifiedOfSuccess)
				return;
			this._NotifiedOfSuccess = true;
			this._NotifiedOfFailure = false;
			NotificationForm.ShowNotification(
				new NotificationMessage(
				"Web publishing has resumed successfully.",
				MessageBoxIcon.Information,
				false,
				null,
				null,
				"troubleshoot_noweb.html",
				null
				)
				);
		}

		/// <summary>
		/// Opens the web publishing settings and asks for the notification to be dismissed.
		/// </summary>
		private void OnWebSettingsClick(object sender, ActionClickEventArgs e) {
			WebPublishingSettings.Execute();
			e.DismissNotification = true;
		}

		/// <summary>
		/// Worker loop. force starts true so the template pages are written on the first pass,
		/// becomes true whenever a camera queue reports event changes, and is cleared at the end of
		/// every pass, including failed ones.
		/// </summary>
		private void UploaderExecute() {
			bool force = true;
			Preferences prefs = Preferences.PreferencesMain;
			while(true) {
				try {
					if(this._Template != null)
						this._Template.Manager = this;
					// wait for the actions to change or the thread to be stopped
					int result = WaitHandle.WaitAny(new WaitHandle[] {this._StopThread, this._ActionsChanged});
					// if it was the abort thread, return
					if(result == 0 || !this._Enabled)
						break;

					// get a copy of the current cameras and process their queued actions
					ArrayList currentCameras = new ArrayList(this._CameraFrames.Keys);
					// In local mode every camera starts from the same root path; each
					// FrameQueue.Execute moves down into its own camera folder.
					if(prefs.WebPublishingMode == WebPublishingMode.Local) {
						// for local directories, get the full path and call the local directory execute
						foreach(CameraDevice camera in currentCameras) {
							string fullPath = prefs.LocalWebPath;

							FrameQueue queue = this.QueueForCamera(camera);
							// force is true while the template is not yet initialized, so after a
							// template reset each camera republishes its events.
							queue.Execute(fullPath, this._Template != null && !this._Template.Initialized);
							if(queue.EventsChanged)
								force = true;
							// Stop is checked between cameras; returning here skips the template
							// step.
							if(this._StopThread.WaitOne(0,false))
								return;
						}
						if(this._Template != null) {
							// Template pages are rewritten only on the first pass, after event
							// changes, or when the template reports changed cameras or changed
							// files.
							if(force || this._Template.CamerasChanged || this._Template.TemplateFilesChanged) {
								this._Template.QueueChanges(this._PrimaryQueue);
								this._PrimaryQueue.Execute(prefs.LocalWebPath);
							}
						}
					}
					else {
						// The thrown exception goes to the catch below: it is logged, notified,
						// and retried after five minutes.
						if(Utils.IsEmpty(prefs.FtpServer))
							throw new Exception("Web publishing is not properly configured.");

						// A new session is used for each pass and closed in the finally block,
						// even on failure or an early return.
						this._CurrentSession = new FtpSession("WebPublishing");
						this._CurrentSession.Open(prefs.FtpServer, prefs.FtpPort);
						try {
							this._CurrentSession.Login(prefs.FtpUsername, prefs.FtpPassword);
							this._CurrentSession.CurrentDirectory = prefs.FtpRootPath;
							// The directory is read back so the server's resolved root can be
							// restored before each camera, since each queue changes into its
							// camera folder.
							string rootDir = this._CurrentSession.CurrentDirectory;

							foreach(CameraDevice camera in currentCameras) {
								this._CurrentSession.CurrentDirectory = rootDir;

								FrameQueue queue = this.QueueForCamera(camera);
								queue.Execute(this._CurrentSession, this._Template != null && !this._Template.Initialized);
								if(queue.EventsChanged)
									force = true;
								if(this._StopThread.WaitOne(0,false))
									return;
							}
							if(this._Template != null) {
								if(force || this._Template.CamerasChanged || this._Template.TemplateFilesChanged) {
									this._CurrentSession.CurrentDirectory = rootDir;
									this._Template.QueueChanges(this._PrimaryQueue);
									this._PrimaryQueue.Execute(this._CurrentSession);
								}
							}
						}
						finally {
							this._CurrentSession.Close();
						}
					}
					// Called after every successful pass; OnNotifySuccess decides whether anything
					// is shown.
					this.NotifySuccess();
				}
				catch(ThreadAbortException) {
					break;
				}
				catch(Exception x) {
					// The five-minute wait below can be cut short only by a stop. A Set on the
					// auto-reset ActionsChanged made during that time stays signalled, so the next
					// WaitAny returns at once.
					using(Log log = Log.Open("Errors")) {
						log.WriteLine("Web manager failure: {0}", x.ToString());
					}
					this.NotifyFailure();

					// default a five minute wait
					if(this._StopThread.WaitOne(TimeSpan.FromMinutes(5), false))
						break;
				}
				force = false;
			}
		}

		/// <summary>
		/// The sender is the CameraEvent being deleted.
		/// </summary>
		private void OnCameraEventDeleted(object sender, EventArgs e) {
			this.EventDeleted((CameraEvent)sender);
		}

		/// <summary>
		/// A recycled change only wakes the worker; ProcessQueue removes recycled events.
		/// </summary>
		private void OnCameraEventRecycled(object sender, EventArgs e) {
			this.EventsChanged();
		}
	}

	/// <summary>
	/// One snapshot in the rolling Frame-NNN.jpg set. It either carries newly encoded JPEG data or
	/// refers to a file already at the destination. Index is its position in the set and the sort
	/// key.
	/// </summary>
	[Author(Authors.Chris)]
	[CreationDate("10/23/2005")]
	public class CameraFrame : IComparable {
		private CameraDevice _Camera;
		/// <summary>
		/// Non-null from construction until SaveImage hands the stream to a create action.
		/// </summary>
		private MemoryStream _FrameData;
		private string _Filename;
		/// <summary>
		/// The name the file currently has at the destination; null for a new frame that has not
		/// been written yet.
		/// </summary>
		private string _PreviousFilename;
		private DateTime _FrameTime;
		private int _Index;

		/// <summary>
		/// Takes ownership of the bitmap and disposes it. The timestamp is drawn only when the
		/// camera displays timestamps on the web only, and the stream is rewound so the upload
		/// reads from the start.
		/// </summary>
		public CameraFrame(CameraDevice camera, Bitmap frame, DateTime frameTime, int index) {
			this._Camera = camera;
			this._FrameTime = frameTime;
			this._Index = index;
			if(frame != null) {
				this._FrameData = new MemoryStream();
				using(frame) {
					if(camera.Camera.TimestampDisplay == TimestampDisplay.WebOnly)
						WebManager.DecorateFrame(frame, this._FrameTime);
					frame.Save(this._FrameData, ImageFormat.Jpeg);
					this._FrameData.Position = 0;
				}
			}
		}

		/// <summary>
		/// For a file found in a listing: both names are equal, so it is not a rename until
		/// Filename changes.
		/// </summary>
		public CameraFrame(CameraDevice camera, string filename, int index) {
			this._Camera = camera;
			this._FrameTime = DateTime.MinValue;
			this._FrameData = null;
			this._Filename = this._PreviousFilename = filename;
			this._Index = index;
		}

		public CameraDevice Camera {
			get {return this._Camera;}
		}

		/// <summary>
		/// New data becomes a create action under the current name. A renamed frame first deletes
		/// whatever holds the target name, then renames, so Frame-003 renamed to Frame-004 queues
		/// delete Frame-004.jpg and rename Frame-003.jpg to Frame-004.jpg. Recording the current
		/// name afterwards makes a repeat call do nothing.
		/// </summary>
		public void SaveImage(FtpActionQueue remoteQueue) {
			if(this._FrameData != null) {
				remoteQueue.Enqueue(new FtpCreateFile(this._FrameData, this._Filename));
				this._FrameData = null;
			}
			else if(this.IsRename) {
				remoteQueue.Enqueue(new FtpDeleteFile(this._Filename));
				remoteQueue.Enqueue(new FtpRenameFile(this._PreviousFilename, this._Filename));
			}
			this._PreviousFilename = this._Filename;
		}

		public string Filename {
			get {return this._Filename;}
			set {this._Filename = value;}
		}

		public string PreviousFilename {
			get {return this._PreviousFilename;}
		}

		public bool IsRename {
			get {return (this._PreviousFilename != null && this._PreviousFilename != this._Filename);}
		}

		public DateTime FrameTime {
			get {return this._FrameTime;}
		}

		public int Index {
			get {return this._Index;}
			set {this._Index = value;}
		}

		/// <summary>
		/// Orders by Index; any object that is not a CameraFrame compares as -1.
		/// </summary>
		public int CompareTo(object obj) {
			CameraFrame frame = obj as CameraFrame;
			if(frame == null)
				return -1;

			return this._Index.CompareTo(frame._Index);
		}
	}

	/// <summary>
	/// Per-camera publishing state: the rolling frame set, the published events, pending event
	/// additions and deletions, and an action queue run inside the camera folder. Its members lock
	/// on the instance because frames and events arrive from other threads while the worker
	/// processes them.
	/// </summary>
	public class FrameQueue {
		/// <summary>
		/// The number of previous snapshots to publish
		/// </summary>
		public const int SnapshotPublishCount = 10;

		/// <summary>
		/// Flag for whether the directory listing has been obtained
		/// </summary>
		private bool _ListingObtained = false;

		/// <summary>
		/// The camera device this queue is for.
		/// </summary>
		private CameraDevice _Device;
		/// <summary>
		/// The current events (CameraEvent objects) that have been published.
		/// </summary>
		private ArrayList _Events;
		/// <summary>
		/// The current frames (CameraFrame objects) that have been published.
		/// </summary>
		private ArrayList _Frames;
		/// <summary>
		/// Flag that indicates whether all frames need to be rewritten.
		/// </summary>
		private bool _AllFramesDirty;
		/// <summary>
		/// Queued events that need to be added when the directory listing is obtained.
		/// </summary>
		private Hashtable _NewEvents = new Hashtable();
		/// <summary>
		/// Queued events that need to be deleted when the directory listing is obtained.
		/// </summary>
		private Hashtable _DeleteEvents = new Hashtable();
		private FtpActionQueue _ActionQueue;
		/// <summary>
		/// Cleared at the start of each Execute and set whenever event files are queued for upload
		/// or deletion; the manager reads it to decide whether to rewrite the template.
		/// </summary>
		private bool _EventsChanged;

		/// <summary>
		/// Matches event video names: a date, an underscore or space, a time that may be in
		/// brackets with an am/pm suffix, and a numeric id.
		/// </summary>
		private static Regex VideoFile = new Regex(@"(?<year>\d{4})-(?<month>\d{2})-(?<day>\d{2})(_|\s)\[?(?<hour>\d{2})\.(?<min>\d{2})\.(?<sec>\d{2})(?<ampm>[a|p]m)\]?-(?<id>\d+)\.asf");
		private static Regex ImageFile = new Regex(@"(?<year>\d{4})-(?<month>\d{2})-(?<day>\d{2})(_|\s)\[?(?<hour>\d{2})\.(?<min>\d{2})\.(?<sec>\d{2})(?<ampm>[a|p]m)\]?-(?<id>\d+)\.jpg");
		private static Regex FrameFile = new Regex(@"Frame-(?<num>\d+)\.jpg");
		
		/// <summary>
		/// Constructs an empty frame queue for a given device.
		/// </summary>
		/// <param name="forDevice">The device to create a queue for</param>
		/// <param name="abortSignal">The signal to check</param>
		public FrameQueue(CameraDevice forDevice, WaitHandle abortSignal) {
			this._Device = forDevice;
			this._ActionQueue = new FtpActionQueue(abortSignal);
			this._Frames = new ArrayList();
			this._Events = new ArrayList();
		}

		/// <summary>
		/// Returns a timestamp given the match result from one the regex's above.
		/// </summary>
		/// <param name="m">The regex match result</param>
		/// <returns>The timestamp</returns>
		public static DateTime GetTimestamp(Match m) {
			// The current date and time parts are passed as defaults for each group, and Compose
			// applies the am/pm suffix.
			DateTime now = DateTime.Now;
			return Compose(
				GetDatePart(m, "year", now.Year),
				GetDatePart(m, "month", now.Month),
				GetDatePart(m, "day", now.Day),
				GetDatePart(m, "hour", now.Hour),
				GetDatePart(m, "min", now.Minute),
				GetDatePart(m, "sec", now.Second),
				m.Groups["ampm"].Value);
		}

		/// <summary>
		/// Converts to a 24-hour clock: "03" with pm gives 15, "12" with am gives 0, and "12" with
		/// pm stays 12. Without a suffix the hour is used as it is.
		/// </summary>
		private static DateTime Compose(int year, int month, int day, int hour, int minute, int second, string ampm) {
			if(ampm.ToLower() == "pm" && hour < 12)
				hour += 12;
			else if(ampm.ToLower() == "am" && hour == 12)
				hour = 0;
			return new DateTime(year, month, day, hour, minute, second);
		}

		private static int GetDatePart(Match m, string part, int defaultValue) {
			return Utils.TryParse(m.Groups[part].Value, defaultValue);
		}

		/// <summary>
		/// Reconciles an existing folder listing with known events. Videos whose event is gone or
		/// recycled are deleted with their matching .jpg, bracketed names are renamed with
		/// SafeFtpPath, and the rest are tracked. Frame files are rebuilt as CameraFrames indexed
		/// by their number.
		/// </summary>
		private void ProcessListing(ArrayList listing) {
			lock(this) {
				foreach(FtpListEntry e in listing) {
					if(e.IsDirectory)
						continue;
				
					Match m = VideoFile.Match(e.Name);
					if(m.Success) {
						// this is an event file
						DateTime timestamp = GetTimestamp(m);
						CameraEvent evt = null;
						// The search covers the timestamp's whole day and needs an exact StartTime
						// match, so the name must agree with the event to the second.
						foreach(CameraEvent camEvent in CameraEvent.FindEvents(timestamp.Date, timestamp.Date.AddDays(1))) {
							if(camEvent.StartTime == timestamp) {
								evt = camEvent;
								break;
							}
						}
						if(evt == null || evt.IsRecycled) {
							// the event file doesn't exist or it's recycled, queue it for deletion
							this._ActionQueue.Enqueue(new FtpDeleteFile(e.Name));
							this._ActionQueue.Enqueue(new FtpDeleteFile(Path.ChangeExtension(e.Name, ".jpg")));
							this._EventsChanged = true;
						}
						else {
							// the event file exists, fix any brackets
							if(e.Name.IndexOf('[') >= 0) {
								string imageName = Path.ChangeExtension(e.Name, ".jpg");
								this._ActionQueue.Enqueue(new FtpRenameFile(e.Name, FtpAction.SafeFtpPath(e.Name)));
								this._ActionQueue.Enqueue(new FtpRenameFile(imageName, FtpAction.SafeFtpPath(imageName)));
							}
							// track this event
							if(!this._Events.Contains(evt))
								this._Events.Add(evt);
						}
						continue;
					}

					// Case-insensitive; these frames carry no data, so SaveImage will only rename
					// or leave them.
					m = Regex.Match(e.Name, @"Frame-(?<index>\d+)\.jpg", RegexOptions.IgnoreCase);
					if(m.Success) {
						// frame file
						int index = Int32.Parse(m.Groups["index"].Value);
						this._Frames.Add(new CameraFrame(this._Device, e.Name, index));
						continue;
					}
				}
				// Sorted by index so that position 0 holds Frame-000.
				this._Frames.Sort();
			}
		}

		/// <summary>
		/// Runs once per queue lifetime; only files directly in the folder are listed. Restart
		/// creates new queues, which read the folder again.
		/// </summary>
		public void RetrieveListing(string localPath) {
			if(this._ListingObtained)
				return;
			ArrayList listing = new ArrayList();
			DirectoryInfo directory = new DirectoryInfo(localPath);
			foreach(FileInfo file in directory.GetFiles()) {
				listing.Add(new FtpListEntry(file.LastWriteTime, file.Name, file.Length, false));
			}
			this.ProcessListing(listing);
			this._ListingObtained = true;
		}

		public void RetrieveListing(FtpSession session) {
			if(this._ListingObtained)
				return;
			ArrayList listing = session.Listing();
			this.ProcessListing(listing);
			this._ListingObtained = true;
		}
		
		/// <summary>
		/// Returns a list of events already published. This is the actual list, so it is not
		/// thread-safe.
		/// </summary>
		public ArrayList PublishedEvents {
			// The lock covers only the read; callers get the live list.
			get {
				lock(this)
					return this._Events;
			}
		}

		/// <summary>
		/// The Hashtables are used as sets with null values, so duplicates collapse, and adding an
		/// event cancels a pending deletion of it.
		/// </summary>
		public void AddEvent(CameraEvent evt) {
			lock(this) {
				this._DeleteEvents.Remove(evt);
				this._NewEvents[evt] = null;
			}
		}

		public void RemoveEvent(CameraEvent evt) {
			lock(this) {
				this._NewEvents.Remove(evt);
				this._DeleteEvents[evt] = null;
			}
		}

		public ArrayList CameraFrames {
			get {
				lock(this)
					return this._Frames;
			}
		}

		public int Count {
			get {return this._Frames.Count;}
		}

		public CameraFrame this[int index] {
			get {return (CameraFrame)this._Frames[index];}
		}

		public FtpActionQueue ActionQueue {
			get {return this._ActionQueue;}
		}

		/// <summary>
		/// Decides whether to shift or replace. With fewer than two frames, or when the two newest
		/// are at least DelayBetweenSnapshots minus 1000 ms apart, the new frame goes in front, the
		/// set is trimmed to 11 and renumbered. For example, with a 60000 ms delay, a 59500 ms gap
		/// shifts and a 10000 ms gap only replaces Frame-000.
		/// </summary>
		public void QueueFrame(CameraFrame frame) {
			lock(this) {
				// do we shift all the frames?
				bool allFramesDirty;
				if(this._Frames.Count < 2)
					allFramesDirty = true;
				else {
					// if the difference between recently captured frames is greater than the
					// capture rate, then we need to reshift
					TimeSpan diff = ((CameraFrame)this._Frames[0]).FrameTime - ((CameraFrame)this._Frames[1]).FrameTime;
					allFramesDirty = (diff.TotalMilliseconds >= (this._Device.Camera.DelayBetweenSnapshots - 1000));
				}
				if(allFramesDirty) {
					this._Frames.Insert(0, frame);
					while(this._Frames.Count > SnapshotPublishCount+1)
						this._Frames.RemoveAt(this._Frames.Count -  1);
					// rename any frames
					for(int i = 0; i < this._Frames.Count; i++) {
						CameraFrame f = this[i];
						// The format pads to three digits, so index 7 becomes Frame-007.jpg.
						f.Filename = String.Format("Frame-{0}.jpg", i.ToString("000"));
						f.Index = i;
					}
					this._AllFramesDirty = true;
				}
				else {
					if(this._Frames.Count == 0)
						frame.Index = this._Frames.Add(frame);
					else {
						frame.Index = 0;
						this._Frames[0] = frame;
					}
					frame.Filename = "Frame-000.jpg";
				}
			}
		}

		/// <summary>
		/// Deletes by file name only, so the action runs in the camera folder the action queue is
		/// working in.
		/// </summary>
		private void WebRemoveEvent(CameraEvent evt) {
			this._Events.Remove(evt);
			// delete image file
			if(!Utils.IsEmpty(evt.ImageFileName))
				this._ActionQueue.Enqueue(new FtpDeleteFile(Path.GetFileName(evt.ImageFileName)));
			if(!Utils.IsEmpty(evt.VideoFileName))
				this._ActionQueue.Enqueue(new FtpDeleteFile(Path.GetFileName(evt.VideoFileName)));
			this._EventsChanged = true;
		}

		/// <summary>
		/// If no image can be loaded the event is skipped entirely, including its video. The video
		/// is uploaded from its local path.
		/// </summary>
		private void WebAddEvent(CameraEvent evt) {
			MemoryStream ms;
			using(Bitmap bmp = evt.LoadImageAndDrawMotionArea()) {
				if(bmp == null)
					return;
				ms = new MemoryStream();
				bmp.Save(ms, ImageFormat.Jpeg);
			}
			ms.Position = 0;
			this._ActionQueue.Enqueue(new FtpCreateFile(ms, Path.GetFileName(evt.ImageFileName)));
			this._ActionQueue.Enqueue(new FtpCreateFile(evt.VideoFileName, Path.GetFileName(evt.VideoFileName)));
			this._Events.Add(evt);
			this._EventsChanged = true;
		}

		/// <summary>
		/// Runs when forced or fewer than EventPublishCount events are published. It walks today's
		/// events backward from the last entry, keeping up to that count of finished, unrecycled
		/// events for this camera, and uploads those not already published. The oldest events are
		/// then removed until the count fits.
		/// </summary>
		private void ProcessTodaysEvents(bool force) {
			int count = this._Device.Camera.EventPublishCount;
			
			if(force || this._Events.Count < count) {
				ArrayList todaysEvents = CameraEvent.EventsToday();
				if(force || todaysEvents.Count > this._Events.Count) {
					// add events
					this._Events.Sort();
					ArrayList toAdd = new ArrayList(SnapshotPublishCount);
					for(int i = todaysEvents.Count - 1; i >= 0; i--) {
						CameraEvent evt = (CameraEvent)todaysEvents[i];
						if(evt.IsRecycled || evt.InProgress || evt.Camera != this._Device)
							continue;
						if(toAdd.Add(evt) == count-1)
							break;
					}
					int index;
					foreach(CameraEvent evt in toAdd) {
						index = this._Events.BinarySearch(evt);
						if(index < 0) {
							this.WebAddEvent(evt);
							this._Events.Sort();
						}
					}
				}
			}
			this._Events.Sort();
			while(this._Events.Count > this._Device.Camera.EventPublishCount) {
				CameraEvent evt = (CameraEvent)this._Events[0];
				this.WebRemoveEvent(evt);
			}
		}

		/// <summary>
		/// Turns pending state into actions under the lock. When all frames are dirty they are
		/// saved from the highest index down, so each file is renamed before its name is reused;
		/// otherwise only the newest frame is written.
		/// </summary>
		public void ProcessQueue(bool force) {
			lock(this) {
				if(this._AllFramesDirty) {
					for(int i = this._Frames.Count - 1; i >= 0; i--) {
						this[i].SaveImage(this._ActionQueue);
					}
					this._AllFramesDirty = false;
				}
				else if(this._Frames.Count > 0)
					this[0].SaveImage(this._ActionQueue);

				// Drops published events that have since been recycled or moved to another camera.
				int index = 0;
				while(index < this._Events.Count) {
					CameraEvent evt = (CameraEvent)this._Events[index];
					if(evt.IsRecycled || evt.Camera != this._Device) {
						this._Events.RemoveAt(index);
						this.WebRemoveEvent(evt);
					}
					else
						index++;
				}
				// The pending sets are swapped for empty ones so each pending event is handled
				// once. Deletions run before additions, and AddEvent and RemoveEvent keep an event
				// in only one set.
				Hashtable deleteEvents = this._DeleteEvents;
				this._DeleteEvents = new Hashtable();
				Hashtable newEvents = this._NewEvents;
				this._NewEvents = new Hashtable();
				foreach(CameraEvent evt in deleteEvents.Keys)
					this.WebRemoveEvent(evt);
				foreach(CameraEvent evt in newEvents.Keys)
					this.WebAddEvent(evt);
				this.ProcessTodaysEvents(force);
			}
		}

		public bool EventsChanged {
			get {return this._EventsChanged;}
		}

		/// <summary>
		/// A folder renamed in the settings is renamed on the server first, then the camera folder
		/// is created and entered. The listing, queue processing and actions follow in that order,
		/// and the session is left in the camera folder.
		/// </summary>
		public void Execute(FtpSession session, bool force) {
			this._EventsChanged = false;
			if(this._Device.Camera.PreviousPublishingFolder != null) {
				new FtpRenameFile(this._Device.Camera.PreviousPublishingFolder, this._Device.Camera.PublishingFolder).Execute(session);
				this._Device.Camera.ResetPublishingFolder();
			}
			new FtpCreateAndChangeDirectory(this._Device.Camera.PublishingFolder).Execute(session);
			this.RetrieveListing(session);
			this.ProcessQueue(force);
			this._ActionQueue.Execute(session);
		}

		/// <summary>
		/// Execute the queued actions against a local directory.
		/// </summary>
		/// <param name="rootPath">The root path to the local directory</param>
		/// <param name="force">Whether to force a event update</param>
		public void Execute(string rootPath, bool force) {
			// Same steps as the FTP version; rootPath is passed by reference so the
			// create-and-change action moves it into the camera folder used by the listing and the
			// actions.
			this._EventsChanged = false;
			if(this._Device.Camera.PreviousPublishingFolder != null) {
				new FtpRenameFile(this._Device.Camera.PreviousPublishingFolder, this._Device.Camera.PublishingFolder).Execute(ref rootPath);
				this._Device.Camera.ResetPublishingFolder();
			}
			new FtpCreateAndChangeDirectory(this._Device.Camera.PublishingFolder).Execute(ref rootPath);
			this.RetrieveListing(rootPath);
			this.ProcessQueue(force);
			this._ActionQueue.Execute(rootPath);
		}
	}
}
