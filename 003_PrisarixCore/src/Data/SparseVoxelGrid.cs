/*
 * Snaps point samples onto a regular 3D grid of cubes that share one edge length, and keeps at
 * most one voxel per integer cell in a dictionary keyed by the floored x, y and z indices.
 * PointCloudToVoxelGrid moves each sample to its cell centre and passes it to AddVoxel, which
 * merges repeats into the stored voxel. Bounds is recomputed once every sample is in.
 * ContainsVoxel builds the same key for a point, so its lookups line up with stored cells.
 */
using System.Numerics;

namespace Prisarix.Core.Data
{
    /// <summary>
    /// Integer cell index used as the dictionary key; Equals and GetHashCode cover all three axes,
    /// so equal indices reach the same entry.
    /// </summary>
    public struct Coord
    {
        public int X;
        public int Y;
        public int Z;

        public Coord(int x, int y, int z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            Coord p = (Coord)obj;
            return (X == p.X) && (Y == p.Y) && (Z == p.Z);
        }

        public override int GetHashCode()
        {
            return 527 * X + 16337 * Y + 506447 * Z;
        }
    }

    public class SparseVoxelGrid
    {
        public BBox Bounds { get; set; }
        public Dictionary<Coord, Voxel> Voxels { get; set; }
        public float VoxelSize { get; set; }
        public SparseVoxelGrid()
        {
            Voxels = new Dictionary<Coord, Voxel>();
        }

        /// <summary>
        /// Example with voxSize 2: x = 3.1 gives floor(1.55) = 1 and centre 1 * 2 + 1 = 3, and
        /// AddVoxel keys that at floor(3 / 2) = 1, the same cell; x = -0.5 gives cell -1 with
        /// centre -1.
        /// </summary>
        public void PointCloudToVoxelGrid(Voxel[] pointCloud, float voxSize)
        {
            VoxelSize = voxSize;

            foreach (Voxel vox in pointCloud)
            {
                //snap to voxel center
                Voxel voxel = new Voxel();
                voxel.Center =
                    new Vector3
                    {
                        X = (float)Math.Floor(vox.Center.X / VoxelSize) * VoxelSize + VoxelSize / 2,
                        Y = (float)Math.Floor(vox.Center.Y / VoxelSize) * VoxelSize + VoxelSize / 2,
                        Z = (float)Math.Floor(vox.Center.Z / VoxelSize) * VoxelSize + VoxelSize / 2,
                    };
                voxel.Size = VoxelSize;
                voxel.Classification = vox.Classification;
                voxel.Intensity = vox.Intensity;

                //add to voxel grid
                AddVoxel(voxel);
            }

            // Built from every stored voxel, including any added before this call.
            Bounds = new BBox(Voxels.Values.ToArray());
        }

        public void AddVoxel(Voxel voxel)
        {
            Coord key = new Coord(
              (int)Math.Floor(voxel.Center.X / voxel.Size),
              (int)Math.Floor(voxel.Center.Y / voxel.Size),
              (int)Math.Floor(voxel.Center.Z / voxel.Size));

            //if voxel doesn't already exist on that 3D index, add it
            if (!Voxels.ContainsKey(key))
            {
                Voxels.Add(key, voxel);
            }
            else
            {
                // Voxel is a class, so this changes the stored instance; the incoming voxel's own
                // intensity is ignored and each repeat adds one.
                Voxels[key].Intensity += 1;
                //update building and ground class only
                if (voxel.Classification == LidarClassification.Building)
                {
                    // No other class replaces the stored one, so a cell keeps the last Building or
                    // Ground class it received.
                    Voxels[key].Classification = voxel.Classification;
                }
                else if (voxel.Classification == LidarClassification.Ground)
                {
                    Voxels[key].Classification = voxel.Classification;
                }
            }
        }

        public bool ContainsVoxel(Vector3 point, float voxelSize, out Coord key)
        {
            // The key only matches stored keys when voxelSize equals the size the voxels were
            // added with; key is set even when the cell is empty.
            key = new Coord(
              (int)Math.Floor(point.X / voxelSize),
              (int)Math.Floor(point.Y / voxelSize),
              (int)Math.Floor(point.Z / voxelSize));

            return Voxels.ContainsKey(key);
        }
    }

    public class Voxel
    {
        public Vector3 Center { get; set; }
        public float Size { get; set; }
        public LidarClassification Classification { get; set; } = LidarClassification.Never_Classified;
        public int Intensity { get; set; } = 1;

        public Voxel() { }

        public Voxel(Vector3 center, float size, LidarClassification classification)
        {
            Center = center;
            Size = size;
            Classification = classification;
        }
    }
}
