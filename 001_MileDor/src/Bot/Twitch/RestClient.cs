/*
 * Runs Twitch API lookups through a queue of TwitchAPIRequest objects that caller threads share
 * with a background loop started in the constructor. A caller enqueues a request, with duplicates
 * merged, then blocks in AwaitRequest until the loop has filled in the request's state. Every two
 * seconds the loop sends one batched users call, then one search call per channel and per stream
 * request. RunRequest parses each reply and hands every waiting request its matching record or the
 * error. A lock on the queue guards its contents, and a lock on each request guards its result
 * fields.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MileDor.Bot.Utils;
using SyriNex.WPF;

namespace MileDor.Bot.Twitch
{
    internal class RestClient
    {
        #region Attributes

        private Thread m_xRequestLoop;
        /// <summary>
        /// Counts exceptions that escaped the loop over the client's whole life, since it is never
        /// reset. Failures one to three each restart the loop; the fourth shows a message box and
        /// lets the loop end.
        /// </summary>
        private int m_iRequestErrors = 0;
        /// <summary>
        /// Sent as the Client-ID header on every HTTP call.
        /// </summary>
        private readonly string sAppID;

        internal string Database { get; private set; }
        /// <summary>
        /// Prefixed directly to paths such as "helix/users?login=abc" with no separator added, so
        /// it has to end with a slash.
        /// </summary>
        internal string RequestBase { get; set; }

        /// <summary>
        /// Pending requests, shared between the threads that enqueue and the loop thread; every
        /// access takes a lock on this list. An entry stays here until the pass for its type has
        /// finished.
        /// </summary>
        private List<TwitchAPIRequest> m_lxRequests = new List<TwitchAPIRequest>();

        #region JSON Settings

        /// <summary>
        /// Used for both error and data replies: unknown JSON fields are skipped, and a null JSON
        /// value leaves the target field's default in place.
        /// </summary>
        private readonly JsonSerializerSettings m_JsonSettings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Error,
            NullValueHandling = NullValueHandling.Ignore,
        };

        #endregion

        #endregion

        internal RestClient(string sServerDNS, string sAppID)
        {
            try
            {
                RequestBase = sServerDNS;
                this.sAppID = sAppID;
                // The loop starts here, so requests can be queued as soon as the object exists. A
                // failure is recorded with the exception manager and then wrapped and rethrown.
                m_xRequestLoop = new Thread(_RunRequestLoop);
                m_xRequestLoop.Start();
            }
            catch (Exception ex)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not create RestClient object", ex);
            }
        }
        #region Request

        /// <summary>
        /// Blocks the calling thread until the loop has answered. It returns (InternalServerError,
        /// null) if the wait is abandoned. On an API error it returns that status with the
        /// TwitchError in Result. Otherwise it returns OK with the matching user, or OK with null
        /// when the reply held no such login.
        /// </summary>
        internal (HttpStatusCode, dynamic) RequestUserData(string sUserName)
        {

            try
            {
                this._Log("Requesting " + sUserName + "'s Twitch User Data...");
                this._LogToFile("Requesting " + sUserName + "'s Twitch User Data...");

                // Lowercased because RunRequest matches users by exact equality of sLoginName with
                // this parameter. This also lets "ABC" and "abc" merge into one queued request.
                TwitchAPIRequest xRequest = new TwitchAPIRequest(sUserName.ToLower(), RequestType.USER);
                // If an equal request is already queued, that instance comes back, and this caller
                // waits on it and shares its result.
                xRequest = AddToRequestQueue(xRequest);

                // Non-OK here means only that the IRC bot was gone, not that the HTTP call failed.
                if (AwaitRequest(xRequest) != HttpStatusCode.OK)
                {
                    return (HttpStatusCode.InternalServerError, null);
                }

                if (xRequest.StatusCode != HttpStatusCode.NoContent && xRequest.StatusCode != HttpStatusCode.OK)
                {
                    this._LogToFile("Could not get data for user " + sUserName);
                    return (xRequest.StatusCode, xRequest.Result);
                }
                else
                {
                    this._LogToFile("Got data for user " + sUserName);
                    return (HttpStatusCode.OK, xRequest.Result);
                }

            }
            catch (Exception ex)
            {
                this._Log("Requesting " + sUserName + "'s Twitch ID failed", ELogStatus.ERROR);
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not process the request for getting the UserID", ex);
            }

        }

        /// <summary>
        /// Same flow as RequestUserData, but the name is not lowercased. RunRequest compares sName
        /// exactly, so the case must match the API's name field for a record to be found.
        /// </summary>
        internal (HttpStatusCode, dynamic) RequestChannelData(string sChannelName)
        {
            try
            {
                this._Log("Requesting " + sChannelName + "'s Twitch Channel Data...");
                this._LogToFile("Requesting " + sChannelName + "'s Twitch Channel Data...");

                TwitchAPIRequest xRequest = new TwitchAPIRequest(sChannelName, RequestType.CHANNEL);
                xRequest = AddToRequestQueue(xRequest);

                if (AwaitRequest(xRequest) != HttpStatusCode.OK)
                {
                    return (HttpStatusCode.InternalServerError, null);
                }

                if (xRequest.StatusCode != HttpStatusCode.NoContent && xRequest.StatusCode != HttpStatusCode.OK)
                {
                    this._LogToFile("Could not get data for channel " + sChannelName);
                    return (xRequest.StatusCode, xRequest.Result);
                }
                else
                {
                    this._LogToFile("Got data for channel " + sChannelName);
                    return (HttpStatusCode.OK, xRequest.Result);
                }

            }
            catch (Exception ex)
            {
                this._Log("Requesting " + sChannelName + "'s Twitch Data failed", ELogStatus.ERROR);
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not process the request for getting the channel info", ex);
            }

        }

        /// <summary>
        /// Same flow again, but RunRequest matches the lowercased sUserID of each returned record
        /// against this parameter, so only a lowercase parameter can match.
        /// </summary>
        internal (HttpStatusCode, dynamic) RequestStreamData(string sChannelName)
        {
            try
            {
                this._Log("Requesting " + sChannelName + "'s Twitch Stream Data...");
                this._LogToFile("Requesting " + sChannelName + "'s Twitch Stream Data...");

                TwitchAPIRequest xRequest = new TwitchAPIRequest(sChannelName, RequestType.STREAM);
                xRequest = AddToRequestQueue(xRequest);

                if (AwaitRequest(xRequest) != HttpStatusCode.OK)
                {
                    return (HttpStatusCode.InternalServerError, null);
                }

                if (xRequest.StatusCode != HttpStatusCode.NoContent && xRequest.StatusCode != HttpStatusCode.OK)
                {
                    this._LogToFile("Could not get data for channel " + sChannelName);
                    return (xRequest.StatusCode, xRequest.Result);
                }
                else
                {
                    this._LogToFile("Got data for channel " + sChannelName);
                    return (HttpStatusCode.OK, xRequest.Result);
                }

            }
            catch (Exception ex)
            {
                this._Log("Requesting " + sChannelName + "'s Twitch Data failed", ELogStatus.ERROR);
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not process the request for getting the channel info", ex);
            }

        }

        #endregion

        #region Request Loop

        /// <summary>
        /// Async void run on its own thread; once past the first await, the rest runs on
        /// thread-pool threads. It repeats until Globals.m_bBotRunning turns false, and it handles
        /// user, channel and stream requests in that order. Any exception from a pass is caught
        /// once here, counted, and handled by calling the method again, which starts a fresh loop.
        /// </summary>
        private async void _RunRequestLoop()
        {
            try
            {
                while (Globals.m_bBotRunning)
                {
                    await Task.Delay(2000);
                    lock (this.m_lxRequests)
                    {
                        // The continue leaves the lock block and releases the lock, so an empty
                        // queue just waits for the next tick.
                        if (this.m_lxRequests.Count() == 0) continue;
                    }

                    // Each pass takes the queue lock itself and holds it across its HTTP calls.
                    // Callers trying to enqueue block while a pass runs, but can get in between
                    // passes.
                    this._RequestUsers();
                    this._RequestChannel();
                    this._RequestStream();
                }
            }
            catch (Exception ex)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                this.m_iRequestErrors++;
                if (this.m_iRequestErrors <= 3)
                {
                    this._RunRequestLoop();
                }
                else
                {
                    System.Windows.MessageBox.Show("The Twitch API seems to be broken or unaccessible, the request loop for the Twitch API will be stopped.");
                }
            }
        }


        /// <summary>
        /// Sends one GET for a non-empty group of requests that all have the same type; the first
        /// request's type picks how the body is parsed. Callers run this while holding the queue
        /// lock. A non-OK reply gives every request in the group the parsed TwitchError and the
        /// ERROR state. An OK reply gives each request its matching record, or null, with the OK
        /// state.
        /// </summary>
        private void RunRequest(List<TwitchAPIRequest> lxRequests, string sRequestURL)
        {
            StreamReader xResponseStream;

            try
            {
                HttpWebRequest xHttpRequest = WebRequest.CreateHttp(sRequestURL);
                xHttpRequest.Headers.Add("Client-ID", sAppID);
                xHttpRequest.Headers.Add("Authorization", "Bearer " + Globals.m_sOAuth);
                xHttpRequest.Method = "GET";
                xHttpRequest.ContentType = "application/vnd.twitchtv.v5+json";


                // Because _GetResponse hands back 4xx and 5xx responses, they reach the status
                // branch below. Failures that carry no response still throw into the catch at the
                // end.
                using (var xHttpResponse = _GetResponse(xHttpRequest))
                {

                    if (xHttpResponse.StatusCode != HttpStatusCode.OK)
                    {

                        xResponseStream = new StreamReader(xHttpResponse.GetResponseStream());
                        TwitchError xError = JsonConvert.DeserializeObject<TwitchError>(xResponseStream.ReadToEnd(), m_JsonSettings);
                        this._LogToFile("Could not get data for " + sRequestURL);
                        lxRequests.ForEach(xRequest =>
                        {
                            // Each request's fields are written under its own lock, the same lock
                            // AwaitRequest reads APIState under. A waiter that sees the state
                            // change therefore also sees Result and StatusCode.
                            lock (xRequest)
                            {
                                xRequest.Result = xError;
                                xRequest.StatusCode = xHttpResponse.StatusCode;
                                xRequest.APIState = ETwitchAPIState.ERROR;
                            }
                        });

                    }
                    else
                    {
                        StreamReader xJSONReader = new StreamReader(xHttpResponse.GetResponseStream());
                        this._LogToFile("Got data for user/s " + sRequestURL);
                        // Types the parsed array after the group's first request, which is valid
                        // because each caller passes a single-type group.
                        Data xData = new Data(lxRequests.First().RequestType);
                        JsonConvert.PopulateObject(xJSONReader.ReadToEnd(), xData, this.m_JsonSettings);

                        lxRequests.ForEach(xRequest =>
                        {

                            lock (xRequest)
                            {

                                if (xRequest.RequestType == RequestType.USER)
                                {
                                    // Requests whose key is absent from the reply still end up OK,
                                    // with a null Result. For example, a batch for "a" and "b"
                                    // where only "a" came back leaves "b" with null.
                                    xRequest.Result = xData.axData.FirstOrDefault(x => x.sLoginName == xRequest.RequestParameter);
                                }
                                else if (xRequest.RequestType == RequestType.CHANNEL)
                                {
                                    xRequest.Result = xData.axData.FirstOrDefault(x => x.sName == xRequest.RequestParameter);
                                }
                                else if (xRequest.RequestType == RequestType.STREAM)
                                {
                                    xRequest.Result = xData.axData.FirstOrDefault(x => x.sUserID.ToLower() == xRequest.RequestParameter);
                                }
                                else
                                {
                                    // Thrown inside the ForEach lambda, so it leaves RunRequest
                                    // through the catch below.
                                    throw new Exception(string.Format("Could not determin the type of request in queue. {0}", xRequest));
                                }

                                xRequest.StatusCode = HttpStatusCode.OK;
                                xRequest.APIState = ETwitchAPIState.OK;

                            }

                        });


                    }
                }
            }
            catch
            {
                // On any failure the whole group is dropped from the queue and marked ERROR so
                // that its waiters return, then the exception goes up to the loop. The Remove
                // calls run under the queue lock the calling pass already holds, since the lock is
                // re-entered on the same thread.
                foreach (TwitchAPIRequest xRequest in lxRequests)
                {
                    m_lxRequests.Remove(xRequest);
                    xRequest.APIState = ETwitchAPIState.ERROR;
                }
                throw;
            }
        }

        /// <summary>
        /// GetResponse throws on 4xx/5xx; the error response is handed on so that the requests get their state.
        /// </summary>
        private static HttpWebResponse _GetResponse(HttpWebRequest xHttpRequest)
        {
            try
            {
                // A WebException without a response, such as a timeout or a failed name lookup,
                // does not match the filter below and propagates.
                return (HttpWebResponse)xHttpRequest.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse xResponse)
            {
                return xResponse;
            }
        }

        /// <summary>
        /// Sends all queued user requests in one call by joining their logins. For example, "a" and
        /// "b" give "helix/users?login=a&amp;login=b". After the call, every USER entry is removed
        /// from the queue.
        /// </summary>
        private void _RequestUsers()
        {
            try
            {
                lock (m_lxRequests)
                {
                    List<TwitchAPIRequest> lxUsers = GetFromList(m_lxRequests, RequestType.USER);

                    if (lxUsers.Count > 0)
                    {
                        string sRequestParameter = string.Join("&login=", lxUsers.Select(x => x.RequestParameter));
                        RunRequest(lxUsers, this.RequestBase + "helix/users?login=" + sRequestParameter);
                        RemoveFromList(m_lxRequests, RequestType.USER);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends one search call per channel request and removes the CHANNEL entries only after all
        /// of them have run. If one call throws, RunRequest drops only that request; the others
        /// stay queued, answered ones included, and are sent again on the next pass.
        /// </summary>
        private void _RequestChannel()
        {
            try
            {
                lock (m_lxRequests)
                {
                    List<TwitchAPIRequest> lxUsers = GetFromList(m_lxRequests, RequestType.CHANNEL);

                    if (lxUsers.Count > 0)
                    {
                        foreach (var xUser in lxUsers)
                        {
                            RunRequest(new List<TwitchAPIRequest>() { xUser }, this.RequestBase + "helix/search/channels?query=" + xUser.RequestParameter);
                        }

                        RemoveFromList(m_lxRequests, RequestType.CHANNEL);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same shape as _RequestChannel and the same search endpoint. RunRequest matches each
        /// result on sUserID rather than on the name.
        /// </summary>
        private void _RequestStream()
        {
            try
            {
                lock (m_lxRequests)
                {
                    List<TwitchAPIRequest> lxUsers = GetFromList(m_lxRequests, RequestType.STREAM);

                    if (lxUsers.Count > 0)
                    {
                        foreach (var xUser in lxUsers)
                        {
                            RunRequest(new List<TwitchAPIRequest>() { xUser }, this.RequestBase + "helix/search/channels?query=" + xUser.RequestParameter);
                        }

                        RemoveFromList(m_lxRequests, RequestType.STREAM);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Thread Utils

        /// <summary>
        /// Polls once per second, so even a quick answer takes at least one second. It returns OK
        /// once APIState has left PENDING, whether it became OK or ERROR, so callers must check
        /// StatusCode themselves. It keeps waiting for as long as the state stays PENDING and the
        /// IRC bot is set.
        /// </summary>
        private HttpStatusCode AwaitRequest(TwitchAPIRequest xRequest)
        {
            try
            {
                bool b = true;
                while (b)
                {
                    Task.Delay(1000).Wait();
                    lock (xRequest)
                    {
                        // The null check comes after the state check inside the same lock. A
                        // missing IRC bot therefore wins even in the tick where the request has
                        // completed.
                        if (xRequest.APIState != ETwitchAPIState.PENDING) b = false;

                        if (Globals.m_xIrcBot == null)
                        {
                            return HttpStatusCode.InternalServerError;
                        }

                    }
                }

                return HttpStatusCode.OK;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Two requests count as duplicates when both the parameter and the type are equal. The
        /// already-queued instance is then returned instead of the new one, so every caller asking
        /// for the same thing waits on one shared object.
        /// </summary>
        private TwitchAPIRequest AddToRequestQueue(TwitchAPIRequest xRequest)
        {
            try
            {
                lock (this.m_lxRequests)
                {
                    var xElement = this.m_lxRequests.Find(x => x.RequestParameter == xRequest.RequestParameter && x.RequestType == xRequest.RequestType);
                    if (xElement != null)
                    {
                        _Log("Request already queue");
                        return xElement;
                    }
                    else
                    {
                        this.m_lxRequests.Add(xRequest);
                        return xRequest;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not add the request for getting the UserID", ex);
            }

        }

        /// <summary>
        /// Returns a new list in queue order, not a view. RunRequest's catch can then remove
        /// entries from the queue while the batch is still being iterated.
        /// </summary>
        private List<TwitchAPIRequest> GetFromList(List<TwitchAPIRequest> lxList, RequestType eRequestType)
        {
            try
            {
                List<TwitchAPIRequest> lxRequests = new List<TwitchAPIRequest>();

                foreach (TwitchAPIRequest xRequest in lxList)
                {
                    if (xRequest.RequestType == eRequestType)
                    {
                        lxRequests.Add(xRequest);
                    }
                }

                return lxRequests;
            }
            catch
            {
                throw;
            }
        }

        private void RemoveFromList(List<TwitchAPIRequest> lxList, RequestType eRequestType)
        {

            try
            {
                // Walks backwards so each RemoveAt only shifts entries that have already been
                // visited. For example, removing index 2 of [0,1,2,3] moves only the entry at 3.
                for (int i = lxList.Count - 1; i >= 0; i--)
                {
                    if (lxList[i].RequestType == eRequestType)
                    {
                        lxList.RemoveAt(i);
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception("Could not remove items from list", ex);
            }
        }

        #endregion

        #region Log

        /// <summary>
        /// Forwards to the Log delegate under the "Twitch Info" category; ELogStatus.DEFAULT is
        /// used unless a status is given.
        /// </summary>
        private void _Log(string sInfo, ELogStatus eLogStatus = ELogStatus.DEFAULT)
        {
            try
            {
                this.Log("Twitch Info", sInfo, eLogStatus);
            }
            catch
            {
                throw;
            }
        }

        private void _LogToFile(string sInfo)
        {
            try
            {
                // Writes to the Twitch API log kept by the global log handler.
                Globals.m_xLogHandler.TwitchAPILog(sInfo);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Starts as an empty delegate, so _Log works before the owner assigns a real handler.
        /// </summary>
        internal Utils.EventHandler.LogEvent Log = delegate (string e, string s, ELogStatus t)
            {
            };

        #endregion

    }

}
