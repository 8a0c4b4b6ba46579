namespace Ionic.Zlib
{
    public static class ZlibConstants
    {
        /// <summary>
        /// 15 bits gives a 2^15 = 32768-byte window.
        /// </summary>
        public const int WindowBitsMax = 15; /* 32K LZ77 window */
        public const int WindowBitsDefault = WindowBitsMax;

        /// <summary>
        /// Zero and positive codes report status. Negative codes are errors.
        /// </summary>
        public const int Z_OK = 0;
        public const int Z_STREAM_END = 1;
        public const int Z_NEED_DICT = 2;
        public const int Z_STREAM_ERROR = -2;
        public const int Z_DATA_ERROR = -3;
        public const int Z_BUF_ERROR = -5;

        /// <summary>
        /// Default working buffer is 16384 bytes. Sizes below 1024 are not meant to be used.
        /// </summary>
        public const int WorkingBufferSizeDefault = 16384;
        public const int WorkingBufferSizeMin = 1024;
    }

    public enum FlushType
    {
        None,
        Partial,
        Sync,
        Full,
        Finish
    }

    /// <summary>
    /// Names alias shared values: None and Level0 are both 0, and Default and Level6 are both 6. A
    /// switch can list only one name per value.
    /// </summary>
    public enum CompressionLevel
    {
        None = 0,

        Level0 = 0,

        BestSpeed = 1,

        Level1 = 1,

        Level2 = 2,

        Level3 = 3,

        Level4 = 4,

        Level5 = 5,

        Default = 6,

        Level6 = 6,

        Level7 = 7,

        Level8 = 8,

        BestCompression = 9,

        Level9 = 9
    }

    public enum CompressionStrategy
    {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2
    }

    /// <summary>
    ///  Describes how a flushing operation should proceed.
    /// </summary>
    internal enum BlockState
    {
        NeedMore, // block not completed, need more input or more output
        BlockDone, // block flush performed
        FinishStarted, // finish started, need only more output at next deflate
        FinishDone // finish done, accept no more input or output
    };

    internal enum DeflateFlavor { Store, Fast, Slow }

    /// <summary>
    /// Explicit, distinct values, so no flavor is 0.
    /// </summary>
    internal enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }

    public enum CompressionMode
    {
        Compress,
        Decompress
    }

}
