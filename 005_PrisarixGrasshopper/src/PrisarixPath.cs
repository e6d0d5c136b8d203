/*
 * Works out the plugin's folder layout once, from the directory that holds the executing assembly,
 * and keeps the result in static path fields. The static constructor runs on first use of any
 * member. Resolved is true only when Root exists or can be created, and the subfolder paths are
 * set only in that case; otherwise they stay null.
 */
using Rhino;
using System.Reflection;

namespace Prisarix.Grasshopper
{
    public static class PrisarixPath
    {
        public static bool Resolved = false;
        public static string Root;

        public static string Cache;
        public static string Bin;
        public static string Templates;
        public static string DownloadedTemplates;
        public static string Personas;
        public static string Data;

        static PrisarixPath()
        {
            var thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            var location = thisAssembly.Location;
            Root = System.IO.Path.GetDirectoryName(location);

            if(Root.TryCreateFolderIfAbsent()) {

                SetupPath(Root);

                Resolved = true;
            }
            else
            {
                Resolved = false;
            }
        }


        /// <summary>
        /// This only combines path strings and creates none of the subfolders; DownloadedTemplates
        /// sits inside Templates.
        /// </summary>
        static void SetupPath(string root)
        {
            Cache = System.IO.Path.Combine(root, ".cache");
            Bin = System.IO.Path.Combine(root, "Resources");
            Templates = System.IO.Path.Combine(root, "Templates");
            DownloadedTemplates = System.IO.Path.Combine(Templates, "Downloaded");
            Personas = System.IO.Path.Combine(root, "Personas");
            Data = System.IO.Path.Combine(root, "Data");
        }
    }
}
