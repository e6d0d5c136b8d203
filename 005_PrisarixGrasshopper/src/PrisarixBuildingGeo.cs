using Rhino.Geometry;
using Prisarix.Core.Data;


namespace Prisarix.Grasshopper
{
    /// <summary>
    ///  Class that contains Prisarix Building Geometry and stores its Mesh, Curve, and BuildingType
    /// </summary>
    public class PrisarixBuildingGeo
    {
        /// <summary>
        /// Display data with this shade mesh
        /// </summary>
        public Mesh Mesh { get; set; }
        /// <summary>
        /// Closed planarized Polyline Curve that represents each building in the city
        /// </summary>
        public PolylineCurve Curve { get; set; }
        /// <summary>
        /// Residential or commercial building
        /// </summary>
        public Key.PrisarixBuildingType BuildingType { get; set; }

        /// <summary>
        /// Unlike blocks, no metadata is read, so any curve with a mesh is accepted.
        /// </summary>
        public PrisarixBuildingGeo(PolylineCurve plc, Mesh mesh, Key.PrisarixBuildingType buildingType)
        {
            Curve = plc;
            Mesh = mesh;
            BuildingType = buildingType;
        }

        /// <summary>
        /// Based on color from key.cs
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Color GetBuildingColor()
        {
            // Other and any value outside these cases, such as an unknown integer read from a
            // file, render white.
            switch (BuildingType)
            {
                case Key.PrisarixBuildingType.Other:
                    return System.Drawing.Color.White;
                case Key.PrisarixBuildingType.Residential:
                    return System.Drawing.Color.LightSkyBlue;
                case Key.PrisarixBuildingType.Industrial:
                    return System.Drawing.Color.DarkCyan;
                case Key.PrisarixBuildingType.Educational:
                    return System.Drawing.Color.DarkGray;
                case Key.PrisarixBuildingType.Commercial:
                    return System.Drawing.Color.DarkBlue;
                default:
                    return System.Drawing.Color.White;
            }
        }
    }
}
