using System;
using System.Collections.Generic;

namespace FgwSkyDrive
{
    /// <summary>
    /// Session information for the Live Connect signed in user. 
    /// </summary>
    public class LiveConnectSession
    {
        /// <summary>
        /// The Live Connect access token for the signed-in user. 
        /// </summary>
        public string AccessToken { get; internal set; }

        /// <summary>
        /// Web authentication token. 
        /// </summary>
        public string AuthenticationToken { get; internal set; }

        /// <summary>
        /// Date and time when the current access token will expire. 
        /// </summary>
        public DateTimeOffset Expires { get; internal set; }

        /// <summary>
        /// The Live Connect refresh token for the signed-in user. 
        /// </summary>
        public string RefreshToken { get; internal set; }

        /// <summary>
        /// The permission scopes that your app requested were granted by the user. 
        /// </summary>
        public IEnumerable<string> Scopes { get; internal set; }
    }
}
