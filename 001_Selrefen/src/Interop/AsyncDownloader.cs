using System;
using System.Windows.Forms;
using System.Net;
using System.IO;
using Selrefen.Common;

namespace Selrefen.Interop
{
	/// <summary>
	/// Downloads a file asynchronously, reporting progress as it downloads.
	/// </summary>
	[Author(Authors.NateObnolia)]
	[CreationDate("4/9/2005")]
	public class AsyncDownloader
	{
		#region Members

		#region Download Status Members

		private string
			_Url,
			_Username,
			_Password;

		private bool
			_Cancel;

		private AsyncInvoker
			_Invoker;

		#endregion
		#region Download Members

		private HttpWebRequest
			_Download;

		private HttpWebResponse
			_DownloadResponse;

		private Stream
			_DownloadStream;

		private int
			_Timeout					=60000; /// The amount of time to wait until the download is timed out.

		private Timer
			_TimeoutTimer;

		private byte[]
			_DownloadBuffer				=new byte[1024];

		#endregion
		#region Local Destination Members

		private Stream
			_LocalStream;

		private string
			_LocalPath;

		#endregion
		#region Progress Members

		private long
			_TotalSize,
			_TotalRead;

		#endregion

		#endregion
		#region Lifetime Methods

		/// <summary>
		/// Initializes a new AsyncDownloader.
		/// </summary>
		/// <param name="url">The URL of the file to download.</param>
		public AsyncDownloader(string url) : this(url, null, null)
		{
		}
		/// <summary>
		/// Initializes a new AsyncDownloader, using a username and password to access the file.
		/// </summary>
		/// <param name="url">The URL of the file to download.</param>
		/// <param name="username">The username to access the file.</param>
		/// <param name="password">The password to access the file.</param>
		public AsyncDownloader(string url, string username, string password)
		{
			_Url = url;
			_Username = username;
			_Password = password;
			_Invoker = new AsyncInvoker();
		}
		/// <summary>
		/// Initializes a new AsyncDownloader by using a WebResponse that's already in progress.
		/// </summary>
		/// <param name="response">A WebResponse that's already in progress.</param>
		public AsyncDownloader(HttpWebResponse response)
		{
			_DownloadResponse = response;
			_Invoker = new AsyncInvoker();
		}

		#endregion
		#region Properties

		/// <summary>
		/// The URL being downloaded.
		/// </summary>
		public string Url
		{
			get { return _Url; }
		}
		/// <summary>
		/// The username used for authentication.
		/// </summary>
		public string Username
		{
			get { return _Username; }
		}
		/// <summary>
		/// The password used for authentication.
		/// </summary>
		public string Password
		{
			get { return _Password; }
		}
		/// <summary>
		/// Gets or sets the timeout in milliseconds for the download operation.
		/// </summary>
		public int Timeout
		{
			get { return _Timeout; }
			set { _Timeout = value; }
		}

		#endregion
		#region Download Methods

		#region Timeout Methods

		private void StartTimeout()
		{
			if (_TimeoutTimer == null)
			{
				_TimeoutTimer = new Timer();
				_TimeoutTimer.Tick += new EventHandler(OnTimeout);
			}
			_TimeoutTimer.Stop(); // Reset...
			_TimeoutTimer.Interval = _Timeout;
			_TimeoutTimer.Start();
		}
		private void CancelTimeout(bool dispose)
		{
			if (_TimeoutTimer == null)
				// Then the timer hasn't even been started.
				return;
			_TimeoutTimer.Stop();
			if (!dispose)
				return;
			// Destroy the timer to free the handle...
			_TimeoutTimer.Tick -= new EventHandler(OnTimeout);
			_TimeoutTimer.Dispose();
			_TimeoutTimer = null;
		}

		private void OnTimeout(object sender, EventArgs e)
		{
			_TimeoutTimer.Stop();
			if (_Download != null)
				_Download.Abort();
			else if (_DownloadResponse != null)
				_DownloadResponse.Close();
		}

		#endregion
		#region File and Stream Creation

		/// <summary>
		/// Downloads the file to a specified location and saves it to the file system. Will create the file even if the download is not successful.
		/// </summary>
		/// <param name="localPath">The path of the file that you will save the download in. Once the download is complete, this will also be passed as a parameter to DownloadComplete()</param>
		public void StartFile(string localPath)
		{
			try
			{
				_LocalPath = localPath;
				_LocalStream = new FileStream(_LocalPath, FileMode.Create, FileAccess.Write, FileShare.None);
				Start();
			}
			catch (Exception clue)
			{
				OnDownloadError(new DownloadErrorEventArgs(clue, _LocalStream));
				if (_LocalStream != null)
					_LocalStream.Close();
			}
		}
		/// <summary>
		/// Downloads the file, saving it to the stream specified by the parameter.
		/// </summary>
		/// <param name="receivedData">A stream to store the data as it is being downloaded.</param>
		public void StartStream(Stream receivedData)
		{
			_LocalPath = null;
			_LocalStream = receivedData;
			Start();
		}

		#endregion
		#region Control Methods

		/// <summary>
		/// Starts the download operation in a separate thread. When done, the DownloadComplete() event will fire (or DownloadError() if an error occurred.)
		/// </summary>
		private void Start()
		{
			if (_DownloadResponse == null)
			{
				StartTimeout();
				_Cancel = false;
				_Download = (HttpWebRequest)WebRequest.Create(_Url);
				_Download.UserAgent = Utils.DefaultUserAgent;
				if (_Username != null)
				{
					_Download.PreAuthenticate = true;
					_Download.Credentials = new NetworkCredential(_Username, _Password);
				}
				_Download.BeginGetResponse(new AsyncCallback(DownloadStarted), null);
			}
			else
				ProcessResponse(_DownloadResponse);
		}

		#region Canceling

		/// <summary>
		/// Cancels the current download, if download is in progress. Otherwise, does nothing.
		/// </summary>
		public void Cancel()
		{
			if (_Download == null)
				// Then we are either not downloading anything, or the download has already been cancelled.
				return;
			CancelTimeout(false);
			_Download.Abort();
			_Cancel = true;
		}
		
		#endregion
		#region Async Methods

		private void DownloadStarted(IAsyncResult result)
		{
			try
			{
				CancelTimeout(false);
				ProcessResponse((HttpWebResponse)_Download.EndGetResponse(result));
			}
			catch (Exception clue)
			{
				_Invoker.AsyncInvoke(new DownloadErrorInvoker(OnDownloadError), new DownloadErrorEventArgs(clue, _LocalStream));
			}
		}
		/// <summary>
		/// Called when the web response is ready for starting the download.
		/// </summary>
		private void ProcessResponse(HttpWebResponse response)
		{
			try
			{
				_DownloadResponse = response;
				// Get total content length...
				_TotalSize = _DownloadResponse.ContentLength;
				_DownloadStream = new RegulatedNetworkStream(_DownloadResponse.GetResponseStream());
				StartNextChunk();
			}
			catch (Exception clue)
			{
				_Invoker.AsyncInvoke(new DownloadErrorInvoker(OnDownloadError), new DownloadErrorEventArgs(clue, _LocalStream));
			}
		}
		/// <summary>
		/// Starts the next chunk by calling BeginRead() on our stream.
		/// </summary>
		private void StartNextChunk()
		{
			try
			{
				if (_Cancel)
				{
					CleanupDownload(false);
					return;
				}
				// Start asynchronous read for the next chunk of this stream...
				StartTimeout();
				_DownloadStream.BeginRead(_DownloadBuffer, 0, _DownloadBuffer.Length, new AsyncCallback(FinishNextChunk), null);
			}
			catch (Exception clue)
			{
				_Invoker.AsyncInvoke(new DownloadErrorInvoker(OnDownloadError), new DownloadErrorEventArgs(clue, _LocalStream));
			}
		}
		/// <summary>
		/// Link. This function gets called after our stream is done reading a chunk asynchronously.
		/// </summary>
		private void FinishNextChunk(IAsyncResult result)
		{
			int read = 0;
			try
			{
				read = _DownloadStream.EndRead(result);
				if (_Cancel)
				{
					CleanupDownload(false);
					return;
				}
				CancelTimeout(false);
				_LocalStream.Write(_DownloadBuffer, 0, read);
				_TotalRead += read;
				_Invoker.AsyncInvoke(new DownloadProgressInvoker(OnDownloadProgress), new DownloadProgressEventArgs(_TotalRead, _TotalSize));
			}
			catch(Exception clue)
			{
				_Invoker.AsyncInvoke(new DownloadErrorInvoker(OnDownloadError), new DownloadErrorEventArgs(clue, _LocalStream));
				return;
			}
			if (read > 0)
				StartNextChunk();
			else if (_TotalRead < _TotalSize)
				_Invoker.AsyncInvoke(new DownloadErrorInvoker(OnDownloadError), new DownloadErrorEventArgs(new IOException("The connection was closed before the download was complete."), _LocalStream));
			else
			{
				// We're done downloading.
				_Invoker.AsyncInvoke(new DownloadCompleteInvoker(OnDownloadComplete), new DownloadCompleteEventArgs(_LocalPath, _LocalStream));
				CleanupDownload(true);
			}
		}

		#endregion
		#region Cleanup

		private void CleanupInvoker()
		{
			if (_Invoker != null)
			{
				_Invoker.Dispose();
				_Invoker = null;
			}
		}
		private void CleanupDownload(bool keepFile)
		{
			if (_LocalPath != null)
			{
				// We're writing to a file.
				if (_LocalStream != null)
				{
					_LocalStream.Close();
					_LocalStream = null;
				}
				if (!keepFile && File.Exists(_LocalPath))
				{
					File.Delete(_LocalPath);
					_LocalPath = null;
				}
			}
			if (_DownloadStream != null)
			{
				_DownloadStream.Close();
				_DownloadStream = null;
			}
			if (_DownloadResponse != null)
			{
				_DownloadResponse.Close();
				_DownloadResponse = null;
			}
			_Download = null;
			if (!keepFile)
				// We won't clean up our invoker if we're downloading a file to the disk, because 
				// OnDownloadProgress() and OnDownloadComplete() won't have been called.
				// The delegate contains a reference to us, and we won't be cleaned up by the garbage collector
				// if there is an outstanding reference.
				CleanupInvoker();
			CancelTimeout(true);
		}

		#endregion
		#endregion
		#endregion
		#region Events, Delegates, and Event Methods

		#region Invoker Delegates

		private delegate void DownloadCompleteInvoker(DownloadCompleteEventArgs e);
		private delegate void DownloadErrorInvoker(DownloadErrorEventArgs e);
		private delegate void DownloadProgressInvoker(DownloadProgressEventArgs e);

		#endregion
		#region DownloadProgress

		/// <summary>
		/// Called periodically while downloading to indicate the progress of the download.
		/// </summary>
		public event DownloadProgressEventHandler DownloadProgress;
		/// <summary>
		/// Rases the DownloadProgress() event.
		/// </summary>
		/// <param name="e">Contains progress and total information.</param>
		protected virtual void OnDownloadProgress(DownloadProgressEventArgs e)
		{
			if (this.DownloadProgress != null)
				DownloadProgress(this, e);
		}

		#endregion
		#region DownloadComplete

		/// <summary>
		/// Called when the download is complete.
		/// </summary>
		public event DownloadCompleteEventHandler DownloadComplete;
		/// <summary>
		/// Raises the DownloadComplete() event.
		/// </summary>
		protected virtual void OnDownloadComplete(DownloadCompleteEventArgs e)
		{
			if (this.DownloadComplete != null)
				DownloadComplete(this, e);
			CleanupInvoker();
		}

		#endregion
		#region DownloadError

		/// <summary>
		/// Called if a download error occurs.
		/// </summary>
		public event DownloadErrorEventHandler DownloadError;
		/// <summary>
		/// Raises the DownloadError() event.
		/// </summary>
		protected virtual void OnDownloadError(DownloadErrorEventArgs e)
		{
			CleanupDownload(false);
			if (this.DownloadError != null)
				DownloadError(this, e);
		}

		#endregion

		#endregion
	}
	/// <summary>
	/// Contains progress information.
	/// </summary>
	public class DownloadProgressEventArgs : EventArgs
	{
		#region Members

		private long
			_Progress,
			_Total;

		#endregion
		#region Lifetime Methods

		/// <summary>
		/// Initializes a new DownloadProgressEventArgs.
		/// </summary>
		/// <param name="progress">The current progress.</param>
		/// <param name="total">The total number of bytes for the download.</param>
		public DownloadProgressEventArgs(long progress, long total)
		{
			_Progress = progress;
			_Total = total;
		}

		#endregion
		#region Properties

		/// <summary>
		/// The current progress. In bytes.
		/// </summary>
		public long Progress
		{
			get { return _Progress; }
		}
		/// <summary>
		/// The total number of bytes for the download.
		/// </summary>
		public long Total
		{
			get { return _Total; }
		}
		/// <summary>
		/// Gets the percent complete as an integer value between 0 and 100.
		/// </summary>
		public int PercentComplete
		{
			get { return (int)(_Total < 1 ? 0 : _Progress * 100 / _Total); }
		}

		#endregion
	}
	/// <summary>
	/// Contains error information for a download error.
	/// </summary>
	public class DownloadErrorEventArgs : EventArgs
	{
		#region Members
		
		private Exception
			_Error;
		private Stream
			_Stream;

		#endregion
		#region Lifecycle Methods

		/// <summary>
		/// Initializes a new DownloadErrorEventArgs.
		/// </summary>
		/// <param name="error">An error related to a download.</param>
		/// <param name="stream">The stream that the downloaded data has been written to so far.</param>
		public DownloadErrorEventArgs(Exception error, Stream stream)
		{
			_Error = error;
			_Stream = stream;
		}

		#endregion
		#region Properties

		/// <summary>
		/// The exception that represents the error.
		/// </summary>
		public Exception Error
		{
			get { return _Error; }
		}
		/// <summary>
		/// The stream that the downloaded data has been written to.
		/// </summary>
		public Stream Stream
		{
			get { return _Stream; }
		}

		#endregion
	}
	/// <summary>
	/// Is passed to the DownloadCompleteOnUIEventHandler when the download is complete.
	/// </summary>
	public class DownloadCompleteEventArgs : EventArgs
	{
		#region Members

		private string
			_Path;
		private Stream
			_Stream;

		#endregion
		#region Lifecycle Methods

		/// <summary>
		/// Initializes a new DownloadCompleteEventArgs.
		/// </summary>
		/// <param name="path">What the full path of the newly downloaded and saved file is.</param>
		/// <param name="stream">What the stream that the downloaded data has been written to is.</param>
		public DownloadCompleteEventArgs(string path, Stream stream)
		{
			_Path = path;
			_Stream = stream;
		}

		#endregion
		#region Properties

		/// <summary>
		/// The full path of the newly downloaded and saved file.
		/// </summary>
		public string Path
		{
			get { return _Path; }
		}
		/// <summary>
		/// The stream that the downloaded data has been written to.
		/// </summary>
		public Stream Stream
		{
			get { return _Stream; }
		}

		#endregion
	}
}
