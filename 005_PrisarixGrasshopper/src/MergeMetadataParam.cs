/*
 * Provides the name, nickname and description strings for the merge-metadata setting as static
 * read-only properties; it is a static class with no state, not a Grasshopper parameter type.
 */
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using System.Runtime.CompilerServices;
using System.Windows.Forms.VisualStyles;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Defines the <see cref="MergeMetadataParam" />.
    /// </summary>
    public static class MergeMetadataParam
    {
        public static string Name { get { return "MergeMetaData"; } }
        public static string NickName { get { return "MetaData"; } }
        public static string Description { get { return "Metadata setting for aligning surfaces an other features"; } }
    }
}
