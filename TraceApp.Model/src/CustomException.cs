using System;

namespace TraceApp.Model.CustomException
{
    /// <summary>
    /// The installed version could not be compared with the latest one in the store.
    /// </summary>
    public class LatestVersionException : Exception
    {
        public LatestVersionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
