/*
 * Keeps track of whether the app holds an API key and whether a user session is active, using
 * server endpoints looked up through MobileApp.UrlManager. Register and Authenticate post a form
 * body and return the pending request. When the JSON reply's success flag is true, they copy keys
 * from response headers into MobileApp state and Properties, then call the caller's callback.
 * Registered and Authenticated check the stored keys first and ask the server only when the
 * network is up. Unauthenticate and KeepAlive work on the session key that Authenticate stores.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Newtonsoft.Json.Linq;

using quanerel.Core.DataSources;
using quanerel.Core.Utilities;

namespace quanerel.Core.Managers
{
	public class AuthenticationManager
	{
		public AuthenticationManager()
		{
			Initialize();
		}
		
		public void Initialize() {}
		public void Dispose() {}
		
		public bool Registered()
		{
			bool returnValue = false;
			
			// Without an API key the result stays false and the server is never contacted.
			if(MobileApp.ApiKey != null && MobileApp.ApiKey != "")
			{
				// When offline, a stored key counts as registered so the app can still run without
				// a connection.
				if(!MobileApp.NetworkConnected())
				{
					returnValue = true;
				}
				else
				{
					try
					{
						JObject json = JObject.Parse(HttpRequest.GetString(MobileApp.UrlManager.Get("registered"), CachingMode.None));
						returnValue = (bool) json["success"];
					}
					catch(Exception ex)
					{
						// A fetch or parse failure is treated the same as being offline: the
						// stored key is accepted.
						returnValue = true;
					}
				}
			}
			
			return returnValue;
		}
		
		/// <summary>
		/// Returns the in-flight request, or null when offline or when sending throws at once. In
		/// those cases the callback is invoked immediately with false and a localized message.
		/// </summary>
		public HttpWebRequest Register(string apiKey, Action<bool, string> callback)
		{
			HttpWebRequest returnValue = null;
			
			if(!MobileApp.NetworkConnected())
			{
				callback(false, MobileApp.LanguageManager.Get("error.network"));
			}
			else
			{
		        Dictionary<string, string> body = new Dictionary<string, string> {
		        	{"apiKey",	apiKey},
		        };
			
				try
				{
					returnValue = HttpRequest.Send(
						"POST",
						MobileApp.UrlManager.Get("register"),
						body,
						(response, responseText) => {
							//parse response
							JObject json = null;
							try
							{
								json = JObject.Parse(responseText);
							}
							catch(Exception ex) {}
							
							//if a valid result was returned
							bool valid = (json != null && (bool)json["success"]);
							if(valid)
							{
								//store API Key for all future use
								MobileApp.ApiKey = response.GetResponseHeader("quanerel-REST-API-Key");
								MobileApp.UrlManager.BaseUrl = (string)json["client"]["url"];
								if(!MobileApp.UrlManager.BaseUrl.EndsWith("/")) MobileApp.UrlManager.BaseUrl += "/";
								
								//download style sheets
								string additionalStyles = HttpRequest.GetString(MobileApp.UrlManager.Get("styles"));
								// The style text is written to the persistent cache so its file
								// path can be recorded below, and it is then parsed right away.
								FileReference storedStyles = FileUtilities.Write("Caches/Persistent/App.Additional.style", additionalStyles);
								
								//store data about registered client
								Properties.Set("API KEY", MobileApp.ApiKey);
								Properties.Set("BASE URL", MobileApp.UrlManager.BaseUrl);
								Properties.Set("CLIENT ID", ((int) json["client"]["licenseId"]).ToString());
								Properties.Set("CLIENT NAME", (string) json["client"]["name"]);
								Properties.Set("ADDITIONAL STYLES", storedStyles.Path);
								
								//update styles
								MobileApp.StyleManager.Parse(additionalStyles);
							}
							
							//callback
							callback(
								valid,
								(json == null ? MobileApp.LanguageManager.Get("register.genericError") + "\n" + MobileApp.LanguageManager.Get("error.requestFailed") : (string)json["message"])
							);
						},
						CachingMode.None
					);
				}
				catch(Exception ex)
				{
					// A send that throws before any response reports the generic error and returns
					// null, so the caller has no request to track.
					callback(false, MobileApp.LanguageManager.Get("register.genericError") + "\n" + MobileApp.LanguageManager.Get("error.requestFailed"));
					returnValue = null;
				}
			}
			
			return returnValue;
		}
		
		public bool Authenticated()
		{
			bool returnValue = false;
			
			// Both the API key and the session key are needed; a missing one gives false without a
			// request.
			if(MobileApp.ApiKey != null && MobileApp.ApiKey != "" && MobileApp.SessionKey != null && MobileApp.SessionKey != "")
			{
				if(!MobileApp.NetworkConnected())
				{
					returnValue = true;
				}
				else
				{
					try
					{
						JObject json = JObject.Parse(HttpRequest.GetString(MobileApp.UrlManager.Get("authenticated"), CachingMode.None));
						returnValue = (bool) json["success"];
					}
					catch(Exception ex)
					{
						returnValue = true;
					}
				}
			}
			
			return returnValue;
		}
		
		/// <summary>
		/// The callback receives success, a message and a state string, and the state is "INVALID"
		/// whenever the server supplied none.
		/// </summary>
		public HttpWebRequest Authenticate(string username, string password, bool saveUsername, Action<bool, string, string> callback)
		{
			HttpWebRequest returnValue = null;
			
			if(!MobileApp.NetworkConnected())
			{
				callback(false, MobileApp.LanguageManager.Get("error.network"), "INVALID");
			}
			else
			{
		        Dictionary<string, string> body = new Dictionary<string, string> {
		        	{"username",	username},
		        	{"password",	password},			
		        };
			
				try
				{
					returnValue = HttpRequest.Send(
						"POST",
						MobileApp.UrlManager.Get("authenticate"),
						body,
						(response, responseText) => {
							//parse response
							JObject json = null;
							try
							{
								json = JObject.Parse(responseText);
							}
							catch(Exception ex) {}
							
							//if a valid result was returned
							bool valid = (json != null && (bool)json["success"]);
							string message = (json == null ? MobileApp.LanguageManager.Get("login.genericError") + "\n" + MobileApp.LanguageManager.Get("error.requestFailed") : (string) json["message"]);
							string state = (json == null ? "INVALID" : (string) json["state"]);
							if(valid)
							{
								//store session key
								MobileApp.SessionKey = response.GetResponseHeader("quanerel-Session-Key");
								// When saveUsername is false, an empty string overwrites any
								// username kept from an earlier login.
								Properties.Set("USERNAME", (saveUsername ? username : ""));
								
								//store the requesting account details for use while authenticated
								MobileApp.UserDetails = new Dictionary<string, object>();
								foreach(var kv in (JObject)json["user"])
								{
									if(MobileApp.UserDetails.ContainsKey(kv.Key))
										MobileApp.UserDetails[kv.Key] = kv.Value;
									else
										MobileApp.UserDetails.Add(kv.Key, kv.Value);
								}
								
								//store the date format used by the API
								MobileApp.DateFormat = (string) json["dateFormat"];
								
								//preload common LOV items
								System.Threading.ThreadPool.QueueUserWorkItem(delegate {
									MobileApp.LovManager.Load();
							    });								
							}

							//callback
							callback(valid, message, state);
						},
						CachingMode.None
					);
				}
				catch(Exception ex)
				{
					callback(false, MobileApp.LanguageManager.Get("login.genericError") + "\n" + MobileApp.LanguageManager.Get("error.requestFailed"), "INVALID");
					returnValue = null;
				}
			}
			
			return returnValue;
		}
		
		/// <summary>
		/// The local session is cleared whether or not the request can be sent; the empty handler
		/// discards the reply.
		/// </summary>
		public void Unauthenticate()
		{
			try
			{
				HttpRequest.Send(
					"POST",
					MobileApp.UrlManager.Get("unauthenticate"),
					(response, responseText) => {},
					CachingMode.None
				);
			}
			catch(Exception ex) {}
			
			MobileApp.SessionKey = null;
			MobileApp.UserDetails = null;
		}
		
		public void KeepAlive()
		{
			// Returns at once; the ping runs on a pool thread only when both keys exist and the
			// network is up, and any error is ignored.
			System.Threading.ThreadPool.QueueUserWorkItem(delegate {
				if(MobileApp.ApiKey != null && MobileApp.ApiKey != "" && MobileApp.SessionKey != null && MobileApp.SessionKey != "" && MobileApp.NetworkConnected())
				{
					try
					{
						HttpRequest.Send(
							MobileApp.UrlManager.Get("keepAlive"),
							(response, responseText) => {},
							CachingMode.None
						);
					}
					catch(Exception ex) {}
				}
			});
		}
	}
}
