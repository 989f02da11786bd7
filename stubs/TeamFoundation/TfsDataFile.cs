// Stands in for the TFS client libraries (Microsoft.TeamFoundation.*) and a TFS server, which no
// registry serves and which cannot run here. Everything is answered from one local data file.
//
// Where: the file named by the environment variable BLAZE_TFS_DATA; without it,
// <ApplicationData>/Blaze/TfsStandIn.xml (under Mono: ~/.config/Blaze/TfsStandIn.xml). It is read
// afresh on every call; a missing file means no workspaces and no reachable collections.
//
// Format:
//   <tfs>
//     <workspace name="Proj" localPath="/home/me/src/Proj"
//                collection="http://tfs.local:8080/tfs/DefaultCollection" project="Proj" />
//     <collection uri="http://tfs.local:8080/tfs/DefaultCollection">
//       <workItem id="12" project="Proj" type="Bug" state="Closed" changedDate="2026-12-01T10:00:00Z" />
//     </collection>
//   </tfs>
// <workspace> elements are the client's local workspace cache: a local folder mapped to a collection
// and team project (name is optional and only for the reader). <collection> elements are the server:
// a collection URI that is not listed is unreachable. Each work item attribute is a field: a name x
// is System.X (project and type are short for System.TeamProject and System.WorkItemType). id is
// required. Fields whose name ends in "Date" are dates (without a zone they are UTC); the rest are text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.TeamFoundation
{
    /// <summary>
    /// Reads the stand-in's data file: workspace mappings, collections and their work items.
    /// </summary>
    internal static class TfsDataFile
    {
        /// <summary>
        /// The data file's path: BLAZE_TFS_DATA, else Blaze/TfsStandIn.xml under ApplicationData.
        /// </summary>
        internal static string FilePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("BLAZE_TFS_DATA");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Blaze", "TfsStandIn.xml");
                }
                return path;
            }
        }

        /// <summary>
        /// Loads the file's root element; an empty root when the file does not exist.
        /// </summary>
        internal static XElement Load()
        {
            var path = FilePath;
            return File.Exists(path) ? XDocument.Load(path).Root : new XElement("tfs");
        }

        /// <summary>
        /// The &lt;collection&gt; element for a collection URI, or TeamFoundationServiceUnavailableException
        /// when the file lists none, as a real client fails on a server it cannot reach.
        /// </summary>
        internal static XElement RequireCollection(Uri uri)
        {
            var collection = Load().Elements("collection").FirstOrDefault(c => SameUri((string)c.Attribute("uri"), uri));
            if (collection == null)
            {
                throw new TeamFoundationServiceUnavailableException("TF31002: Unable to connect to this Team Foundation Server: " + uri
                    + " (the data file " + FilePath + " has no <collection> with this uri).");
            }
            return collection;
        }

        /// <summary>
        /// The work items of a collection, each as its fields by reference name (case-insensitive).
        /// </summary>
        internal static List<IDictionary<string, string>> ReadWorkItems(Uri collectionUri)
        {
            var items = new List<IDictionary<string, string>>();
            foreach (var element in RequireCollection(collectionUri).Elements("workItem"))
            {
                var fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var attribute in element.Attributes())
                {
                    fields[FieldReference(attribute.Name.LocalName)] = attribute.Value;
                }
                items.Add(fields);
            }
            return items;
        }

        /// <summary>
        /// The reference name for a work item attribute: project and type are System.TeamProject and
        /// System.WorkItemType, any other name x is System.x.
        /// </summary>
        private static string FieldReference(string name)
        {
            if (string.Equals(name, "project", StringComparison.OrdinalIgnoreCase))
            {
                return "System.TeamProject";
            }
            if (string.Equals(name, "type", StringComparison.OrdinalIgnoreCase))
            {
                return "System.WorkItemType";
            }
            return "System." + name;
        }

        /// <summary>
        /// Whether two collection URIs name the same collection (case and a final slash ignored).
        /// </summary>
        private static bool SameUri(string text, Uri uri)
        {
            Uri other;
            return Uri.TryCreate(text, UriKind.Absolute, out other)
                && string.Equals(other.AbsoluteUri.TrimEnd('/'), uri.AbsoluteUri.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether a local path is the folder itself or lies beneath it.
        /// </summary>
        internal static bool PathContains(string folder, string path)
        {
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(path))
            {
                return false;
            }
            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            var comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var fullFolder = Path.GetFullPath(folder).TrimEnd(separators);
            var fullPath = Path.GetFullPath(path);
            return string.Equals(fullFolder, fullPath.TrimEnd(separators), comparison)
                || fullPath.StartsWith(fullFolder + Path.DirectorySeparatorChar, comparison);
        }
    }
}
