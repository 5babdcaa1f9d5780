namespace WelneTro
{
    /// <summary>
    /// @enum Z_ReturnCode
    /// @brief Z_stream.h中定义的zlib返回值定义.
    /// Error codes for the compression/decompression functions. Negative
    /// values are errors, positive values are used for special but normal events.
    /// @
    /// </summary>
    public enum ZipResultCode
    {
        /// <summary>
        /// Values mirror zlib's native return codes so the int returned by compress and uncompress
        /// can be cast directly; renumbering would break that cast.
        /// </summary>
        OK = 0,  ///< The operation completed successfully. @
        StreamEnd = 1, ///< End of stream. @
        NeedDict = 2,  ///< Dictionary need. @
        ErrNO = -1, ///< An error in filesystem occured, check errno. @
        StreamError = -2, ///< The stream structure was inconsistent (e.g. next_in or next_out was NULL). @
        DataError = -3, ///< The input data was corrupted(input stream not conforming to the zlib format or incorrect check value). @
        MemError = -4, // There was not enough memory. @
        /// <summary>
        /// compress and uncompress return this when the destination buffer is too small for the
        /// output.
        /// </summary>
        BufError = -5, ///< No progress is possible(for example avail_in or avail_out was zero). @
        VersionError = -6, ///< The version is incompatible. @
    }
}
