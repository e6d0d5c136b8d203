/*
 * Prepares blocks and both networks for later steps. SolveInstance copies the street and transit
 * networks with their copy constructors. It computes the initial block relations through
 * ProcessBlockRelation, passing the copies' router databases and transit stops. It then marks both
 * copies as initiated and outputs the blocks together with the two copies.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Prisarix.Core.Data;
using Prisarix.Core.Engine;
using Prisarix.UI;

namespace Prisarix.Grasshopper
{
	public class InitiateBlocksComponent : GH_BeautifulComponent
	{
		public InitiateBlocksComponent()
		  : base("Initiate Blocks", "Initiate Blocks", "Initiate Blocks", PrisarixDefalut.Category, PrisarixDefalut.SubCateogryCreateEdit)
		{
		}

		public override GH_Exposure Exposure => GH_Exposure.primary;

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddParameter(new BlockParam(), "Blocks", "Blocks", "Blocks", GH_ParamAccess.list);
			pManager.AddParameter(new StreetNetworkParam(), "StreetNetwork", "StreetNetwork", "StreetNetwork", GH_ParamAccess.item);
			pManager.AddParameter(new PublicTransitNetworkParam(), "PublicTransitNetwork", "PublicTransitNetwork", "PublicTransitNetwork", GH_ParamAccess.item);

		}
		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddParameter(new BlockParam(), "Blocks", "Blocks", "Blocks", GH_ParamAccess.list);
			pManager.AddParameter(new StreetNetworkParam());
			pManager.AddParameter(new PublicTransitNetworkParam());
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			var blocks = new List<Location>();

			StreetNetwork streetNetwork = new StreetNetwork();
			TransitNetwork transitNetwork = new TransitNetwork();
			DA.GetDataList(0, blocks);
			DA.GetData(1, ref streetNetwork);
			DA.GetData(2, ref transitNetwork);

			var centroids = blocks.Select(x => x).ToList();
			// The copies, not the inputs, are flagged Initiated and output, so this code never
			// sets Initiated on the input network objects.
			var newStreetNetwork = new StreetNetwork(streetNetwork);
			var newTransitNetwork = new TransitNetwork(transitNetwork);

			// for fast startup in GH environment
			if (centroids.Any(x => x.InitialLocationsWithin500m.Count == 0))
			{
				var transitStops = newTransitNetwork.Stops;
				// Runs only when at least one block has no initial neighbours yet; if every block already
				// has entries the relation step is skipped.
				ProcessBlockRelation.ProcessInitialRelation(centroids, newStreetNetwork.RouterDb, newTransitNetwork.RouterDb, transitStops);
			}

			// Set whether or not the relation step ran, so later components receive initiated
			// networks even when the blocks arrived with relations already filled.
			newStreetNetwork.Initiated = true;
			newTransitNetwork.Initiated = true;

			// Outputs the same block objects that were handed to ProcessInitialRelation.
			DA.SetDataList(0, centroids);
			DA.SetData(1, newStreetNetwork);
			DA.SetData(2, newTransitNetwork);
		}

		protected override Bitmap Icon => Util.Img24.InitiateBlock;

		public override System.Guid ComponentGuid => new Guid("DF36BCBC-5685-4DA1-B8A9-23AA55A4F625");
	}
}
