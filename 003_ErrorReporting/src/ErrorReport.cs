/*
 * An error report: posts the user's description, follow-up address, licence key and MAC address
 * to the report server by HTTP on a worker thread. SendProgress tells how many bytes of the post
 * have been written; SendComplete tells whether the server took it. Both are raised on the thread
 * that created the report. The server's address is the ErrorReportUrl setting of the program's
 * configuration file.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

using Selrefen.Common;

namespace ErrorReporting
{
	public delegate void ErrorReportEventHandler(object sender, ErrorReportEventArgs e);

	public class ErrorReportEventArgs : EventArgs
	{
		public ErrorReportEventArgs(Exception exception) {
			Exception = exception;
		}

		public bool Succeeded {
			get { return Exception == null; }
		}

		public readonly Exception Exception;
	}

	public class ErrorReport : IDisposable
	{
		const int ChunkSize = 1024;

		public event PostProgressEventHandler SendProgress;
		public event ErrorReportEventHandler SendComplete;

		private AsyncInvoker _Invoker = new AsyncInvoker();
		private HttpWebRequest _Request;
		private bool _Cancelled;

		private static string _ReportUrl;

		public static string ReportUrl {
			get { return _ReportUrl != null ? _ReportUrl : ConfigurationManager.AppSettings["ErrorReportUrl"]; }
			set { _ReportUrl = value; }
		}

		public void Send(string followUpEmail, string message, string licenseKey, string macAddress) {
			string body = "message=" + HttpUtility.UrlEncode(Utils.NotNull(message))
				+ "&email=" + HttpUtility.UrlEncode(Utils.NotNull(followUpEmail))
				+ "&key=" + HttpUtility.UrlEncode(Utils.NotNull(licenseKey))
				+ "&mac=" + HttpUtility.UrlEncode(Utils.NotNull(macAddress));
			byte[] data = Encoding.UTF8.GetBytes(body);
			ThreadPool.QueueUserWorkItem(delegate { Post(data); });
		}

		private void Post(byte[] data) {
			Exception error = null;
			try {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ReportUrl);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = data.Length;
				request.UserAgent = Utils.DefaultUserAgent;
				_Request = request;
				using (Stream stream = request.GetRequestStream()) {
					for (int position = 0; position < data.Length && !_Cancelled; ) {
						int count = Math.Min(ChunkSize, data.Length - position);
						stream.Write(data, position, count);
						position += count;
						_Invoker.AsyncInvoke(new PostProgressEventHandler(OnSendProgress), this, new PostProgressEventArgs(position, data.Length));
					}
				}
				if (_Cancelled)
					return;
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
					if (response.StatusCode != HttpStatusCode.OK)
						throw new WebException("The report server answered " + (int)response.StatusCode + " " + response.StatusDescription);
				}
			} catch (Exception ex) {
				error = ex;
			}
			if (!_Cancelled)
				_Invoker.AsyncInvoke(new ErrorReportEventHandler(OnSendComplete), this, new ErrorReportEventArgs(error));
		}

		private void OnSendProgress(object sender, PostProgressEventArgs e) {
			if (SendProgress != null && !_Cancelled)
				SendProgress(sender, e);
		}

		private void OnSendComplete(object sender, ErrorReportEventArgs e) {
			if (SendComplete != null && !_Cancelled)
				SendComplete(sender, e);
		}

		public void Cancel() {
			_Cancelled = true;
			HttpWebRequest request = _Request;
			if (request != null)
				request.Abort();
		}

		public void Dispose() {
			_Invoker.Dispose();
		}
	}
}
