using System;

namespace NORLEVEL
{
    /// <summary>
    /// An error reported by the AMC service (WinError with a non-zero ErrorCode).
    /// </summary>
    public class HostException : Exception
    {
        public int ErrorCode { get; }

        public HostException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
