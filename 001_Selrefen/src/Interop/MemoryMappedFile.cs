/*
 * A named block of memory shared between processes (a file mapping), opened by name through
 * System.IO.MemoryMappedFiles. Memory points at its first byte and Size is its length;
 * MemoryMappedStream reads it from an offset as a stream.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using Win32;

namespace Selrefen.Interop
{
	public class MemoryMappedFile
	{
		System.IO.MemoryMappedFiles.MemoryMappedFile _Map;
		MemoryMappedViewAccessor _View;
		IntPtr _Memory;

		private unsafe MemoryMappedFile(System.IO.MemoryMappedFiles.MemoryMappedFile map, int size)
		{
			_Map = map;
			_View = map.CreateViewAccessor(0, size);
			byte* memory = null;
			_View.SafeMemoryMappedViewHandle.AcquirePointer(ref memory);
			_Memory = new IntPtr(memory + _View.PointerOffset);
		}

		/// <summary>
		/// Opens the existing mapping of that name.
		/// </summary>
		/// <param name="name">The name the mapping was created under.</param>
		/// <param name="ns">The kernel namespace the name lies in.</param>
		/// <param name="size">The number of bytes to map, or 0 for all of it.</param>
		public static MemoryMappedFile Open(string name, KernelNamespace ns, int size)
		{
			if (ns == KernelNamespace.Global)
				name = "Global\\" + name;
			else if (ns == KernelNamespace.Session)
				name = "Local\\" + name;
			return new MemoryMappedFile(System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(name), size);
		}

		public IntPtr Memory
		{
			get { return _Memory; }
		}

		public int Size
		{
			get { return (int)_View.Capacity; }
		}

		public void Close()
		{
			if (_View == null)
				return;
			_View.SafeMemoryMappedViewHandle.ReleasePointer();
			_View.Dispose();
			_Map.Dispose();
			_View = null;
			_Memory = IntPtr.Zero;
		}
	}

	/// <summary>
	/// Reads (or writes) a MemoryMappedFile from an offset to its end.
	/// </summary>
	public class MemoryMappedStream : UnmanagedMemoryStream
	{
		public unsafe MemoryMappedStream(MemoryMappedFile file, int offset, bool writable)
			: base((byte*)file.Memory + offset, file.Size - offset, file.Size - offset, writable ? FileAccess.ReadWrite : FileAccess.Read)
		{
		}
	}
}
