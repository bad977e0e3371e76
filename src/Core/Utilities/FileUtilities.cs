using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using quanerel.norreVan.Screen;

namespace quanerel.Core.Utilities
{
    public static class FileUtilities
    {
        /* FileUtilities - Member Variables (Public) */
        public static readonly string Library = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "Library");
        /// <summary>
        /// Relative to Library and end in a slash so a file name can be appended directly.
        /// </summary>
        public static readonly string PersistentFileCache = ("Caches/Persistent/");
        public static readonly string TemporaryFileCache = ("Caches/Temporary/");

        /* FileUtilities - Functions (Public) */
        public static bool Exists(string path)
        {
            // Lookup order is the given path as is, then under Library, then the bundled assets;
            // the first hit wins.
            var e = false;

            /* Check at the specified path */
            if (File.Exists (path))
                e = true;

            /* Check in the library folder */
            else
                if (File.Exists (Path.Combine (Library, path)))
                    e = true;

            /* Check at the specified path in the assets folder */
            else
                try {
                    // Any failure to open the asset, including its absence, is treated as not
                    // existing.
                    using (var h = MobileApp.MainScreen.Assets.Open (path)) {
                        e = true;
                        h.Close ();
                    }
                } catch (Exception) { }

            return (e);
        }
        public static void CreateDirectory(string path)
        {
            // Walks the combined path one segment at a time, creating each missing folder in turn.
            // A leading slash yields an empty first segment, which is skipped, and the prefix then
            // starts at "/".
            path = Path.Combine (Library, path);

            var b = "";
            foreach (var folder in path.Split ('/')) {
                if (((b + folder) != "") && (!Directory.Exists (b + folder)))
                    Directory.CreateDirectory (b + folder);

                b = b + folder + '/';
            }
        }
        public static void DeleteDirectory(string path)
        {
            path = Path.Combine(Library, path);

            if (Directory.Exists (path))
                Directory.Delete (path, true);
        }
        /// <summary>
        /// Paths are relative to Library; the parent folders are created first because
        /// WriteAllBytes does not create them. An existing file is overwritten.
        /// </summary>
        public static FileReference Write(string path, byte[] bytes)
        {
            if (path.Contains ("/"))
                CreateDirectory (path.Substring (0, path.LastIndexOf ("/")));

            var file = new FileReference ();
            file.Path = Path.Combine(Library, path);
            file.Bytes = bytes;
            File.WriteAllBytes (file.Path, file.Bytes);
            return (file);
        }
        public static FileReference Write(string path, string text)
        {
            if (path.Contains ("/"))
                CreateDirectory (path.Substring (0, path.LastIndexOf ("/")));

            var file = new FileReference ();
            file.Path = Path.Combine(Library, path);
            file.Text = text;
            File.WriteAllText (file.Path, file.Text);
            return (file);
        }
        /// <summary>
        /// Returns null when the path is found on disk, under Library and in assets in none of
        /// those, in that order. An asset that fails to open or copy also gives null.
        /// </summary>
        public static byte[] Read(string path)
        {
            /* Load any file at the specified path */
            if (File.Exists (path))
                return (File.ReadAllBytes (path));

            /* Load any file in the library folder */
            else {
                var p = Path.Combine (Library, path);

                if (File.Exists (p))
                    return (File.ReadAllBytes (p));
            }

            /* Load any file at the specified path in the assets folder */
            try {
                byte[] b = null;
                using (var h = MobileApp.MainScreen.Assets.Open (path)) {
                    using (var m = new MemoryStream ()) {
                        // Asset streams are copied into memory so the whole content can be
                        // returned as one array.
                        h.CopyTo (m);
                        b = m.ToArray ();
                        m.Close();
                    }
                    h.Close();
                }
                return (b);
            } catch (Exception) { }

            /* The file at the specified path does not exist */
            return (null);
        }
        public static string ReadText(string path)
        {
            /* Load any text file at the specified path */
            if (File.Exists (path))
                return (File.ReadAllText (path));

            /* Load any text file in the library folder */
            else {
                var p = Path.Combine (Library, path);

                if (File.Exists (p))
                    return (File.ReadAllText (p));
            }

            /* Load any text file at the specified path in the assets folder */
            try {
                var t = "";
                // Opens the asset through HomeScreen.Instance, whereas Read and Exists use
                // MobileApp.MainScreen.
                using (var h = new StreamReader (HomeScreen.Instance.Assets.Open (path))) {
                    t = h.ReadToEnd ();
                    h.Close ();
                }
                return (t);
            } catch (Exception) { }

            /* The file at the specified path does not exist */
            return (null);
        }
        public static void Delete(string path)
        {
            // Only paths under Library are deleted, and a missing file is ignored.
            path = Path.Combine (Library, path);

            /* Delete the file on disk at the specified path */
            if (File.Exists (path))
                File.Delete (path);
        }
    }
}
