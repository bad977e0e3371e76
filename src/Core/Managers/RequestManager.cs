/*
 * Wraps the app's HTTP helper so callers get one callback of (success flag, payload, message),
 * where the payload is text, a parsed JSON object or raw bytes. Each overload fills in defaults
 * and ends in one of six full methods. Each full method resolves the relative url through the
 * shared URL manager, starts the request or upload, and judges the reply when it arrives. A
 * non-200 status on a non-null response, or an empty or unsuccessful body, counts as a failure,
 * and the main screen must confirm a valid session before that failure reaches the callback. If
 * starting the request throws, the failure is reported at once and the method returns null.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;

using Android.OS;
using Android.App;
using Android.Util;
using Android.Locations;
using Android.Provider;
using Android.Content;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using Android.Graphics;
using Android.Content.PM;
using Android.Hardware;
using Android.Media;

using Newtonsoft.Json.Linq;

using quanerel.norreVan;
using quanerel.Core.Utilities;

namespace quanerel.Core.Managers
{
    /// <summary>
    /// Holds no fields, so each call depends only on its arguments and on the shared MobileApp
    /// managers for the full url, the localized text and the session check. One instance can be
    /// reused for every request.
    /// </summary>
    public class RequestManager
    {
        /// <summary>
        /// The constructor runs Initialize, which, like Dispose, has an empty body, so neither one
        /// sets up or releases anything.
        /// </summary>
        public RequestManager()
        { this.Initialize(); }
        public void Initialize() { }
        public void Dispose() { }
        #region Request Functions
        /// <summary>
        /// The GetString overloads differ only in which arguments they take, and each fills in the
        /// missing ones and calls the full overload below. The method defaults to GET, the
        /// parameters to null, and caching and keep-alive to the CoreGlobals defaults. For example,
        /// GetString("items", cb) becomes GetString("GET", "items", null, cb,
        /// CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive).
        /// </summary>
        public HttpWebRequest GetString(string url, Action<bool, string, string> callback)
        { return this.GetString("GET", url, null, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetString(string url, Action<bool, string, string> callback, CachingMode cacheMode)
        { return this.GetString("GET", url, null, callback, cacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetString(string url, Action<bool, string, string> callback, CachingMode cacheMode, bool keepAlive)
        { return this.GetString("GET", url, null, callback, cacheMode, keepAlive); }
        /// <summary>
        /// These forms take an explicit method, such as POST, but still send no parameters.
        /// </summary>
        public HttpWebRequest GetString(string method, string url, Action<bool, string, string> callback)
        { return this.GetString(method, url, null, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetString(string method, string url, Action<bool, string, string> callback, CachingMode cacheMode)
        { return this.GetString(method, url, null, callback, cacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetString(string method, string url, Action<bool, string, string> callback, CachingMode cacheMode, bool keepAlive)
        { return this.GetString(method, url, null, callback, cacheMode, keepAlive); }
        /// <summary>
        /// These forms add a parameter dictionary, which is passed unchanged to HttpRequest.Send,
        /// and Send decides how it is encoded.
        /// </summary>
        public HttpWebRequest GetString(string url, Dictionary<string, string> parameters, Action<bool, string, string> callback)
        { return this.GetString("GET", url, parameters, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetString(string url, Dictionary<string, string> parameters, Action<bool, string, string> callback, CachingMode cacheMode)
        { return this.GetString("GET", url, parameters, callback, cacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetString(string url, Dictionary<string, string> parameters, Action<bool, string, string> callback, CachingMode cacheMode, bool keepAlive)
        { return this.GetString("GET", url, parameters, callback, cacheMode, keepAlive); }
        /// <summary>
        /// The remaining forms take both a method and parameters, with or without a cache mode and
        /// keep-alive.
        /// </summary>
        public HttpWebRequest GetString(string method, string url, Dictionary<string, string> parameters, Action<bool, string, string> callback)
        { return this.GetString(method, url, parameters, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetString(string method, string url, Dictionary<string, string> parameters, Action<bool, string, string> callback, CachingMode cacheMode)
        { return this.GetString(method, url, parameters, callback, cacheMode, CoreGlobals.DefaultKeepAlive); }
        /// <summary>
        /// Full text request: the url is made absolute through UrlManager.GetFullUrl before
        /// sending, and the callback gets the reply as a string, with a message that stays empty on
        /// success.
        /// </summary>
        public HttpWebRequest GetString(string method, string url, Dictionary<string, string> parameters, Action<bool, string, string> callback, CachingMode cacheMode, bool keepAlive)
        {
            // An exception thrown while starting the request is reported to the callback, if any, at once,
            // without the session check. The method then returns null instead of a request, so
            // callers must allow for a null return.
            try
            {
                // The lambda is the completion handler given to Send and receives the response
                // object and its body as text. The HttpWebRequest that Send returns goes back to
                // the caller unchanged.
                return quanerel.Core.Utilities.HttpRequest.Send(method, MobileApp.UrlManager.GetFullUrl(url), parameters, (response, responseText) =>
                {
                    // success depends on the body holding non-whitespace text. For example, a 200
                    // reply whose body is "  " gives false. A non-200 reply is reported as a
                    // failure below, whatever its body.
                    bool success = (responseText != null && responseText.Trim() != "");
                    string message = "";
                    // With a null callback the reply is read and then dropped, and no session
                    // check is made.
                    if (callback != null)
                    {
                        // A null response is not a failure in itself, because with no response
                        // object only the body decides. For example, a null response with the body
                        // "ok" takes the success branch, and the callback gets (true, "ok", "").
                        if ((response != null && response.StatusCode != HttpStatusCode.OK) || success == false)
                        {
                            // The localized error text is used for every failure here, and the
                            // body is never read for a message.
                            message = MobileApp.LanguageManager.Get("error.requestFailed");
                            // Failures pass through ValidateSession before they reach the
                            // callback. If it reports the session as invalid, the callback is
                            // never invoked, so callers cannot count on always hearing back.
                            MobileApp.MainScreen.ValidateSession((bool valid) =>
                            {
                                // A 500 reply with an error page in its body arrives as a
                                // failure, with the body and the localized error message.
                                if (valid)
                                    callback(false, responseText, message);
                            });
                        }
                        else
                            callback(success, responseText, message);
                    }
                }, cacheMode, keepAlive);
            }
            catch (Exception) { if (callback != null) callback(false, null, MobileApp.LanguageManager.Get("error.requestFailed")); return null; }
        }
        /// <summary>
        /// The GetJSON overloads mirror the GetString ones and use the same defaults: GET, null
        /// parameters, and the CoreGlobals cache and keep-alive settings.
        /// </summary>
        public HttpWebRequest GetJSON(string url, Action<bool, JObject, string> callback)
        { return this.GetJSON("GET", url, null, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetJSON(string url, Action<bool, JObject, string> callback, CachingMode cacheMode)
        { return this.GetJSON("GET", url, null, callback, cacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetJSON(string url, Action<bool, JObject, string> callback, CachingMode cacheMode, bool keepAlive)
        { return this.GetJSON("GET", url, null, callback, cacheMode, keepAlive); }
        public HttpWebRequest GetJSON(string method, string url, Action<bool, JObject, string> callback)
        { return this.GetJSON(method, url, null, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetJSON(string method, string url, Action<bool, JObject, string> callback, CachingMode cacheMode)
        { return this.GetJSON(method, url, null, callback, cacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetJSON(string method, string url, Action<bool, JObject, string> callback, CachingMode cacheMode, bool keepAlive)
        { return this.GetJSON(method, url, null, callback, cacheMode, keepAlive); }
        public HttpWebRequest GetJSON(string url, Dictionary<string, string> parameters, Action<bool, JObject, string> callback)
        { return this.GetJSON("GET", url, parameters, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetJSON(string url, Dictionary<string, string> parameters, Action<bool, JObject, string> callback, CachingMode cacheMode)
        { return this.GetJSON("GET", url, parameters, callback, cacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetJSON(string url, Dictionary<string, string> parameters, Action<bool, JObject, string> callback, CachingMode cacheMode, bool keepAlive)
        { return this.GetJSON("GET", url, parameters, callback, cacheMode, keepAlive); }
        public HttpWebRequest GetJSON(string method, string url, Dictionary<string, string> parameters, Action<bool, JObject, string> callback)
        { return this.GetJSON(method, url, parameters, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetJSON(string method, string url, Dictionary<string, string> parameters, Action<bool, JObject, string> callback, CachingMode cacheMode)
        { return this.GetJSON(method, url, parameters, callback, cacheMode, CoreGlobals.DefaultKeepAlive); }
        /// <summary>
        /// Full JSON request. The body is parsed into a JObject, and the callback's flag and
        /// message come from its "success" and "message" fields rather than from the status alone.
        /// </summary>
        public HttpWebRequest GetJSON(string method, string url, Dictionary<string, string> parameters, Action<bool, JObject, string> callback, CachingMode cacheMode, bool keepAlive)
        {
            // As in GetString, an exception while starting is reported at once as (false, null,
            // localized error), and the method returns null.
            try
            {
                return quanerel.Core.Utilities.HttpRequest.Send(method, MobileApp.UrlManager.GetFullUrl(url), parameters, (response, responseText) =>
                {
                    // success starts as false, so a body with no "success" field, or one that
                    // cannot be parsed, counts as a failure.
                    bool success = false;
                    JObject json = null;
                    string message = "";
                    try
                    {
                        // Any exception while parsing or reading the two fields is swallowed and
                        // leaves json null. Examples are a body that is not JSON, or a "success"
                        // value that cannot convert to bool. For example, the body "<html>" gives
                        // json null, success false and an empty message.
                        json = JObject.Parse(responseText);
                        if (json["success"] != null)
                            success = (bool)json["success"];
                        // A "message" that is present but JSON null casts to a null C# string. On
                        // the success path that null reaches the callback as it is, and on the
                        // failure path it is replaced below.
                        if (json["message"] != null)
                            message = (string)json["message"];
                    }
                    catch (Exception) { json = null; }
                    if (callback != null)
                    {
                        // The test matches GetString's, except that success here is the body's own
                        // flag. For example, a 200 reply with {"success":false,"message":"Bad"}
                        // takes this branch.
                        if ((response != null && response.StatusCode != HttpStatusCode.OK) || success == false)
                        {
                            // The server's message is used when it is non-empty, and otherwise the
                            // localized error text is used. In the example above, the message
                            // stays "Bad".
                            message = (message == null || message == "") ? MobileApp.LanguageManager.Get("error.requestFailed") : message;
                            MobileApp.MainScreen.ValidateSession((bool valid) =>
                            {
                                // Unlike the string and byte variants, this passes on the flag
                                // read from the body rather than a fixed false.
                                if (valid)
                                    callback(success, json, message);
                            });
                        }
                        else
                            callback(success, json, message);
                    }
                }, cacheMode, keepAlive);
            }
            catch (Exception) { if (callback != null) callback(false, null, MobileApp.LanguageManager.Get("error.requestFailed")); return null; }
        }
        /// <summary>
        /// The GetByte overloads use the same defaults as GetString and GetJSON and lead to the
        /// full overload below.
        /// </summary>
        public HttpWebRequest GetByte(string url, Action<bool, byte[], string> callback)
        { return this.GetByte("GET", url, null, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetByte(string url, Action<bool, byte[], string> callback, CachingMode cacheMode)
        { return this.GetByte("GET", url, null, callback, cacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetByte(string url, Action<bool, byte[], string> callback, CachingMode cacheMode, bool keepAlive)
        { return this.GetByte("GET", url, null, callback, cacheMode, keepAlive); }
        public HttpWebRequest GetByte(string method, string url, Action<bool, byte[], string> callback)
        { return this.GetByte(method, url, null, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetByte(string method, string url, Action<bool, byte[], string> callback, CachingMode cacheMode)
        { return this.GetByte(method, url, null, callback, cacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetByte(string method, string url, Action<bool, byte[], string> callback, CachingMode cacheMode, bool keepAlive)
        { return this.GetByte(method, url, null, callback, cacheMode, keepAlive); }
        public HttpWebRequest GetByte(string url, Dictionary<string, string> parameters, Action<bool, byte[], string> callback)
        { return this.GetByte("GET", url, parameters, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetByte(string url, Dictionary<string, string> parameters, Action<bool, byte[], string> callback, CachingMode cacheMode)
        { return this.GetByte("GET", url, parameters, callback, cacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetByte(string url, Dictionary<string, string> parameters, Action<bool, byte[], string> callback, CachingMode cacheMode, bool keepAlive)
        { return this.GetByte("GET", url, parameters, callback, cacheMode, keepAlive); }
        public HttpWebRequest GetByte(string method, string url, Dictionary<string, string> parameters, Action<bool, byte[], string> callback)
        { return this.GetByte(method, url, parameters, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive); }
        public HttpWebRequest GetByte(string method, string url, Dictionary<string, string> parameters, Action<bool, byte[], string> callback, CachingMode cacheMode)
        { return this.GetByte(method, url, parameters, callback, cacheMode, CoreGlobals.DefaultKeepAlive); }
        /// <summary>
        /// Full binary request: the reply body arrives as a byte array and is passed to the
        /// callback untouched, with an empty message on success.
        /// </summary>
        public HttpWebRequest GetByte(string method, string url, Dictionary<string, string> parameters, Action<bool, byte[], string> callback, CachingMode cacheMode, bool keepAlive)
        {
            // If starting the request throws, the callback gets (false, null, localized error)
            // straight away, and the caller gets null instead of a request.
            try
            {
                return quanerel.Core.Utilities.HttpRequest.Send(method, MobileApp.UrlManager.GetFullUrl(url), parameters, (response, responseBinary) =>
                {
                    // Any non-empty array counts as success, whatever its bytes are. A zero-length
                    // or null body fails: for example, a 200 reply with no body goes through the
                    // session check and then gives (false, body, error text).
                    bool success = (responseBinary != null && responseBinary.Length > 0);
                    string message = "";
                    if (callback != null)
                    {
                        // A non-200 status with bytes in the body reaches the callback as a
                        // failure along with the error message, provided the session is valid.
                        if ((response != null && response.StatusCode != HttpStatusCode.OK) || success == false)
                        {
                            // Binary failures always use the localized message, since no message
                            // is read from the bytes.
                            message = MobileApp.LanguageManager.Get("error.requestFailed");
                            MobileApp.MainScreen.ValidateSession((bool valid) =>
                            {
                                if (valid)
                                    callback(false, responseBinary, message);
                            });
                        }
                        else
                            callback(success, responseBinary, message);
                    }
                }, cacheMode, keepAlive);
            }
            catch (Exception) { if (callback != null) callback(false, null, MobileApp.LanguageManager.Get("error.requestFailed")); return null; }
        }
        #endregion
        #region Upload Functions
        /// <summary>
        /// The UploadGetString overloads default the method to PUT, and the sourceName and
        /// parameters to null. Unlike the request overloads they take no caching or keep-alive
        /// arguments, since Upload is called without them.
        /// </summary>
        public HttpWebRequest UploadGetString(string url, byte[] source, string filename, Action<bool, string, string> callback)
        { return this.UploadGetString("PUT", url, source, null, filename, null, callback); }
        public HttpWebRequest UploadGetString(string method, string url, byte[] source, string filename, Action<bool, string, string> callback)
        { return this.UploadGetString(method, url, source, null, filename, null, callback); }
        /// <summary>
        /// These forms pass a sourceName along with the filename, and both go to HttpRequest.Upload
        /// as given.
        /// </summary>
        public HttpWebRequest UploadGetString(string url, byte[] source, string sourceName, string filename, Action<bool, string, string> callback)
        { return this.UploadGetString("PUT", url, source, sourceName, filename, null, callback); }
        public HttpWebRequest UploadGetString(string method, string url, byte[] source, string sourceName, string filename, Action<bool, string, string> callback)
        { return this.UploadGetString(method, url, source, sourceName, filename, null, callback); }
        public HttpWebRequest UploadGetString(string url, byte[] source, string filename, Dictionary<string, string> parameters, Action<bool, string, string> callback)
        { return this.UploadGetString("PUT", url, source, null, filename, parameters, callback); }
        public HttpWebRequest UploadGetString(string method, string url, byte[] source, string filename, Dictionary<string, string> parameters, Action<bool, string, string> callback)
        { return this.UploadGetString(method, url, source, null, filename, parameters, callback); }
        public HttpWebRequest UploadGetString(string url, byte[] source, string sourceName, string filename, Dictionary<string, string> parameters, Action<bool, string, string> callback)
        { return this.UploadGetString("PUT", url, source, sourceName, filename, parameters, callback); }
        /// <summary>
        /// Full text upload: sends the source bytes to the absolute url with the given method, then
        /// checks the text reply the same way GetString does.
        /// </summary>
        public HttpWebRequest UploadGetString(string method, string url, byte[] source, string sourceName, string filename, Dictionary<string, string> parameters, Action<bool, string, string> callback)
        {
            try
            {
                // The handler receives the response and the body text. Upload's return value goes
                // back to the caller, or null comes back if starting the upload threw.
                return quanerel.Core.Utilities.HttpRequest.Upload(method, MobileApp.UrlManager.GetFullUrl(url), source, sourceName, filename, parameters, (response, responseText) =>
                {
                    // Text made only of whitespace counts as empty. For example, a 200 reply of
                    // "\n" fails and, after a valid session check, reaches the callback as (false,
                    // "\n", error text).
                    bool success = (responseText != null && responseText.Trim() != "");
                    string message = "";
                    if (callback != null)
                    {
                        // Only status 200 skips the session check. A non-200 reply with text
                        // arrives as a failure.
                        if ((response != null && response.StatusCode != HttpStatusCode.OK) || success == false)
                        {
                            // As in GetString, a failed upload always gets the localized text,
                            // never a message read from the body.
                            message = MobileApp.LanguageManager.Get("error.requestFailed");
                            // If the session check reports the session as invalid, the callback is
                            // not called at all.
                            MobileApp.MainScreen.ValidateSession((bool valid) =>
                            {
                                if (valid)
                                    callback(false, responseText, message);
                            });
                        }
                        else
                            callback(success, responseText, message);
                    }
                });
            }
            catch (Exception) { if (callback != null) callback(false, null, MobileApp.LanguageManager.Get("error.requestFailed")); return null; }
        }
        /// <summary>
        /// The UploadGetJSON overloads apply the same defaults as UploadGetString: PUT, a null
        /// sourceName and null parameters.
        /// </summary>
        public HttpWebRequest UploadGetJSON(string url, byte[] source, string filename, Action<bool, JObject, string> callback)
        { return this.UploadGetJSON("PUT", url, source, null, filename, null, callback); }
        public HttpWebRequest UploadGetJSON(string method, string url, byte[] source, string filename, Action<bool, JObject, string> callback)
        { return this.UploadGetJSON(method, url, source, null, filename, null, callback); }
        public HttpWebRequest UploadGetJSON(string url, byte[] source, string sourceName, string filename, Action<bool, JObject, string> callback)
        { return this.UploadGetJSON("PUT", url, source, sourceName, filename, null, callback); }
        public HttpWebRequest UploadGetJSON(string method, string url, byte[] source, string sourceName, string filename, Action<bool, JObject, string> callback)
        { return this.UploadGetJSON(method, url, source, sourceName, filename, null, callback); }
        public HttpWebRequest UploadGetJSON(string url, byte[] source, string filename, Dictionary<string, string> parameters, Action<bool, JObject, string> callback)
        { return this.UploadGetJSON("PUT", url, source, null, filename, parameters, callback); }
        public HttpWebRequest UploadGetJSON(string method, string url, byte[] source, string filename, Dictionary<string, string> parameters, Action<bool, JObject, string> callback)
        { return this.UploadGetJSON(method, url, source, null, filename, parameters, callback); }
        public HttpWebRequest UploadGetJSON(string url, byte[] source, string sourceName, string filename, Dictionary<string, string> parameters, Action<bool, JObject, string> callback)
        { return this.UploadGetJSON("PUT", url, source, sourceName, filename, parameters, callback); }
        /// <summary>
        /// Full JSON upload: the reply is parsed exactly as in GetJSON, and success and message are
        /// taken from the body's fields.
        /// </summary>
        public HttpWebRequest UploadGetJSON(string method, string url, byte[] source, string sourceName, string filename, Dictionary<string, string> parameters, Action<bool, JObject, string> callback)
        {
            // An exception while starting the upload is reported at once as (false, null,
            // localized error), and the method returns null.
            try
            {
                return quanerel.Core.Utilities.HttpRequest.Upload(method, MobileApp.UrlManager.GetFullUrl(url), source, sourceName, filename, parameters, (response, responseText) =>
                {
                    // These starting values remain for a body that fails to parse: success false,
                    // json null, and an empty message that is later replaced by the localized
                    // error.
                    bool success = false;
                    JObject json = null;
                    string message = "";
                    try
                    {
                        // Parsing and field reads share one try block, so a "success" of the wrong
                        // type makes json null even when the text itself was valid JSON.
                        json = JObject.Parse(responseText);
                        if (json["success"] != null)
                            success = (bool)json["success"];
                        if (json["message"] != null)
                            message = (string)json["message"];
                    }
                    catch (Exception) { json = null; }
                    if (callback != null)
                    {
                        if ((response != null && response.StatusCode != HttpStatusCode.OK) || success == false)
                        {
                            // For example, a reply of {"success":false} with no message gets the
                            // localized error text, while {"success":false,"message":"Too large"}
                            // keeps "Too large".
                            message = (message == null || message == "") ? MobileApp.LanguageManager.Get("error.requestFailed") : message;
                            MobileApp.MainScreen.ValidateSession((bool valid) =>
                            {
                                // As in GetJSON, the flag passed on is the body's own, and an
                                // invalid session means the callback is not called.
                                if (valid)
                                    callback(success, json, message);
                            });
                        }
                        else
                            callback(success, json, message);
                    }
                });
            }
            catch (Exception) { if (callback != null) callback(false, null, MobileApp.LanguageManager.Get("error.requestFailed")); return null; }
        }
        /// <summary>
        /// The UploadGetByte overloads use the same PUT and null defaults as the other upload
        /// groups.
        /// </summary>
        public HttpWebRequest UploadGetByte(string url, byte[] source, string filename, Action<bool, byte[], string> callback)
        { return this.UploadGetByte("PUT", url, source, null, filename, null, callback); }
        public HttpWebRequest UploadGetByte(string method, string url, byte[] source, string filename, Action<bool, byte[], string> callback)
        { return this.UploadGetByte(method, url, source, null, filename, null, callback); }
        public HttpWebRequest UploadGetByte(string url, byte[] source, string sourceName, string filename, Action<bool, byte[], string> callback)
        { return this.UploadGetByte("PUT", url, source, sourceName, filename, null, callback); }
        public HttpWebRequest UploadGetByte(string method, string url, byte[] source, string sourceName, string filename, Action<bool, byte[], string> callback)
        { return this.UploadGetByte(method, url, source, sourceName, filename, null, callback); }
        public HttpWebRequest UploadGetByte(string url, byte[] source, string filename, Dictionary<string, string> parameters, Action<bool, byte[], string> callback)
        { return this.UploadGetByte("PUT", url, source, null, filename, parameters, callback); }
        public HttpWebRequest UploadGetByte(string method, string url, byte[] source, string filename, Dictionary<string, string> parameters, Action<bool, byte[], string> callback)
        { return this.UploadGetByte(method, url, source, null, filename, parameters, callback); }
        public HttpWebRequest UploadGetByte(string url, byte[] source, string sourceName, string filename, Dictionary<string, string> parameters, Action<bool, byte[], string> callback)
        { return this.UploadGetByte("PUT", url, source, sourceName, filename, parameters, callback); }
        /// <summary>
        /// Full binary upload: sends the source bytes and returns the reply as a byte array, using
        /// the same success rule as GetByte.
        /// </summary>
        public HttpWebRequest UploadGetByte(string method, string url, byte[] source, string sourceName, string filename, Dictionary<string, string> parameters, Action<bool, byte[], string> callback)
        {
            try
            {
                return quanerel.Core.Utilities.HttpRequest.Upload(method, MobileApp.UrlManager.GetFullUrl(url), source, sourceName, filename, parameters, (response, responseBinary) =>
                {
                    // Success needs at least one byte. For example, a 3-byte reply with status 200
                    // gives (true, bytes, "").
                    bool success = (responseBinary != null && responseBinary.Length > 0);
                    string message = "";
                    if (callback != null)
                    {
                        if ((response != null && response.StatusCode != HttpStatusCode.OK) || success == false)
                        {
                            // On failure the message is always the localized error, since nothing
                            // is read from the binary body.
                            message = MobileApp.LanguageManager.Get("error.requestFailed");
                            // Only a valid session lets the failure through, and then the callback
                            // gets false along with whatever bytes arrived.
                            MobileApp.MainScreen.ValidateSession((bool valid) =>
                            {
                                if (valid)
                                    callback(false, responseBinary, message);
                            });
                        }
                        else
                            callback(success, responseBinary, message);
                    }
                });
            }
            catch (Exception) { if (callback != null) callback(false, null, MobileApp.LanguageManager.Get("error.requestFailed")); return null; }
        }
        #endregion
    }
}
