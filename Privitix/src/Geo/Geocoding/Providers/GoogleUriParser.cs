using System;
using System.IO;
using System.Text;
using NLog;

namespace Privitix.Geo.Geocoding.Providers
{
    /// <summary>
    /// This class is useful for interfacing Google Maps API services.
    /// </summary>
    public class GoogleUriParser
    {
        /// <summary>
        /// Indicates if the Google API account type is free, premier or Google API for Work (retail).
        /// </summary>
        public enum AccountType { 
            /// <summary>
            /// Google Maps API for free users.
            /// </summary>
            Free, 
            /// <summary>
            /// Google Maps API premier customers.
            /// </summary>
            Premier,
            /// <summary>
            /// Google Maps API for Work customers.
            /// </summary>
            Retail 
        };

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        // Map key, holds the premier client ID when it starts with "gme-"
        private string m_strGMapKey;
        // Geocoding API key used by the free API
        private string m_strGMapGeocodingKey;
        // premium API signing key
        private string m_strGMapPremierKey;
        // Private key for Google API for Work (aka retail) location aware requests.
        private string m_strGMapRetailKey;

        private GeocodeContext m_geocodeContext;

        private GoogleUriParser() { }

        /// <summary>
        /// Get the current account type.
        /// </summary>
        public GoogleUriParser.AccountType Account
        {
            get
            {
                // A retail key wins over premier settings, and premier only applies when the
                // checks in IsPremierAccount pass; everything else falls back to free.
                if (!string.IsNullOrEmpty(m_strGMapRetailKey))
                    return AccountType.Retail;
                else if (IsPremierAccount())
                    return AccountType.Premier;
                else
                    return AccountType.Free;
            }
        }

        /// <summary>
        /// Create a new account type object
        /// </summary>
        public GoogleUriParser(GeocodeContext context, string strGMapKey, string strGMapGeocodingKey, string strGMapPremierKey)
            : this(context, strGMapKey, strGMapGeocodingKey, strGMapPremierKey, null) {
        }

        /// <summary>
        /// Create a new account type object
        /// </summary>
        public GoogleUriParser(GeocodeContext context, string strGMapKey, string strGMapGeocodingKey, string strGMapPremierKey, string strGMapRetailKey)
        {
            // The context is needed later for the language parameter on every request.
            if (context == null)
                throw new System.ArgumentException("GeocodeContext can not be null");
            m_geocodeContext = context;
            m_strGMapKey = strGMapKey;
            m_strGMapGeocodingKey = strGMapGeocodingKey;
            m_strGMapPremierKey = strGMapPremierKey;
            m_strGMapRetailKey = strGMapRetailKey;
        }

        /// <summary>
        /// Builds a geocode request URI from the specified search string.
        /// </summary>
        /// <param name="strURL">The host of the Google URI.</param>
        /// <param name="strQuery">The search string.</param>
        /// <returns>A URI string.</returns>
        public string CreateGeocodeRequestUri(string strURL, string strQuery)
        {
            return CreateGeocodeRequestUri(strURL, strQuery, Account);
        }

        /// <summary>
        /// Builds a geocode request URI from the specified search string.
        /// </summary>
        /// <param name="strURL">The host of the Google URI.</param>
        /// <param name="strQuery">The search string.</param>
        /// <param name="account">Value indicating account premier account or not.</param>
        /// <returns>A URI string.</returns>
        public string CreateGeocodeRequestUri(string strURL, string strQuery, AccountType account)
        {
            switch(account)
            {
                case AccountType.Premier:
                    return CreatePremierGeocodeRequestUri(strURL, strQuery);
                case AccountType.Retail:
                    return CreateRetailGeocodeRequestUri(strURL, strQuery);
                default:                
                    // Free
                    return CreateNonPremierGeocodeRequestUri(strURL, strQuery);
            }
        }

        ///<summary>
        /// Creates a geocode request URI using a Google API for Work (aka retail) private key.
        ///</summary>
        ///<param name="strUrl">Geocode URL without parameters</param>
        ///<param name="strGeocodeQuery">The geocode query string.</param>
        ///<returns>The geocode request URL including all necessary parameters.</returns>
        protected virtual string CreateRetailGeocodeRequestUri(string strUrl, string strGeocodeQuery)
        {
            // The retail path calls a local handler under strUrl rather than the mapping service,
            // and it is not signed.
            return strUrl + "/Services/GeocodingRetail.ashx?op=geocode" +
                "&key=" + Privitix.Web.Url.UrlEncode(m_strGMapRetailKey) +
                "&query=" + Privitix.Web.Url.UrlEncode(strGeocodeQuery) +
                m_GetCommonRequestParameters();
        }

        ///<summary>
        /// Creates a geocode request URI with a signature appended to the end of the URI.
        ///</summary>
        ///<param name="strUrl">Geocode URL without parameters.</param>
        ///<param name="strGeocodeQuery">The geocode query string.</param>
        ///<returns>The geocode request URL including all necessary parameters.</returns>
        ///<remarks>An invalid signature will cause the geocode request to be rejected.</remarks>
        protected virtual string CreatePremierGeocodeRequestUri(string strUrl, string strGeocodeQuery)
        {
            string reqUrl = strUrl;
            string data = "address=" + Privitix.Web.Url.UrlEncode(strGeocodeQuery) + m_GetCommonRequestParameters();
            // A "?" is added only when missing, so a base URL that already ends in "?" does not
            // get a second one.
            if (!reqUrl.EndsWith("?"))
            {
                reqUrl += "?";
            }

            reqUrl += data;
            // The argument is ignored by m_GetPremierClientID, which always reads m_strGMapKey.
            string clientId = m_GetPremierClientID(m_strGMapKey);
            if (string.IsNullOrEmpty(clientId))
            {
                m_nlog.Error("The gmapkey does not start with \"gme-\" and is thus not a premier Client ID");
            }
            else
            {
                // The client parameter must be added before signing because the signature covers
                // the whole path and query.
                string strPreviousReqUrl = (reqUrl + "&client=" + clientId);
                try
                {
                    string aesKey = Privitix.Directory.CryptoHelper.GetSystemAESKey();
                    string privateKey = Privitix.Crypto.AESCrypto.Decrypt(m_strGMapPremierKey, aesKey);
                    // If decryption or signing throws, reqUrl keeps its unsigned form without the
                    // client parameter, so the caller gets a plain address query.
                    strPreviousReqUrl = Sign(strPreviousReqUrl, privateKey);
                    reqUrl = strPreviousReqUrl;
                }
                catch
                {
                    m_nlog.Error("Error using the Google Maps API Premier private key to sign the request URL. Make sure that the Google Maps API keys have been entered correctly in SiteAdmin.");
                }
            }

            return reqUrl;
        }

        /// <summary>
        /// Creates a geocode request URI instructed to use the free API.
        /// </summary>
        /// <param name="strUrl">Google request URL.</param>
        /// <param name="strGeocodeQuery">Search string.</param>
        /// <returns>A request Uri string.</returns>
        protected virtual string CreateNonPremierGeocodeRequestUri(string strUrl, string strGeocodeQuery)
        {
            string reqUrl = strUrl;
            // Geocoding API key may be empty when account is free.
            string quest = "address=" + Privitix.Web.Url.UrlEncode(strGeocodeQuery) + m_GetCommonRequestParameters();
            // The free key is appended without URL encoding, so it is expected to hold only
            // URL-safe characters.
            if (!string.IsNullOrEmpty(m_strGMapGeocodingKey))
                quest += "&key=" + m_strGMapGeocodingKey;
            
            if (!reqUrl.EndsWith("?"))
            {
                reqUrl += "?";
            }

            return reqUrl + quest;
        }

        /// <summary>
        /// Builds a reverse geocode request URI from the specified position
        /// </summary>
        /// <param name="strURL">The host of the Google URI.</param>
        /// <param name="position">Position to geocode.</param>
        /// <returns>A request Uri string.</returns>
        public string CreateReverseGeocodeRequestUri(string strURL, Position position)
        {
            return CreateReverseGeocodeRequestUri(strURL, position, Account);
        }

        /// <summary>
        /// Builds a reverse geocode request URI from the specified position
        /// </summary>
        /// <param name="strURL">The host of the Google URI.</param>
        /// <param name="position">Position to geocode.</param>
        /// <param name="account">Value indicating a premier account or not.</param>
        /// <returns>A request Uri string.</returns>
        public string CreateReverseGeocodeRequestUri(string strURL, Position position, AccountType account)
        {
            switch (account)
            {
                case AccountType.Premier:
                    return CreatePremierReverseGeocodeRequestUri(strURL, position);
                case AccountType.Retail:
                    return CreateRetailReverseGeocodeRequestUri(strURL, position);
                default:
                    // Free
                    return CreateNonPremierReverseGeocodeRequestUri(strURL, position);
            }
        }

        ///<summary>
        /// Creates a reverse geocode request URI using Google API for Work (aka retial) privat key.
        ///</summary>
        ///<param name="strUrl">Geocode URL without parameters</param>
        ///<param name="position">The position to reverse geocode.</param>
        ///<returns>The geocode request URL including all necessary parameters.</returns>
        protected virtual string CreateRetailReverseGeocodeRequestUri(string strUrl, Position position)
        {
            return strUrl + "/Services/GeocodingRetail.ashx?op=reversegeocode" +
                "&key=" + Privitix.Web.Url.UrlEncode(m_strGMapRetailKey) +
                "&latitude=" + position.Latitude.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) +
                "&longitude=" + position.Longitude.ToString(System.Globalization.NumberFormatInfo.InvariantInfo) +
                m_GetCommonRequestParameters();
        }

        ///<summary>
        /// Creates a reverse geocode request URI with a signature appended to the end of the URI.
        ///</summary>
        ///<param name="strUrl">The URL string to use.</param>
        ///<param name="position">The position to reverse geocode.</param>
        ///<returns>A reverse geocode request URI string.</returns>
        protected virtual string CreatePremierReverseGeocodeRequestUri(string strUrl, Position position)
        {
            // An empty string is returned when strUrl or position is null; callers receive no
            // exception.
            string strReverseGeocodeRequestUri = "";
            if (strUrl != null && position != null)
            {
                string query = "latlng=" + position.Latitude.ToString(System.Globalization.NumberFormatInfo.InvariantInfo)
                    + "," + position.Longitude.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                query += m_GetCommonRequestParameters();
                if (!strUrl.EndsWith("?"))
                {
                    strUrl += "?";
                }

                strReverseGeocodeRequestUri = strUrl + query;
                string clientId = m_GetPremierClientID(m_strGMapKey);
                // Unlike the geocode variant, this also requires a premier key before signing, and
                // otherwise returns the unsigned URI.
                if (!string.IsNullOrEmpty(clientId) && !string.IsNullOrEmpty(m_strGMapPremierKey))
                {
                    string httpReverseGeocodeRequestUri = strReverseGeocodeRequestUri + "&client=" + clientId;
                    try
                    {
                        string aesKey = Privitix.Directory.CryptoHelper.GetSystemAESKey();
                        string privateKey = Privitix.Crypto.AESCrypto.Decrypt(m_strGMapPremierKey, aesKey);
                        httpReverseGeocodeRequestUri = Sign(httpReverseGeocodeRequestUri, privateKey);
                        strReverseGeocodeRequestUri = httpReverseGeocodeRequestUri;
                    }
                    catch
                    {
                        m_nlog.Error("Error using the Google Maps API Premier private key to sign the request URL. Make sure that the Google Maps API Premier private key has been entered correctly in SiteAdmin.");
                    }
                }
                else
                {
                    m_nlog.Error("Can not create premier request URI bacause the gmapkey setting is not a Client ID (does not start with \"gme-\"");
                }
            }
            else
            {
                m_nlog.Error("Parameters strUrl or position can not be null. A reverse geocode request URI can not be created.");
            }

            return strReverseGeocodeRequestUri;
        }

        /// <summary>
        /// Constructs a reverse geocoder request URI instructed to use the free API.
        /// </summary>
        /// <param name="strUrl">Google request URL.</param>
        /// <param name="position">The position to reverse geocode.</param>
        /// <returns>A reverse geocode request URI string.</returns>
        protected virtual string CreateNonPremierReverseGeocodeRequestUri(string strUrl, Position position)
        {
            string strReverseGeocodeRequestUri = "";
            if (strUrl != null && position != null)
            {
                string query = "latlng=" + position.Latitude.ToString(System.Globalization.NumberFormatInfo.InvariantInfo)
                    + "," + position.Longitude.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                query += m_GetCommonRequestParameters();

                if (!string.IsNullOrEmpty(m_strGMapGeocodingKey))
                    query = query + "&key=" + m_strGMapGeocodingKey;

                if (!strUrl.EndsWith("?"))
                {
                    strUrl += "?";
                }
                strReverseGeocodeRequestUri = strUrl + query;
            }
            else
            {
                m_nlog.Error("Parameters strUrl or position can not be null. A reverse geocode request URI can not be created.");
            }

            return strReverseGeocodeRequestUri;
        }

        /// <summary>
        /// Gets the Premier ClientID, will return an empty string is strGMapKey does not start with "gme-"
        /// </summary>
        /// <param name="strGMapKey">The Premier Map Key (starts with "gme-")</param>
        /// <returns>The Premier Client ID</returns>
        private string m_GetPremierClientID(string strGMapKey)
        {
            string strGoogleClientID = "";
            // The parameter is ignored; the field m_strGMapKey is always used.
            if (!string.IsNullOrEmpty(m_strGMapKey))
            {
                strGoogleClientID = m_strGMapKey;
                // A key such as "x?client=gme-abc&y=1" first gives "gme-abc&y=1", then the "&"
                // split gives "gme-abc".
                if (strGoogleClientID.Contains("client="))
                {
                    string tmp = strGoogleClientID.Substring(strGoogleClientID.IndexOf("client="));
                    string[] tmpSplit = tmp.Split(new char[] { '=' });
                    if (tmpSplit.Length >= 2)
                    {
                        strGoogleClientID = tmpSplit[1];
                    }
                }

                if (strGoogleClientID.Contains("&"))
                {
                    string[] temp = strGoogleClientID.Split(new char[] { '&' });
                    strGoogleClientID = temp[0];
                }

                // Anything that fails the premier key test becomes empty, which callers read as
                // "no premier client ID".
                if (!Privitix.Web.Map.Google.GMapKey.IsPremierGMapKey(strGoogleClientID))
                    strGoogleClientID = "";
            }
            else
            {
                m_nlog.Error("The gmapkey does not start with \"gme-\" and is therefor not a premier Client ID. Please use Site Administration application to enter corrent Google API keys.");
            }

            return strGoogleClientID;
        }

        /// <summary>
        /// Checks if the current Google geocode configuration supports premier accounts.
        /// </summary>
        /// <returns>true if premier account is supported; false if free account.</returns>
        public bool IsPremierAccount()
        {
            bool bReturnValue = false;
            if (!string.IsNullOrEmpty(m_strGMapPremierKey))
            {
                // If there also exists a GMapKey we assume that it's a premier 'free' client id acount
                string strGoogleClientID = m_GetPremierClientID(m_strGMapKey);
                if (string.IsNullOrEmpty(strGoogleClientID))
                {
                    m_nlog.Error("The premium account can not be used because Google keys do not have the expected values. The setting \"gmappremierkey\" is used but the setting \"gmapkey\" does not start with \"gme-\". Please go to the Maps tab in the Site Administration application and enter the correct Google keys.");
                }
                else
                {
                    try
                    {
                        // This is a dummy URL; it is signed only to check that the premier key
                        // decrypts and decodes, and the result is thrown away.
                        string strNewURLGeocode = "http://someurl.com";
                        string cryptKey = Privitix.Directory.CryptoHelper.GetSystemAESKey();
                        string privateKey = Privitix.Crypto.AESCrypto.Decrypt(m_strGMapPremierKey, cryptKey);
                        strNewURLGeocode = Sign(strNewURLGeocode, privateKey);
                        bReturnValue = true;
                    }
                    catch
                    {
                        m_nlog.Error("Error using the Google Maps API Premier private key to sign the request URL. Make sure that the Google Maps API Premier private key has been entered correctly in SiteAdmin.");
                    }
                }   
            }
            else
            {
                // A gme- map key without a premier key is logged as a misconfiguration but still
                // counts as free.
                if (!string.IsNullOrEmpty(m_strGMapKey))
                {
                    string strGoogleClientID = m_GetPremierClientID(m_strGMapKey);
                    if (!string.IsNullOrEmpty(strGoogleClientID))
                    {
                        m_nlog.Error("The premium account can not be used because Google keys do not have the expected values. The setting \"gmapkey\" has a gme- value but the setting \"gmappremierkey\" has no value. Please go to the Maps tab in the Site Administration application and enter the correct Google keys.");
                    }
                }
            }

            return bReturnValue;
        }

        /// <summary>
        /// Computes the URI-safe signature of a URI using an HMAC hash.
        /// </summary>
        /// <param name="url">The full original URL, ending with an empty API key and a valid client ID.</param>
        /// <param name="keyString">The URL-safe Base64 private key string.</param>
        /// <returns>The passed URL, appended with a signature.</returns>
        /// <example>MapsPremier.Sign("http://maps.google.com/maps/geo?q=google&output=csv&key=abcdefg&client=cl", "wxyz123abc")</example>
        ///<remarks>To learn more about how to generate a real Google Maps Premier signature,
        ///see this <see href="http://code.google.com/apis/maps/documentation/premier_auth.html#Signing_Requests">webpage</see></remarks>
        public string Sign(string url, string keyString)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();

            // converting key to bytes will throw an exception, need to replace '-' and '_' characters first.
            string usablePrivateKey = keyString.Replace("-", "+").Replace("_", "/");
            byte[] privateKeyBytes = Convert.FromBase64String(usablePrivateKey);
            // Only the path and query are signed; scheme and host are left out of the hash.
            Uri uri = new Uri(url);
            byte[] encodedPathAndQueryBytes = encoding.GetBytes(uri.LocalPath + uri.Query);

            // compute the hash
            System.Security.Cryptography.HMACSHA1 algorithm = new System.Security.Cryptography.HMACSHA1(privateKeyBytes);
            byte[] hash = algorithm.ComputeHash(encodedPathAndQueryBytes);

            // convert the bytes to string and make url-safe by replacing '+' and '/' characters
            string signature = Convert.ToBase64String(hash).Replace("+", "-").Replace("/", "_");

            // Add the signature to the existing URI.
            return url + "&signature=" + signature;
        }

        /// <summary>
        /// Returns common parameters that are language (and UI) related.
        /// </summary>
        private string m_GetCommonRequestParameters()
        {
            // Every builder calls this, so the language is part of every request and is included
            // in the signed text.
            return "&language=" + m_geocodeContext.LanguageKey;
        }

        /// <summary>
        /// Removes a name-value-pair without its value (i.e. ending with "=")
        /// </summary>
        /// <param name="strParameter">The parameter name to remove, the string does not have to end with "=".</param>
        /// <param name="strTargetString">The query string (query string starts with "?")</param>
        /// <returns>The query string with the parameter removed</returns>
        private string m_RemoveParameter(string strParameter, string strTargetString)
        {
            if (strParameter != null && strTargetString != null)
            {
                // In this branch only the parameter length is cut, so "?" is kept and the cut
                // starts one character late.
                if (strTargetString.StartsWith("?" + strParameter))
                {
                    strTargetString = strTargetString.Substring(strParameter.Length);
                }
                else if (strTargetString.Contains("&" + strParameter))
                {
                    // As long as it contains another this value
                    while (strTargetString.Contains("&" + strParameter))
                    {
                        string[] tmpSplit = strTargetString.Split(new char[] { '&' });
                        for (int i = 0; i < tmpSplit.Length; i++)
                        {
                            if (tmpSplit[i].StartsWith(strParameter))
                            {
                                // The "-1" also removes the "&" before the parameter.
                                strTargetString = strTargetString.Remove(strTargetString.IndexOf(strParameter) - 1, (tmpSplit[i].Length + 1));
                                break;
                            }
                        }
                    }

                }
            }
            return strTargetString;
        }
    }
}
