/*
 * Turns a list of trips into one plan per traveler and serializes them as a population XML file in
 * the project's folder. Solve groups the trips by Traveler and builds a chain of activities and
 * legs for each group, starting and ending at home. It then names the file from the setting's four
 * bounds and writes it with XmlSerializer. The block, metadata and match-point inputs are read but
 * do not affect the written plans.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Prisarix.Core;
using Prisarix.Core.Data;
using Rhino.UI;

namespace Prisarix.Grasshopper
{
    public class ExportToXmlComponent : GH_BeautifulComponent
    {
        public ExportToXmlComponent()
          : base(
              "Export To Xml",
              "Export To Xml",
              "Export To Xml",
              PrisarixDefalut.Category, PrisarixDefalut.SubCateogryUtilities)
        { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new ProjectSettingParam());
            pManager.AddParameter(new TripParam(), "Trips", "Trips", "List of trips", GH_ParamAccess.list);
            // Blocks come in through a BlockParam but are collected as Location values.
            pManager.AddParameter(new BlockParam(), "Block", "Block", "Some notes you might want to save next to it", GH_ParamAccess.list);
            pManager.AddParameter(new MetadataParam(), "Metadata", "M", "List of Metadata", GH_ParamAccess.list);
            pManager.AddBooleanParameter("Match Points", "Snap", "List of booleans that indicate whether the points from metadata should be matched with the nearest road network from graph.", GH_ParamAccess.list);
            // Index 3 is Metadata and index 4 is Match Points, so both may be left unconnected.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter("Message", "Message", "Message", GH_ParamAccess.item);
        }

        protected override void Solve(IGH_DataAccess DA)
        {
            PrisarixProjectSetting setting = null;
            List<Trip> trips = new List<Trip>();
            List<Location> blocks = new List<Location>();
            List<Metadata> metadatas = new List<Metadata>();
            List<bool> matchPoints = new List<bool>();



            DA.GetData(0, ref setting);
            DA.GetDataList(1, trips);
            DA.GetDataList(2, blocks);
            DA.GetDataList(3, metadatas);
            // With no Match Points connected, one true is made per block, so the list lines up
            // with the block input.
            if (!DA.GetDataList(4, matchPoints))
            {
                matchPoints = Enumerable.Repeat(true, blocks.Count).ToList();
            }


            // GroupBy keeps the input order within each group, so the trips of a traveler stay in
            // the order they arrived. No group is empty, so tripsList[0] below always exists.
            var tripsByPerson = trips.GroupBy(x => x.Traveler).ToDictionary(g => g.Key, g => g.ToList());
            List<Matsim_Person> persons = new List<Matsim_Person>();
            foreach(var v in tripsByPerson)
            {
                var person = v.Key;
                var tripsList = v.Value;
                var matsimPlan = new List<IPlanElement>();
                // The first home activity ends when the first trip starts. For example, a
                // StartHour of 8 gives TimeSpan 08:00:00, which formats as "08:00:00".
                matsimPlan.Add(new Matsim_Act{Type = "home", X = person.HomeLocation.Pt.X,Y = person.HomeLocation.Pt.Y,EndTime = string.Format(@"{0:hh\:mm\:ss}",TimeSpan.FromHours(tripsList[0].StartHour))});
                // For n trips this loop adds n-1 leg/activity pairs. With 3 trips the plan is:
                // home, leg1, dest1 (ends at trip 2's start), leg2, dest2 (ends at trip 3's
                // start), leg3, home.
                for(int i = 0; i < tripsList.Count - 1; i++)
                {
                    var thisTrip = tripsList[i];
                    var nextTrip = tripsList[i+1];
                    matsimPlan.Add(new Matsim_Leg{Mode = Key.ParseMode(thisTrip.ModeIndex)});
                    // Each intermediate activity sits at this trip's destination and ends when the
                    // next trip begins, which links consecutive trips in time.
                    matsimPlan.Add(new Matsim_Act{Type = thisTrip.DestinationActivity,X = thisTrip.DestinationLocation.Pt.X,Y = thisTrip.DestinationLocation.Pt.Y,EndTime = string.Format(@"{0:hh\:mm\:ss}",TimeSpan.FromHours(nextTrip.StartHour))});
                }
                matsimPlan.Add(new Matsim_Leg{Mode = Key.ParseMode(tripsList.Last().ModeIndex)});
                // The last trip's destination is not written; the plan closes with a home activity
                // that has the fixed end "24:00:00".
                matsimPlan.Add(new Matsim_Act{Type = "home", X = person.HomeLocation.Pt.X,Y = person.HomeLocation.Pt.Y,EndTime = "24:00:00"});
                // The person ID joins the home location ID and the traveler ID with "_", and the
                // traveler's ClusterLabel is stored as the class.
                var matsimPerson = new Matsim_Person{Id = person.HomeLocation.ID + "_" + person.ID.ToString(),Class = person.ClusterLabel,Plan = new Matsim_Plan{Selected = "yes",PlanElements = matsimPlan}};
                persons.Add(matsimPerson);
            }
            

            var matsimPop = new Matsim_Population {People = persons };


            var boundTL = setting.Top;
            var boundBR = setting.Bottom;
            var boundLTRB = setting.Right;
            var boundLBTR = setting.Left;
            var boundString = Prisarix.Core.Process.GeoProcessing.GetBoundString(boundTL, boundBR, boundLTRB, boundLBTR);


            // The file name depends only on the bounds, so exporting again with the same bounds
            // writes to the same path and StreamWriter replaces that file.
            string savePath = Path.Combine(setting.Folder, boundString + "_daPerson" + ".xml");

            XmlSerializer serializer = new XmlSerializer(typeof(Matsim_Population));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding its
            // default xsi/xsd declarations to the root element.
            namespaces.Add("", "");
            using (var streamWriter = new StreamWriter(savePath))
            {
                serializer.Serialize(streamWriter, matsimPop, namespaces);
            }

            Console.WriteLine("Exported.");

            // The message is set only after the file has been written.
            DA.SetData(0, "Exported");
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid("{fd36c831-0000-4000-8000-e144d4aaad24}");
    }
}
