/*
 * Carries a project setting through Grasshopper wires. GH_ProjectSetting holds a
 * PrisarixProjectSetting, shows it as indented JSON, and accepts any source whose ToString text
 * deserializes to one. It saves the setting into the definition as named string and double items.
 * Write and Read must use the same item names, and Read rebuilds the setting only when the
 * "folder" item is present. ProjectSettingParam is the parameter that carries this goo and is kept
 * off the toolbar.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Prisarix.Core.Data;
using Prisarix.Core.Process;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using GH_IO.Serialization;
using Prisarix.Grasshopper;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Supplies the parameter's name, nickname, description and icon. The Guid is how Grasshopper
    /// recognizes this parameter in saved definitions, so it must not change.
    /// </summary>
    public struct ProjectSettingDescription : GH_EntityDescription
    {
        public string TypeName => "Project Setting";
        public string TypeNickname => "Project Setting";
        public string TypeDescription => "Project Setting";
        public System.Drawing.Bitmap Icon => Resources.prisarix2_icon_ProjectSettingParam;
        public Guid ComponentGuid => new Guid("ba74af9f-c597-43b7-9e95-bbdcf1ae7b1f");
    }

    /// <summary>
    /// Wraps an PrisarixProjectSetting as geometric goo so a project setting can pass through
    /// Grasshopper wires and be saved with the definition.
    /// </summary>
    public class GH_ProjectSetting : GH_Geo_Entity<PrisarixProjectSetting, CoordinateReferenceParamDescription>
    {
        public GH_ProjectSetting() : base() { }

        public GH_ProjectSetting(PrisarixProjectSetting setting) : base()
        {
           base.Value = setting;
        }
        

        /// <summary>
        /// AllowNamedFloatingPointLiterals lets NaN and infinite bounds be written as the strings
        /// "NaN", "Infinity" and "-Infinity" instead of making Serialize throw.
        /// </summary>
        public override string ToString()
        {
            return JsonSerializer.Serialize(this.Value, new JsonSerializerOptions
            {
                WriteIndented = true,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
            });
        }

        /// <summary>
        /// Works on text: any source is turned into a string with ToString and read as JSON, so a
        /// JSON string, or another goo whose ToString gives one, can be cast in. A JSON literal
        /// null returns false, while any exception, such as a null source or text that is not valid
        /// JSON, falls back to the base cast.
        /// </summary>
        public override bool CastFrom(object source)
        {
            try
            {
                var json = source.ToString();
                var obj = JsonSerializer.Deserialize<PrisarixProjectSetting>(json);
                if (obj is null) return false;
                Value = obj;

                return true;
            }
            catch
            {
                return base.CastFrom(source);
            }
        }

        public override global::Grasshopper.Kernel.Types.IGH_GeometricGoo DuplicateGeometry()
        {
            // Wraps a new PrisarixProjectSetting built from the current one, so the duplicate holds
            // its own instance.
            return new GH_ProjectSetting(new PrisarixProjectSetting(Value));
        }

        public override bool Read(GH_IReader reader)
        {
            // The base item is read first. The setting items are then read only if "folder" was
            // written, so a goo saved without a value loads without error and keeps its current
            // Value.
            base.Read(reader);
            if (reader.ItemExists("folder"))
            {
                var folder = reader.GetString("folder");

                // World Origin
                var utm = reader.GetString("world_origin_utm");
                var bottomLeft1 = reader.GetDouble("world_origin_bottomleft_1");
                var bottomLeft2 = reader.GetDouble("world_origin_bottomleft_2");
                var bottomRight1 = reader.GetDouble("world_origin_bottomright_1");
                var bottomRight2 = reader.GetDouble("world_origin_bottomright_2");
                // Each UTM corner was stored as two doubles, with suffix _1 for Item1 and _2 for
                // Item2; here they are rebuilt into tuples.
                WorldOrigin worldOrigin = new();
                worldOrigin.Utm = utm;
                worldOrigin.BottomLeftUtm = new(bottomLeft1, bottomLeft2);
                worldOrigin.BottomRightUtm = new(bottomRight1, bottomRight2);

                // Boundry Box
                var top = reader.GetDouble("top");
                var bottom = reader.GetDouble("bottom");
                var left = reader.GetDouble("left");
                var right = reader.GetDouble("right");
                var osmfilepath = reader.GetString("osmfilepath");
                var blockfilepath = reader.GetString("blockfilepath");
                var overturefilepath = reader.GetString("overturefilepath");


                // Value is replaced with a new object rather than updated in place. The keys read
                // above are exactly the keys Write sets.
                Value = new PrisarixProjectSetting{
                    Folder = folder,
                    Left = left,
                    Top = top,
                    Right = right,
                    Bottom = bottom,
                    CoordinateReference = worldOrigin,
                    OsmFilePath = osmfilepath,
                    BlockFilePath = blockfilepath,
                    OvertureFilePath = overturefilepath
                };
            }
            // Returns true even when "folder" is missing or the base read failed, because the base
            // result is ignored.
            return true;
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            // A null Value writes only the base item; Read then finds no "folder" item and leaves
            // the setting as it was.
            if (this.Value != null)
            {
                writer.SetString("folder", this.Value.Folder);

                // World Origin
                writer.SetString("world_origin_utm", this.Value.CoordinateReference.Utm);
                // Each corner tuple is split into two doubles under the _1 and _2 names that Read
                // expects.
                writer.SetDouble("world_origin_bottomleft_1", this.Value.CoordinateReference.BottomLeftUtm.Item1);
                writer.SetDouble("world_origin_bottomleft_2", this.Value.CoordinateReference.BottomLeftUtm.Item2);
                writer.SetDouble("world_origin_bottomright_1", this.Value.CoordinateReference.BottomRightUtm.Item1);
                writer.SetDouble("world_origin_bottomright_2", this.Value.CoordinateReference.BottomRightUtm.Item2);

                // Boundry Box
                writer.SetDouble("bottom", this.Value.Bottom);
                writer.SetDouble("top", this.Value.Top);
                writer.SetDouble("left", this.Value.Left);
                writer.SetDouble("right", this.Value.Right);
                writer.SetString("osmfilepath", this.Value.OsmFilePath);
                writer.SetString("blockfilepath", this.Value.BlockFilePath);
                writer.SetString("overturefilepath", this.Value.OvertureFilePath);
            }
            return true;
        }
    }

    public class ProjectSettingParam : PrisarixPersistentParam<GH_ProjectSetting, ProjectSettingDescription>
    {
        /// <summary>
        /// Hidden exposure keeps this parameter out of the Grasshopper toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
