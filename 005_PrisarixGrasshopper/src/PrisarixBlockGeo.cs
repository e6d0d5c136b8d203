using Rhino.Geometry;
using Prisarix.Core.Data;
using System;
using System.Drawing;
using Rhino.Collections;

namespace Prisarix.Grasshopper
{
    /// <summary>
    ///  Class that contains Prisarix Block Geometry and stores its Mesh, Curve, and with VisualizedKey (key in 'Key' class) and VisualizedValue as corresponding VisualizedValue from VisualizedKey
    /// </summary>
    public class PrisarixBlockGeo
    {
        /// <summary>
        /// Establish Mesh of block for display
        /// </summary>
        public Mesh Mesh { get; set; }
        /// <summary>
        /// Stores closed planarized Polyline Curve that represents each block in the city
        /// </summary>
        public PolylineCurve Curve { get; set; }
        /// <summary>
        ///  Preview the block output with specific KEY (e.g. Key.BLOCK_RESIDENTIAL_POPULATION)
        /// </summary>
        public string VisualizedKey { get; set; } = string.Empty;
        /// <summary>
        /// Preview the block output with specific Value of Key above show so it can change the color representation: (e.g. 123 for population)
        /// </summary>
        public string VisualizedValue { get; set; } = string.Empty;

        public PrisarixBlockGeo(PolylineCurve plc, Mesh mesh, string key)
        {
            Curve = plc;
            Mesh = mesh;
            VisualizedKey = key;

            // Precondition: the curve carries an ArchivableDictionary under Key.METADATA_GH with
            // an entry for key. Every copy made by Transform, Morph or Read passes through here,
            // so that metadata must be on the curve each time.
            var dict = (ArchivableDictionary)Curve.UserDictionary[Key.METADATA_GH];
            // Stored as text; GetBlockColor parses it back as a number.
            VisualizedValue = dict[VisualizedKey].ToString();
        }

        /// <summary>
        /// Based on color from key.cs
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Color GetBlockColor()
        {
            // LightGray for any key other than residential population.
            System.Drawing.Color c = System.Drawing.Color.LightGray;
            if (VisualizedKey == Key.BLOCK_RESIDENTIAL_POPULATION)
            {
                switch (Key.GetPopulationLevel(Convert.ToDouble(VisualizedValue)))
                {
                    case Key.PrisarixBlockPopulationLevel.VeryLow:
                        return System.Drawing.Color.White;
                    case Key.PrisarixBlockPopulationLevel.Low:
                        return System.Drawing.Color.Yellow;
                    case Key.PrisarixBlockPopulationLevel.Medium:
                        return System.Drawing.Color.Orange;
                    case Key.PrisarixBlockPopulationLevel.High:
                        return System.Drawing.Color.Red;
                    case Key.PrisarixBlockPopulationLevel.VeryHigh:
                        return System.Drawing.Color.Brown;
                    default:
                        return c;
                }

            }
            return c;
        }
    }
}
