/*
 * Maps short keys to REST paths and builds absolute URLs by prefixing the base URL. Setting
 * BaseUrl also derives Domain and Path from it. The constructor runs Initialize, which reads the
 * base URL from Properties and fills the key table that Set and Get use.
 */
using System;
using System.Collections.Generic;
using quanerel.Core.DataSources;

namespace quanerel.Core.Managers
{
	public class UrlManager
	{
		private string baseUrl;
		public string BaseUrl
		{
			get
			{ 
				return baseUrl;
			}
			set
			{
				baseUrl 	= value;
				Domain 	= new Uri(baseUrl).GetLeftPart(UriPartial.Authority);
				Path 	= new Uri(baseUrl).GetLeftPart(UriPartial.Path).Replace(Domain,"");
			}
		}

		public string Domain;
		public string Path;

		private Dictionary<string,string> Urls;

		public UrlManager()
		{
			Initialize();
		}
		public void Initialize()
		{
			// loads properties: base url, domain, etc..
			BaseUrl 	= Properties.GetString("BASE URL",CoreGlobals.DefaultBaseUrl);

			// Rerunning Initialize replaces the table, which drops keys added through Set.
			Urls = new Dictionary<string, string>();

			Urls.Add("registered","rest/auth/registered");
			Urls.Add("register","rest/auth/register");
			Urls.Add("authenticated","rest/auth/authenticated");
			Urls.Add("authenticate","rest/auth/login");
			Urls.Add("unauthenticate","rest/auth/logout");
			Urls.Add("home","rest/app/home");
			Urls.Add("help","rest/app/help");
			Urls.Add("settings","rest/app/settings");
			Urls.Add("styles","rest/app/styles");
			Urls.Add("navigationItems","rest/nav/items");
			Urls.Add("navigationCounts","rest/nav/counts");
			Urls.Add("lov","rest/lov/load/");
			Urls.Add("commonLovs","rest/lov/common");
			Urls.Add("keepAlive","rest/auth/keepAlive");

		}

		public void Dispose()
		{
		}

		public void Set(string key,string url)
		{
			// Dictionary.Add throws if the key already exists, and that includes the built-in
			// keys.
			Urls.Add(key,url);
		}

		public string Get(string key)
		{
			string tmpUrl = "";
			if(Urls.ContainsKey(key))
			{
				tmpUrl = GetFullUrl(Urls[key]);
			}
			else
			{
				// An unknown key returns the bare base URL rather than failing.
				tmpUrl = BaseUrl;
			}
			return tmpUrl;
		}

		public string GetFullUrl(string url)
		{
			if (url != null)
			{
				// A URL that already contains the base is returned unchanged.
				if(!url.Contains(BaseUrl))
				{
					url 	= BaseUrl + url;
				}
			}
			return url;
		}

	}
}
