/*
 * Holds the persisted settings for one camera: its name, schedule, microphone, motion and timing
 * values, mask shapes, publishing folder, a program to launch, timestamp format and its list of
 * capture devices. Each setter acts only when the value changes. Fields tagged IndexField report
 * through FieldChanged with the field's own name, and every other setter calls MarkDirty. The
 * Schedule setter keeps the schedule's Cameras list in step with this object. Find reads the cache
 * index built on _Name. BuildMask turns the mask shapes into a bitmap scaled from the MaskWidth by
 * MaskHeight reference size. A static constructor adapts the shared timestamp formats to the
 * current culture.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Selrefen.Common;
using Selrefen.Objects;

namespace Selrefen.ObjectData
{
	[CreationDate("9/7/2004")]
	[Author(Authors.CylaFen)]
    [TypeAffinity("Cameras")]
    public class CameraInformation : SerializableObject
	{
		#region Attributes

        /// <summary>
        /// Find looks cameras up through the cache index on this field, and the Name setter reports
        /// changes with FieldChanged("_Name").
        /// </summary>
        [IndexField()]
        private string _Name;
        private string _SoundFile;
        [IndexField()]
        private MonitorSchedule _Schedule;
        [IndexField()]
        private MicrophoneDevice _Microphone;
        /// <summary>
        /// Field initializers run for both constructors, so these defaults also hold for objects
        /// built with the protected parameterless constructor.
        /// </summary>
        private int _WarmUpSeconds = 5;
        private int _LeadingSeconds = 1;
        private int _TrailingSeconds = 2;
        private int _NoiseThreshold = 20;
        private int _MotionSensitivity = 5;
        private int _ContinuingMotionSensitivity = 1;
        private double _MinimumMotionTime = 0.5;
        /// <summary>
        /// Shape rectangles in this collection are expressed in _MaskWidth by _MaskHeight units,
        /// and BuildMask rescales them to the bitmap it is asked for.
        /// </summary>
        private CameraMaskCollection _MaskItems;
        private int _MaskWidth = 352;
        private int _MaskHeight = 288;
        private bool _PublishingEnabled;
        /// <summary>
        /// Not serialized, so it is null after loading. Only the PublishingFolder setter fills it,
        /// and ResetPublishingFolder clears it.
        /// </summary>
        [NonSerialized]
        private string _PreviousPublishingFolder;
		private string _PublishingFolder;
        private int _LiveImageRefreshTime = 10000;
        private int _DelayBetweenSnapshots = 60000;
        private int _EventPublishCount = 10;

        private string _LaunchProgramFile;
        private string _LaunchProgramParameters;
        private bool _LaunchProgramAfterEvent;
        private ProcessWindowStyle _LaunchProgramState;

        private TimestampDisplay _TimestampDisplay;

        /// <summary>
        /// These defaults stay in use unless the static constructor finds "ss" in the culture's
        /// long time pattern. They are public and static, so any change affects every camera.
        /// </summary>
        public static string TimestampFormatNoFraction = "M/d/yyyy h:mm:ss tt";
        public static string TimestampFormatFraction = "M/d/yyyy h:mm:ss.fff tt";
        private bool _IncludeSecondsFraction;
        
        private CameraDeviceCollection _CameraDevices;

        #endregion

        #region Constructors

        /// <summary>
        /// Unlike the public constructor, this one leaves _Name and _SoundFile unset and does not
        /// call Activate; it only creates the two owned collections.
        /// </summary>
        protected CameraInformation()
        {
            _MaskItems = new CameraMaskCollection(this);
            _CameraDevices = new CameraDeviceCollection(this);
        }

        /// <summary>
        /// Returns the first cached camera whose indexed _Name equals name. A null lookup result
        /// passes through the cast as null.
        /// </summary>
        public static CameraInformation Find(string name)
        {
            return (CameraInformation)ObjectCache.CacheForType(typeof(CameraInformation)).IndexForField("_Name").LookupFirst(name);
        }

        /// <summary>
        /// Resolves a device path to the camera that owns the matching device, or null when no
        /// device matches.
        /// </summary>
        public static CameraInformation FindDevice(string devicePath)
        {
            CameraDevice result = CameraDevice.FindDevice(devicePath);
            return (result == null ? null : result.Camera);
        }

		/// <summary>
        /// Constructor
		/// </summary>
		/// <param name="name">The human-readable name used to uniquely identify this camera.</param>
        public CameraInformation(string name)
        {
            // The collections are created before Activate so that both exist, owned by this
            // object, by the time it runs.
            _Name = name;
            _SoundFile = "";
            _MaskItems = new CameraMaskCollection(this);
            _CameraDevices = new CameraDeviceCollection(this);
            _Schedule = null;
            Activate();
        }

        #endregion

        #region Properties

        /// <summary>
        /// A device counts only if it is both connected and able to monitor, so this can be false
        /// while ConnectedDevice is non-null. An empty device list gives false.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                foreach (CameraDevice device in _CameraDevices)
                    if (device.IsConnected && device.CanMonitor)
                        return true;
                return false;
            }
        }
        
        /// <summary>
        /// Returns the first connected device in collection order and ignores CanMonitor; null when
        /// none is connected.
        /// </summary>
        public CameraDevice ConnectedDevice
        {
            get
            {
                foreach (CameraDevice device in _CameraDevices)
                    if (device.IsConnected)
                        return device;
                return null;
            }
        }

        public void Disconnect()
        {
            foreach (CameraDevice device in _CameraDevices)
            {
                device.IsConnected = false;
            }
        }

        /// <summary>
        /// With no schedule the camera monitors all the time. Otherwise the current local time must
        /// match one of the schedule's elements.
        /// </summary>
        public bool ShouldMonitorNow
        {
            get
            {
                if (_Schedule == null)
                    return true;
                DateTime now = DateTime.Now;
                return (_Schedule.Elements.Find(now) != null);
            }
        }

        public string Name
        {
            get { return _Name; }
            set
            {
                if (value != _Name)
                {
                    _Name = value;
                    FieldChanged("_Name");
                }
            }
        }

        public string SoundFile
        {
            get { return _SoundFile; }
            set
            {
                if (value != _SoundFile)
                {
                    _SoundFile = value;
                    MarkDirty();
                }
            }
        }

        public MonitorSchedule Schedule
        {
            get { return _Schedule; }
            set
            {
                // The order matters: the camera leaves the old schedule's Cameras list before the
                // field changes and joins the new one afterwards, so each schedule's list agrees
                // with this field. Assigning null detaches the camera, which ShouldMonitorNow
                // treats as always monitoring.
                if (value != _Schedule)
                {
                    if (_Schedule != null)
                        _Schedule.Cameras.Remove(this);
                    _Schedule = value;
                    if (_Schedule != null)
                        _Schedule.Cameras.Add(this);
                    FieldChanged("_Schedule");
                    MonitorSchedule.PerformSchedulesChanged(this);
                }
            }
        }

        /// <summary>
        /// Gives "Active (Scheduled)" or "Active (No schedule)" when ShouldMonitorNow is true, and
        /// "Not monitoring" otherwise.
        /// </summary>
        public string ScheduleInfo
        {
            get
            {
                if (ShouldMonitorNow)
                    return String.Format("Active ({0})", (_Schedule != null ? "Scheduled" : "No schedule"));
                else
                    return "Not monitoring";
            }
        }

        public int WarmUpSeconds
        {
            get { return _WarmUpSeconds; }
            set
            {
                if (value != _WarmUpSeconds)
                {
                    _WarmUpSeconds = value;
                    MarkDirty();
                }
            }
        }

        public int LeadingSeconds
        {
            get { return _LeadingSeconds; }
            set
            {
                if (value != _LeadingSeconds)
                {
                    _LeadingSeconds = value;
                    MarkDirty();
                }
            }
        }

        public int TrailingSeconds
        {
            get { return _TrailingSeconds; }
            set
            {
                if (value != _TrailingSeconds)
                {
                    _TrailingSeconds = value;
                    MarkDirty();
                }
            }
        }

        public int NoiseThreshold
        {
            get { return _NoiseThreshold; }
            set
            {
                if (value != _NoiseThreshold)
                {
                    _NoiseThreshold = value;
                    MarkDirty();
                }
            }
        }

        public int MotionSensitivity
        {
            get { return _MotionSensitivity; }
            set
            {
                if (value != _MotionSensitivity)
                {
                    _MotionSensitivity = value;
                    MarkDirty();
                }
            }
        }

        public int ContinuingMotionSensitivity
        {
            get { return _ContinuingMotionSensitivity; }
            set
            {
                if (value != _ContinuingMotionSensitivity)
                {
                    _ContinuingMotionSensitivity = value;
                    MarkDirty();
                }
            }
        }

        public double MinimumMotionTime
        {
            get { return _MinimumMotionTime; }
            set
            {
                if (value != _MinimumMotionTime)
                {
                    _MinimumMotionTime = value;
                    MarkDirty();
                }
            }
        }

        public MicrophoneDevice Microphone
        {
            get { return _Microphone; }
            set
            {
                if (value != _Microphone)
                {
                    _Microphone = value;
					FieldChanged("_Microphone");
                }
            }
        }

        public CameraMaskCollection MaskItems { get { return _MaskItems; } }
        public int MaskWidth
        {
            get { return _MaskWidth; }
            set
            {
                if (value != _MaskWidth)
                {
                    _MaskWidth = value;
                    MarkDirty();
                }
            }
        }

        public int MaskHeight
        {
            get { return _MaskHeight; }
            set
            {
                if (value != _MaskHeight)
                {
                    _MaskHeight = value;
                    MarkDirty();
                }
            }
        }

        public bool PublishingEnabled
        {
            get { return _PublishingEnabled; }
            set
            {
                if (value != _PublishingEnabled)
                {
                    _PublishingEnabled = value;
                    MarkDirty();
                }
            }
        }

        /// <summary>
        /// Keeps only characters that Char.IsLetterOrDigit accepts. For example, "Front Door #2"
        /// becomes "FrontDoor2".
        /// </summary>
        public static string SafeFolderName(string name)
        {
            StringBuilder result = new StringBuilder();
            foreach (char c in name)
            {
                if (Char.IsLetterOrDigit(c))
                    result.Append(c);
            }
            return result.ToString();
        }

        public string PreviousPublishingFolder
        {
            get { return _PreviousPublishingFolder; }
        }

        public void ResetPublishingFolder()
        {
            _PreviousPublishingFolder = null;
        }

        /// <summary>
        /// When nothing has been stored, the folder is derived from the current name, so renaming
        /// the camera changes it until a folder is set explicitly.
        /// </summary>
        public string PublishingFolder
        {
            get
            {
                if (Utils.IsEmpty(_PublishingFolder))
                    return SafeFolderName(_Name);
                return _PublishingFolder; 
            }
            set
            {
                // The comparison uses the effective folder, not the stored field, so assigning the
                // derived default does nothing. For example, with the name "Back Yard" and no
                // stored folder, setting "Garage" records "BackYard" as the previous folder.
                if (value != this.PublishingFolder)
                {
                    _PreviousPublishingFolder = this.PublishingFolder;
                    _PublishingFolder = value;
                    MarkDirty();
                }
            }
        }

        public int LiveImageRefreshTime
        {
            get { return _LiveImageRefreshTime; }
            set
            {
                if (value != _LiveImageRefreshTime)
                {
                    _LiveImageRefreshTime = value;
                    MarkDirty();
                }
            }
        }

        public int DelayBetweenSnapshots
        {
            get { return _DelayBetweenSnapshots; }
            set
            {
                if (value != _DelayBetweenSnapshots)
                {
                    _DelayBetweenSnapshots = value;
                    MarkDirty();
                }
            }
        }

        public int EventPublishCount
        {
            get { return _EventPublishCount; }
            set
            {
                if (value != _EventPublishCount)
                {
                    _EventPublishCount = value;
                    MarkDirty();
                }
            }
        }

        public string LaunchProgramFile
        {
            get { return _LaunchProgramFile; }
            set
            {
                if (value != _LaunchProgramFile)
                {
                    _LaunchProgramFile = value;
                    MarkDirty();
                }
            }
        }

        public string LaunchProgramParameters
        {
            get { return _LaunchProgramParameters; }
            set
            {
                if (value != _LaunchProgramParameters)
                {
                    _LaunchProgramParameters = value;
                    MarkDirty();
                }
            }
        }

        /// <summary>
        /// Replaces the {EventVideo}, {EventImage} and {CameraName} placeholders whatever their
        /// case; the camera name comes from evt.Camera.Camera. For example, "{cameraname}.jpg" for
        /// a camera named "Porch" gives "Porch.jpg".
        /// </summary>
        private static string SubstituteLaunchParameters(string format, CameraEvent evt)
        {
            String result = Regex.Replace(format, "{EventVideo}", evt.VideoFileName, RegexOptions.IgnoreCase);
            result = Regex.Replace(result, "{EventImage}", evt.ImageFileName, RegexOptions.IgnoreCase);
            result = Regex.Replace(result, "{CameraName}", evt.Camera.Camera.Name, RegexOptions.IgnoreCase);
            return result;
        }

        public bool ShouldLaunchProcess
        {
            get
            {
                return !Utils.IsEmpty(_LaunchProgramFile);
            }
        }

        /// <summary>
        /// Returns null when no launch file is set; this method does not look at
        /// LaunchProgramAfterEvent. Placeholders are substituted in both the file and the
        /// arguments, a null argument string counts as empty, and the window style comes from
        /// LaunchProgramState.
        /// </summary>
        public ProcessStartInfo GetProcessStartInfo(CameraEvent evt)
        {
            if (!ShouldLaunchProcess)
                return null;

            return new ProcessStartInfo(SubstituteLaunchParameters(_LaunchProgramFile, evt),
                                        SubstituteLaunchParameters(_LaunchProgramParameters ?? "", evt)) {WindowStyle = _LaunchProgramState};
        }

        public bool LaunchProgramAfterEvent
        {
            get { return _LaunchProgramAfterEvent; }
            set
            {
                if (value != _LaunchProgramAfterEvent)
                {
                    _LaunchProgramAfterEvent = value;
                    MarkDirty();
                }
            }
        }

        public ProcessWindowStyle LaunchProgramState
        {
            get { return _LaunchProgramState; }
            set
            {
                if (value != _LaunchProgramState)
                {
                    _LaunchProgramState = value;
                    MarkDirty();
                }
            }
        }

        public TimestampDisplay TimestampDisplay
        {
            get { return _TimestampDisplay; }
            set
            {
                if (value != _TimestampDisplay)
                {
                    _TimestampDisplay = value;
                    MarkDirty();
                }
            }
        }

        /// <summary>
        /// Runs once, before the class is first used, so it reflects the culture current at that
        /// moment. The greedy "beg" group ends at the last "ss", and ".fff" is inserted there. For
        /// example, "h:mm:ss tt" splits into "h:mm:ss" and " tt", giving the short date pattern
        /// followed by "h:mm:ss.fff tt". A pattern without "ss" keeps the defaults, and any
        /// exception is logged instead of thrown.
        /// </summary>
        static CameraInformation()
        {
            try
            {
                DateTimeFormatInfo info = CultureInfo.CurrentCulture.DateTimeFormat;
                String formatLong = info.LongTimePattern;
                Match match = Regex.Match(formatLong, @"^(?<beg>.*ss)(?<end>.*)$");
                if (match.Success)
                {
                    TimestampFormatNoFraction = String.Format("{0} {1}", info.ShortDatePattern, formatLong);
                    TimestampFormatFraction = String.Format("{0} {1}{2}{3}", info.ShortDatePattern, match.Groups["beg"].Value, ".fff", match.Groups["end"]);
                }
            }
            catch (Exception err)
            {
                GlobalExceptionHandler.LogException("Could not format timestamp properly.", err, false);
            }
        }

        public bool IncludeSecondsFraction
        {
            get { return _IncludeSecondsFraction; }
            set
            {
                if (value != _IncludeSecondsFraction)
                {
                    _IncludeSecondsFraction = value;
                    MarkDirty();
                }
            }
        }

        /// <summary>
        /// Chooses between the two shared static formats using this camera's IncludeSecondsFraction
        /// flag.
        /// </summary>
        public string TimestampFormat
        {
            get
            {
                return _IncludeSecondsFraction ? TimestampFormatFraction : TimestampFormatNoFraction;
            }
        }

        public CameraDeviceCollection CameraDevices { get { return _CameraDevices; } }

        #endregion

        #region Public Methods

        /// <summary>
        /// Convenience overload: masked areas in black on white, anti-aliased, 24 bits per pixel.
        /// </summary>
        public Bitmap BuildMask(int width, int height, bool invertY)
        {
            return BuildMask(width, height, invertY, SmoothingMode.AntiAlias, Color.Black, Color.White, PixelFormat.Format24bppRgb);
        }

        public Bitmap BuildMask(int width, int height, bool invertY, SmoothingMode smoothing, Color maskColor, Color nonMaskedColor, PixelFormat pixelFormat)
        {
            // Returns null, not a blank image, when a size is not positive or there are no masks,
            // so callers must handle null. Otherwise the caller receives a new Bitmap.
            if (width <= 0 || height <= 0)
                return null;
            if (_MaskItems.Count == 0)
                return null;

            // Scale the built mask to the requested dimensions.
            double scaleX = (double)width / (double)_MaskWidth;
            double scaleY = (double)height / (double)_MaskHeight;

            // Create the new, blank image.
            Bitmap image = new Bitmap(width, height, pixelFormat);
            using (Graphics graphics = Graphics.FromImage(image))
            using (Brush brush = new SolidBrush(maskColor))
            {
                // Start by filling the entire image with the non-masked color.
                graphics.Clear(nonMaskedColor);

                graphics.SmoothingMode = smoothing;
                // SourceCopy makes the mask colour replace the background pixels instead of
                // blending with them.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                foreach (CameraMask mask in _MaskItems)
                {
                    Rectangle area = mask.MaskArea;
                    // Each edge is scaled and rounded on its own. For example, a mask at
                    // (176,144,88,72) in the default 352x288 space, drawn at 704x576, becomes
                    // (352,288,176,144).
                    Rectangle scaled = new Rectangle(
                        (int)Math.Round(area.X * scaleX),
                        (int)Math.Round(mask.MaskArea.Y * scaleY),
                        (int)Math.Round(mask.MaskArea.Width * scaleX),
                        (int)Math.Round(mask.MaskArea.Height * scaleY));

                    // Invert the Y coordinate, if needed
                    if (invertY)
                        scaled.Y = height - scaled.Bottom;

                    switch (mask.Style)
                    {
                        case CameraMaskStyle.Ellipse:
                            graphics.FillEllipse(brush, scaled);
                            break;
                        case CameraMaskStyle.Rectangle:
                            graphics.FillRectangle(brush, scaled);
                            break;
                        // Styles other than Ellipse and Rectangle are skipped and leave no mark in
                        // the bitmap.
                        default:
                            // Cannot draw this type of shape
                            break;
                    }
                }
            }
            return image;
        }

        /// <summary>
        /// Acts only when the given device has just lost CanMonitor and no device of this camera
        /// can still monitor. The loop also sees the given device, which already fails the check.
        /// In that case the camera is removed from every user account's schedules.
        /// </summary>
        internal void CanMonitorChanged(CameraDevice device)
        {
                if (device.CanMonitor)
                    return;
                
                // See if there is any other device that can monitor; if so, then we're done
                foreach (CameraDevice dev in _CameraDevices)
                {
                    if (dev.CanMonitor)
                        return;
                }

                // Remove this camera from any schedule
                foreach (UserAccount acct in ObjectCache.FindAll(typeof(UserAccount)))
                {
                    acct.Schedules.RemoveAll(this);
                }
        }

        #endregion

        #region SerializableObject Overrides

        /// <summary>
        /// The base comparison is used only when either name is empty. Otherwise the result comes
        /// from string.CompareTo on the names, and the base result is discarded.
        /// </summary>
        protected override int Compare(SerializableObject obj)
        {
            int result = base.Compare(obj);
            CameraInformation camInfo = (CameraInformation)obj;
            if (Utils.IsEmpty(_Name) || Utils.IsEmpty(camInfo._Name))
                return result;

			return this._Name.CompareTo(camInfo._Name);
        }

        public override string ToString()
        {
            // Returns the raw name, which is null for an object built by the protected constructor
            // until a name is assigned.
            return _Name;
        }

        #endregion
    }
}
