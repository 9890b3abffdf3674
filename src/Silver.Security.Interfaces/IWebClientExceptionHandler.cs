using System;

namespace Silver.Security.Interfaces
{
    /// <summary>
    /// Told by the web clients about every failed outgoing call.
    /// </summary>
    public interface IWebClientExceptionHandler
    {
        void HandleException(Uri uri, Exception exception);
    }
}
