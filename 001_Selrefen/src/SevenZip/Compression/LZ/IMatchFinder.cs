/*
 * Internal LZ match-finder contract on IInWindowStream: Create takes history and buffer sizes;
 * GetLongestMatch fills a distances array.
 */
using System;

namespace SevenZip.Compression.LZ
{
    interface IMatchFinder : IInWindowStream
    {
        void Create(UInt32 historySize, UInt32 keepAddBufferBefore,
                    UInt32 matchMaxLen, UInt32 keepAddBufferAfter);
        UInt32 GetLongestMatch(UInt32[] distances);
        void DummyLongestMatch();
    };
}
