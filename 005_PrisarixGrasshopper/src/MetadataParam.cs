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
        /// Also takes the metadata a curve or a meta point carries under METADATA_GH.
        /// </summary>
        public override bool CastFrom(object source)
        {
            var geo = source is GH_MetaPoint mp ? mp.Value?.Point : (source as IGH_Goo)?.ScriptVariable() as Rhino.Geometry.GeometryBase;
            if (geo?.UserDictionary[Core.Data.Key.METADATA_GH] is not Rhino.Collections.ArchivableDictionary dict) return base.CastFrom(source);
            Value = new Metadata(dict);
            return true;
        }
    }

    public class MetadataParam : PrisarixParam<GH_Metadata, MetadataDescription>
    {
    }
}
