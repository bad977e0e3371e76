/*
 * Caches named lists of LovItem, filling them from JSON objects in which each property maps a list
 * name to an array of items. Lists come from a built-in image-source list, from the common set on
 * the server, or from a per-key endpoint. Load fetches them synchronously, while LoadAsync hands
 * the result to a callback. Get loads a missing key on demand and can drop a list after reading
 * it. Each access to the dictionary locks it, because loading can run on pool threads.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using quanerel.Core.Utilities;

namespace quanerel.Core.Managers
{
	public class LovManager
	{
		/// <summary>
		/// Maps a list name to its items; a reload replaces a whole list and never merges into it.
		/// </summary>
		private Dictionary<string, List<LovItem>> Lovs;
		
		public LovManager()
		{
			Initialize();
		}
		
		public void Initialize()
		{
			// A new dictionary lets Initialize reset the cache. The built-in IMAGE_SOURCE_OPTIONS
			// list then passes through the same parser as server data.
			Lovs = new Dictionary<string, List<LovItem>>();
			
			//register page's image sources
			ProcessResponse(new JObject(
				new JProperty("IMAGE_SOURCE_OPTIONS",
					new JArray(
						new JObject(
							new JProperty("name", MobileApp.LanguageManager.Get("social.choosePhoto")),
							new JProperty("value", "GALLERY"),
							new JProperty("glyphIcon", "Gallery")
						),
						new JObject(
							new JProperty("name", MobileApp.LanguageManager.Get("social.takePhoto")),
							new JProperty("value", "CAMERA"),
							new JProperty("glyphIcon", "Camera")
						)
					)
				)
			));
		}
		
		public void Dispose() {}
		
		public void Load()
		{
			Load(null, null);
		}
		
		public void Load(string key)
		{
			Load(key, null);
		}
		
		/// <summary>
		/// A null key loads the common lists; otherwise the key is appended to the lov endpoint.
		/// The callback gets that key's list, or null when the key is null or any step fails,
		/// including a reply that lacks the key.
		/// </summary>
		public void Load(string key, Action<List<LovItem>> callback)
		{
			try
			{
				ProcessResponse(JObject.Parse(HttpRequest.GetString(key == null ? MobileApp.UrlManager.Get("commonLovs") : MobileApp.UrlManager.Get("lov") + key)));
				if(callback != null) callback(key != null ? Lovs[key] : null);
			}
			catch(Exception ex)
			{
				if(callback != null) callback(null);
			}
		}
		
		public void LoadAsync()
		{
			LoadAsync(null, null);
		}
		
		public void LoadAsync(string key)
		{
			LoadAsync(key, null);
		}
		
		/// <summary>
		/// Same as Load, but the callback runs from the response handler. Both a failed send and a
		/// failure while handling the reply give callback(null).
		/// </summary>
		public void LoadAsync(string key, Action<List<LovItem>> callback)
		{
			try
			{
				HttpRequest.Send(
					key == null ? MobileApp.UrlManager.Get("commonLovs") : MobileApp.UrlManager.Get("lov") + key,
					(response, responseText) => {
						try
						{
							ProcessResponse(JObject.Parse(responseText));
							if(callback != null) callback(key != null ? Lovs[key] : null);
						}
						catch(Exception ex)
						{
							if(callback != null) callback(null);
						}
					}
				);
			}
			catch(Exception ex)
			{
				if(callback != null) callback(null);
			}
		}
		
		/// <summary>
		/// Each top-level property becomes one list. For example, {"A":[{"name":"x","value":"1"}]}
		/// gives Lovs["A"] with one item whose Icon and GlyphIcon are null and whose Selected is
		/// false.
		/// </summary>
		private void ProcessResponse(JObject json)
		{
			foreach(var kv in json)
			{
				List<LovItem> lov = new List<LovItem>();
				foreach(var item in kv.Value)
				{
					lov.Add(new LovItem() {
						Name = (string)item["name"],
						Value = (string)item["value"],
						Icon = (item["icon"] != null ? (string)item["icon"] : null),
						GlyphIcon = (item["glyphIcon"] != null ? (string)item["glyphIcon"] : null),
						Selected = (item["selected"] != null ? (bool)item["selected"] : false)
					});
				}
				
				// The common lists load on a pool thread while screens read them.
				lock(Lovs)
				{
					if(Lovs.ContainsKey(kv.Key))
						Lovs[kv.Key] = lov;
					else
						Lovs.Add(kv.Key, lov);
				}
			}
		}
		
		public List<LovItem> Get(string key)
		{
			return Get(key, true);
		}
		/// <summary>
		/// A missing key triggers a blocking Load, and null is returned if the reply still lacks
		/// it. With persist false the list is removed after reading, so the next Get fetches it
		/// again.
		/// </summary>
		public List<LovItem> Get(string key, bool persist)
		{
			if(!Exists(key)) Load(key);
			lock(Lovs)
			{
				if(!Lovs.ContainsKey(key)) return null;
				
				List<LovItem> returnValue = Lovs[key];
				if(!persist) Lovs.Remove(key);
				return returnValue;
			}
		}
		
		public JArray GetJArray(string key)
		{
			return GetJArray(key, true);
		}
		public JArray GetJArray(string key, bool persist)
		{
			// Going through Get means persist false evicts the list here too, and an unknown key
			// gives null rather than an empty array.
			var lov = Get(key, persist);
			if(lov == null) return null;
			
			JArray returnValue = new JArray();
			foreach(var kv in lov)
			{			
				returnValue.Add(new JObject(
					new JProperty("name", kv.Name),
					new JProperty("value", kv.Value),
					new JProperty("icon", kv.Icon),
					new JProperty("glyphIcon", kv.GlyphIcon),
					new JProperty("selected", kv.Selected)
				));
			}
			return returnValue;
		}
		public bool Exists(string key)
		{
			lock(Lovs) return Lovs.ContainsKey(key);
		}
		
		public static JArray ToJArray(List<LovItem> lov)
		{
			JArray returnValue = new JArray();
			// A null list gives an empty array, unlike GetJArray, which returns null.
			if(lov != null)
			{
				foreach(var kv in lov)
				{			
					returnValue.Add(new JObject(
						new JProperty("name", kv.Name),
						new JProperty("value", kv.Value),
						new JProperty("icon", kv.Icon),
						new JProperty("glyphIcon", kv.GlyphIcon),
						new JProperty("selected", kv.Selected)
					));
				}
			}
			return returnValue;
		}
	}
}
