/*
 * Publishes a folder of HTML templates to an FTP site by filling placeholders with live camera
 * data. WebTemplate keeps a sorted static registry of template folders, with a "None" entry that
 * publishes nothing. QueueChanges enqueues FTP actions on a caller's queue in a fixed order: tag
 * icons, then subdirectories (once until Reset), then each top-level page, then one Cameras.html
 * page per camera. Each page goes through TranslateFile, which runs the Substitution classes.
 * These expand nested <Tag>…</Tag> blocks and [Name] placeholders. Pages are re-sent only when
 * their MD5 differs from the last queued copy.
 */
using System;
using System.Collections;
using System.Drawing.Imaging;
using Selrefen.Controls;
using static Selrefen.Garrilin.Preferences;
using Selrefen.Images;
using Selrefen.Interop;
using Selrefen.ObjectData;
using Selrefen.Objects;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Drawing;
using Selrefen.Common;
using System.IO;
using System.Security.Cryptography;

namespace Selrefen.Garrilin
{
			#pragma warning disable 1591
	[CreationDate("11/14/2005"),Author(Authors.Michael)]
	public class WebTemplate : IComparable
	{
		/// <summary>
		/// Sentinel name for the empty template, which has no source path or substitutor, sorts
		/// first, and is what Find returns for a blank name.
		/// </summary>
		const string EmptyName = "None";
		/// <summary>
		/// When null, EventsForCamera and RecentImages return null instead of asking the manager.
		/// </summary>
		public WebManager Manager;

		/// <summary>
		/// Static and shared by every caller; _Templates stays sorted by CompareTo, and AddTemplate
		/// and RefreshTemplates keep it in step with _ByName.
		/// </summary>
		static ArrayList _Templates = new ArrayList();
		static Hashtable _ByName = new Hashtable();
		/// <summary>
		/// Held back from the per-file pass in QueueChanges and instead rendered once per camera.
		/// </summary>
		static string CameraTemplate = "Cameras.html";
		SubstituteCameras _Substitutor;
		string _Name;
		
		/// <summary>
		/// Only a non-empty template gets a path and substitutor; TranslateFile and QueueChanges
		/// return at once for the empty one.
		/// </summary>
		public WebTemplate(string path, string name)
		{
			_Name = name;
			if (!IsEmpty)
			{
				_SourcePath = path;
				_Substitutor = new SubstituteCameras(this);
			}
			else
			{
				_SourcePath = null;
				_Substitutor = null;
			}
		}
		
		/// <summary>
		/// The empty template sorts before everything, so BinarySearch insertion keeps it at index
		/// 0; an argument that is not a WebTemplate counts as greater; other names use
		/// string.CompareTo.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (_Name == EmptyName )
				return -1;
			WebTemplate t = obj as WebTemplate;
			if (t == null)
				return -1;
			if (t.Name == EmptyName)
				return +1;
			return _Name.CompareTo(t._Name);
		}

		public string Name
		{
			[DebuggerStepThrough]
			get {return _Name;}
		}

		public bool IsEmpty
		{
			get {return _Name == EmptyName;}
		}

		public override string ToString()
		{
			return _Name;
		}
		

		static string _TemplatePath = null;
		/// <summary>
		/// Resolved once per process: the first read caches whichever folder was chosen, and later
		/// reads return that value unchanged.
		/// </summary>
		public static string TemplatePath
		{
			get
			{
				// The templates shared by all users, else those that come with the program.
				if (_TemplatePath == null && !Directory.Exists(_TemplatePath = System.IO.Path.Combine(InteropUtils.SharedDocuments, "Garrilin Templates")))
					_TemplatePath = Path.Combine(Path.GetDirectoryName(typeof(WebTemplate).Assembly.Location), "Garrilin Templates");
				return _TemplatePath;
			}
		}

		/// <summary>
		/// Returns the live list, so callers see later refreshes; after one refresh the list always
		/// holds at least the empty template, so the lazy refresh runs only once.
		/// </summary>
		public static ICollection FindAll(bool refresh)
		{
			if (refresh || _Templates.Count == 0)
				RefreshTemplates();
			return _Templates;
		}

		/// <summary>
		/// A name already registered returns the existing instance, so a refresh keeps each
		/// template's upload state (hashes, Initialized). For a new name, BinarySearch returns the
		/// complement of the insertion point: inserting "B" into [None, A, C] yields ~2, and ~~2
		/// restores index 2.
		/// </summary>
		static WebTemplate AddTemplate(string path, string name)
		{
			WebTemplate t = (WebTemplate)_ByName[name];
			if (t != null)
				return t;
			t = new WebTemplate(path, name);
			int i = _Templates.BinarySearch(t);
			if (i < 0)
				i = ~i;
			_Templates.Insert(i, t);
			_ByName[name] = t;
			return t;
		}
		
		/// <summary>
		/// Adds the empty template and one per subdirectory, then drops entries whose folder has
		/// gone. If the template folder is missing it returns before pruning, so earlier entries
		/// stay registered.
		/// </summary>
		public static void RefreshTemplates()
		{
			AddTemplate(null, EmptyName);
			DirectoryInfo di = new DirectoryInfo(TemplatePath);
			if (!di.Exists)
				return;
			foreach (DirectoryInfo d in di.GetDirectories())
				AddTemplate(d.FullName, d.Name);
			
			// We do this funny ToArray thing b/c we don't want to modify the list as we enumerate it.
			foreach (WebTemplate t in new ArrayList(_Templates))
			{
				if (t.IsEmpty)
					continue;
				// Existence is checked by name under the current TemplatePath, not against the
				// template's stored source path.
				if (!Directory.Exists(Path.Combine(TemplatePath, t.Name)))
				{
					_ByName.Remove(t.Name);
					_Templates.Remove(t);
				}

			}
		}

		/// <summary>
		/// A null or empty name maps to the empty template; an unknown name returns null, and no
		/// refresh is done here.
		/// </summary>
		public static WebTemplate Find(string name)
		{
			if (Utils.IsEmpty(name))
				name = EmptyName;
			return (WebTemplate)_ByName[name];
		}

		/// <summary>
		/// Starts true, is set by SetCameras or ClearCameras, and is cleared at the start of
		/// QueueChanges.
		/// </summary>
		public bool CamerasChanged
		{
			[DebuggerStepThrough]
			get {return _CamerasChanged;}
		}

		ArrayList _Cameras = new ArrayList();
		public ArrayList Cameras
		{
			[DebuggerStepThrough]
			get {return _Cameras;}
		}

		/// <summary>
		/// Keeps only connected cameras with publishing enabled. newCameras holds the previous
		/// list. Once the flag is true it stays true until QueueChanges clears it. The test is
		/// count plus membership, so a reorder alone ([A,B] to [B,A]) is not a change.
		/// </summary>
		public void SetCameras(ICollection cameras)
		{
			ArrayList newCameras = _Cameras;
			_Cameras = new ArrayList();
			foreach(CameraDevice dev in cameras)
				if (dev.IsConnected && dev.Camera.PublishingEnabled)
					_Cameras.Add(dev);
			if (!_CamerasChanged)
			{
				_CamerasChanged = _Cameras.Count != newCameras.Count;
				if (!_CamerasChanged)
				{
					foreach(CameraDevice dev in _Cameras)
					{
						if (!newCameras.Contains(dev))
						{
							_CamerasChanged = true;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Forces the flag on even when the list was already empty.
		/// </summary>
		public void ClearCameras()
		{
			_CamerasChanged = true;
			_Cameras.Clear();
		}
		
		/// <summary>
		/// Null for the empty template.
		/// </summary>
		string _SourcePath;

		public ArrayList EventsForCamera(CameraDevice dev)
		{
			if (Manager == null)
				return null;
			return Manager.PublishedEvents(dev);
		}
		
		public ArrayList RecentImages(CameraDevice dev)
		{
			if (Manager == null)
				return null;
			return Manager.CameraFrames(dev);
		}
		
		/// <summary>
		/// Returns a stream positioned at 0, or null for the empty template or on any exception.
		/// The writer is flushed but not disposed, so the memory stream stays open for the caller.
		/// </summary>
		public MemoryStream TranslateFile(string filename, CameraDevice dev, int cameraIndex)
		{
			if (IsEmpty) return null;
			try
			{
				string content;
				using(FileStream src = new FileStream(filename, FileMode.Open, FileAccess.Read))
				using(StreamReader sr = new StreamReader(src))
					content = sr.ReadToEnd();
					
				// Variables run first so [name=value] definitions are stripped and applied before
				// blocks expand. They run again at the end for definitions that block expansion
				// brought in.
				content = SubstituteCameras.SubstituteVariables(content);
				// Expands <Cameras> blocks over all published cameras; the tag argument is unused
				// by that handler.
				content = _Substitutor.Substitute(content, null);
				if (dev != null)
					content = _Substitutor.Substitute(content, dev, cameraIndex);
				content = SubstituteCameras.SubstituteVariables(content);
				MemoryStream outStream = new MemoryStream();
				StreamWriter sw = new StreamWriter(outStream);
				sw.Write(content);
				sw.Flush();
				outStream.Position = 0;
				return outStream;
			}
			catch {return null;}
		}
		DateTime _LastFileChange = DateTime.MinValue;

		/// <summary>
		/// Looks only at top-level files. Reading it advances the stored time, so a second read
		/// with no new writes returns false. After Reset, any file makes it true.
		/// </summary>
		public bool TemplateFilesChanged
		{
			get
			{
				DateTime lastChange = _LastFileChange;
				DirectoryInfo di = new DirectoryInfo(_SourcePath);
				foreach(FileInfo file in di.GetFiles())
					if (file.LastWriteTimeUtc > lastChange)
						lastChange = file.LastWriteTimeUtc;
				if (lastChange > _LastFileChange)
				{
					_LastFileChange = lastChange;
					return true;
				}
				return false;
			}
		}
		bool _Initialized = false;
		bool _CamerasChanged = true;

		/// <summary>
		/// The cache's last seen StartingID; Reset puts back -2, and any different key makes the
		/// next check report a change.
		/// </summary>
		int _LastCameraEventTagKey = -2;
		/// <summary>
		/// Reading this records the current key, so only the first read after a change returns
		/// true.
		/// </summary>
		private bool CameraEventTagsChanged
		{
			[DebuggerStepThrough]
			get
			{
				int Key = ObjectCache.CacheForType(typeof(EventTag)).StartingID;
				if (Key == _LastCameraEventTagKey)
					return false;
				_LastCameraEventTagKey = Key;
				return true;
			}
		}

		/// <summary>
		/// Enters "images", writes each tag's icon as a 16x16 JPEG named tag{PrimaryKey}.jpg, which
		/// is the path SubstituteCategories emits, then returns to the parent. Tags whose image
		/// does not load are skipped.
		/// </summary>
		void UploadTags(FtpActionQueue actionQueue)
		{
			actionQueue.Enqueue(new FtpCreateAndChangeDirectory("images"));
			foreach(EventTag tag in ObjectCache.FindAll(typeof(EventTag)))
			{
				MemoryStream mem = new MemoryStream();
				Image img = ImageManager.LoadImage(tag.ImageFileName);
				if (img != null)
				{
					using(Bitmap tb = new Bitmap(16,16, PixelFormat.Format24bppRgb))
					using(Graphics TG = Graphics.FromImage(tb))
					{
						TG.Clear(Color.White);
						if (img.Width == img.Height)
							TG.DrawImage(img, new Rectangle(0,0,16,16), 0,0, img.Width, img.Height, GraphicsUnit.Pixel);
						else
						{
							// Fits the longer side to 16 and centres the other: a 32x16 image
							// scales by 0.5 to 16x8 drawn at (0,4) on the white background.
							double scaleTo = 16.0 / Math.Max(img.Width, img.Height);
							int scaleWidth = (int)Math.Floor(img.Width * scaleTo);
							int scaleHeight = (int)Math.Floor(img.Height * scaleTo);
							int scaleOriginX = (16 - scaleWidth) / 2;
							int scaleOriginY = (16 - scaleHeight) / 2;
							TG.DrawImage(img, new Rectangle(scaleOriginX,scaleOriginY,scaleWidth, scaleHeight), 0,0, img.Width, img.Height, GraphicsUnit.Pixel);
						}
						// The JPEG is written before the bitmap is disposed; the stream is rewound
						// so the FTP action reads from the start.
						tb.Save(mem, ImageFormat.Jpeg);
					}
					mem.Position = 0;
					actionQueue.Enqueue(new FtpCreateFile(mem, string.Format("tag{0}.jpg", tag.PrimaryKey)));
				}
			}
			actionQueue.Enqueue(new FtpChangeDirectory(".."));
		}

		public bool Initialized
		{
			[DebuggerStepThrough]
			get {return _Initialized;}
		}
		/// <summary>
		/// After this the next QueueChanges resends subdirectories, tag icons and every page,
		/// because the hash table is emptied.
		/// </summary>
		public void Reset()
		{
			_Initialized = false;
			ClearCameras();
			_StreamHashes = new Hashtable();
			_LastFileChange = DateTime.MinValue;
			_LastCameraEventTagKey = -2;
			_CamerasChanged = true;
		}

		/// <summary>
		/// Order inside the lock: tags if changed, subdirectories on first run, top-level pages,
		/// then per-camera pages. All are enqueued here and run later by the queue.
		/// </summary>
		public void QueueChanges(FtpActionQueue actionQueue)
		{
			if (IsEmpty) return;
			// Lock the template so that changes will be made atomically.
			lock(this)
			{
				_CamerasChanged = false;
				if (CameraEventTagsChanged)
					UploadTags(actionQueue);
				DirectoryInfo di = new DirectoryInfo(_SourcePath);
				// Only one level is walked: files directly inside each subdirectory, skipping
				// hidden ones; deeper folders are not uploaded.
				if (!_Initialized)
				{
					// First, upload all the directories...
					foreach(DirectoryInfo d in di.GetDirectories())
					{
						actionQueue.Enqueue(new FtpCreateAndChangeDirectory(d.Name));
						foreach(FileInfo file in d.GetFiles())
							if ((file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
								actionQueue.Enqueue(new FtpCreateFile(file.FullName, file.Name));
						actionQueue.Enqueue(new FtpChangeDirectory(".."));
					}
					
					_Initialized = true;
				}
				// Top-level pages use the first camera as camera number 1, or null when there are
				// none.
				CameraDevice dev = _Cameras.Count == 0 ? null : (CameraDevice)_Cameras[0];
				foreach(FileInfo file in di.GetFiles())
				{
					// The comparison is case-sensitive, so only the exact name Cameras.html is
					// held back from this pass.
					if ((file.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden && 0 != string.Compare(file.Name, CameraTemplate))
						QueueStream(actionQueue, TranslateFile(file.FullName, dev, 1), file.Name);
				}

				string cameraTemplate = Path.Combine(_SourcePath, CameraTemplate);
				if (File.Exists(cameraTemplate))
				{
					// Each camera gets its own copy named after its publishing folder; index i+1
					// selects its colour and style.
					for (int i = 0; i < _Cameras.Count; i++)
					{
						dev = (CameraDevice)_Cameras[i];
						QueueStream(actionQueue, TranslateFile(cameraTemplate, dev, i + 1), String.Format("{0}.html", dev.Camera.PublishingFolder));
					}
				}
			}
		}

		/// <summary>
		/// A null stream, such as one from a failed translation, is skipped. The hash is recorded
		/// at enqueue time, so an identical page is not queued again even if the earlier upload has
		/// not run.
		/// </summary>
		void QueueStream(FtpActionQueue actionQueue, MemoryStream stream, string remotePath)
		{
			if (stream == null || remotePath == null)
				return;

			using(MD5 hasher = MD5.Create())
			{
				stream.Position = 0;
				byte[] hash = hasher.ComputeHash(stream);
				stream.Position = 0;
				string newHash = Convert.ToBase64String(hash);
				string oldHash = (string)_StreamHashes[remotePath];
				if (newHash != oldHash)
				{
					_StreamHashes[remotePath] = newHash;
					actionQueue.Enqueue(new FtpCreateFile(stream, remotePath));
				}
			}
		}
		/// <summary>
		/// Base64 MD5 of the last queued content, keyed by remote path.
		/// </summary>
		Hashtable _StreamHashes = new Hashtable();
	}
	
	/// <summary>
	/// Expands blocks written as &lt;Tag&gt;, &lt;Tag=N&gt; or &lt;TagN&gt; … &lt;/Tag&gt;,
	/// case-insensitively; N limits item count and a missing N means all. Subclasses render the
	/// inner text in OnSubstitute.
	/// </summary>
	public class Substitution
	{
		string _Tag;
		Regex _Start;
		Regex _End;
		
		protected Substitution(string tag)
		{
			_Tag = tag;
			// The "=*" lets any number of equals signs precede the count, and the trailing \s*
			// drops whitespace after the opening tag.
			_Start = new Regex(
				string.Format(@"<{0}=*(?<count>\d*)>\s*", tag),
				RegexOptions.IgnoreCase);
			_End = new Regex(
				string.Format(@"</{0}>", tag),
				RegexOptions.IgnoreCase);
		}
		
		/// <summary>
		/// Replaces every [search], ignoring case; search is inserted into a regex, so callers pass
		/// plain names.
		/// </summary>
		protected static string Replace(string content, string search, string replace)
		{
			return Regex.Replace(content, string.Format("\\[{0}\\]", search),
			    Utils.NotNull(replace), RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Arguments alternate search, replace, applied in order. Thread.Sleep(0) yields the rest
		/// of the time slice between passes.
		/// </summary>
		protected static string ReplaceAll(string content, params string[] searchReplacePairs)
		{
			for (int i = 0; i < searchReplacePairs.Length; i += 2)
			{
			    content = Replace(content, searchReplacePairs[i], searchReplacePairs[i + 1]);
				Thread.Sleep(0);
			}
			return content;
		}

		/// <summary>
		/// The base writes nothing, so a block with no override is removed along with its contents.
		/// </summary>
		protected virtual void OnSubstitute(string innerContent, int count, StringBuilder result, object tag)
		{
		}

		protected static string Substitute(string content, Regex expression, MatchEvaluator handler)
		{
			return expression.Replace(content, handler);
		}

		/// <summary>
		/// Copies text before each opening tag, passes the inner text, count and tag to
		/// OnSubstitute, then resumes after the first closing tag. Blocks of the same tag therefore
		/// do not nest. With no closing tag, the loop stops and the rest is appended without the
		/// opening tag.
		/// </summary>
		public string Substitute(string content, object tag)
		{
			string remaining = content;
			StringBuilder result = new StringBuilder(content.Length);

			Match start = _Start.Match(remaining);

			while (start.Success)
			{
				// Get the number of items to print for each camera.
				int op = Utils.TryParse(start.Groups["count"].Value, 0);
				
				// Append stuff up to the block...
				result.Append(remaining.Substring(0, start.Index));
				// Remove stuff up to the inner block...
				remaining = remaining.Remove(0, start.Index + start.Length);

				Match end = _End.Match(remaining);
				if (!end.Success)
					break; // went wrong - should have found a closing tag... 

				// make inner...
				string inner = remaining.Substring(0, end.Index);
				
				OnSubstitute(inner, op, result, tag);
				
				// Remove the inner block and its closing tag...
				remaining = remaining.Remove(0, end.Index + end.Length);
				
				start = _Start.Match(remaining);

			}
			// Append stuff up... 
			result.Append(remaining);
			
			return result.ToString();
		}
	}
	
	public class SubstituteCameras : Substitution
	{
		WebTemplate _Owner;
		SubstituteEvents _Events = new SubstituteEvents();
		SubstituteSnapshots _Recent = new SubstituteSnapshots();
		/// <summary>
		/// Picked by cameraIndex modulo 5: camera 1 is CornflowerBlue and camera 5 wraps to
		/// LightGreen.
		/// </summary>
		Color[] _CameraColors = new Color[]{Color.LightGreen, Color.CornflowerBlue, Color.Khaki, Color.Plum, Color.IndianRed};

		public SubstituteCameras(WebTemplate owner) : base("Cameras")
		{
			_Owner = owner;
		}

		/// <summary>
		/// With three cameras, &lt;Cameras=2&gt; renders cameras 1 and 2, while &lt;Cameras&gt; or
		/// &lt;Cameras=9&gt; renders all three.
		/// </summary>
		protected override void OnSubstitute(string innerContent, int count, StringBuilder result, object tag)
		{
			// If the count is zero, substitute all.
			if (count == 0)
				count = _Owner.Cameras.Count;
			else
				count = Math.Min(count, _Owner.Cameras.Count);
			
			for (int c = 0; c < count; c++)
			{
				CameraDevice dev = (CameraDevice)_Owner.Cameras[c];
				result.Append(Substitute(innerContent, dev, c+1));
			}
		}

		/// <summary>
		/// Strips each [name=value] definition and the whitespace after it; a later definition of a
		/// name replaces an earlier one. Integer values allow [name], [name+N] and [name-N]; other
		/// values replace [name] only. Hashtable order decides which name is applied first.
		/// </summary>
		class VariableSubstitutor
		{
			Hashtable _Values = new Hashtable();
			static Regex NameValuePair = new Regex(@"\[(?<name>[^=^\]]+)=(?<value>[^\]]+)\]\s*", RegexOptions.Compiled);
			public VariableSubstitutor()
			{
			}
			
			public string Replace(string content)
			{
				content = NameValuePair.Replace(content, OnMatch);

				if (_Values.Count > 0)
				{
					string name, value;
					int valueParsed;
					
					foreach (DictionaryEntry DE in _Values)
					{
						name = (string)DE.Key;
						value = (string)DE.Value;
						if (Utils.TryParse(value, out valueParsed))
							content = new ValueSubstitutor(name, valueParsed).Replace(content);
						else
							content = Regex.Replace(content, string.Format("\\[{0}\\]", name), value, RegexOptions.IgnoreCase);
					}
				}
				return content;
			}
			
			string OnMatch(Match m)
			{
				_Values[m.Groups["name"].Value] = m.Groups["value"].Value;
				return "";
			}
			
		}
		
		public static string SubstituteVariables(string content)
		{
			return new VariableSubstitutor().Replace(content);
		}

		/// <summary>
		/// Compiled regexes cached per expression, shared by all instances.
		/// </summary>
		static Hashtable _MathExprs = new Hashtable();

		/// <summary>
		/// Uses whichever group matched: with value 320, [Width+10] gives 330, [Width-20] gives
		/// 300, and [Width] gives 320.
		/// </summary>
		public static string MathExpression(Match m, int value)
		{
			int op;
			if (Utils.TryParse(m.Groups["addend"].Value, out op))
			{
				int vv = value + op;
				return vv.ToString();
			}
			if (Utils.TryParse(m.Groups["subtract"].Value, out op))
				return (value - op).ToString();
			return value.ToString();
		}

		class ValueSubstitutor
		{
			Regex _Regex;
			string _Key;
			int _Value;
			public ValueSubstitutor(string key, int value)
			{
				_Key = key;
				_Value = value;
				_Regex = MathExpr(_Key);
			}
			
			public string Replace(string content)
			{
				return _Regex.Replace(content, OnMatch);
			}

			string OnMatch(Match m)
			{
				return MathExpression(m, _Value);
			}
		}
		
		/// <summary>
		/// Zero sizes become 1 so the ratio in ScaledSizeSubstitutor never divides by zero.
		/// </summary>
		public static string SubstituteRatio(string content, string expr, int width, int height)
		{
			if (width == 0) width = 1;
			if (height == 0) height = 1;
			return new ScaledSizeSubstitutor(expr,  new Size(width, height)).Replace(content);
		}
		
		class ScaledSizeSubstitutor
		{
			string _Expr;
			Regex _Regex;
			Size _Size;
			
			public ScaledSizeSubstitutor(string expr, Size originalSize)
			{
				_Expr = expr;
				_Size = originalSize;
				_Regex = MathExpr(_Expr);
			}
			
			public string Replace(string content)
			{
				return _Regex.Replace(content, OnMatch);
				
			}
			
			/// <summary>
			/// A captured width means ScaledHeight(n): n*H/W. A captured height means
			/// ScaledWidth(n): n*W/H. With 320x240, [ScaledHeight(160)] gives 120,
			/// [ScaledWidth(120)] gives 160, and [ScaledHeight(160)+4] gives 124; integer division
			/// truncates.
			/// </summary>
			string OnMatch(Match m)
			{
				string value = m.Groups["width"].Value;
				int scaled;
				if (!Utils.IsEmpty(value))
				{
					if (Utils.TryParse(value, out scaled))
						return MathExpression(m, scaled * _Size.Height / _Size.Width);
					return value;
				}
				
				value = m.Groups["height"].Value;
				if (Utils.TryParse(value, out scaled))
					return MathExpression(m, scaled * _Size.Width / _Size.Height);
				return value;
			}
		}

		static void OnSubstituteValue(Match m, ref string remaining, StringBuilder result, object tag)
		{
			result.Append(MathExpression(m, (int)tag));
		}
		
		/// <summary>
		/// Builds three alternatives ([expr], [expr+N], [expr-N]). expr is used as a regex, which
		/// is how SubstituteRatio passes capture groups in.
		/// </summary>
		static Regex MathExpr(string expr)
		{
			Regex x = (Regex)_MathExprs[expr];
			if (x == null)
			{
				x = new Regex(string.Format(@"\[{0}\]|\[{0}\+(?<addend>\d+)\]|\[{0}\-(?<subtract>\d+)\]", expr), RegexOptions.IgnoreCase | RegexOptions.Compiled);
				_MathExprs[expr] = x;
			}
			return x;
		}
		
		public static string SubstituteValue(string content, string expr, int value)
		{
			return new ValueSubstitutor(expr, value).Replace(content);
		}
		
		/// <summary>
		/// Fills this camera's placeholders. Width and Height default to 320x240 when the capture
		/// size is zero. Then Events and Snapshots blocks expand with this camera's data.
		/// </summary>
		public string Substitute(string content, CameraDevice device, int cameraIndex)
		{
			Color c = _CameraColors[cameraIndex % _CameraColors.Length];
			content = ReplaceAll(content, "Title", PreferencesMain.WebPageTitle,
                "Camera", device.Camera.Name,
                "CameraPage", device.Camera.PublishingFolder + ".html",
                "LiveImage", device.Camera.PublishingFolder + "/Frame-000.jpg"
                ,"CameraColor", string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B)
                ,"CameraStyle", string.Format("cam{0}", cameraIndex),
                "CameraNumber", cameraIndex.ToString(),
                "LiveInterval", device.Camera.LiveImageRefreshTime.ToString(),
                "SnapshotInterval", device.Camera.DelayBetweenSnapshots.ToString());
			
			int W = device.CaptureWidth == 0 ? 320 : device.CaptureWidth;
			int H = device.CaptureHeight == 0 ? 240 : device.CaptureHeight;
			
			content = SubstituteValue(content, "Width", W);
			content = SubstituteValue(content, "Height", H);
			content = SubstituteRatio(content, @"ScaledWidth\((?<height>\d+)\)", W, H);
			content = SubstituteRatio(content, @"ScaledHeight\((?<width>\d+)\)", W, H);
			
			content = _Events.Substitute(content, _Owner.EventsForCamera(device));
			content = _Recent.Substitute(content, _Owner.RecentImages(device));
			return content;
		}
	}
	
	public class SubstituteEvents : Substitution
	{
		SubstituteComments _Comments = new SubstituteComments();
		SubstituteCategories _Categories = new SubstituteCategories();

		public SubstituteEvents() : base("Events")
		{
		}

		/// <summary>
		/// Walks the list from last to first, stopping after count items when count is positive.
		/// Each item's Comments and Categories blocks expand with that event.
		/// </summary>
		protected override void OnSubstitute(string innerContent, int count, StringBuilder result, object tag)
		{
			ArrayList Events = (ArrayList)tag;
			int pp = 0;
			for (int e = Events.Count-1; e >= 0; e--)
			{
				CameraEvent ev = (CameraEvent)Events[e];
				string cameraPath = ev.Camera.Camera.PublishingFolder;

				// File names pass through SafeFtpPath and are joined under the camera's publishing
				// folder to form the links.
				string nameImage = FtpAction.SafeFtpPath(Path.GetFileName(ev.ImageFileName));
				string nameVideo = FtpAction.SafeFtpPath(Path.GetFileName(ev.VideoFileName));

				string all = ReplaceAll(innerContent,
					"EventTime", ControlUtils.DateTimeToRelativeString(ev.StartTime),
					"EventDuration", ControlUtils.DurationText(ev.Duration),
					"EventImageName", nameImage,
					"EventImage", cameraPath + "/" + nameImage,
					"EventVideoName", nameVideo,
					"EventVideo", cameraPath + "/" + nameVideo,
					"EventSize", ControlUtils.SizeText(ev.VideoSize),
					"EventCamera", ev.Camera.Camera.Name);
				all = _Comments.Substitute(all, ev);
				all = _Categories.Substitute(all, ev);
				result.Append(all);
				if (count > 0)
				{
					if (++pp == count)
						break;
				}
			}
		}
	}

	public class SubstituteComments : Substitution
	{
		public SubstituteComments() : base("Comments")
		{
		}

		/// <summary>
		/// Emits one copy of the inner text per comment, in collection order, up to count when
		/// positive.
		/// </summary>
		protected override void OnSubstitute(string innerContent, int count, StringBuilder result, object tag)
		{
			CameraEvent ev = (CameraEvent)tag;
			int pp = 0;
			foreach(EventComment comment in ev.Comments)
			{
				result.Append(Replace(innerContent, "EventComment", comment.Comment));
				if (count > 0)
				{
					if (++pp == count)
						break;
				}
			}
		}
	}

	public class SubstituteCategories : Substitution
	{
		public SubstituteCategories() : base("Categories")
		{
		}
		
		/// <summary>
		/// Each tag's image path matches the tag{PrimaryKey}.jpg icons that UploadTags writes under
		/// images.
		/// </summary>
		protected override void OnSubstitute(string innerContent, int count, StringBuilder result, object tag)
		{
			CameraEvent ev = (CameraEvent)tag;
			int pp = 0;
			foreach(EventTag Tag in ev.Tags)
			{
                result.Append(ReplaceAll(innerContent, "EventCategory", Tag.Description,
                                         "EventCategoryImage", "images/tag" + Tag.PrimaryKey + ".jpg"));
                if (count > 0)
				{
					if (++pp == count)
						break;
				}
			}
		}
	}

	public class SubstituteSnapshots : Substitution
	{
		public SubstituteSnapshots() : base("Snapshots")
		{
		}

		/// <summary>
		/// Starts at index 1, so the first frame is never listed; with count 2 and five frames,
		/// frames 1 and 2 are emitted.
		/// </summary>
		protected override void OnSubstitute(string innerContent, int count, StringBuilder result, object tag)
		{
			ArrayList Recent = (ArrayList)tag;
			if (Recent.Count < 1)
				return;
			int pp = 0;
			
            for (int e = 1; e < Recent.Count; e++)
			{
				CameraFrame ev = (CameraFrame)Recent[e];
				result.Append(ReplaceAll(innerContent,
					"SnapshotImage", ev.Camera.Camera.PublishingFolder + "/" + ev.Filename));
				if (count > 0)
				{
					if (++pp == count)
						break;
				}
			}
		}
	}
}
