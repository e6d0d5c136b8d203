using Grasshopper.Kernel;
using Prisarix.Core;

namespace Prisarix.Grasshopper
{
    public struct MetadataDescription : GH_EntityDescription
    {
        public string TypeName => "Metadata";
        public string TypeNickname => "Meta";
        public string TypeDescription => "Metadata";
        public System.Drawing.Bitmap Icon => null;
        public Guid ComponentGuid => new Guid("9B2E6C14-5D7A-4F38-A1C9-3E8F0D2B7A45");
    }

    /// <summary>
    /// Wraps a Metadata value; MetadataDescription supplies its names and Guid.
    /// </summary>
    public class GH_Metadata : GH_Entity<Metadata, MetadataDescription>
    {
        public GH_Metadata() { }

        public GH_Metadata(Metadata metadata) : base(metadata) { }

        /// <summary>
        /// Geometry carrying metadata (a curve, a meta point) gives its embedded metadata.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if ((source as global::Grasshopper.Kernel.Types.IGH_Goo)?.ScriptVariable() is Rhino.Geometry.GeometryBase geo && geo.UserDictionary.ContainsKey(Prisarix.Core.Data.Key.METADATA_GH))
            {
                Value = geo.GetMetadata();
                return true;
            }
            return base.CastFrom(source);
        }
    }

    public class MetadataParam : PrisarixParam<GH_Metadata, MetadataDescription>
    {
    }
}
