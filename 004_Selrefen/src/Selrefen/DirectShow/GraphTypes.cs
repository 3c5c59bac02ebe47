/*
 * The structures and value sets that the DirectShow interfaces in Interfaces.cs pass, numbered as
 * DirectShow numbers them.
 */
using System;
using System.Runtime.InteropServices;

namespace Selrefen.DirectShow
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct FilterInfo
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string achName;
		public IFilterGraph pGraph;
	}

	/// <summary>A time in 100-nanosecond units passed by pointer, where null means "none".</summary>
	[StructLayout(LayoutKind.Sequential)]
	public class OptionalInt64
	{
		public long Value;
	}

	public enum MediaState
	{
		Stopped,
		Paused,
		Running
	}

	[Flags]
	public enum SeekingCapabilities
	{
		CanSeekAbsolute = 0x1,
		CanSeekForwards = 0x2,
		CanSeekBackwards = 0x4,
		CanGetCurrentPos = 0x8,
		CanGetStopPos = 0x10,
		CanGetDuration = 0x20,
		CanPlayBackwards = 0x40,
		CanDoSegments = 0x80,
		Source = 0x100
	}

	[Flags]
	public enum SeekingFlags
	{
		NoPositioning = 0,
		AbsolutePositioning = 0x1,
		RelativePositioning = 0x2,
		IncrementalPositioning = 0x3,
		SeekToKeyFrame = 0x4,
		ReturnTime = 0x8,
		Segment = 0x10,
		NoFlush = 0x20
	}

	[Flags]
	public enum AnalogVideoStandard
	{
		None = 0,
		NTSC_M = 0x1,
		NTSC_M_J = 0x2,
		NTSC_433 = 0x4,
		PAL_B = 0x10,
		PAL_D = 0x20,
		PAL_G = 0x40,
		PAL_H = 0x80,
		PAL_I = 0x100,
		PAL_M = 0x200,
		PAL_N = 0x400,
		PAL_60 = 0x800,
		SECAM_B = 0x1000,
		SECAM_D = 0x2000,
		SECAM_G = 0x4000,
		SECAM_H = 0x8000,
		SECAM_K = 0x10000,
		SECAM_K1 = 0x20000,
		SECAM_L = 0x40000,
		SECAM_L1 = 0x80000,
		PAL_N_COMBO = 0x100000
	}

	public enum TunerInputType
	{
		Cable,
		Antenna
	}

	public enum AMTunerSubChannel
	{
		NoTune = -2,
		Default = -1
	}

	public enum AMTunerSignalStrength
	{
		HasNoSignalStrength = -1,
		NoSignal = 0,
		SignalPresent = 1
	}

	[Flags]
	public enum AMTunerMode
	{
		Default = 0,
		TV = 0x1,
		FMRadio = 0x2,
		AMRadio = 0x4,
		Dss = 0x8,
		DTV = 0x10
	}

	public enum AMTunerEvent
	{
		Changed = 0x1
	}
}
