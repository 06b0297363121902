// Stand-in for AndroidX.Core.Content.FileProvider: content URIs for the app's files, from the
// provider that AndroidManifest.xml declares and the paths its xml resource exposes (both next to
// the app), as on Android.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        /// <summary>content://authority/name/relative-path, for a file under one of the provider's paths.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var manifest = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            var provider = File.Exists(manifest)
                ? XDocument.Load(manifest).Descendants("provider").FirstOrDefault(p => (string)p.Attribute(AndroidNs + "authorities") == authority)
                : null;
            var resource = (string)provider?.Elements("meta-data")
                .FirstOrDefault(m => (string)m.Attribute(AndroidNs + "name") == "android.support.FILE_PROVIDER_PATHS")
                ?.Attribute(AndroidNs + "resource");
            if (resource == null)
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);

            // "@xml/file_paths" is Resources/xml/file_paths.xml
            var paths = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", resource.TrimStart('@') + ".xml"));
            // Uses the first entry in file order whose folder holds the file, while AndroidX picks
            // the most specific root; AndroidX also percent-encodes the name and path, which stay
            // raw here.
            foreach (var entry in paths.Root.Elements())
            {
                var root = RootOf(context, entry.Name.LocalName);
                if (root == null)
                    continue;
                var dir = Path.GetFullPath(Path.Combine(root, (string)entry.Attribute("path") ?? ""));
                var rel = Path.GetRelativePath(dir, file.AbsolutePath);
                if (rel != "." && !rel.StartsWith("..", StringComparison.Ordinal) && !Path.IsPathRooted(rel))
                    return Android.Net.Uri.Parse($"content://{authority}/{(string)entry.Attribute("name")}/{rel.Replace('\\', '/')}");
            }
            throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + file.AbsolutePath);
        }

        static string RootOf(Context context, string tag)
        {
            switch (tag)
            {
                case "external-path": return Phone.ExternalStorage;
                case "external-files-path": return context.GetExternalFilesDir(null).AbsolutePath;
                case "files-path": return Path.Combine(Phone.Root, "data", "data", context.PackageName, "files");
                case "cache-path": return Path.Combine(Phone.Root, "data", "data", context.PackageName, "cache");
                // root-path, external-cache-path and external-media-path give null here and are
                // skipped, though AndroidX maps each of them to a folder.
                default: return null;
            }
        }
    }
}
