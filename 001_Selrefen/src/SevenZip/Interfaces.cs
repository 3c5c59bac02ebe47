/*
 * Coder interfaces: progress callbacks with input and output sizes, properties set from parallel
 * ID and value arrays, properties written to a stream, and decoder properties read from bytes.
 */
using System;
using SevenZip;
using System.IO;

namespace SevenZip
{	
	public interface ICodeProgress 
	{
		void SetProgress(Int64 inSize, Int64 outSize);
	}

	public interface ISetCoderProperties 
	{
		void SetCoderProperties(CoderPropID[] propIDs, object[] properties);
	}

	public interface IWriteCoderProperties 
	{
		void WriteCoderProperties(Stream outStream);
	}

	public interface ISetDecoderProperties 
	{
		void SetDecoderProperties(byte[] properties);
	}

	
}
