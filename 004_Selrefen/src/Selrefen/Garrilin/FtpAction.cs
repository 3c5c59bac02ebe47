/*
 * Models FTP operations as action objects that can run in two ways. They can run against an
 * FtpSession, or be mirrored onto the local file system, where a ref path string plays the role of
 * the current directory. The file actions pass their paths through SafeFtpPath, while the
 * directory actions keep theirs as given. The change-directory actions update the session or the
 * ref path, so later actions in the same sequence resolve relative to it. This makes the order in
 * which actions run significant.
 */
using System;
using System.Text;


using System.Threading;

using System.IO;

using Selrefen.Ftp;

namespace Selrefen.Garrilin
{
    /// <summary>
    /// Base type whose Execute overloads do nothing. Subclasses override both, and the protected
    /// constructor leaves creation to derived types.
    /// </summary>
    public class FtpAction
    {
        protected FtpAction() { }

        public virtual void Execute(FtpSession session)
        {

        }

        public virtual void Execute(ref String currentPath)
        {

        }

        /// <summary>
        /// Keeps Unicode letters and digits plus '.', '_', '-' and '/', turns each space into '_',
        /// and drops every other character. For example, "My Clip (1).avi" becomes "My_Clip_1.avi".
        /// Backslashes are dropped too, so only '/' can separate directories.
        /// </summary>
        public static String SafeFtpPath(String remotePath)
        {
            StringBuilder safeBuilder = new StringBuilder(remotePath.Length);

            foreach (char safeChar in remotePath)
            {
                if (Char.IsLetterOrDigit(safeChar) ||
                    safeChar == '.' || safeChar == '_' ||
                    safeChar == '-' || safeChar == '/' )
                {
                    safeBuilder.Append(safeChar);
                }
                else if (safeChar == ' ')
                {
                    safeBuilder.Append('_');
                }
            }

            return safeBuilder.ToString();
        }
    }

    public class FtpCreateFile : FtpAction
    {
        /// <summary>
        /// Exactly one of _Data and _LocalPath is non-null, chosen by the constructor used. Both
        /// Execute overloads pick the source by testing _Data for null.
        /// </summary>
        private MemoryStream         _Data;
        private String              _LocalPath;
        private String              _RemotePath;

        public FtpCreateFile(MemoryStream data, String remotePath)
        {
            _Data = data;
            _LocalPath = null;
            _RemotePath = SafeFtpPath(remotePath);
        }

        public FtpCreateFile(String localPath, String remotePath)
        {
            _Data = null;
            _LocalPath = localPath;
            _RemotePath = SafeFtpPath(remotePath);
        }

        public override String ToString()
        {
            return String.Format("Create file: \"{0}\"", _RemotePath);
        }

        public override void Execute(FtpSession session)
        {
            if (_Data != null)
            {
                session.SendFile(_Data, _RemotePath);
            }
            else
            {
                session.SendFile(_LocalPath, _RemotePath);
            }
        }

        /// <summary>
        /// Mirrors the upload locally. File.Create makes or truncates the target and the memory
        /// stream's contents are written into it; otherwise the local file is copied, overwriting
        /// any existing target.
        /// </summary>
        private void ExecuteInternal(String currentPath)
        {
            if (_Data != null)
            {
                using (FileStream createFile = File.Create(Path.Combine(currentPath, _RemotePath)))
                {
                    _Data.Position = 0;

                    _Data.WriteTo(createFile);
                    createFile.Flush();
                }
            }
            else
            {
                File.Copy(_LocalPath, Path.Combine(currentPath, _RemotePath), true);
            }
        }

        /// <summary>
        /// Makes up to ten guarded attempts, sleeping 200 ms after each IOException, which is about
        /// 2 seconds of waiting in the worst case. It then makes an eleventh, unguarded attempt
        /// whose exception reaches the caller. Exceptions other than IOException propagate at once,
        /// and any success returns immediately.
        /// </summary>
        public override void Execute(ref String currentPath)
        {
            for (int writeAttempt = 0; writeAttempt < 10; writeAttempt++)
            {
                try
                {
                    ExecuteInternal(currentPath);
                }
                catch (IOException)
                {
                    // Most likely the file is being used. Wait for a bit.
                    Thread.Sleep(200);
                    continue;
                }

                return;
            }

            // If the last attempt fails, just call it.
            ExecuteInternal(currentPath);
        }
    }

    public class FtpRenameFile : FtpAction
    {
        private String          _RemotePath;
        private String          _RenamePath;

        public FtpRenameFile(String remotePath, String renamePath)
        {
            _RemotePath = SafeFtpPath(remotePath);
            _RenamePath = SafeFtpPath(renamePath);
        }

        public override String ToString()
        {
            return String.Format("Rename \"{0}\" to \"{1}\"", _RemotePath, _RenamePath);
        }

        public override void Execute(FtpSession session)
        {
            session.RenameFile(_RemotePath, _RenamePath);
        }

        /// <summary>
        /// Moves a file if one exists at the path, otherwise a directory. If neither exists, the
        /// call does nothing and raises no error.
        /// </summary>
        public override void Execute(ref String currentPath)
        {
            String directoryPath = Path.Combine(currentPath, _RemotePath);

            if (File.Exists(directoryPath))
            {
                File.Move(directoryPath, Path.Combine(currentPath, _RenamePath));
            }
            else if (Directory.Exists(directoryPath))
            {
                Directory.Move(directoryPath, Path.Combine(currentPath, _RenamePath));
            }
        }
    }

    public class FtpDeleteFile : FtpAction
    {
        private String          _RemotePath;

        public FtpDeleteFile(String remotePath)
        {
            _RemotePath = SafeFtpPath(remotePath);
        }

        public override String ToString()
        {
            return String.Format("Delete file: \"{0}\"", _RemotePath);
        }

        public override void Execute(FtpSession session)
        {
            session.DeleteFile(_RemotePath);
        }

        public override void Execute(ref String currentPath)
        {
            File.Delete(Path.Combine(currentPath, _RemotePath));
        }
    }

    public class FtpCreateDirectory : FtpAction
    {
        private String          _RemotePath;

        public FtpCreateDirectory(String remotePath)
        {
            // Not passed through SafeFtpPath, so spaces and other characters reach the session or
            // Path.Combine unchanged.
            _RemotePath = remotePath;
        }

        public override String ToString()
        {
            return String.Format("Create directory: \"{0}\"", _RemotePath);
        }

        public override void Execute(FtpSession session)
        {
            session.CreateDirectory(_RemotePath);
        }

        public override void Execute(ref String currentPath)
        {
            Directory.CreateDirectory(Path.Combine(currentPath, _RemotePath));
        }
    }

    public class FtpChangeDirectory : FtpAction
    {
        private String          _RemotePath;

        public FtpChangeDirectory(String remotePath)
        {
            _RemotePath = remotePath;
        }

        public override String ToString()
        {
            return String.Format("Change directory: \"{0}\"", _RemotePath);
        }

        public override void Execute(FtpSession session)
        {
            session.CurrentDirectory = _RemotePath;
        }

        /// <summary>
        /// Only the ref string changes. No directory is checked or created here, so later local
        /// actions depend on it already existing.
        /// </summary>
        public override void Execute(ref String currentPath)
        {
            currentPath = Path.Combine(currentPath, _RemotePath);
        }
    }

    public class FtpCreateAndChangeDirectory : FtpAction
    {
        private String          _RemotePath;

        public FtpCreateAndChangeDirectory(String remotePath)
        {
            _RemotePath = remotePath;
        }

        public override String ToString()
        {
            return String.Format("Create and change directory: \"{0}\"", _RemotePath);
        }

        /// <summary>
        /// Tries to enter the directory first and treats any exception as the directory being
        /// missing, then creates it and enters it. If the create or the second change throws, that
        /// exception propagates to the caller.
        /// </summary>
        public override void Execute(FtpSession session)
        {
            try
            {
                session.CurrentDirectory = _RemotePath;
            }
            catch
            {
                session.CreateDirectory(_RemotePath);
                session.CurrentDirectory = _RemotePath;
            }
        }

        public override void Execute(ref String currentPath)
        {
            // Combines with the current local path, creates the folder if absent, and then moves
            // the ref path into it, so subsequent actions write inside the new folder.
            String newDirectory = Path.Combine(currentPath, _RemotePath);

            if (!Directory.Exists(newDirectory))
            {
                Directory.CreateDirectory(newDirectory);
            }

            currentPath = newDirectory;
        }
    }
}
