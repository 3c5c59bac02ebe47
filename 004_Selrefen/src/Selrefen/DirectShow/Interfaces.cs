/*
 * Maps DirectShow COM interfaces onto managed declarations so .NET code can drive filter graphs
 * through runtime-callable wrappers, and numbers the event codes a graph reports. A graph is built
 * through IFilterGraph by adding IBaseFilter objects and joining their pins, which are found with
 * IEnumPins. The graph manager is then cast to IMediaControl to run it, to IMediaEvent to drain
 * DsEvCode notifications, and to IMediaSeeking or IMediaPosition to move through the stream. Each
 * interface's Guid, interface type and member order must match the native vtable, because the
 * runtime calls methods by slot position.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 1591, 1573

namespace Selrefen.DirectShow
{
	/// <summary>
	/// The graph sends these as plain integers, so each member must equal the native code. Members
	/// without an initializer take the previous value plus one, so EC_PAUSED is 0xE and the
	/// explicit 0x10 skips 0xF. Inserting a member inside a run would shift every later code.
	/// </summary>
	public enum DsEvCode
	{
		None = 0,
		EC_COMPLETE = 0x1,
		EC_USERABORT,
		EC_ERRORABORT,
		EC_TIME,
		EC_REPAINT,
		EC_STREAM_ERROR_STOPPED,
		EC_STREAM_ERROR_STILLPLAYING,
		EC_ERROR_STILLPLAYING,
		EC_PALETTE_CHANGED,
		EC_VIDEO_SIZE_CHANGED,
		EC_QUALITY_CHANGE,
		EC_SHUTTING_DOWN,
		EC_CLOCK_CHANGED,
		EC_PAUSED,
		EC_OPENING_FILE = 0x10,
		EC_BUFFERING_DATA,
		EC_FULLSCREEN_LOST,
		EC_ACTIVATE,
		EC_NEED_RESTART,
		EC_WINDOW_DESTROYED,
		EC_DISPLAY_CHANGED,
		EC_STARVATION,
		EC_OLE_EVENT,
		EC_NOTIFY_WINDOW,
		EC_STREAM_CONTROL_STOPPED,
		EC_STREAM_CONTROL_STARTED,
		EC_END_OF_SEGMENT,
		EC_SEGMENT_STARTED,
		EC_LENGTH_CHANGED,
		EC_DEVICE_LOST,
		/// <summary>
		/// An explicit value restarts the count here; EC_DEVICE_LOST above lands on 0x1F.
		/// </summary>
		EC_STEP_COMPLETE = 0x24,
		EC_TIMECODE_AVAILABLE = 0x30,
		EC_EXTDEVICE_MODE_CHANGE,
		EC_STATE_CHANGE,
		EC_GRAPH_CHANGED = 0x50,
		EC_CLOCK_UNSET,
		/// <summary>
		/// 0x52 is skipped, so EC_CLOCK_UNSET is 0x51 and EC_CODECAPI_EVENT ends at 0x57.
		/// </summary>
		EC_VMR_RENDERDEVICE_SET = 0x53,
		EC_VMR_SURFACE_FLIPPED,
		EC_VMR_RECONNECTION_FAILED,
		EC_PREPROCESS_COMPLETE,
		EC_CODECAPI_EVENT,
		/// <summary>
		/// DVD codes count up from 0x101, which makes EC_DVD_KARAOKE_MODE 0x11B.
		/// </summary>
		EC_DVD_DOMAIN_CHANGE = 0x101,
		EC_DVD_TITLE_CHANGE,
		EC_DVD_CHAPTER_START,
		EC_DVD_AUDIO_STREAM_CHANGE,
		EC_DVD_SUBPICTURE_STREAM_CHANGE,
		EC_DVD_ANGLE_CHANGE,
		EC_DVD_BUTTON_CHANGE,
		EC_DVD_VALID_UOPS_CHANGE,
		EC_DVD_STILL_ON,
		EC_DVD_STILL_OFF,
		EC_DVD_CURRENT_TIME,
		EC_DVD_ERROR,
		EC_DVD_WARNING,
		EC_DVD_CHAPTER_AUTOSTOP,
		EC_DVD_NO_FP_PGC,
		EC_DVD_PLAYBACK_RATE_CHANGE,
		EC_DVD_PARENTAL_LEVEL_CHANGE,
		EC_DVD_PLAYBACK_STOPPED,
		EC_DVD_ANGLES_AVAILABLE,
		EC_DVD_PLAYPERIOD_AUTOSTOP,
		EC_DVD_BUTTON_AUTO_ACTIVATED,
		EC_DVD_CMD_START,
		EC_DVD_CMD_END,
		EC_DVD_DISC_EJECTED,
		EC_DVD_DISC_INSERTED,
		EC_DVD_CURRENT_HMSF_TIME,
		EC_DVD_KARAOKE_MODE
	}

	[ComImport, Guid("56a868b9-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IAMCollection
	{
		int Count { get; }

		/// <summary>
		/// Takes an index from 0 to Count - 1 and returns a raw IUnknown that the caller casts to
		/// the interface it needs.
		/// </summary>
		[return: MarshalAs(UnmanagedType.IUnknown)]
		object Item(int lItem);

		object NewEnum { [return: MarshalAs(UnmanagedType.IUnknown)] get; }
	}

	[ComImport, Guid("C6E13340-30AC-11d0-A18C-00A0C9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAMStreamConfig
	{
		/// <summary>
		/// Capabilities are read by calling GetNumberOfCapabilities, then GetStreamCaps for each
		/// index from 0 to count - 1, with pSCC pointing at a buffer of at least the returned size;
		/// the chosen media type is then passed here.
		/// </summary>
		void SetFormat([In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);

		// return the current media type
		void GetFormat([Out, MarshalAs(UnmanagedType.LPStruct)] out AMMediaType pmt);

		// returns the number of stream capabilities structures
		// returns the size in bytes of the stream structure
		void GetNumberOfCapabilities(out int piCount, out int piSize);

		// return n-th caps
		// ppmt must be released by the caller using DeleteMediaType
		void GetStreamCaps(int iIndex, [Out, MarshalAs(UnmanagedType.LPStruct)] out AMMediaType ppmt, IntPtr pSCC);
	}

	[ComImport, Guid("211A8766-03AC-11d1-8D13-00AA00BD8339"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAMTVTuner : IAMTuner
	{
		AnalogVideoStandard AvailableTVFormats { get; set; }

		/// <summary>
		/// Tunes near lChannel and sets plFoundSignal nonzero when a signal locks; StoreAutoTune
		/// must follow to keep what was found.
		/// </summary>
		void AutoTune(int lChannel, out int plFoundSignal);

		void StoreAutoTune();

		int NumInputConnections { get; }

		/// <summary>
		/// lIndex runs from 0 to NumInputConnections - 1.
		/// </summary>
		void put_InputType(int lIndex, TunerInputType inputType);

		void get_InputType(int lIndex, out TunerInputType inputType);

		int ConnectInput { get; set; }

		int VideoFrequency { get; set; }
	}

	[ComImport, Guid("211A8761-03AC-11d1-8D13-00AA00BD8339"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAMTuner
	{
		/// <summary>
		/// lChannel must fall within the range ChannelMinMax reports.
		/// </summary>
		void put_Channel(int lChannel, AMTunerSubChannel lVideoSubChannel, AMTunerSubChannel lAudioSubChannel);

		void get_Channel(out int plChannel, out int plVideoSubChannel, out int plAudioSubChannel);

		void ChannelMinMax(out int lChannelMin, out int lChannelMax);

		int CountryCode { get; set; }

		int TuningSpace { get; set; }

		void Logon(IntPtr hCurrentUser);

		void Logout();

		void SignalPresent(out AMTunerSignalStrength plSignalStrength);

		AMTunerMode Mode { get; set; }

		void GetAvailableModes(out AMTunerMode plModes);

		/// <summary>
		/// pNotify receives the events selected in lEvents until it is passed to
		/// UnRegisterNotificationCallBack.
		/// </summary>
		void RegisterNotificationCallBack(IAMTunerNotification pNotify, AMTunerEvent lEvents);

		void UnRegisterNotificationCallBack(IAMTunerNotification pNotify);
	}

	// This is the COM import'ed version of IBasicVideo2.
	// There is no [PreserveSig] on these functions, which means the return values
	// from these functions will raise exceptions on failures
	[ComImport, Guid("329bb360-f6ea-11d1-9038-00a0c9697298"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IBasicVideo2
	{
		/// <summary>
		/// Seconds per frame as a double, e.g. 0.04 for 25 frames per second.
		/// </summary>
		double AvgTimePerFrame { get; }

		int BitRate { get; }

		int BitErrorRate { get; }

		int VideoWidth { get; }

		int VideoHeight { get; }

		void put_SourceLeft(int value);

		int get_SourceLeft();

		void put_SourceWidth(int value);

		int get_SourceWidth();

		void put_SourceTop(int value);

		int get_SourceTop();

		void put_SourceHeight(int value);

		int get_SourceHeight();

		void put_DestinationLeft(int value);

		int get_DestinationLeft();

		void put_DestinationWidth(int value);

		int get_DestinationWidth();

		void put_DestinationTop(int value);

		int get_DestinationTop();

		void put_DestinationHeight(int value);

		int get_DestinationHeight();

		/// <summary>
		/// The source rectangle, in video pixels, picks the part of the frame shown; for a 640x480
		/// video, (0, 0, 320, 240) shows the top-left quarter.
		/// </summary>
		void SetSourcePosition(int left, int top, int width, int height);

		void GetSourcePosition(out int left, out int top, out int width, out int height);

		void SetDefaultSourcePosition();

		void SetDestinationPosition(int left, int top, int width, int height);

		void GetDestinationPosition(out int left, out int top, out int width, out int height);

		void SetDefaultDestinationPosition();

		void GetVideoSize(out int pWidth, out int pHeight);

		void GetVideoPaletteEntries(int StartIndex, int Entries, out int pRetrieved, IntPtr pPalette);

		/// <summary>
		/// Call first with pDIBImage as IntPtr.Zero to get the needed byte count in pBufferSize,
		/// then allocate that many bytes and call again to receive the packed DIB.
		/// </summary>
		void GetCurrentImage(ref int pBufferSize, IntPtr pDIBImage);

		void IsUsingDefaultSource();

		void IsUsingDefaultDestination();

		/// <summary>
		/// Reports the intended shape, e.g. 16 and 9, which may differ from the VideoWidth to
		/// VideoHeight ratio.
		/// </summary>
		void GetPreferredAspectRatio(out int plAspectX, out int plAspectY);
	}

	[ComImport, Guid("56a86895-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IBaseFilter : IMediaFilter, IPersist
	{
		void EnumPins(out IEnumPins pins);
		void FindPin(string Id, out IPin pin);
		void QueryFilterInfo(ref FilterInfo info);
		void JoinFilterGraph(IFilterGraph pGraph, string pName);
		string QueryVendorInfo();
	}

	[ComImport, Guid("56a868b3-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IBasicAudio
	{
		/// <summary>
		/// Volume is in hundredths of a decibel, from -10000 (silent) to 0 (full), so -600 lowers
		/// it by 6 dB; Balance runs from -10000 (left only) through 0 to 10000 (right only).
		/// </summary>
		int Volume { get; set; }
		int Balance { get; set; }
	}

	[ComImport, Guid("56a86893-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IEnumFilters
	{
		/// <summary>
		/// pcFetched reports how many filters arrived, and it is 0 once the list is exhausted; if
		/// the graph changes during enumeration, Next fails and throws until Reset is called.
		/// </summary>
		void Next([In] int cFilters,                                 // place this many below in array (can be one)
			[Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] out IBaseFilter[] ppFilter, out int pcFetched);

		void Skip([In] int cFilters);

		void Reset();

		IEnumFilters Clone();
	}

	[ComImport, Guid("56a86892-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
	public interface IEnumPins
	{
		/// <summary>
		/// Returns 0 when all cPins were fetched and 1 when fewer remained, so a loop stops on a
		/// nonzero result; each pin arrives as a raw pointer that the caller wraps and releases.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Next(int cPins, 
			[Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] out IntPtr[] ppPins, 
			out int pcFetched);
		
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Skip(int cPins);
		
		void Reset();
		
		void Clone(out IEnumPins ppEnum);
	}

	[ComImport, Guid("56a868a6-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IFileSourceFilter
	{
		/// <summary>
		/// pmt may be IntPtr.Zero, which lets the filter work out the type from the file.
		/// </summary>
		void Load([In, MarshalAs(UnmanagedType.LPWStr)] string pszFileName, IntPtr pmt);

		void GetCurFile([Out, MarshalAs(UnmanagedType.LPWStr)] out string pszFileName, [Out, MarshalAs(UnmanagedType.LPStruct)] out AMMediaType pmt);
	}

	[ComImport, Guid("56a8689f-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IFilterGraph
	{
		/// <summary>
		/// A null pName lets the graph generate a name.
		/// </summary>
		void AddFilter([In] IBaseFilter pFilter,
			[In, MarshalAs(UnmanagedType.LPWStr)] string pName);

		void RemoveFilter([In] IBaseFilter pFilter);

		IEnumFilters EnumFilters();

		IBaseFilter FindFilterByName([In, MarshalAs(UnmanagedType.LPWStr)] string pName);

		/// <summary>
		/// Joins the two pins without inserting intermediate filters, so their media types must
		/// already agree, and both filters must already be in this graph.
		/// </summary>
		void ConnectDirect([In] IPin ppinOut, [In] IPin ppinIn, [In, MarshalAs(UnmanagedType.LPStruct)] AMMediaType pmt);

		void Reconnect([In] IPin ppin);

		void Disconnect([In] IPin ppin);

		void SetDefaultSyncSource();
	}

	[ComImport, Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IMediaControl
	{
		/// <summary>
		/// Keeping the HRESULT lets 1, meaning the graph is still moving to running, be told apart
		/// from 0; the caller can then wait with GetState.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Run();

		void Pause();

		void Stop();

		MediaState GetState(int msTimeout);

		[Obsolete]
		void RenderFile(string strFilename);

		[Obsolete]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object AddSourceFilter(string strFilename);

		[Obsolete]
		object FilterCollection { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

		[Obsolete]
		object RegFilterCollection { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

		/// <summary>
		/// Pauses the graph so filters cue data, then stops it.
		/// </summary>
		void StopWhenReady();
	}

	[ComImport, Guid("56a868b6-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IMediaEvent
	{
		/// <summary>
		/// The handle is signaled while events wait in the queue; it belongs to the graph and the
		/// caller does not close it.
		/// </summary>
		IntPtr GetEventHandle();

		/// <summary>
		/// Returns 0 when an event was taken, or a failure code once msTimeout passes with none
		/// queued, so a polling loop ends without exceptions; each event taken must be passed to
		/// FreeEventParams with the same code and parameters.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetEvent(out DsEvCode lEventCode, out int lParam1, out int lParam2, int msTimeout);

		/// <summary>
		/// Blocks up to msTimeout milliseconds and returns the code that ended the wait, e.g. 1 for
		/// EC_COMPLETE; a timeout surfaces as an exception.
		/// </summary>
		int WaitForCompletion(int msTimeout);

		/// <summary>
		/// Takes the raw code, e.g. (int)DsEvCode.EC_REPAINT, which is 5, so that event reaches the
		/// application instead of being handled by the graph.
		/// </summary>
		void CancelDefaultHandling(int lEvCode);

		void RestoreDefaultHandling(int lEvCode);

		void FreeEventParams(DsEvCode lEvCode, int lParam1, int lParam2);
	}

	[ComImport, Guid("56a86899-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMediaFilter : IPersist
	{
		void Stop();

		void Pause();		

		/// <summary>
		/// tStart is the reference-clock time, in 100-nanosecond units, at which stream time zero
		/// begins.
		/// </summary>
		void Run(long tStart);

		/// <summary>
		/// Keeps nonzero success codes, such as the one reporting a transition still in progress,
		/// which an exception-converting declaration would hide.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetState(int dwMilliSecsTimeout, out MediaState pState);

		void SetSyncSource([In] IReferenceClock pClock);

		IReferenceClock GetSyncSource();
	}

	[ComImport, Guid("56a868b2-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IMediaPosition
	{
		/// <summary>
		/// All times are seconds as doubles, so a Duration of 90.5 is one and a half minutes plus
		/// half a second.
		/// </summary>
		double Duration { get; }

		void put_CurrentPosition(double value);

		double get_CurrentPosition();

		double StopTime { get; set; }

		double PrerollTime { get; set; }

		void put_Rate(double value);

		double get_Rate();

		/// <summary>
		/// Returns -1 when seeking is possible and 0 otherwise, so test against zero rather than
		/// for 1.
		/// </summary>
		int CanSeekForward();

		int CanSeekBackward();
	}

	[ComImport, Guid("56a8689a-0ad4-11ce-b03a-0020af0ba770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMediaSample
	{
		/// <summary>
		/// Points into the sample's own buffer, which is valid only while the sample is held; write
		/// at most GetSize bytes and record the filled count with SetActualDataLength.
		/// </summary>
		IntPtr GetPointer();
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetSize();
		void GetTime(out long pTimeStart, out long pTimeEnd);
		void SetTime([In, MarshalAs(UnmanagedType.LPStruct)] OptionalInt64 pTimeStart, 
			[In, MarshalAs(UnmanagedType.LPStruct)] OptionalInt64 pTimeEnd);
		/// <summary>
		/// 0 means true and 1 means false, the reverse of a C-style boolean; IsPreroll and
		/// IsDiscontinuity follow the same rule.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int IsSyncPoint();
		void SetSyncPoint([In, MarshalAs(UnmanagedType.Bool)] bool bIsSyncPoint);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int IsPreroll();
		void SetPreroll([In, MarshalAs(UnmanagedType.Bool)] bool bIsPreroll);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int GetActualDataLength();
		void SetActualDataLength(int len);
		AMMediaType GetMediaType();
		void SetMediaType([MarshalAs(UnmanagedType.LPStruct)] AMMediaType pMediaType);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int IsDiscontinuity();
		void SetDiscontinuity([In, MarshalAs(UnmanagedType.Bool)] bool bDiscontinuity);
		void GetMediaTime(out long pTimeStart, out long pTimeEnd);
		void SetMediaTime([In, MarshalAs(UnmanagedType.LPStruct)] OptionalInt64 pTimeStart, [In, MarshalAs(UnmanagedType.LPStruct)] OptionalInt64 pTimeEnd);
	}

	[ComImport, Guid("36b73880-c2c8-11cf-8b46-00805f6cef60"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMediaSeeking
	{
		/// <summary>
		/// Positions use the current time format, by default 100-nanosecond units, so 5 seconds is
		/// 50,000,000.
		/// </summary>
		SeekingCapabilities GetCapabilities();
	
		void CheckCapabilities([In, Out] ref SeekingCapabilities pCapabilities);

		/// <summary>
		/// Returns 0 when the format is supported and 1 when it is not.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int IsFormatSupported([In] ref Guid pFormat);

		Guid QueryPreferredFormat();

		Guid GetTimeFormat();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int IsUsingTimeFormat([In] ref Guid pFormat);

		void SetTimeFormat([In] ref Guid pFormat);

		long GetDuration();

		long GetStopPosition();

		long GetCurrentPosition();

		void ConvertTimeFormat(out long pTarget, 
			[In] ref Guid pTargetFormat, 
			long Source, 
			[In] ref Guid pSourceFormat);

		/// <summary>
		/// The flags choose absolute, relative or no change for each value; the values are passed
		/// by ref so the filter can write back the actual positions when the flags ask for them.
		/// </summary>
		void SetPositions(ref long pCurrent, SeekingFlags dwCurrentFlags, ref long pStop, SeekingFlags dwStopFlags);

		void GetPositions(out long pCurrent, out long pStop);

		void GetAvailable(out long pEarliest, out long pLatest);

		/// <summary>
		/// 1.0 is normal speed and 2.0 plays twice as fast.
		/// </summary>
		void SetRate(double dRate);

		double GetRate();

		long GetPreroll();
	}

}
