/*
 * Holds a regular grid of elevation values as a 2D array indexed [row, col] and converts it to and
 * from a flat array so protobuf-net can serialize it. Before serialization Pack copies Z row by
 * row into Z1D. After deserialization Unpack allocates Z from NX and NY and refills it in the same
 * row-major order, so the two loops must keep the same order. XY turns cell indices into world
 * coordinates from the origin and cell size.
 */
using System;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using BitMiracle.LibTiff.Classic;
using ProtoBuf;

namespace Prisarix.Core.Data
{
    /// <summary>
    /// Elevation grid over a projected 2D plane.
    /// X0,Y0 = world coordinates of cell (0,0) center.
    /// DX,DY = cell size (assumed constant).
    /// Z holds in indexed by (iy, ix) => [row, col].
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public sealed class ElevationGrid
    {
        [ProtoMember(1)] public int NX { get; set; }
        [ProtoMember(2)] public int NY { get; set; }
        [ProtoMember(3)] public double X0 { get; set; }
        [ProtoMember(4)] public double Y0 { get; set; }
        [ProtoMember(5)] public double DX { get; set; }
        [ProtoMember(6)] public double DY { get; set; }

        // Keep native matrix API
        [ProtoIgnore]
        public double[,] Z { get; set; }

        // Flattened storage for serialization
        [ProtoMember(7)]
        public double[] Z1D { get; set; } = Array.Empty<double>();

        public ElevationGrid() { }

        public ElevationGrid(int nx, int ny, double x0, double y0, double dx, double dy)
        {
            NX = nx; NY = ny;
            X0 = x0; Y0 = y0; DX = dx; DY = dy;
            // The array is [NY, NX], so the first index is the row (iy) and the second the column
            // (ix).
            Z = new double[NY, NX];
        }


        /// <summary>
        /// Linear in the indices, for example X0 = 100, DX = 2, ix = 3 gives X = 106; indices
        /// outside the grid are not checked.
        /// </summary>
        public (double X, double Y) XY(int ix, int iy) => (X0 + ix * DX, Y0 + iy * DY);

        [ProtoBeforeSerialization]
        private void Pack()
        {
            // When Z was never set, Z1D is left as it is and serialized unchanged.
            if (Z == null) return;
            // Row-major position is k = iy * NX + ix, so a 3x2 grid packs 6 values with row 1
            // starting at k = 3.
            int n = NX * NY;
            if (Z1D == null || Z1D.Length != n) Z1D = new double[n];
            int k = 0;
            for (int iy = 0; iy < NY; iy++)
                for (int ix = 0; ix < NX; ix++)
                    Z1D[k++] = Z[iy, ix];
        }

        [ProtoAfterDeserialization]
        private void Unpack()
        {
            // Z is always reallocated, so if Z1D is null or its length does not match NX * NY the
            // grid stays all zeros.
            Z = new double[NY, NX];
            if (Z1D == null || Z1D.Length != NX * NY) return;
            int k = 0;
            for (int iy = 0; iy < NY; iy++)
                for (int ix = 0; ix < NX; ix++)
                    Z[iy, ix] = Z1D[k++];
        }
    }
}
