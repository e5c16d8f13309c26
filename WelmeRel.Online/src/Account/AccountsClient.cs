/*
 * Keeps a cache of credit accounting clients, one per service id and API key, that spend credits
 * locally and report them in batches to a remote accounts service over JSON web requests. A static
 * registry maps each service id to an AccountsClientManager. Each manager maps an API key to one
 * shared AccountsClient and owns a timer that flushes clients whose last server contact is older
 * than their time threshold. Callers get a client through the static GetClient overloads, then
 * call CanSpendCredits, TrySpendCredits or SpendCredits. Spends build up in a local counter until
 * it passes LocalCreditThreshold or the timer fires, and Flush then sends the total
 * asynchronously, while server answers refresh the cached remaining credits and
 * LastServerInteraction. Both registries use reader/writer locks: a lookup under the reader lock,
 * then a re-check under the writer lock before anything is added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Timers;
using Privitix.Directory;
using Privitix.Threading;
using Privitix.Web.Services.Json;
using Jayrock.Json;
using Jayrock.Json.Conversion;

namespace WelmeRel.Online.Account
{
    public class AccountsClient
    {
        #region classes
        /// <summary>
        /// Holds the clients of one service id, keyed by API key. A client is created on the first
        /// request for its key and is then shared by every caller using that key, so settings
        /// passed to a later GetClient overwrite those of the shared instance.
        /// </summary>
        private class AccountsClientManager : IDisposable
        {
            /// <summary>
            /// Passed to every client this manager creates, which sends it to the server as
            /// serviceId.
            /// </summary>
            private readonly string _serviceId;
            private readonly Dictionary<string, AccountsClient> _registry;
            /// <summary>
            /// Begins at 5000 ms but is only started once a client is registered;
            /// UpdateTickerIntervalAndStart resizes and starts it.
            /// </summary>
            private System.Timers.Timer _ticker;
            /// <summary>
            /// Guards _registry: the timer callback reads under the reader lock, while GetClient
            /// and RemoveClient add or remove under the writer lock.
            /// </summary>
            private ReaderWriterLock _lock;

            public AccountsClientManager(string serviceId)
            {
                _serviceId = serviceId;
                _registry = new Dictionary<string,AccountsClient>();
                _ticker = new System.Timers.Timer(5000);
                _ticker.Elapsed += new ElapsedEventHandler(_ticker_Elapsed);
                _lock = new ReaderWriterLock();
            }

            /// <summary>
            /// Runs on a timer thread and flushes every registered client whose time since
            /// LastServerInteraction is past its threshold. Flush does nothing for a client with no
            /// locally spent credits. Exceptions thrown during the scan are swallowed here.
            /// </summary>
            void _ticker_Elapsed(object sender, ElapsedEventArgs e)
            {
                try
                {
                    using (TimedReaderWriterLock.ReaderLock(_lock))
                    {
                        foreach (KeyValuePair<string, AccountsClient> ac in _registry)
                        {
                            if (ac.Value != null)
                            {
                                // Threshold less half a second: for example, TimeThresholdSeconds
                                // 15 flushes once more than 14500 ms have passed since the last
                                // server answer.
                                if ((DateTime.UtcNow - ac.Value.LastServerInteraction).TotalMilliseconds > ((ac.Value.TimeThresholdSeconds * 1000) - 500))
                                {
                                    ac.Value.Flush();
                                }
                            }
                        }
                    }
                }
                catch
                { }
            }

            /// <summary>
            /// Sets the interval to the largest TimeThresholdSeconds among registered clients and
            /// never below 5 seconds, whatever the variable name suggests. For example, thresholds
            /// 15 and 30 give 30000 ms, and thresholds 2 and 3 give 5000 ms. Callers hold the
            /// writer lock.
            /// </summary>
            private void UpdateTickerIntervalAndStart()
            {
                int min = 5;

                foreach (AccountsClient value in _registry.Values)
                {
                    if (value.TimeThresholdSeconds > min)
                    {
                        min = value.TimeThresholdSeconds;
                    }
                }


                // Only touches the interval when it differs, so an unchanged interval leaves the
                // running timer's countdown alone.
                if (Convert.ToInt32(_ticker.Interval) != (min * 1000))
                {
                    if (_ticker.Enabled)
                    {
                        _ticker.Stop();
                    }
                    
                    _ticker.Interval = min * 1000;

                }

                if (!_ticker.Enabled)
                {
                    _ticker.Start();
                }

            }

            /// <summary>
            /// Returns the shared client for apiKey, creating one with the site-settings endpoint
            /// and default thresholds if absent. The reader lock is released before the writer lock
            /// is taken, so the key is checked again in case another thread added it in between.
            /// </summary>
            public AccountsClient GetClient(String apiKey)
            {
                using (TimedReaderWriterLock.ReaderLock(_lock))
                {
                    if (_registry.ContainsKey(apiKey))
                    {
                        return _registry[apiKey];
                    }
                }

                using (TimedReaderWriterLock.WriterLock(_lock))
                {
                    if (_registry.ContainsKey(apiKey))
                    {
                        return _registry[apiKey];
                    }
                    _registry[apiKey] = new AccountsClient(_serviceId, apiKey);
                    UpdateTickerIntervalAndStart();
                    return _registry[apiKey];
                }
            }

            /// <summary>
            /// Reuses an existing client and replaces its Endpoint if it differs; the new endpoint
            /// then applies to every holder of that client.
            /// </summary>
            public AccountsClient GetClient(String apiKey, string endpoint)
            {
                using (TimedReaderWriterLock.ReaderLock(_lock))
                {
                    if (_registry.ContainsKey(apiKey) 
                        && endpoint == _registry[apiKey].Endpoint
                    )
                    {
                        return _registry[apiKey];
                    }
                }

                using (TimedReaderWriterLock.WriterLock(_lock))
                {
                    if (_registry.ContainsKey(apiKey))
                    {
                        if (_registry[apiKey].Endpoint != endpoint)
                        {
                            _registry[apiKey].Endpoint = endpoint;
                        }
                        return _registry[apiKey];
                    }
                    _registry[apiKey] = new AccountsClient(_serviceId, apiKey, endpoint);
                    UpdateTickerIntervalAndStart();
                    return _registry[apiKey];
                }
            }

            /// <summary>
            /// Only a change of TimeThresholdSeconds resizes the timer, since the credit threshold
            /// plays no part in the interval.
            /// </summary>
            public AccountsClient GetClient(string apiKey, int creditThreshold, int timeFlushThresholdSeconds)
            {
                using (TimedReaderWriterLock.ReaderLock(_lock))
                {
                    if (_registry.ContainsKey(apiKey) 
                        && _registry[apiKey].LocalCreditThreshold == creditThreshold
                        && _registry[apiKey].TimeThresholdSeconds == timeFlushThresholdSeconds
                    )
                    {
                        return _registry[apiKey];
                    }
                }

                using (TimedReaderWriterLock.WriterLock(_lock))
                {
                    if (_registry.ContainsKey(apiKey))
                    {
                        if (_registry[apiKey].LocalCreditThreshold != creditThreshold)
                        {
                            _registry[apiKey].LocalCreditThreshold = creditThreshold;
                        }

                        if (_registry[apiKey].TimeThresholdSeconds != timeFlushThresholdSeconds)
                        {
                            _registry[apiKey].TimeThresholdSeconds = timeFlushThresholdSeconds;
                            UpdateTickerIntervalAndStart();
                        }
                        return _registry[apiKey];
                    }
                    _registry[apiKey] = new AccountsClient(_serviceId, apiKey, creditThreshold, timeFlushThresholdSeconds);
                    UpdateTickerIntervalAndStart();
                    return _registry[apiKey];
                }
            }

            /// <summary>
            /// The read path needs all three settings to match. On a mismatch, the writer path
            /// updates whichever settings differ on the existing instance rather than replacing it.
            /// </summary>
            public AccountsClient GetClient(string apiKey, string endpoint, int creditThreshold, int timeFlushThresholdSeconds)
            {
                using (TimedReaderWriterLock.ReaderLock(_lock))
                {
                    if (_registry.ContainsKey(apiKey)
                        && _registry[apiKey].Endpoint == endpoint
                        && _registry[apiKey].LocalCreditThreshold == creditThreshold
                        && _registry[apiKey].TimeThresholdSeconds == timeFlushThresholdSeconds
                    )
                    {
                        return _registry[apiKey];
                    }
                }

                using (TimedReaderWriterLock.WriterLock(_lock))
                {
                    if (_registry.ContainsKey(apiKey))
                    {
                        if (_registry[apiKey].Endpoint != endpoint)
                        {
                            _registry[apiKey].Endpoint = endpoint;
                        }
                        if (_registry[apiKey].LocalCreditThreshold != creditThreshold)
                        {
                            _registry[apiKey].LocalCreditThreshold = creditThreshold;
                        }

                        if (_registry[apiKey].TimeThresholdSeconds != timeFlushThresholdSeconds)
                        {
                            _registry[apiKey].TimeThresholdSeconds = timeFlushThresholdSeconds;
                            UpdateTickerIntervalAndStart();
                        }
                        return _registry[apiKey];
                    }
                    _registry[apiKey] = new AccountsClient(_serviceId, apiKey, endpoint, creditThreshold, timeFlushThresholdSeconds);
                    UpdateTickerIntervalAndStart();
                    return _registry[apiKey];
                }
            }

            /// <summary>
            /// Removes the client for apiKey; Flush is not called on the removed client.
            /// </summary>
            public void RemoveClient(string apiKey)
            {
                using (TimedReaderWriterLock.ReaderLock(_lock))
                {
                    if (!_registry.ContainsKey(apiKey))
                    {
                        return;
                    }

                }
                using (TimedReaderWriterLock.WriterLock(_lock))
                {
                    if (!_registry.ContainsKey(apiKey))
                    {
                        return;
                    }
                    _removeClient(apiKey);
                }
            }

            /// <summary>
            /// Expects the writer lock to be held. With no clients left, the timer stops and goes
            /// back to its 5000 ms starting interval; otherwise the interval is recomputed from the
            /// remaining clients.
            /// </summary>
            private void _removeClient(string apiKey)
            {
                _registry.Remove(apiKey);
                if (_registry.Count == 0)
                {
                    _ticker.Stop();
                    _ticker.Interval = 5000;
                }
                else
                {
                    UpdateTickerIntervalAndStart();
                }
            }

            /// <summary>
            /// Stops the timer and drops the reference; the registry is left as it is.
            /// </summary>
            public void Dispose()
            {
                if (_ticker != null)
                {
                    _ticker.Stop();
                    _ticker = null;
                }
            }
        }
        #endregion

        #region Singleton
        /// <summary>
        /// Managers keyed by service id. A manager is created on the first GetClient for its
        /// service, and TeardownClient does not remove it.
        /// </summary>
        private static Dictionary<string, AccountsClientManager> clientsRegistry = new Dictionary<string, AccountsClientManager>();
        /// <summary>
        /// Guards clientsRegistry for all static GetClient overloads and TeardownClient; each
        /// manager's own lock is taken while this one is held.
        /// </summary>
        private static readonly ReaderWriterLock clientsRegistryLock = new ReaderWriterLock();
        #endregion

        #region Private Methods
        private string _serviceId;
        private string _apiKey;
        /// <summary>
        /// Remaining credits as last reported by the server, computed as limit minus usage. Local
        /// spends are not subtracted here; they are tracked in _locallySpentCredits.
        /// </summary>
        private int _creditsRemaining;
        /// <summary>
        /// Credits spent since the last Flush. Changed only through Interlocked, so concurrent
        /// spends on the shared client add up correctly.
        /// </summary>
        private int _locallySpentCredits;
        private int _creditLimit;
        /// <summary>
        /// When the server's daily counter next rolls over; once this time has passed, the next
        /// CanSpendCredits asks the server. It stays default, and so in the past, until
        /// CheckServiceAccess gets a result.
        /// </summary>
        private DateTime _nextResetTime;

        /// <summary>
        /// Leaving LastServerInteraction at default makes the first CanSpendCredits on a new client
        /// go to the server, since the default time is more than five minutes ago.
        /// </summary>
        private AccountsClient()
        {
            this.LastServerInteraction = default(DateTime);
            this._nextResetTime = default(DateTime);
        }

        /// <summary>
        /// Reads the endpoint from the Services site settings; if Account Service Url is absent,
        /// Endpoint stays null. Thresholds default to 20 credits and 15 seconds.
        /// </summary>
        private AccountsClient(String serviceId, String apiKey) : this()
        {
            this._serviceId = serviceId;
            this._apiKey = apiKey;

            SiteSettings _sc = new SiteSettings();
            _sc.LoadByNamespace("Services");
            Object _endpoint = _sc.GetValue("Account Service Url");
            if (_endpoint != null)
            {
                this.Endpoint = _endpoint.ToString();
            }
            this.LocalCreditThreshold = 20;
            this.TimeThresholdSeconds = 15;
        }

        private AccountsClient(String serviceId, String apiKey, string endpoint)
            : this()
        {
            this._serviceId = serviceId;
            this._apiKey = apiKey;
            this.Endpoint = endpoint;
            this.LocalCreditThreshold = 20;
            this.TimeThresholdSeconds = 15;
        }

        /// <summary>
        /// Same endpoint lookup as above, with thresholds supplied by the caller.
        /// </summary>
        private AccountsClient(String serviceId, String apiKey, int creditThreshold, int timeThresholdSeconds) : this()
        {
            this._serviceId = serviceId;
            this._apiKey = apiKey;

            SiteSettings _sc = new SiteSettings();
            _sc.LoadByNamespace("Services");
            Object _endpoint = _sc.GetValue("Account Service Url");
            if (_endpoint != null)
            {
                this.Endpoint = _endpoint.ToString();
            }

            this.LocalCreditThreshold = creditThreshold;
            this.TimeThresholdSeconds = timeThresholdSeconds;
        }

        private AccountsClient(String serviceId, String apiKey, string endpoint, int creditThreshold, int timeThresholdSeconds) : this()
        {
            this._serviceId = serviceId;
            this._apiKey = apiKey;

            this.Endpoint = endpoint;
            this.LocalCreditThreshold = creditThreshold;
            this.TimeThresholdSeconds = timeThresholdSeconds;
        }

        /// <summary>
        /// Spends if allowed and discards the outcome; TrySpendCredits returns whether the spend
        /// was recorded.
        /// </summary>
        public void SpendCredits(int creditAmount)
        {
            this.DoSpendCredits(creditAmount);
        }

        public bool TrySpendCredits(int creditAmount)
        {
            return this.DoSpendCredits(creditAmount);
        }

        /// <summary>
        /// Records the spend locally and flushes once the unsent total is strictly above
        /// LocalCreditThreshold. For example, with threshold 20 and spends of 5, totals 5, 10, 15
        /// and 20 stay local, and the fifth spend makes 25 and triggers Flush. A denied spend is
        /// not recorded.
        /// </summary>
        private bool DoSpendCredits(int creditAmount)
        {
            if (CanSpendCredits(creditAmount))
            {
                SpendLocalCredits(creditAmount);
                if (this._locallySpentCredits > LocalCreditThreshold)
                {
                    this.Flush();
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the server when forced, when the last server answer is over five minutes old, or
        /// when the reset time has passed. Otherwise it answers from cached remaining credits minus
        /// unsent local spends. The server path returns the account's Permitted flag without
        /// comparing creditAmount. Exceptions from the web request are not caught here.
        /// </summary>
        public bool CanSpendCredits(int creditAmount, bool forceRemote)
        {
            TimeSpan _timeSinceLastRequest = DateTime.UtcNow - this.LastServerInteraction;
            
            if (forceRemote || _timeSinceLastRequest.TotalMinutes > 5 || this._nextResetTime < DateTime.UtcNow)
            {
                ServiceAccess _serviceAccess = this.CheckServiceAccess(this._apiKey);
                this._nextResetTime = _serviceAccess.NextResetTime;
                return _serviceAccess.Permitted;
            }
            else if (this._creditsRemaining - this._locallySpentCredits >= creditAmount)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool CanSpendCredits(int creditAmount)
        {
            return CanSpendCredits(creditAmount, false);
        }

        /// <summary>
        /// Starts SpendCreditsAsync on a thread-pool thread with the current unsent total and
        /// zeroes the counter at once. The server's answer, or any failure, is not awaited. Called
        /// from DoSpendCredits and from the manager's timer.
        /// </summary>
        public void Flush()
        {

            if (this._locallySpentCredits > 0)
            {
                SpendCreditsDelegate d =new SpendCreditsDelegate(this.SpendCreditsAsync);
                d.BeginInvoke(this._apiKey, this._locallySpentCredits, null, null);
                
                this.ResetLocalCredits();
            }
        }

        private void SetServiceUser(int creditLimit, int creditsRemaining)
        {
            this._creditLimit = creditLimit;
            this._creditsRemaining = creditsRemaining;
        }

        private void SpendLocalCredits(int credits)
        {
            Interlocked.Add(ref this._locallySpentCredits, credits);
        }

        private void ResetLocalCredits()
        {
            Interlocked.Exchange(ref this._locallySpentCredits, 0);
        }

        private delegate bool SpendCreditsDelegate(string apiKey, int creditAmount);

        /// <summary>
        /// Sends the credits to spend. From the result, remaining credits become creditLimit minus
        /// creditUsage (limit 1000 with usage 250 gives 750), and the time of this server contact
        /// is recorded. Any exception or missing result returns false and leaves the cached figures
        /// and LastServerInteraction unchanged.
        /// </summary>
        private bool SpendCreditsAsync(string apiKey, int creditAmount)
        {
            try
            {
                Dictionary<string, string> _serviceRequest = new Dictionary<string, string>
                    {
                        {"apiKey", apiKey},
                        {"serviceId", this._serviceId},
                        {"credits", creditAmount.ToString()}
                    };

                JsonObject _response = MakeServicesAccountRequest(apiKey, AccountsServiceVerb.SpendCreditsWithInfo, _serviceRequest);

                if (_response != null && _response["result"] != null)
                {
                    JsonObject _result = (JsonObject)_response["result"];
                    int _creditLimit = Convert.ToInt32(_result["creditLimit"]);
                    int _credits = _creditLimit - Convert.ToInt32(_result["creditUsage"]);
                    this.SetServiceUser(_creditLimit, _credits);
                    this.LastServerInteraction = DateTime.UtcNow;
                    return Convert.ToBoolean(_result["usable"]);
                }
                return false;
            }
            catch { return false; }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Fetches the day's limit and usage, caches them, and sets the next reset to midnight of
        /// the day after the reported date: a date on day D at any hour gives day D+1 at 00:00.
        /// Access is permitted only when the limit is positive and above usage, so limit 100 with
        /// usage 100 is refused, and so is limit 0.
        /// </summary>
        private ServiceAccess CheckServiceAccess(string apiKey)
        {
            Dictionary<string, string> _serviceRequest = new Dictionary<string, string>
                {
                    {"apiKey", apiKey},
                    {"serviceId", this._serviceId}
                };
            
            JsonObject _serviceResponse = MakeServicesAccountRequest(apiKey, AccountsServiceVerb.GetDailyCreditSpend, _serviceRequest);

            if (_serviceResponse != null && _serviceResponse["result"] != null)
            {
                JsonObject result = (JsonObject)_serviceResponse["result"];
                int creditLimit = Convert.ToInt32(result["creditLimit"]);
                int creditsUsed = Convert.ToInt32(result["creditUsage"]);
                DateTime currentDate = Convert.ToDateTime(result["date"]);

                this.SetServiceUser(creditLimit, creditLimit - creditsUsed);
                this.LastServerInteraction = DateTime.UtcNow;

                ServiceAccess access = new ServiceAccess { CreditLimit = creditLimit, CreditsRemaining = creditLimit - creditsUsed, NextResetTime = currentDate.AddDays(1).Date };

                if (creditLimit > 0 &&  creditLimit > creditsUsed)
                {
                        access.Permitted = true;
                        return access;
                }
                else
                {
                    access.Permitted = false;
                    return access;
                }
            }
            else
            {
                // Without a result the cache is zeroed and access refused. NextResetTime stays
                // default, so _nextResetTime lands in the past and the next CanSpendCredits asks
                // the server again.
                this.SetServiceUser(0, 0);
                ServiceAccess access = new ServiceAccess { CreditLimit = 0, CreditsRemaining = 0, Permitted = false };
                return access;
            }            
        }
        #endregion

        /// <summary>
        /// Result of one access check; NextResetTime is default when the server returned no result.
        /// </summary>
        public class ServiceAccess
        {
            public bool Permitted { get; set; }

            public int CreditLimit { get; set; }

            public int CreditsRemaining { get; set; }

            public DateTime NextResetTime { get; set; }
        }

        /// <summary>
        /// Remote method names. Each property returns a new instance whose Value is sent as the
        /// method name of the request.
        /// </summary>
        private class AccountsServiceVerb
        {
            private AccountsServiceVerb(string value)
            {
                this.Value = value;
            }

            public string Value { get; set; }

            public static AccountsServiceVerb SpendCreditsWithInfo
            {
                get { return new AccountsServiceVerb("SpendCreditsWithInfo"); }
            }

            public static AccountsServiceVerb GetDailyCreditSpend
            {
                get { return new AccountsServiceVerb("GetDailyCreditSpend"); }
            }

            public static AccountsServiceVerb GetCreditSpendSince
            {
                get { return new AccountsServiceVerb("GetCreditSpendSince"); }
            }

            public static AccountsServiceVerb GetCreditSpendFor
            {
                get { return new AccountsServiceVerb("GetCreditSpendFor"); }
            }

            public static AccountsServiceVerb GetUserServiceSummary
            {
                get { return new AccountsServiceVerb("GetUserServiceSummary"); }
            }
        }

        /// <summary>
        /// Set only after a successful server answer; read by the manager's timer and by
        /// CanSpendCredits.
        /// </summary>
        public DateTime LastServerInteraction { get; private set; }
        /// <summary>
        /// Also sets the manager's timer interval, which the manager recomputes whenever it changes
        /// this value.
        /// </summary>
        public int TimeThresholdSeconds { get; private set; }
        public int LocalCreditThreshold { get; private set; }
        public string Endpoint { get; private set; }

        #region Web Service Methods

        /// <summary>
        /// Posts the parameters as a JSON request for the verb to Endpoint with a new session,
        /// reads the whole response body and parses it. The cast throws if the body is not a JSON
        /// object, and network errors propagate to the caller.
        /// </summary>
        private JsonObject MakeServicesAccountRequest(string apiKey, AccountsServiceVerb verb, Dictionary<string, string> requestParameters)
        {
            string _json = null;
            HttpWebRequest request = JsonRequest.SetupWebRequest(new Session(), this.Endpoint, verb.Value, new JsonObject(requestParameters));
            using (StreamReader _result = JsonRequest.HandleResponse(request.GetResponse()))
            {
                _json = _result.ReadToEnd();
            }

            return (JsonObject)JsonConvert.Import(_json);
        }
        #endregion

        /// <summary>
        /// Finds or creates the manager for serviceId and delegates to it while this lock is still
        /// held. The same reader-then-writer re-check runs here as inside the manager.
        /// </summary>
        public static AccountsClient GetClient(string serviceId, string apiKey)
        {
            using (TimedReaderWriterLock.ReaderLock(clientsRegistryLock))
            {
                if (clientsRegistry.ContainsKey(serviceId))
                {
                    return clientsRegistry[serviceId].GetClient(apiKey);
                }
            }

            using (TimedReaderWriterLock.WriterLock(clientsRegistryLock))
            {
                if (clientsRegistry.ContainsKey(serviceId))
                {
                    return clientsRegistry[serviceId].GetClient(apiKey);
                }

                clientsRegistry[serviceId] = new AccountsClientManager(serviceId);
                return clientsRegistry[serviceId].GetClient(apiKey);     
            }

        }

        public static AccountsClient GetClient(string serviceId, string apiKey, string endpoint)
        {
            using (TimedReaderWriterLock.ReaderLock(clientsRegistryLock))
            {
                if (clientsRegistry.ContainsKey(serviceId))
                {
                    return clientsRegistry[serviceId].GetClient(apiKey, endpoint);
                }
            }

            using (TimedReaderWriterLock.WriterLock(clientsRegistryLock))
            {
                if (clientsRegistry.ContainsKey(serviceId))
                {
                    return clientsRegistry[serviceId].GetClient(apiKey, endpoint);
                }

                clientsRegistry[serviceId] = new AccountsClientManager(serviceId);
                return clientsRegistry[serviceId].GetClient(apiKey, endpoint);
            }
        }

        public static AccountsClient GetClient(string serviceId, string apiKey, int creditSpendFlushThreshold, int timeFlushThresholdSeconds)
        {
            using (TimedReaderWriterLock.ReaderLock(clientsRegistryLock))
            {
                if (clientsRegistry.ContainsKey(serviceId))
                {
                    return clientsRegistry[serviceId].GetClient(apiKey, creditSpendFlushThreshold, timeFlushThresholdSeconds);
                }
            }

            using (TimedReaderWriterLock.WriterLock(clientsRegistryLock))
            {
                if (clientsRegistry.ContainsKey(serviceId))
                {
                    return clientsRegistry[serviceId].GetClient(apiKey, creditSpendFlushThreshold, timeFlushThresholdSeconds);
                }

                clientsRegistry[serviceId] = new AccountsClientManager(serviceId);
                return clientsRegistry[serviceId].GetClient(apiKey, creditSpendFlushThreshold, timeFlushThresholdSeconds);
            }
        }

        public static AccountsClient GetClient(string serviceId, string apiKey, string endpoint, int creditSpendFlushThreshold, int timeFlushThresholdSeconds)
        {
            using (TimedReaderWriterLock.ReaderLock(clientsRegistryLock))
            {
                if (clientsRegistry.ContainsKey(serviceId))
                {
                    return clientsRegistry[serviceId].GetClient(apiKey, endpoint, creditSpendFlushThreshold, timeFlushThresholdSeconds);
                }
            }

            using (TimedReaderWriterLock.WriterLock(clientsRegistryLock))
            {
                if (clientsRegistry.ContainsKey(serviceId))
                {
                    return clientsRegistry[serviceId].GetClient(apiKey, endpoint, creditSpendFlushThreshold, timeFlushThresholdSeconds);
                }

                clientsRegistry[serviceId] = new AccountsClientManager(serviceId);
                return clientsRegistry[serviceId].GetClient(apiKey, endpoint, creditSpendFlushThreshold, timeFlushThresholdSeconds);
            }
        }

        /// <summary>
        /// Removes one API key's client from its service and ignores unknown service ids. The
        /// manager stays registered even when emptied, with its timer stopped.
        /// </summary>
        public static void TeardownClient(string serviceId, string apiKey)
        {
            using (TimedReaderWriterLock.ReaderLock(clientsRegistryLock))
            {
                if (!clientsRegistry.ContainsKey(serviceId))
                {
                    return;
                }

                clientsRegistry[serviceId].RemoveClient(apiKey);
            }
        }
    }
}
