/*
 * Reads frames that another process publishes in a named shared memory mapping; a named mutex and
 * two named events, all built from the same name, coordinate access. The mapping holds an 8-byte
 * file-time timestamp followed by bitmap file data, whose header fields the offset constants
 * locate. Every reader first calls EnsureOpen, which maps the region on demand and remaps it when
 * the reopen event is signalled. Then it takes the mutex: drawing gives up at once if the mutex is
 * busy, while saving and loading wait for it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using Selrefen.Common;
using Selrefen.Interop;
using Microsoft.Win32;
using Win32;

namespace Selrefen.Garrilin
{
    [CreationDate("11/12/2005"), Author(Authors.Norremex)]
    public class VirtualImage : IDisposable
    {
        // The bitmap header begins after the timestamp.
        private const int Offset_Offset = 8 + 2 + 4 + 2 + 2;
        /// <summary>
        /// 18 + 4 = 22, where the info header starts after the 14-byte file header.
        /// </summary>
        private const int Offset_BmpHeader = Offset_Offset + 4;
        /// <summary>
        /// The info header's own 4-byte size field comes first, so width is at 26 and height at 30.
        /// </summary>
        private const int Offset_Width = Offset_BmpHeader + 4;
        private const int Offset_Height = Offset_Width + 4;
        string _Name;
        Mutex _Mutex;
        MemoryMappedFile _File;
        NamedManualResetEvent _Changed;
        NamedManualResetEvent _Reopened;

        public VirtualImage(string name)
        {
            _Name = name;
            // The name suffixes let every process that uses the same name share one mutex and the
            // two events; the mutex starts unowned.
            _Mutex = new Mutex(false, _Name + "Mutex");
            _Changed = new NamedManualResetEvent(name + "Changed", false);
            _Reopened = new NamedManualResetEvent(name + "Reset", false);
        }

        public string Name
        {
            get
            {
                return _Name;
            }
        }

        public void Dispose()
        {
            Close();
            // The mapping is closed before the synchronisation handles, and the instance cannot be
            // reused afterwards.
            _Mutex.Close();
            _Changed.Close();
            _Reopened.Close();
        }

        public void Close()
        {
            if (_File != null)
            {
                _File.Close();
                _File = null;
            }
        }

        public void Open()
        {
            try
            {
                // On failure _File stays null, so IsOpen is false and the readers return their
                // defaults instead of throwing.
                _File = MemoryMappedFile.Open(_Name, KernelNamespace.Default, 0);
            }
            catch (Exception ex)
            {
                // Ignore if it fails.
                GlobalExceptionHandler.LogException("Could not open virtual image.", ex, false);
            }
        }

        public bool IsOpen
        {
            get
            {
                return !(_File == null);
            }
        }

        public bool IsChanged
        {
            get
            {
                // A zero timeout polls without blocking; the manual-reset event stays signalled
                // until DrawImage resets it.
                return _Changed.WaitOne(0, false);
            }
        }

        private IntPtr Offset(int offset)
        {
            // Uses a 64-bit add so addresses are not truncated; only valid while _File is mapped.
            return new IntPtr(_File.Memory.ToInt64() + offset);
        }

        private bool EnsureOpen()
        {
            // The event is reset before remapping so one signal causes exactly one reopen.
            if (_Reopened.WaitOne(0, false))
            {
                _Reopened.Reset();
                Close();
                Open();
            }
            else if (!IsOpen)
            {
                Open();
            }

            return IsOpen;
        }

        public Size ImageSize
        {
            get
            {
                if (!EnsureOpen())
                {
                    // Fallback dimensions used when nothing is mapped.
                    return new Size(352, 288);
                }

                return new Size(
                    Marshal.ReadInt32(Offset(Offset_Width)),
                    Marshal.ReadInt32(Offset(Offset_Height))
                );
            }
        }

        public DateTime ImageTime
        {
            get
            {
                if (!EnsureOpen())
                {
                    return DateTime.MinValue;
                }

                // The first 8 bytes are a Windows file time, converted to local time.
                return DateTime.FromFileTime(Marshal.ReadInt64(Offset(0)));
            }
        }

        public void DrawImage(Graphics g, Rectangle r)
        {
            if (!EnsureOpen())
            {
                return;
            }
            else if (!_Mutex.WaitOne(0, false))
            {
                return;
            }

            try
            {
                // Reset while holding the mutex, so a later signal means a frame newer than the
                // one being drawn.
                _Changed.Reset();
                IntPtr hdc = g.GetHdc();
                try
                {
                    Api.SetBkMode(hdc, BkMode.Opaque);
                    Api.SetStretchBltMode(hdc, StretchMode.COLORONCOLOR);

                    // The offset is relative to the start of the bitmap data, which begins after
                    // the timestamp, hence 8 + offset; for example offset 54 puts pixels at byte
                    // 62.
                    int offset = Marshal.ReadInt32(Offset(Offset_Offset));
                    int width = Marshal.ReadInt32(Offset(Offset_Width));
                    int height = Marshal.ReadInt32(Offset(Offset_Height));
                    
                    // Stretches the full source frame into r.
                    Api.StretchDIBits(
	                    hdc,
                        r.X, r.Y,
                        r.Width, r.Height,
                        0, 0,
                        width, height,
                        Offset(8 + offset),
	                    Offset(Offset_BmpHeader),
	                    StretchUsage.RGB_COLORS,
	                    BitBltOperation.SRCCOPY
                    );
                }
                finally
                {
                    // The Graphics object cannot be used while its HDC is held, so it is always
                    // released.
                    g.ReleaseHdc(hdc);
                }
            }
            finally
            {
                _Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        ///  Saves the raw data to destination. A timestamp will be encoded before the data.
        /// </summary>
        public int SaveData(System.IO.Stream destination, out DateTime frameTime)
        {
            frameTime = DateTime.MinValue;
            if (!EnsureOpen())
            {
                return 0;
            }
            else if (!_Mutex.WaitOne(-1, false))
            {
                return 0;
            }

            try
            {
                frameTime = DateTime.FromFileTime(Marshal.ReadInt64(_File.Memory));
                // The stream starts at byte 8, skipping the timestamp.
                MemoryMappedStream stream = new MemoryMappedStream(_File, 8, false);

                try
                {
                    // The mapping size includes the timestamp, so the copy is headers plus pixels;
                    // the byte count is returned, or 0 on any failure.
                    byte[] buffer = new byte[_File.Size - 8];
                    stream.Read(buffer, 0, buffer.Length);
                    destination.Write(buffer, 0, buffer.Length);
                    return buffer.Length;
                }
                catch
                {
                    return 0;
                }
            }
            finally
            {
                _Mutex.ReleaseMutex();
            }
        }

        public Bitmap LoadImage(out DateTime frameTime)
        {
            frameTime = DateTime.MinValue;
            if (!EnsureOpen())
            {
                return null;
            }
            else if (!_Mutex.WaitOne(-1, false))
            {
                return null;
            }

            try
            {
                // Raw image data, Preceed by a timestamp in First 8 Bytes.
                frameTime = DateTime.FromFileTime(Marshal.ReadInt64(_File.Memory));
                MemoryMappedStream stream = new MemoryMappedStream(_File, 8, false);

                try
                {
                    using (Bitmap source = new Bitmap(stream))
                    {
                        // Copying detaches the result from the shared-memory stream, which GDI+
                        // needs kept alive for a stream-based Bitmap, before the mutex is
                        // released.
                        return new Bitmap(source);
                    }
                }
                catch
                {
                    return null;
                }
            }
            finally
            {
                _Mutex.ReleaseMutex();
            }
        }

        public bool SaveImage(string filename, ImageFormat format, out DateTime frameTime)
        {
            // frameTime is DateTime.MinValue whenever loading fails.
            using (Bitmap image = LoadImage(out frameTime))
            {
                if (image == null)
                {
                    return false;
                }

                // The file is created or overwritten only after a frame was loaded, so a failed
                // load leaves no file behind.
                using (System.IO.FileStream file =
                    System.IO.File.Open(filename, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None)) 
                {
                    image.Save(file, format);
                }
            }

            return true;
        }

        public bool SaveImage(System.IO.Stream stream, ImageFormat format, out DateTime frameTime)
        {
            using (Bitmap image = LoadImage(out frameTime))
            {
                if (image == null)
                {
                    return false;
                }

                // The caller keeps ownership of the stream; it is not closed here.
                image.Save(stream, format);
            }

            return true;
        }
    }
}
