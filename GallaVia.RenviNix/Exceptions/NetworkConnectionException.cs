using System;

namespace GallaVia.RenviNix.Exceptions
{
    /// <summary>
    /// Raised when the service cannot be reached.
    /// </summary>
    public class NetworkConnectionException : InvalidOperationException
    {
        public NetworkConnectionException()
        {
        }

        public NetworkConnectionException(String message)
            : base(message)
        {
        }
    }
}
