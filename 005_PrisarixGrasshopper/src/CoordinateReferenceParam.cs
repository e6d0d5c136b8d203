/*
 * Wraps a WorldOrigin as Grasshopper geometric goo. A WorldOrigin is a UTM string plus bottom-left
 * and bottom-right coordinate pairs. ToString and CastFrom convert it to and from indented JSON,
 * so text such as a panel's output can be cast back into a coordinate reference. Read and Write
 * store it in Grasshopper files under five named keys, and the two methods must keep those key
 * names in step.
 */
using Prisarix.Core.Process;

namespace Prisarix.Grasshopper;

public struct CoordinateReferenceParamDescription : GH_EntityDescription
{
    public string TypeName => "Coordinate Reference";
    public string TypeNickname => "Coordinate Reference";
    public string TypeDescription => "Coordinate reference information for properly locating the geometries in the Rhino canvas";
    public Bitmap Icon => Resources.prisarix2_icon_CoordinateReferenceParam;
    public Guid ComponentGuid => new("5B7134C7-A3FD-46F1-95F5-B2FC591C077E");
}

public class GH_CoordinateReference : GH_Geo_Entity<WorldOrigin, CoordinateReferenceParamDescription>
{
    public GH_CoordinateReference() : base()
    {
    }

    public GH_CoordinateReference(WorldOrigin worldOrigin) : base()
    {
        this.Value = worldOrigin;
    }

    public override string ToString()
    {
        // Default property naming is used both here and in CastFrom, so the JSON this produces
        // deserializes back into the same WorldOrigin.
        var jsonString = System.Text.Json.JsonSerializer.Serialize(this.Value, new System.Text.Json.JsonSerializerOptions
        {
            WriteIndented = true
        });
        return jsonString;
    }

    public override bool CastFrom(object source)
    {
        try
        {
            // Any source is reduced to its string form. Text that is not valid WorldOrigin JSON
            // makes Deserialize throw, and the catch then hands the source to base casting.
            var jsonString = source.ToString();
            var worldOrigin = System.Text.Json.JsonSerializer.Deserialize<WorldOrigin>(jsonString!);
            // The JSON literal null deserializes to null; that case returns false without trying
            // base casting.
            if (worldOrigin == null)
            {
                return false;
            }
            this.Value = worldOrigin;
            return true;
        }
        catch
        {
            return base.CastFrom(source);

        }
    }

    public override IGH_GeometricGoo DuplicateGeometry()
    {
        // The duplicate gets a WorldOrigin built from the current one rather than a reference to
        // this.Value.
        return new GH_CoordinateReference(new WorldOrigin(this.Value));
    }

    public override bool Read(GH_IO.Serialization.GH_IReader reader)
    {
        base.Read(reader);
        // Only the presence of "utm" is checked, and the four doubles are assumed to be present
        // with it, as Write stores all five together. Without the key, Value stays as base.Read
        // left it and the method still reports success.
        if (reader.ItemExists("utm"))
        {
            var utm = reader.GetString("utm");
            var bottomLeftItem1 = reader.GetDouble("bottomLeftItem1");
            var bottomLeftItem2 = reader.GetDouble("bottomLeftItem2");
            var bottomRightItem1 = reader.GetDouble("bottomRightItem1");
            var bottomRightItem2 = reader.GetDouble("bottomRightItem2");
            this.Value = new WorldOrigin
            {
                Utm = utm,
                BottomLeftUtm = new BottomLeftUtm(bottomLeftItem1, bottomLeftItem2),
                BottomRightUtm = new BottomRightUtm(bottomRightItem1, bottomRightItem2)
            };
        }
        return true;
    }

    public override bool Write(GH_IO.Serialization.GH_IWriter writer)
    {
        base.Write(writer);

        // A null Value writes no keys here, and Read then skips restoring it because "utm" is
        // absent.
        if (this.Value != null)
        {
            writer.SetString("utm", this.Value.Utm);
            // Each corner's Item1 and Item2 are stored as separate doubles, under the same key
            // names Read looks up.
            writer.SetDouble("bottomLeftItem1", this.Value.BottomLeftUtm.Item1);
            writer.SetDouble("bottomLeftItem2", this.Value.BottomLeftUtm.Item2);
            writer.SetDouble("bottomRightItem1", this.Value.BottomRightUtm.Item1);
            writer.SetDouble("bottomRightItem2", this.Value.BottomRightUtm.Item2);
        }
        return true;
    }
}

public class CoordinateReferenceParam : PrisarixPersistentParam<GH_CoordinateReference, CoordinateReferenceParamDescription>
{
}
