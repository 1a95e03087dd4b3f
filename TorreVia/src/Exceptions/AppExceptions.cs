using System;

namespace TorreVia
{
    // Thrown by the API client, the sign-in service and the view models; caught by the view models and App.

    /// <summary>
    /// The phone has no internet connection.
    /// </summary>
    public class NoInternetException : Exception
    {
        public NoInternetException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The server refused the call: the user no longer has access to the site.
    /// </summary>
    public class NoAccessException : Exception
    {
        public NoAccessException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// No access token could be got without the user: the session has expired.
    /// </summary>
    public class TokenFetchException : Exception
    {
        public TokenFetchException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The item the call was about has been deleted.
    /// </summary>
    public class ItemNoLongerExistsException : Exception
    {
        public ItemNoLongerExistsException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The server answered with a result code the app does not know.
    /// </summary>
    public class ResultOutOfRangeException : Exception
    {
        public ResultOutOfRangeException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The phone has no browser that can show the sign-in pages.
    /// </summary>
    public class SystemBrowserNotAvailableException : Exception
    {
        public SystemBrowserNotAvailableException(string message) : base(message)
        {
        }
    }
}
