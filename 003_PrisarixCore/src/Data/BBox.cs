using System.Numerics;

namespace Prisarix.Core.Data
{
    /// <summary>
    /// Axis-aligned box around a set of voxels: from the lowest to the highest voxel corner.
    /// </summary>
    public class BBox
    {
        public Vector3 Min { get; set; }
        public Vector3 Max { get; set; }

        public BBox(Voxel[] voxels)
        {
            Min = new Vector3(float.MaxValue);
            Max = new Vector3(float.MinValue);
            foreach (var voxel in voxels)
            {
                var half = new Vector3(voxel.Size / 2);
                Min = Vector3.Min(Min, voxel.Center - half);
                Max = Vector3.Max(Max, voxel.Center + half);
            }
        }
    }
}
