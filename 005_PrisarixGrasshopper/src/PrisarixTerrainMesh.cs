/*
 * Holds a terrain mesh together with its elevation range and wire colour, and can store or reload
 * those appearance values through the mesh's UserDictionary.
 */
using Rhino.Collections;
using Rhino.Geometry;

namespace Prisarix.Grasshopper
{
    public class PrisarixTerrainMesh
    {
        public Mesh Mesh { get; set; }

        /// <summary>
        /// Public fields that default to 0. Inside this class they are set only by
        /// RestoreAppearanceFromUserDict.
        /// </summary>
        public double minZ;
        public double maxZ;

        /// <summary>
        /// Stays DarkGray until a stored colour is restored. It supplies both the preview wire
        /// colour and the baked object and plot colour.
        /// </summary>
        public System.Drawing.Color WireColor { get; set; } = System.Drawing.Color.DarkGray;

        public PrisarixTerrainMesh(Mesh mesh)
        {
            Mesh = mesh;
        }

        private void PersistAppearanceToUserDict()
        {
            // Writes the three values under the keys RestoreAppearanceFromUserDict reads, with the
            // colour stored as a 32-bit ARGB integer.
            Mesh.UserDictionary.Set("PrisarixTerrain_MinZ", minZ);
            Mesh.UserDictionary.Set("PrisarixTerrain_MaxZ", maxZ);
            Mesh.UserDictionary.Set("PrisarixTerrain_WireColor", WireColor.ToArgb());
        }

        public void RestoreAppearanceFromUserDict()
        {
            ArchivableDictionary dict = Mesh.UserDictionary;

            // Each key is read on its own, so a missing key leaves only that field at its current
            // value.
            if (dict.TryGetDouble("PrisarixTerrain_MinZ", out double _minZ))
                this.minZ = _minZ;
            if (dict.TryGetDouble("PrisarixTerrain_MaxZ", out double _maxZ))
                this.maxZ = _maxZ;
            if (dict.TryGetInteger("PrisarixTerrain_WireColor", out int argbWire))
                this.WireColor = System.Drawing.Color.FromArgb(argbWire);
        }

        /// <summary>
        /// Returns WireColor unchanged.
        /// </summary>
        public System.Drawing.Color GetTerrainColor()
        {
            return WireColor;
        }

    }
}
