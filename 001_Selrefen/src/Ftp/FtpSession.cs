/*
 * A client session with an FTP server: one control connection, and a passive-mode data connection for each
 * transfer or listing. A reply other than the one a command expects is thrown as an FtpException with the
 * reply's code; when the server closes the connection the code is Closed and the session is closed.
 */
namespace Selrefen.Ftp {
    #region using directives
    using System;
    using System.Collections;
    using System.Globalization;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using Selrefen.Common;
    #endregion

    /// <summary>
    /// An FTP client session.
    /// </summary>
    public class FtpSession {
        private const Int32         Timeout = 60000;    /// Milliseconds to wait for the server before giving up.

        private static readonly Regex   PassiveAddress = new Regex(@"(\d+),(\d+),(\d+),(\d+),(\d+),(\d+)");
        private static readonly Regex   UnixListLine = new Regex(@"^(?<type>[-dl])\S{9}\S*\s+\d+\s+(?:\S+\s+){1,2}(?<size>\d+)\s+(?<month>[A-Za-z]{3})\s+(?<day>\d{1,2})\s+(?:(?<hour>\d{1,2}):(?<minute>\d{2})|(?<year>\d{4}))\s(?<name>.+)$");
        private static readonly Regex   DosListLine = new Regex(@"^(?<month>\d{2})-(?<day>\d{2})-(?<year>\d{2,4})\s+(?<hour>\d{1,2}):(?<minute>\d{2})\s*(?<ampm>[AaPp][Mm])?\s+(?:(?<dir><DIR>)|(?<size>\d+))\s+(?<name>.+)$");

        private String          _Name;
        private TcpClient       _Control;
        private Stream          _Stream;
        private StreamReader    _Reader;
        private String          _Response;

        /// <summary>
        /// Creates a session, not yet connected.
        /// </summary>
        /// <param name="name">A name for the session.</param>
        public FtpSession(String name) {
            _Name = name;
        }

        /// <summary>
        /// Whether the session has no connection to a server.
        /// </summary>
        public Boolean IsClosed {
            get {
                return _Control == null;
            }
        }

        /// <summary>
        /// Connects to the server and waits for its greeting.
        /// </summary>
        public void Open(String host, Int32 port) {
            _Control = Connect(host, port);
            _Stream = _Control.GetStream();
            _Reader = new StreamReader(_Stream, Encoding.UTF8);
            Expect("Could not connect to " + host, FtpResponseCode.ServiceReady);
        }

        /// <summary>
        /// Logs in with the user name and, when the server asks for it, the password.
        /// </summary>
        public void Login(String username, String password) {
            if (Execute("USER " + username, "Login failed", FtpResponseCode.UserAcceptedWaitingPass, FtpResponseCode.UserLoggedIn) == FtpResponseCode.UserAcceptedWaitingPass)
                Execute("PASS " + password, "Login failed", FtpResponseCode.UserLoggedIn);
        }

        /// <summary>
        /// The current directory on the server. Setting a directory that does not exist throws an FtpException.
        /// </summary>
        public String CurrentDirectory {
            get {
                Execute("PWD", "Could not get the current directory", FtpResponseCode.GetDirectorySuccess);
                Int32 start = _Response.IndexOf('"');
                Int32 end = _Response.LastIndexOf('"');
                return _Response.Substring(start + 1, end - start - 1).Replace("\"\"", "\"");
            }
            set {
                Execute("CWD " + value, "Could not change to directory " + value, FtpResponseCode.FileActionComplete);
            }
        }

        /// <summary>
        /// Creates a directory on the server.
        /// </summary>
        public void CreateDirectory(String remotePath) {
            Execute("MKD " + remotePath, "Could not create directory " + remotePath, FtpResponseCode.GetDirectorySuccess);
        }

        /// <summary>
        /// Stores the whole content of data in the remote file.
        /// </summary>
        public void SendFile(MemoryStream data, String remotePath) {
            String message = "Could not send file " + remotePath;
            using (TcpClient connection = StartTransfer("STOR " + remotePath, "I", message))
            using (Stream stream = new RegulatedNetworkStream(connection.GetStream()))
                data.WriteTo(stream);
            Expect(message, FtpResponseCode.TransferComplete, FtpResponseCode.FileActionComplete);
        }

        /// <summary>
        /// Stores the local file in the remote file.
        /// </summary>
        public void SendFile(String localPath, String remotePath) {
            String message = "Could not send file " + remotePath;
            Byte[] buffer = new Byte[65536];
            using (FileStream file = File.OpenRead(localPath)) {
                using (TcpClient connection = StartTransfer("STOR " + remotePath, "I", message))
                using (Stream stream = new RegulatedNetworkStream(connection.GetStream())) {
                    Int32 read;
                    while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
                        stream.Write(buffer, 0, read);
                }
            }
            Expect(message, FtpResponseCode.TransferComplete, FtpResponseCode.FileActionComplete);
        }

        /// <summary>
        /// Renames a file or directory on the server.
        /// </summary>
        public void RenameFile(String remotePath, String renamePath) {
            String message = String.Format("Could not rename {0} to {1}", remotePath, renamePath);
            Execute("RNFR " + remotePath, message, FtpResponseCode.FileActionPending);
            Execute("RNTO " + renamePath, message, FtpResponseCode.FileActionComplete);
        }

        /// <summary>
        /// Deletes a file on the server.
        /// </summary>
        public void DeleteFile(String remotePath) {
            Execute("DELE " + remotePath, "Could not delete file " + remotePath, FtpResponseCode.FileActionComplete);
        }

        /// <summary>
        /// Lists the files and directories of the current directory, as FtpListEntry items.
        /// </summary>
        public ArrayList Listing() {
            String message = "Could not list the directory";
            ArrayList listing = new ArrayList();
            using (TcpClient connection = StartTransfer("LIST", "A", message)) {
                StreamReader reader = new StreamReader(connection.GetStream(), Encoding.UTF8);
                String line;
                while ((line = reader.ReadLine()) != null) {
                    FtpListEntry entry = ParseListLine(line);
                    if (entry != null && entry.Name != "." && entry.Name != "..")
                        listing.Add(entry);
                }
            }
            Expect(message, FtpResponseCode.TransferComplete, FtpResponseCode.FileActionComplete);
            return listing;
        }

        /// <summary>
        /// Logs out and closes the connection.
        /// </summary>
        public void Close() {
            if (IsClosed)
                return;
            try {
                Send("QUIT");
                ReadResponse();
            }
            catch {
                // The connection is closed below either way.
            }
            Disconnect();
        }

        private static TcpClient Connect(String host, Int32 port) {
            TcpClient client = new TcpClient(host, port);
            client.ReceiveTimeout = Timeout;
            return client;
        }

        private void Disconnect() {
            if (_Control != null)
                _Control.Close();
            _Control = null;
            _Stream = null;
            _Reader = null;
        }

        private void Send(String command) {
            Byte[] data = Encoding.UTF8.GetBytes(command + "\r\n");
            _Stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Reads one reply, of one or more lines, into _Response and returns its code.
        /// </summary>
        private FtpResponseCode ReadResponse() {
            String line = _Reader.ReadLine();
            StringBuilder response = new StringBuilder(line);
            if (line != null && line.Length > 3 && line[3] == '-') {
                String last = line.Substring(0, 3) + " ";
                do {
                    line = _Reader.ReadLine();
                    response.Append("\r\n").Append(line);
                } while (line != null && !line.StartsWith(last));
            }
            _Response = response.ToString();
            if (line == null) {
                Disconnect();
                return FtpResponseCode.Closed;
            }
            Int32 code;
            if (line.Length < 3 || !Int32.TryParse(line.Substring(0, 3), out code))
                return FtpResponseCode.Invalid;
            return (FtpResponseCode)code;
        }

        private FtpResponseCode Expect(String message, params FtpResponseCode[] expected) {
            FtpResponseCode code = ReadResponse();
            if (Array.IndexOf(expected, code) < 0)
                throw new FtpException(code, _Response, message);
            return code;
        }

        private FtpResponseCode Execute(String command, String message, params FtpResponseCode[] expected) {
            if (IsClosed)
                throw new FtpException(FtpResponseCode.Closed, String.Empty, message);
            Send(command);
            return Expect(message, expected);
        }

        /// <summary>
        /// Sets the transfer type, opens a passive data connection and starts the command on it.
        /// </summary>
        private TcpClient StartTransfer(String command, String type, String message) {
            Execute("TYPE " + type, message, FtpResponseCode.Success);
            Execute("PASV", message, FtpResponseCode.EnterPassiveMode);
            Match address = PassiveAddress.Match(_Response);
            TcpClient connection = Connect(
                String.Format("{0}.{1}.{2}.{3}", address.Groups[1].Value, address.Groups[2].Value, address.Groups[3].Value, address.Groups[4].Value),
                Int32.Parse(address.Groups[5].Value) * 256 + Int32.Parse(address.Groups[6].Value));
            try {
                Execute(command, message, FtpResponseCode.DataChannelOpen, FtpResponseCode.DataChannelOpenedTransferStart);
            }
            catch {
                connection.Close();
                throw;
            }
            return connection;
        }

        /// <summary>
        /// Reads a line of a listing in the Unix (ls -l) or the DOS form; null for any other line.
        /// </summary>
        private static FtpListEntry ParseListLine(String line) {
            Match m = UnixListLine.Match(line);
            if (m.Success) {
                String name = m.Groups["name"].Value;
                if (m.Groups["type"].Value == "l" && name.IndexOf(" -> ") >= 0)
                    name = name.Substring(0, name.IndexOf(" -> "));
                DateTime now = DateTime.Now;
                Int32 month = DateTime.ParseExact(m.Groups["month"].Value, "MMM", CultureInfo.InvariantCulture).Month;
                Int32 day = Int32.Parse(m.Groups["day"].Value);
                DateTime modified;
                if (m.Groups["year"].Success)
                    modified = new DateTime(Int32.Parse(m.Groups["year"].Value), month, day);
                else {
                    // Without a year the date lies within the last year.
                    modified = new DateTime(now.Year, month, day, Int32.Parse(m.Groups["hour"].Value), Int32.Parse(m.Groups["minute"].Value), 0);
                    if (modified > now.AddDays(1))
                        modified = modified.AddYears(-1);
                }
                return new FtpListEntry(modified, name, Int64.Parse(m.Groups["size"].Value), m.Groups["type"].Value == "d");
            }
            m = DosListLine.Match(line);
            if (m.Success) {
                Int32 year = Int32.Parse(m.Groups["year"].Value);
                if (year < 100)
                    year += year < 70 ? 2000 : 1900;
                Int32 hour = Int32.Parse(m.Groups["hour"].Value);
                if (m.Groups["ampm"].Success)
                    hour = hour % 12 + (m.Groups["ampm"].Value.ToUpper() == "PM" ? 12 : 0);
                DateTime modified = new DateTime(year, Int32.Parse(m.Groups["month"].Value), Int32.Parse(m.Groups["day"].Value), hour, Int32.Parse(m.Groups["minute"].Value), 0);
                Boolean isDirectory = m.Groups["dir"].Success;
                return new FtpListEntry(modified, m.Groups["name"].Value, isDirectory ? 0 : Int64.Parse(m.Groups["size"].Value), isDirectory);
            }
            return null;
        }
    }
}
