/*
 * Holds the application's OAuth settings, which BFSignIn reads both to build the login URL and to
 * request the access token. ReturnUrl appears in both requests, while ClientSecret is sent only in
 * the token request.
 */
using System;

namespace FacebookUploader.Common
{
    public class OAuthEndpointInfo
    {
        private Uri returnUrl;
        private string clientID;
        private string clientSecret;
        private string scopes;

        public Uri ReturnUrl
        {
            get { return returnUrl; }
            set { returnUrl = value; }
        }

        public string ClientID
        {
            get { return clientID; }
            set { clientID = value; }
        }

        public string ClientSecret
        {
            get { return clientSecret; }
            set { clientSecret = value; }
        }

        public string Scopes
        {
            get { return scopes; }
            set { scopes = value; }
        }
    }
}
