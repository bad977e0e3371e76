// Stand-in for Android.Content.Res.AssetManager: reads the files the app ships under its Assets folder.
using System;
using System.IO;

namespace Android.Content.Res
{
	public sealed partial class AssetManager : Java.Lang.Object
	{
		readonly string root;

		internal AssetManager(string root)
		{
			this.root = root;
		}

		/// <summary>Opens an asset; throws FileNotFoundException when there is none, as Android does.</summary>
		public Stream Open(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				throw new FileNotFoundException("asset name is empty");
			string relative = fileName.Replace('\\', '/').TrimStart('/');
			string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, relative));
			string rootFull = System.IO.Path.GetFullPath(root) + System.IO.Path.DirectorySeparatorChar;
			if (!full.StartsWith(rootFull, StringComparison.Ordinal) || !File.Exists(full))
				throw new FileNotFoundException(fileName);
			return File.OpenRead(full);
		}
	}
}
