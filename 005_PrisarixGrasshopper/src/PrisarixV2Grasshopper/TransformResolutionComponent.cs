/*
 * Redistributes values held at source points onto a set of target points. Each target is first
 * assigned to its nearest source, and each source's value is split among its targets, either
 * evenly or in proportion to the optional target weights. A source with no targets, or whose
 * targets' weights sum to zero, adds its whole value to the target nearest to it. The outputs are
 * the target values plus two trees that list, for each source index and each target index, the
 * indices linked to it on the other side.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using Prisarix.Core.Data;
using Prisarix.Grasshopper;

namespace PrisarixV2Grasshopper;

public class TransformResolutionComponent() : GH_BeautifulComponent("Remap", "Remap", "Remap", PrisarixDefault.Category, PrisarixDefault.SubCateogryUtilities)
{
    public override GH_Exposure Exposure => GH_Exposure.secondary;
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddPointParameter("Pts", "Pts", "Pts", GH_ParamAccess.list);
        pManager.AddNumberParameter("Values", "Values", "Values", GH_ParamAccess.list);
        pManager.AddPointParameter("Target Pts", "Target Pts", "Target Pts", GH_ParamAccess.list);
        pManager.AddNumberParameter("Target Weights", "Target Weights", "Target Weights", GH_ParamAccess.list);
        pManager.AddTextParameter("Log folder", "Log folder", "The log folder for verbose", GH_ParamAccess.item);
        // Target Weights and Log folder may be left unconnected.
        pManager[3].Optional = true;
        pManager[4].Optional = true;

    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddNumberParameter("Target Values", "Target Values", "Target Values", GH_ParamAccess.list);
        pManager.AddIntegerParameter("PtDict", "PtDict", "PtDict", GH_ParamAccess.tree);
        pManager.AddIntegerParameter("TargetPtDict", "TargetPtDict", "TargetPtDict", GH_ParamAccess.tree);
    }

    protected override void Solve(IGH_DataAccess DA)
    {
        var pts = new List<Point3d>();
        var values = new List<double>();
        var targetPts = new List<Point3d>();
        var inputTargetWeights = new List<double>();

        bool hasTargetWeights = false;

        DA.GetDataList(0, pts);
        DA.GetDataList(1, values);
        DA.GetDataList(2, targetPts);
        // Weights are used only when this input supplies data. They are indexed by target index,
        // and values by source index, so each list needs at least as many items as its point list.
        if (DA.GetDataList(3, inputTargetWeights))
            hasTargetWeights = true;

        var structPts = pts.Select(x => x.ToPoint3f()).ToList();
        var structTargetPts = targetPts.Select(x => x.ToPoint3f()).ToList();

        // A target that receives no share keeps the default value of 0.
        var structTargetValues = new double[structTargetPts.Count];

        var pointCloud = new Prisarix.Core.Data.PointCloud(structPts);
        var targetPointCloud = new Prisarix.Core.Data.PointCloud(structTargetPts);

        // Every index gets an empty list up front, so the lookups below and the tree output loops
        // never meet a missing key.
        var mapPtIndexToTargetPtIndexes = new Dictionary<int, List<int>>();
        for (int i = 0; i < structPts.Count; i++)
        {
            mapPtIndexToTargetPtIndexes[i] = new List<int>();
        }
        var mapTargetPtIndexToPtIndexes = new Dictionary<int, List<int>>();
        for (int i = 0; i < structTargetPts.Count; i++)
        {
            mapTargetPtIndexToPtIndexes[i] = new List<int>();
        }

        // Each target is linked to exactly one source, its nearest, in this pass.
        for (int targetPtIndex = 0; targetPtIndex < structTargetPts.Count; targetPtIndex++)
        {
            var targetPt = structTargetPts[targetPtIndex];
            var ptIndex = pointCloud.ClosestPoint(targetPt);
            mapPtIndexToTargetPtIndexes[ptIndex].Add(targetPtIndex);
            mapTargetPtIndexToPtIndexes[targetPtIndex].Add(ptIndex);
        }

        var missingWeigthedTargetPtInices = new List<int>();
        for (int ptIndex = 0; ptIndex < structPts.Count; ptIndex++)
        {
            var numTargetPt = mapPtIndexToTargetPtIndexes[ptIndex].Count;
            // Without weights, -1 stands in as a non-zero total so the check below does not reject
            // the even split.
            var totalWeight = hasTargetWeights ? mapPtIndexToTargetPtIndexes[ptIndex].Sum(targetIndex => inputTargetWeights[targetIndex]) : -1;
            // Example: a source value of 10 with two targets becomes 5 each when unweighted. With
            // weights 1 and 3 the total is 4, giving 10/4*1 = 2.5 and 10/4*3 = 7.5.
            if (numTargetPt > 0 && totalWeight != 0)
            {
                foreach (var targetPtIndex in mapPtIndexToTargetPtIndexes[ptIndex])
                    if (hasTargetWeights is false)
                        structTargetValues[targetPtIndex] = values[ptIndex] / numTargetPt;
                    else
                        structTargetValues[targetPtIndex] = values[ptIndex] / totalWeight * inputTargetWeights[targetPtIndex];
            }
            else
            {
                missingWeigthedTargetPtInices.Add(ptIndex);
            }
        }

        // The whole value is added with +=, so it sums with any share the target already received.
        // For example, 5 from its own source plus 3 from this source gives 8. The link is also
        // recorded in both maps, so a target can end up listing several sources.
        foreach (var ptIndex in missingWeigthedTargetPtInices)
        {
            var pt = structPts[ptIndex];
            var targetPtIndex = targetPointCloud.ClosestPoint(pt);

            mapTargetPtIndexToPtIndexes[targetPtIndex].Add(ptIndex);
            mapPtIndexToTargetPtIndexes[ptIndex].Add(targetPtIndex);
            structTargetValues[targetPtIndex] += values[ptIndex];
        }

        DA.SetDataList(0, structTargetValues);
        var ptDict = new Grasshopper.DataTree<int>();
        var targetPtDict = new Grasshopper.DataTree<int>();
        for (int structPtIndex = 0; structPtIndex < structPts.Count; structPtIndex++)
        {
            // Each source index i becomes branch {i} and holds the indices of the targets linked
            // to it.
            var path = new GH_Path(structPtIndex);
            ptDict.AddRange(mapPtIndexToTargetPtIndexes[structPtIndex], path);
        }

        for (int structTargetPtIndex = 0; structTargetPtIndex < structTargetPts.Count; structTargetPtIndex++)
        {
            var path = new GH_Path(structTargetPtIndex);
            // Branch {j} holds the source indices that contributed to target j: its nearest source
            // first, then any sources added in the fallback pass.
            targetPtDict.AddRange(mapTargetPtIndexToPtIndexes[structTargetPtIndex], path);
        }

        DA.SetDataTree(1, ptDict);
        DA.SetDataTree(2, targetPtDict);
    }

    protected override Bitmap Icon => Resources.prisarix2_icon_RemapComponent;

    public override Guid ComponentGuid => new Guid("609086A6-8E1F-4584-8BB7-70E3449708B2");

}
