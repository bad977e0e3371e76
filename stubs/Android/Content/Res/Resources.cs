// Stand-in for Android.Content.Res.Resources: resolves the app's Resource ids (by reflection on its Resource class)
// against the XML values and drawable files under the app's Resources folder, as the APK would carry them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
	public partial class Resources : Java.Lang.Object
	{
		static Resources current;

		readonly string appDirectory;
		readonly string packageName;
		// id -> (kind, field name) and (kind, field name) -> id, from the app's Resource class
		readonly Dictionary<int, KeyValuePair<string, string>> names = new Dictionary<int, KeyValuePair<string, string>>();
		readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		readonly Dictionary<string, string> strings = new Dictionary<string, string>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly AssetManager assets;

		/// <summary>The resources of the running app (set by the device at launch).</summary>
		internal static Resources Current
		{
			get
			{
				if (current == null)
					current = new Resources(Assembly.GetEntryAssembly(), "quanerel.norreVan");
				return current;
			}
			set { current = value; }
		}

		internal Resources(Assembly appAssembly, string packageName)
		{
			this.packageName = packageName;
			string location = appAssembly != null ? appAssembly.Location : null;
			appDirectory = !string.IsNullOrEmpty(location) ? System.IO.Path.GetDirectoryName(location) : AppContext.BaseDirectory;
			if (!Directory.Exists(System.IO.Path.Combine(appDirectory, "Resources")) && Directory.Exists(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources")))
				appDirectory = AppContext.BaseDirectory;
			assets = new AssetManager(System.IO.Path.Combine(appDirectory, "Assets"));
			DisplayMetrics = new DisplayMetrics();
			Configuration = new Configuration();
			ReadResourceClass(appAssembly);
			ReadValues();
		}

		internal string PackageName
		{
			get { return packageName; }
		}

		internal AssetManager Assets
		{
			get { return assets; }
		}

		public DisplayMetrics DisplayMetrics { get; internal set; }

		public Configuration Configuration { get; internal set; }

		void ReadResourceClass(Assembly appAssembly)
		{
			if (appAssembly == null)
				return;
			Type[] types;
			try
			{
				types = appAssembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(t => t != null).ToArray();
			}
			Type resource = types.Where(t => t.Name == "Resource" && !t.IsNested).OrderBy(t => t.FullName == packageName + ".Resource" ? 0 : 1).FirstOrDefault();
			if (resource == null)
				return;
			foreach (Type kind in resource.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
			{
				foreach (FieldInfo field in kind.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
				{
					if (field.FieldType != typeof(int))
						continue;
					int id = (int)field.GetValue(null);
					string key = kind.Name.ToLowerInvariant();
					names[id] = new KeyValuePair<string, string>(key, field.Name);
					ids[key + "/" + field.Name] = id;
				}
			}
		}

		/// <summary>aapt's field name for a resource name: dots (and other characters a field cannot hold) become '_'.</summary>
		static string FieldName(string name)
		{
			StringBuilder b = new StringBuilder(name.Length);
			foreach (char c in name)
				b.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
			return b.ToString();
		}

		void ReadValues()
		{
			string folder = System.IO.Path.Combine(appDirectory, "Resources", "values");
			if (!Directory.Exists(folder))
				return;
			foreach (string file in Directory.GetFiles(folder, "*.xml"))
			{
				XDocument document;
				try
				{
					document = XDocument.Load(file);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("Resources: " + "cannot read " + file + ": " + e.Message);
					continue;
				}
				foreach (XElement element in document.Root.Elements())
				{
					string name = (string)element.Attribute("name");
					if (name == null)
						continue;
					// Only string and color entries are read, and only from Resources/values;
					// other value kinds and qualified folders such as values-land are skipped,
					// where Android would also resolve them.
					switch (element.Name.LocalName)
					{
						case "string":
							strings[FieldName(name)] = Unescape(element.Value);
							break;
						case "color":
							try
							{
								colors[FieldName(name)] = Color.Parse(element.Value.Trim());
							}
							catch (Exception e)
							{
								Console.Error.WriteLine("Resources: " + "bad colour " + name + ": " + e.Message);
							}
							break;
					}
				}
			}
		}

		/// <summary>Android string resource text: surrounding quotes keep spaces, backslash escapes, otherwise whitespace collapses.</summary>
		static string Unescape(string text)
		{
			StringBuilder b = new StringBuilder(text.Length);
			bool quoted = false;
			bool lastSpace = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					char n = text[++i];
					b.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
					lastSpace = false;
				}
				else if (c == '"')
				{
					quoted = !quoted;
				}
				else if (!quoted && char.IsWhiteSpace(c))
				{
					if (!lastSpace)
						b.Append(' ');
					lastSpace = true;
				}
				else
				{
					b.Append(c);
					lastSpace = false;
				}
			}
			return quoted ? b.ToString() : b.ToString().Trim();
		}

		KeyValuePair<string, string> Name(int id)
		{
			KeyValuePair<string, string> name;
			if (!names.TryGetValue(id, out name))
				throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			return name;
		}

		public string GetString(int id)
		{
			KeyValuePair<string, string> name = Name(id);
			string text;
			if (name.Key != "string" || !strings.TryGetValue(name.Value, out text))
				throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
			return text;
		}

		public int GetIdentifier(string name, string defType, string defPackage)
		{
			if (string.IsNullOrEmpty(name))
				return 0;
			int id;
			// defPackage is ignored and name is taken as a bare entry name; Android also matches
			// the package and accepts the full "package:type/entry" form.
			return ids.TryGetValue((defType ?? "").ToLowerInvariant() + "/" + FieldName(name), out id) ? id : 0;
		}

		public Drawable GetDrawable(int id)
		{
			KeyValuePair<string, string> name = Name(id);
			if (name.Key == "color")
			{
				Color color;
				if (colors.TryGetValue(name.Value, out color))
					return new ColorDrawable(color);
			}
			else if (name.Key == "drawable")
			{
				string file = FindDrawableFile(name.Value);
				if (file != null)
				{
					using (FileStream stream = File.OpenRead(file))
						return Drawable.CreateFromStream(stream, System.IO.Path.GetFileName(file));
				}
			}
			throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
		}

		/// <summary>The file for a drawable name: "drawable" first, then the density folders (highest first).</summary>
		string FindDrawableFile(string name)
		{
			string root = System.IO.Path.Combine(appDirectory, "Resources");
			if (!Directory.Exists(root))
				return null;
			IEnumerable<string> folders = Directory.GetDirectories(root, "drawable*")
				.OrderBy(f => System.IO.Path.GetFileName(f).Equals("drawable", StringComparison.OrdinalIgnoreCase) ? "" : System.IO.Path.GetFileName(f))
				.ThenBy(f => f);
			foreach (string folder in folders)
			{
				foreach (string file in Directory.GetFiles(folder))
				{
					if (FieldName(System.IO.Path.GetFileNameWithoutExtension(file)) == name)
						return file;
				}
			}
			return null;
		}

		public partial class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}
}
