/*
 * Signals that no network interface is available, and BFSignIn throws it before contacting
 * Facebook.
 */
using System;

namespace FacebookUploader.Common
{
    class NetworkException : Exception
    {

        public NetworkException()
        {
        }

        public NetworkException(String message)
            : base(message)
        {
        }
    }
}
