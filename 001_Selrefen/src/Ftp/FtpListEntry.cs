namespace Selrefen.Ftp {
    #region using directives
    using System;
    #endregion
    
    /// <summary>
    /// Encapsulates contents of an FTP file listing.
    /// </summary>
    public class FtpListEntry {
        private DateTime    _Modified;
        private String      _Name;
        private Int64       _Size;
        private Boolean     _IsDirectory;
        
        /// <summary>
        /// Creates a new <see cref="FtpListEntry"/> object with the given attributes.
        /// </summary>
        /// <param name="name">File or directory name.</param>
        /// <param name="isDirectory">Whether or not this is a directory.</param>
        /// <param name="size">Size of the file.</param>
        /// <param name="modified">Last modify time of teh file.</param>
        public FtpListEntry(DateTime modified, String name, Int64 size, Boolean isDirectory) {
            _Modified = modified;
            _Name = name;
            _Size = size;
            _IsDirectory = isDirectory;
        }
        
        /// <summary>
        /// Get the last modification time of this file object.
        /// </summary>
        public DateTime Modified {
            get {
                return _Modified;
            }
        }
        
        /// <summary>
        /// Get the name of the file or directory.
        /// </summary>
        public String Name {
            get {
                return _Name;
            }
        }
        
        /// <summary>
        /// Get the size of the file.
        /// </summary>
        public Int64 Size {
            get {
                return _Size;
            }
        }
        
        /// <summary>
        /// Whether or not this is a directory (subfolder).
        /// </summary>
        public Boolean IsDirectory {
            get {
                return _IsDirectory;
            }
        }

        /// <summary>
        /// Whether or not this is a file.
        /// </summary>
        public Boolean IsFile {
            get {
                return !_IsDirectory;
            }
        }
    }
}
