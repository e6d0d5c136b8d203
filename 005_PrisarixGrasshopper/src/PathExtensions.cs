/*
 * String extension helpers that check folders, file paths and URLs before they are used. Their
 * guard clauses return false, or an empty list, for null, empty or invalid-character input, and
 * file-system exceptions are caught and reported as false. IsWritableFilePath relies on
 * TryCreateFolderIfAbsent, so checking a file path can create its parent folder as a side effect.
 * SearchFiles calls IsExistingFolder first. The nested struct groups the geometry, material,
 * colour, line weight and text for one preview item.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.IO;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace Prisarix.Grasshopper
{
    public static partial class PathExtensions
    {
        /// <summary>
        /// The extension argument is passed to Directory.GetFiles as its search pattern, so it
        /// needs a wildcard such as "*.csv".
        /// </summary>
        public static IEnumerable<string> SearchFiles(this string folder, string extension, SearchOption searchOption = SearchOption.AllDirectories)
        {
            if (folder.IsExistingFolder() == false)
                return new List<string>();

            // Trailing backslashes are removed, so "C:\data\" is searched as "C:\data".
            folder = folder.TrimEnd('\\');
            return Directory.GetFiles(folder, extension, searchOption);
        }

        public static bool IsWritableFilePath(this string filePath)
        {
            if (filePath == null || filePath.Length == 0)
                return false;

            bool hasInvalidChar = Path.GetInvalidPathChars().Any(c => filePath.Contains(c));

            if (hasInvalidChar)
                return false;

            // A bare file name such as "a.txt" gives an empty directory and a root path gives
            // null; the folder check below rejects both, so they count as not writable.
            var dir = Path.GetDirectoryName(filePath);

            // This creates the parent folder when it is missing, so a true result means the folder
            // now exists.
            if (dir.TryCreateFolderIfAbsent())
                return true;

            return false;
        }

        public static bool IsExistingFolder(this string folder)
        {
            if (folder == null || folder.Length == 0)
                return false;

            bool hasInvalidChar = Path.GetInvalidPathChars().Any(c => folder.Contains(c));

            if (hasInvalidChar)
                return false;

            try
            {
                return Directory.Exists(folder);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true at once for an existing folder; otherwise it creates the folder and any
        /// missing parents, and turns any exception into false.
        /// </summary>
        public static bool TryCreateFolderIfAbsent(this string folder)
        {
            if (folder == null || folder.Length == 0)
                return false;

            bool hasInvalidChar = Path.GetInvalidPathChars().Any(c => folder.Contains(c));

            if (hasInvalidChar)
                return false;

            try
            {
                if (Directory.Exists(folder))
                    return true;

                Directory.CreateDirectory(folder);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the folder checks, this one does no invalid-character test before File.Exists.
        /// </summary>
        public static bool IsExistingFilePath(this string filePath)
        {
            if (filePath == null || filePath.Length == 0)
                return false;

            try
            {
                return File.Exists(filePath);
            }
            catch
            {
                return false;
            }
        }

        public static bool AsValidURL(this string url, out Uri uri)
        {
            if (url == null || url.Length == 0 || url.StartsWith("http") == false)
            {
                uri = null;
                return false;
            }

            try
            {
                uri = new Uri(url);
                return true;
            }
            catch
            {
                uri = null;
                return false;
            }
        }

        /// <summary>
        /// Applies the same prefix and parse checks as AsValidURL, but discards the parsed Uri.
        /// </summary>
        public static bool IsValidUrl(this string url)
        {
            if (url == null || url.Length == 0 || url.StartsWith("http") == false)
            {
                return false;
            }

            try
            {
                new Uri(url);
            }
            catch
            {

                return false;
            }

            return true;
        }

        /// <summary>
        /// Bundles what a custom preview needs for one item: geometry, shader, colour, material,
        /// line weight and optional text with its location.
        /// </summary>
        internal struct PrisarixCustomPreviewItem
        {
            internal IGH_PreviewData geometry;
            internal DisplayMaterial shader;
            internal Color color;
            internal GH_Material material;
            internal double lineweight;
            internal string text;
            internal Point3d textLocation;
        }
    }
}
