namespace ImeSharedInterface
{
    /// <summary>
    /// Win32 operation wrapper
    /// </summary>
    public class Win32
    {
        /// <summary>
        /// This matches the 260-character buffer used for candidate text.
        /// </summary>
        public const int MAX_PATH = 260;
        /// <summary>
        /// This is the success HRESULT value of zero.
        /// </summary>
        public const int S_OK = 0x0;
    }
}
