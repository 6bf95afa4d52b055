// Stand-in for the social network API library's ("Facebook Developer Toolkit") error type: an error
// reported by the social-network stand-in (invalid session, bad query, missing data file).
using System;

namespace Facebook.Utility
{
    public class FacebookException : Exception
    {
        // 190: the session's access token is not the account's; 601: the query could not be parsed;
        // 1: the stand-in's data could not be read.
        public int ErrorCode { get; private set; }

        public FacebookException(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
