/*
 * Builds a mail message and delivers it to an SMTP server over a socket. Static helpers validate
 * and extract addresses with EmailExpression. An instance holds recipients, subject, plain and
 * HTML bodies and attachments. The Send and BeginSend overloads store the server and credentials
 * in fields, then run InternalSend on the calling thread or on the thread pool. InternalSend reads
 * the greeting, sends EHLO, picks an AUTH method, writes the envelope and a MIME body, ends with a
 * dot and QUIT, and logs the exchange through SocketSend and SocketRead. Success and each final
 * failure both end in OnMailSent.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Collections;
using System.Drawing.Imaging;
using System.Drawing;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

using Selrefen.Common;
using Selrefen.Interop;
using Selrefen.Sockets;

namespace Selrefen.Mail
{
	[Author(Authors.JUSTIN)]
	[CreationDate("10/4/2004")]
	public class Mail
	{
		// This is the email address format validator that will be used. In C#, we
		// must use the Regex class.
		private static string EmailExpression = 
			@"^(?<address>[\w\.\-]+@[\w\-]+\.[\w\.\-]+)$|^((?<name>"".+"")?\s*\<(?<address>[\w\.\-]+@[\w\-]+\.[\w\.\-]+)\>)$";

		/// <summary>
		/// Encoded-word template for Base64 UTF-8 text, filled by EmailSafeString.
		/// </summary>
		const string InlineFormat = "=?UTF-8?B?{0}?=";

		string _To = "";
		string _CC = "";
		string _BCC = "";
		string _From = "";
		string _Subject = "";
		/// <summary>
		/// Holds Attachment objects; DisposeBitmaps removes and disposes those that carry a Bitmap.
		/// </summary>
		ArrayList _Attachments = new ArrayList();
		/// <summary>
		/// When true, OnMailSent disposes image attachments after every outcome, so the same
		/// instance cannot resend them.
		/// </summary>
		bool _AutoDisposeBitmaps = true;
		string _Body = "";

		public event MailSentEventHandler MailSent;

		object _Tag;
		string _HTMLBody;
		/// <summary>
		/// Cleared at the start of each attempt and set from the accumulated transcript when the
		/// send ends.
		/// </summary>
		string _ConnectionLog;
		/// <summary>
		/// These four fields are filled by SendParams and read by InternalSend, which may run later
		/// on a pool thread.
		/// </summary>
		string _Server;
		string _Username;
		string _Password;
		int _Port;

		public Mail()
		{
		}

		/// <summary>
		/// Trims the input and matches the whole string against EmailExpression; empty input is
		/// invalid.
		/// </summary>
		public static bool IsValidAddress(string s)
		{
			if (Utils.IsEmpty(s))
			{
				return false;
			}
			else
			{
				s = s.Trim();
				return Regex.IsMatch(s.Trim(), EmailExpression, RegexOptions.IgnoreCase);
			}
		}

		/// <summary>
		/// Returns the captured bare address, or an empty string when nothing matches, because a
		/// failed match's group Value is empty.
		/// </summary>
		public static string ExtractAddress(string s)
		{
			if (Utils.IsEmpty(s))
			{
				return "";
			}
			else
			{
				Match m = Regex.Match(s.Trim(), EmailExpression, RegexOptions.IgnoreCase);
				return m.Groups["address"].Value;
			}
		}

		/// <summary>
		/// Splits on commas and semicolons and requires every piece to be valid. An empty list
		/// counts as valid, but a list ending in a separator leaves an empty last piece and so is
		/// invalid.
		/// </summary>
		public static bool IsValidAddressList(string s)
		{
			if (Utils.IsEmpty(s))
			{
				return true;
			}
			else
			{
				string[] addresses = s.Split(new char[] {',', ';'});
				foreach (string a in addresses)
				{
					if (!IsValidAddress(a))
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Invalid pieces are dropped without notice, so a list with one good and one bad entry
		/// yields just the good address. Each call builds a new list.
		/// </summary>
		public static ICollection ExtractAddresses(string s)
		{
			ArrayList addresses = new ArrayList();
			if (Utils.IsEmpty(s))
			{
				return addresses;
			}
			else
			{
				string[] alist = s.Split(new char[] {',', ';'});
				foreach (string a in alist)
				{
					if (IsValidAddress(a))
					{
						addresses.Add(ExtractAddress(a));
					}
				}
				return addresses;
			}
		}

		public string To
		{
			get
			{
				return _To;
			}
			set
			{
				_To = Utils.NotNull(value);
			}
		}

		/// <summary>
		/// Recomputed from To on every read; InternalSend sends one RCPT TO for each entry.
		/// </summary>
		public ICollection ToAddresses
		{
			get
			{
				return ExtractAddresses(_To);
			}
		}

		public string CC
		{
			get
			{
				return _CC;
			}
			set
			{
				_CC = Utils.NotNull(value);
			}
		}

		public ICollection CCAddresses
		{
			get
			{
				return ExtractAddresses(_CC);
			}
		}

		public string BCC
		{
			get
			{
				return _BCC;
			}
			set
			{
				_BCC = Utils.NotNull(value);
			}
		}

		/// <summary>
		/// BCC addresses go out only as RCPT TO commands; no Bcc header is written, so other
		/// recipients don't see them.
		/// </summary>
		public ICollection BCCAddresses
		{
			get
			{
				return ExtractAddresses(_BCC);
			}
		}

		public string From
		{
			get
			{
				return _From;
			}
			set
			{
				_From = Utils.NotNull(value);
			}
		}

		public string Subject
		{
			get
			{
				return _Subject;
			}
			set
			{
				_Subject = value;
			}
		}

		/// <summary>
		/// The subject after EmailSafeString, as written into the Subject header.
		/// </summary>
		public string SafeSubject
		{
			get
			{
				return EmailSafeString(_Subject);
			}
		}

		public object Tag
		{
			get
			{
				return _Tag;
			}
			set
			{
				_Tag = value;
			}
		}

		/// <summary>
		/// A subject of "Café" has one char above 127, so the whole string, not just that char,
		/// becomes =?UTF-8?B? plus the Base64 of its five UTF-8 bytes and ?=.
		/// </summary>
		public static string EmailSafeString(string s)
		{
			// If the string is entirely ASCII, it can be passed unchanged.
			bool nonAscii = false;
			foreach (char c in s)
			{
				if ((int)c > 127)
				{
					nonAscii = true;
					break;
				}
			}
			// Otherwise encode in UTF-8 and wrap in RFC 2047
			// encode-word syntax.
			if (!nonAscii)
			{
				return s;
			}
			else
			{
				byte[] b64Data = Encoding.UTF8.GetBytes(s);
				string b64 = Convert.ToBase64String(b64Data);
				return String.Format(InlineFormat, b64);
			}
		}

		public void AddAttachment(Attachment attachment)
		{
			_Attachments.Add(attachment);
		}

		public void RemoveAttachment(Attachment attachment)
		{
			_Attachments.Remove(attachment);
		}

		public void DisposeBitmaps()
		{
			// Walks backwards so RemoveAt doesn't shift entries not yet visited; file-based
			// attachments stay in the list.
			for (int i = _Attachments.Count - 1; i >= 0; i--)
			{
				Attachment a = (Attachment)_Attachments[i];
				if (a.Image != null)
				{
					_Attachments.RemoveAt(i);
					a.Image.Dispose();
				}
			}
		}

		public bool AutoDisposeBitmaps
		{
			get
			{
				return _AutoDisposeBitmaps;
			}
			set
			{
				_AutoDisposeBitmaps = value;
			}
		}

		public string Body
		{
			get
			{
				return _Body;
			}

			set
			{
				_Body = Utils.NotNull(value);
			}
		}

		public string HTMLBody
		{
			get
			{
				return _HTMLBody;
			}

			set
			{
				_HTMLBody = value;
			}
		}

		public string ConnectionLog
		{
			get
			{
				return _ConnectionLog;
			}
		}

		/// <summary>
		/// Keeps the connection settings in instance fields, because InternalSend receives only the
		/// Mail object as its state.
		/// </summary>
		protected void SendParams(string server, int port, string username, string password)
		{
			_Server = server;
			_Port = port;
			_Username = username;
			_Password = password;
		}

		/// <summary>
		/// Runs the whole exchange on the calling thread. Errors are caught inside and reported
		/// through MailSent rather than thrown to the caller.
		/// </summary>
		public void Send(string server, int port, string username, string password)
		{
			SendParams(server, port, username, password);
			InternalSend(this);
		}

		/// <summary>
		/// Defaults to port 25. The overloads without credentials pass null, which skips
		/// authentication.
		/// </summary>
		public void Send(string server, string username, string password)
		{
			Send(server, 25, username, password);
		}

		public void Send(string server, int port)
		{
			Send(server, port, null, null);
		}

		public void Send(string server)
		{
			Send(server, null, null);
		}

		/// <summary>
		/// Marks 4xx replies so InternalSend can retry instead of failing at once.
		/// </summary>
		private class MailRetryException : Exception
		{
			public MailRetryException(string message)
				: base(message)
			{
			}
		}

		/// <summary>
		/// Reads one SMTP reply. A line whose fourth character is '-' is followed by more lines, so
		/// "250-SIZE" keeps reading and "250 OK" stops. The first three characters set the outcome:
		/// 4xx throws MailRetryException, 5xx throws Exception, and any other code returns the
		/// text. A null reader reads nothing, as used for lines inside DATA.
		/// </summary>
		private static string SocketRead(StringBuilder output, StreamReader sr)
		{
			if (sr == null)
			{
				return "";
			}
			else
			{
				StringBuilder sb = new StringBuilder();
				String line;

				line = sr.ReadLine();
				sb.AppendFormat("{0}\r\n", line);
				while (!Utils.IsEmpty(line) && line.Length > 3 && line[3] == '-')
				{
					line = sr.ReadLine();
					sb.AppendFormat("{0}\r\n", line);
				}
				string rval = sb.ToString();
				output.Append(rval);

				// A reply shorter than three characters, as when the stream ends, has no code and
				// is returned unchecked.
				string response = rval.Length >= 3 ? rval.Substring(0, 3) : "";

				int n;

				if (Utils.TryParse(response, out n))
				{
					// 4xx is a retry-able error response.
					if (n >= 400 && n < 500)
					{
						throw new MailRetryException(rval);
					}
					else if (n >= 500 && n < 600)
					{
						throw new Exception(rval);
					}
				}
				else
				{
					// We weren't really expecting this, but in the unlikely event that the
					// error line begins with "-ER" we report the error.
					if (String.Compare(response, "-ER") == 0)
					{
						throw new Exception(rval);
					}
				}

				return rval;
			}
		}

		/// <summary>
		/// WriteLine uses the CRLF NewLine set by InternalSend, and the flush puts the line on the
		/// wire before the reply is awaited. With secret set, the log shows asterisks instead of
		/// the line.
		/// </summary>
		private static string SocketSend(StringBuilder output, StreamReader sr, StreamWriter sw, string msg, bool secret = false)
		{
			sw.WriteLine(msg);
			sw.Flush();
			output.AppendFormat("{0}\r\n", secret ? "********" : msg);
			return SocketRead(output, sr);
		}

		// A body line that starts with "." gets a second one, so it cannot end the message early.
		private static string DotStuff(string text)
		{
			// Multiline mode makes ^ match after each newline, so "a\r\n.b" becomes "a\r\n..b". A
			// dot inside a line is left alone.
			return Regex.Replace(text, @"(?m)^\.", "..");
		}

		/// <summary>
		/// Matches on the lower-cased extension, so "Photo.JPG" gives image/jpeg. Any extension not
		/// listed falls back to text/plain.
		/// </summary>
		private static string ContentType(string fileName)
		{
			string extension = Path.GetExtension(fileName).ToLower();
			if (extension == ".asf")
			{
				return "video/x-ms-asf";
			}
			else if (extension == ".jpg" || extension == ".jpeg")
			{
				return "image/jpeg";
			}
			else if (extension == ".png")
			{
				return "image/png";
			}
			else if (extension == ".bmp")
			{
				return "image/bmp";
			}
			else
			{
				return "text/plain";
			}
		}

		/// <summary>
		/// Builds the CRAM-MD5 answer. It decodes the Base64 challenge and computes its HMAC-MD5
		/// keyed with the ASCII password. It then writes the 16-byte digest as 32 lowercase hex
		/// digits after the username and a space, and Base64-encodes that line.
		/// </summary>
		private static string EncodePassword(Mail mail, string hashedChallenge)
		{
			string challenge = Encoding.ASCII.GetString(Convert.FromBase64String(hashedChallenge));
			HMACMD5 des = new HMACMD5(Encoding.ASCII.GetBytes(mail._Password));

			StringBuilder sb = new StringBuilder(String.Format("{0} ", mail._Username));
			foreach (byte b in des.ComputeHash(Encoding.ASCII.GetBytes(challenge)))
			{
				sb.AppendFormat("{0:x2}", (int)b);
			}

			return Convert.ToBase64String(Encoding.ASCII.GetBytes(sb.ToString()));
		}

		/// <summary>
		/// Runs one send with up to three attempts. Each attempt opens a new connection under a
		/// lock on the Mail type, so sends from all Mail instances in the process go one at a time.
		/// The log builder is created once, so a retried send's transcript holds every attempt.
		/// Waits between attempts happen in the catch blocks, after the lock is released.
		/// </summary>
		private static void InternalSend(object state)
		{
			const int retries = 3;
			int retry = retries;
			string warning = "";
			StringBuilder log = new StringBuilder();
			Mail mail = (Mail)state;

			while (true)
			{
				try
				{
					lock (typeof(Mail))
					{
						mail._ConnectionLog = "";
						TcpClientSocket tcpClient = new TcpClientSocket();
						// Disables lingering so closing the socket doesn't block waiting for
						// unsent data.
						tcpClient.LingerState = new LingerOption(false, 0);
						try
						{
							tcpClient.Connect(mail._Server, mail._Port);
						}
						catch (Exception e)
						{
							log.AppendFormat("{0}\r\n", e.Message);
							// The underlying error text goes to the transcript and the thrown
							// message names the server. Being a plain Exception, it reaches the
							// general catch and is not retried.
							throw new Exception(String.Format("Cannot connect to the mail server \"{0}\".", mail._Server));
						}

						using (RegulatedNetworkStream ns = new RegulatedNetworkStream(tcpClient.GetStream()))
						{
							StreamWriter sw = new StreamWriter(ns);
							sw.NewLine = "\r\n";
							StreamReader sr = new StreamReader(ns);

							// Reads the server greeting; a 4xx or 5xx greeting throws here.
							SocketRead(log, sr);

							// Each boundary embeds a fresh GUID in N format, 32 hex digits. The
							// first separates the parts of multipart/related, the second the text
							// and HTML alternatives.
							string mixedBoundary1 = String.Format("--boundary.{0}--", Guid.NewGuid().ToString("N"));
							string mixedBoundary2 = String.Format("--boundary.{0}--", Guid.NewGuid().ToString("N"));

							// Prefers the DNS name of the local address for EHLO, with underscores
							// turned into hyphens. If the lookup fails, the address is sent in
							// square brackets, and with no address at all the send fails.
							string hostName = Utils.FindMyIPAddress();
							try
							{
								hostName = Dns.GetHostEntry(hostName).HostName.Replace('_', '-');
							}
							catch
							{
								if (Utils.IsEmpty(hostName))
								{
									hostName = null;
								}
								else
								{
									hostName = String.Format("[{0}]", hostName);
								}
							}

							if (hostName == null)
							{
								throw new Exception("Unable to resolve hostname.");
							}

							string ehelo = SocketSend(log, sr, sw, "EHLO " + hostName);
							// Skips "AUTH" plus the separator after it, so in "250-AUTH LOGIN
							// PLAIN\r\n" the method list is "LOGIN PLAIN", which sets the Login
							// and Plain flags. Names are compared case-insensitively, and unknown
							// ones are ignored.
							int authLine = ehelo.IndexOf("AUTH");
							AuthenticationType auth = AuthenticationType.None;

							if (authLine >= 0)
							{
								authLine += 5;
								int authEnd = ehelo.IndexOf("\r\n", authLine);
								if (authEnd > authLine)
								{
									string[] methods = ehelo.Substring(authLine, authEnd - authLine).Split(new char[] { ' ' });
									foreach (string m in methods)
									{
										if (String.Compare(m, "PLAIN", true) == 0)
										{
											auth |= AuthenticationType.Plain;
										}
										else if (String.Compare(m, "LOGIN", true) == 0)
										{
											auth |= AuthenticationType.Login;
										}
										else if (String.Compare(m, "CRAM-MD5", true) == 0)
										{
											auth |= AuthenticationType.CramMD5;
										}
									}
								}
							}
							else
							{
								// Without an AUTH line, a reply listing STARTTLS ends the send
								// with an error.
								if (ehelo.IndexOf("STARTTLS") > 0)
								{
									throw new Exception("This server's authentication mode is not supported.");
								}
							}

							// If the server offers methods but no username is set, the send goes
							// on unauthenticated and a warning joins the result message. The
							// reverse case, a username with no methods offered, gets its own
							// warning.
							if (auth != AuthenticationType.None)
							{
								if (Utils.IsEmpty(mail._Username))
								{
									warning = "This server appears to require authentication.";
								}
								else
								{
									string authResponse = "XXX";

									// Picks one method in the order CRAM-MD5, LOGIN, PLAIN,
									// whatever order the server listed them in.
									if ((auth & AuthenticationType.CramMD5) == AuthenticationType.CramMD5)
									{
										string auth1 = SocketSend(log, sr, sw, "AUTH CRAM-MD5");
										// The reply is "334 <challenge>", so the second
										// space-separated token is the Base64 challenge.
										string hashedChallenge = EncodePassword(mail, auth1.Split(new char[] { ' ' })[1]);
										authResponse = SocketSend(log, sr, sw, hashedChallenge);
									}
									else if ((auth & AuthenticationType.Login) == AuthenticationType.Login)
									{
										SocketSend(log, sr, sw, "AUTH LOGIN");
										SocketSend(log, sr, sw, Convert.ToBase64String(Encoding.ASCII.GetBytes(mail._Username)));
										// LOGIN sends the username and then the password as
										// separate Base64 lines; only the password is masked in
										// the log.
										authResponse = SocketSend(log, sr, sw, Convert.ToBase64String(Encoding.ASCII.GetBytes(mail._Password)), true);
									}
									else if ((auth & AuthenticationType.Plain) == AuthenticationType.Plain)
									{
										SocketSend(log, sr, sw, "AUTH PLAIN");
										// PLAIN packs an empty authorization identity, the
										// username and the password, separated by NUL characters,
										// into one Base64 line.
										authResponse = SocketSend(log, sr, sw, Convert.ToBase64String(Encoding.ASCII.GetBytes("\0" + mail._Username + "\0" + mail._Password)), true);
									}

									string code = authResponse.Length >= 3 ? authResponse.Substring(0, 3) : "";
									if (code == "501")
									{
										throw new Exception("Incorrect username or password.");
									}
								}
							}
							else if (!Utils.IsEmpty(mail._Username))
							{
								warning = "This server does not support authentication.";
							}

							// The envelope sender and Reply-To use the bare address, while the
							// From header keeps the full string with any display name.
							string from = ExtractAddress(mail.From);
							SocketSend(log, sr, sw, "MAIL FROM:<" + from + ">");
							foreach (string address in mail.ToAddresses)
							{
								SocketSend(log, sr, sw, "RCPT TO:<" + address + ">");
							}
							foreach (string address in mail.CCAddresses)
							{
								SocketSend(log, sr, sw, "RCPT TO:<" + address + ">");
							}
							foreach (string address in mail.BCCAddresses)
							{
								SocketSend(log, sr, sw, "RCPT TO:<" + address + ">");
							}

							SocketSend(log, sr, sw, "DATA");
							// After DATA, header and body lines are sent with a null reader
							// because the server replies only after the closing dot.
							SocketSend(log, null, sw, "Date: " + DateTime.Now.ToString("d MMM yyyy HH:mm:ss zz00"));
							SocketSend(log, null, sw, "From: " + mail.From);
							SocketSend(log, null, sw, "Reply-To: " + from);
							SocketSend(log, null, sw, "X-Mailer: Selrefen Mailer");
							SocketSend(log, null, sw, "MIME-Version: 1.0");
							SocketSend(log, null, sw, "To: " + mail.To);
							if (!Utils.IsEmpty(mail.CC))
							{
								SocketSend(log, null, sw, "Cc: " + mail.CC);
							}

							SocketSend(log, null, sw, "Subject: " + mail.SafeSubject);

							// A message with no HTML body and no attachments is sent as a single
							// text/plain part; anything else becomes multipart/related.
							if (Utils.IsEmpty(mail.HTMLBody) && mail._Attachments.Count == 0)
							{
								SocketSend(log, null, sw, "Content-Type: text/plain; charset=UTF-8; format=flowed");
								// The extra CRLF plus the one WriteLine adds leaves a blank line
								// that ends the part's headers. The same pattern recurs for each
								// part below.
								SocketSend(log, null, sw, "Content-Transfer-Encoding: 8bit\r\n");
								SocketSend(log, null, sw, DotStuff(mail.Body) + "\r\n\r\n");
							}
							else
							{
								SocketSend(log, null, sw, "Content-Type: multipart/related; boundary=\"" + mixedBoundary1 + "\"");
								SocketSend(log, null, sw, "\r\nThis is a multi-part message in MIME format.\r\n");
								SocketSend(log, null, sw, "\r\n--" + mixedBoundary1);

								if (!Utils.IsEmpty(mail.HTMLBody))
								{
									// With an HTML body, the first related part is a nested
									// multipart/alternative holding the plain text and then the
									// HTML.
									SocketSend(log, null, sw, "Content-Type: multipart/alternative; boundary=\"" + mixedBoundary2 + "\"");
									SocketSend(log, null, sw, "\r\n--" + mixedBoundary2);
									SocketSend(log, null, sw, "Content-Type: text/plain; charset=UTF-8; format=flowed");
									SocketSend(log, null, sw, "Content-Transfer-Encoding: 8bit\r\n");
									SocketSend(log, null, sw, DotStuff(mail.Body) + "\r\n\r\n");
									SocketSend(log, null, sw, "\r\n--" + mixedBoundary2);
									SocketSend(log, null, sw, "Content-Type: text/html; charset=UTF-8");
									SocketSend(log, null, sw, "Content-Transfer-Encoding: 8bit\r\n");
									SocketSend(log, null, sw, DotStuff(mail.HTMLBody) + "\r\n\r\n");
									SocketSend(log, null, sw, "\r\n--" + mixedBoundary2 + "--\r\n");
								}
								else
								{
									SocketSend(log, null, sw, "Content-Type: text/plain; charset=UTF-8; format=flowed");
									SocketSend(log, null, sw, "Content-Transfer-Encoding: 8bit\r\n");
									SocketSend(log, null, sw, DotStuff(mail.Body) + "\r\n\r\n");
								}

								foreach (Attachment a in mail._Attachments)
								{
									// An attachment whose file does not exist is skipped without
									// error. Image attachments have no file name and pass this
									// check.
									if (a.FileName == null || File.Exists(a.FileName))
									{
										string disposition = a.IsInline ? "inline" : "attachment";

										SocketSend(log, null, sw, "\r\n--" + mixedBoundary1);
										// Bitmaps are declared as JPEG to match the encoding used
										// below, whatever the display name's extension.
										SocketSend(log, null, sw, String.Format("Content-Type:{0}; name=\"{1}\"",
																				a.Image != null ? "image/jpeg" : ContentType(a.FileName),
																				a.DisplayName));
										SocketSend(log, null, sw, String.Format("Content-Disposition:{0}; filename=\"{1}\"",
																				disposition, a.DisplayName));
										if (a.IsInline)
										{
											// Content-ID carries InlineId, which an HTML body can
											// reference to show the image inline.
											SocketSend(log, null, sw, String.Format("Content-ID: <{0}>", a.InlineId));
										}
										SocketSend(log, null, sw, "Content-Transfer-Encoding: base64\r\n");

										// 57 input bytes encode to exactly 76 Base64 characters
										// (57 / 3 × 4), so each line stays within the MIME line
										// limit. Only the last read may be shorter.
										byte[] buffer = new byte[57];
										Stream fs;
										if (a.Image != null)
										{
											// The bitmap is encoded into memory and rewound so
											// reading starts at the first byte.
											fs = new MemoryStream();
											a.Image.Save(fs, ImageFormat.Jpeg);
											fs.Position = 0;
										}
										else
										{
											fs = new FileStream(a.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
										}

										// Closes the file or memory stream even if sending fails
										// partway through the attachment.
										using (fs)
										{
											int n = fs.Read(buffer, 0, buffer.Length);
											while (n > 0)
											{
												SocketSend(log, null, sw, Convert.ToBase64String(buffer, 0, n));
												n = fs.Read(buffer, 0, buffer.Length);
											}
										}
									}
								}

								// Closes the outer multipart after the last part.
								SocketSend(log, null, sw, "\r\n\r\n--" + mixedBoundary1 + "--\r\n");
							}

							// The lone dot ends DATA and its reply is checked, then QUIT's reply
							// is read too.
							SocketSend(log, sr, sw, ".");
							SocketSend(log, sr, sw, "QUIT");
						}

						// Closing the socket and raising the success event both happen inside the
						// lock, so MailSent handlers run before the next waiting send starts.
						tcpClient.Close();
						mail._ConnectionLog = log.ToString();
						mail.OnMailSent(new MailSentEventArgs(mail, true, warning));
					}
				}
				catch (MailRetryException ex)
				{
					// For 4xx replies there are up to three attempts in all, 45 seconds apart; the
					// third failure is reported.
					if (--retry == 0)
					{
						mail.MailSendError(log, warning, ex);
						break;
					}
					Thread.Sleep(TimeSpan.FromSeconds(45));
					continue;
				}
				catch (SocketException ex)
				{
					// Retried only when the message contains the code tested here past its first
					// character. Any other socket error is reported at once.
					bool retryable = ex.Message.ToLower().IndexOf("0x247c") > 0;
					if (!retryable || --retry == 0)
					{
						mail.MailSendError(log, warning, ex);
						break;
					}
					Thread.Sleep(TimeSpan.FromSeconds(45));
					continue;
				}
				catch (Exception ex)
				{
					// Any other failure is reported once and not retried; execution then reaches
					// the break below.
					mail.MailSendError(log, warning, ex);
				}

				// Success and reported failures leave the loop; only the continue statements above
				// start another attempt.
				break;

			}
		}

		/// <summary>
		/// Saves the transcript and reports failure through OnMailSent, with any warning on a
		/// second line after the exception message.
		/// </summary>
		private void MailSendError(StringBuilder log, string message, Exception ex)
		{
			_ConnectionLog = log.ToString();
			string error;
			if (message != "")
			{
				error = String.Format("{0}\r\n{1}", ex.Message, message);
			}
			else
			{
				error = ex.Message;
			}
			OnMailSent(new MailSentEventArgs(this, false, error));
		}

		public void BeginSend(string server)
		{
			BeginSend(server, null, null);
		}

		public void BeginSend(string server, int port)
		{
			BeginSend(server, port, null, null);
		}

		public void BeginSend(string server, string username, string password)
		{
			BeginSend(server, 25, username, password);
		}

		/// <summary>
		/// Returns at once and the result arrives only through MailSent. Message fields are read
		/// when the work item runs, not when BeginSend is called.
		/// </summary>
		public void BeginSend(string server, int port, string username, string password)
		{
			SendParams(server, port, username, password);
			ThreadPool.QueueUserWorkItem(new WaitCallback(InternalSend), this);
		}

		/// <summary>
		/// Runs for success and failure alike, on whichever thread performed the send. Bitmap
		/// disposal comes first, then a line in the "Email" log, then subscribers, who see the
		/// image attachments already removed when AutoDisposeBitmaps is true.
		/// </summary>
		protected virtual void OnMailSent(MailSentEventArgs e)
		{
			if (_AutoDisposeBitmaps)
			{
				DisposeBitmaps();
			}

			using (Log log = Log.Open("Email"))
			{
				if (e.Successful)
				{
					log.WriteLine("Sent \"{0}\" to \"{1}\"", e.Mail.Subject, e.Mail.To);
				}
				else
				{
					log.WriteLine("Failed to send \"{0}\" to \"{1}\": {2}", e.Mail.Subject, e.Mail.To, e.Message);
				}
			}

			if (MailSent != null)
			{
				MailSent(this, e);
			}
		}
	}
}
