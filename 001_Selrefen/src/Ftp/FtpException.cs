namespace Selrefen.Ftp {
    #region using directives
    using System;
    #endregion
    
    /// <summary>
    /// Thrown when an error occurs during an FTP transfer operation.
    /// </summary>
    public class FtpException : Exception {
        private FtpResponseCode     _ResponseCode;
        private String              _Response;
        
        /// <summary>
        /// Inializes an FtpException object using the specified response and message.
        /// </summary>
        /// <param name="code">Code sent from FTP server</param>
        /// <param name="response">The full response of the previously executed operation.</param>
        /// <param name="message">A message indicating the type of error encountered.</param>
        public FtpException(FtpResponseCode code, String response, String message) : base(FtpException.FormattedMessage(message, code, response)) {
            _Response = response;
            _ResponseCode = code;
        }
        
        /// <summary>
        /// The response code passed back by the server.
        /// </summary>
        public FtpResponseCode ResponseCode {
            get {
                return _ResponseCode;
            }
        }
        
        /// <summary>
        /// The FTP response
        /// </summary>
        public String Response {
            get {
                return _Response;
            }
        }
        
        /// <summary>
        /// Returns a formatted error message based on the FTP response code and the message and response already provided.
        /// </summary>
        /// <param name="message">The message used when the exception was initially thrown.</param>
        /// <param name="code">The response code returned by the server.</param>
        /// <param name="response">The full response of the last operation.</param>
        /// <returns>A formatted error message.</returns>
        public static String FormattedMessage(String message, FtpResponseCode code, String response) {
            switch (code) {
                case FtpResponseCode.Closed:                                // Closed
                    return String.Format("{0}: Connection closed by server: \"{1}\"", message, response);
                case FtpResponseCode.RestartMarkerReply:                    // Restart marker reply
                    return String.Format("{0}: Marker needs to be reset: \"{1}\"", message, response);
                case FtpResponseCode.ServiceDelayedReady:                   // Service ready in nnn minutes
                    return String.Format("{0}: Service not currently available: \"{1}\"", message, response);
                case FtpResponseCode.CommandNotImplemented:                 // Invalid command
                    return String.Format("{0}: Command not implemented: \"{1}\"", message, response);
                case FtpResponseCode.ServiceClosingConnection:              // Service closing connection 
                    return String.Format("{0}: Service stopped at the server: \"{1}\"", message, response);
                case FtpResponseCode.DataChannelOpenNoTransfer:             // Data channel open, no transfer in progress
                    return String.Format("{0}: Data channel open without an active transfer: \"{1}\"", message, response);
                case FtpResponseCode.NeedAccountForLogin:                   // Need account for login
                    return String.Format("{0}: An account name is needed for login: \"{1}\"", message, response);
                case FtpResponseCode.ServiceUnavailable:                    // Service unavailable
                    return String.Format("{0}: Service not available: \"{1}\"", message, response);
                case FtpResponseCode.DataChannelUnavailable:                // Can't open data connection
                    return String.Format("{0}: Passive mode not available: \"{1}\"", message, response);
                case FtpResponseCode.TransferAborted:                       // Connection closed; transfer aborted
                    return String.Format("{0}: Transfer aborted: \"{1}\"", message, response);
                case FtpResponseCode.FileUnavailable:                        // Directory not found | File busy
                    return String.Format("{0}: Specified file not available: \"{1}\"", message, response);
                case FtpResponseCode.ActionAbortedDueToLocalError:          // Action aborted: local error in processing.                    
                    return String.Format("{0}: Local error on server: \"{1}\"", message, response);
                case FtpResponseCode.InsufficientSpace:                     // Insufficient storage space in system.
                    return String.Format("{0}: Insufficient space: \"{1}\"", message, response);
                case FtpResponseCode.SyntaxError:                           // Syntax error
                    return String.Format("{0}: Command syntax error: \"{1}\"", message, response);
                case FtpResponseCode.SyntaxErrorInArguments:                // Syntax error in arguments.
                    return String.Format("{0}: Syntax error in command arguments: \"{1}\"", message, response);
                case FtpResponseCode.CommandNotSupported:                   // Command not supported
                    return String.Format("{0}: Command not supported: \"{1}\"", message, response);
                case FtpResponseCode.BadCommandSequence:                     // Bad command sequence
                    return String.Format("{0}: Invalid sequence of commands: \"{1}\"", message, response);
                case FtpResponseCode.CommandNotImplementedForParameter:     // Command not implemented for that parameter
                    return String.Format("{0}: Command not implemented for given parameter: \"{1}\"", message, response);
                case FtpResponseCode.NotLoggedIn:                           // Not logged in
                    return String.Format("{0}: User not logged in: \"{1}\"", message, response);
                case FtpResponseCode.NeedAccountForStoringFiles:            // Need account for storing files
                    return String.Format("{0}: Cannot store files without account: \"{1}\"", message, response);
                case FtpResponseCode.FileNotFoundOrAccessDenied:            // Filename not allowed
                    return String.Format("{0}: File not found or access denied: \"{1}\"", message, response);
                case FtpResponseCode.PageTypeUnknown:                       // Page type unknown
                    return String.Format("{0}: Unknown page type: \"{1}\"", message, response);
                case FtpResponseCode.ExceededStorageAllocation:             // Exceeded storage allocation
                    return String.Format("{0}: Storage quota exceeded: \"{1}\"", message, response);
                case FtpResponseCode.InvalidFileName:                       // File name not allowed
                    return String.Format("{0}: Invalid filename: \"{1}\"", message, response);
                default:                                                    // Unknown response code
                    return String.Format("{0}: Unknown error: [{1}] \"{2}\"", message, (int) code, response);
            }
        }
    }
}
