/*
 * Downloads person samples for one code through a URL built from the code and a key, and parses
 * the JSON rows into PUMS_Person records. It recodes each field into a few categories and sends
 * each field out as a list, with a status message. Nothing happens until Run is true. A download
 * failure writes the error to the component Message and stops.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Net;
using System;

using Grasshopper.Kernel;

using Prisarix.Core.Data;
using Prisarix.Core.Process;


namespace Prisarix.Grasshopper
{
    public class DownloadPumsComponent : GH_BeautifulComponent
    {

        public DownloadPumsComponent()
          : base(DictionaryEn.PumsDownloader, DictionaryEn.PumsDownloader, DictionaryEn.PopulationSynthsisSource, PrisarixDefalut.Category, PrisarixDefalut.SubCategoryDownloadImport)
        { }
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        // Set up the input parameters
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The key is appended to the request URL as "&key=".
            pManager.AddTextParameter(DictionaryEn.CensusApiKey, DictionaryEn.ApiKey, DictionaryZh.CensusApiKey, GH_ParamAccess.item);
            // The code is split in Solve: its first two characters form one part and the rest the
            // other; text shorter than two characters throws ArgumentOutOfRangeException.
            pManager.AddTextParameter(DictionaryEn.PumaKey, DictionaryEn.PumaKey, DictionaryZh.PumaKey, GH_ParamAccess.item);
            pManager.AddParameter(new GH_ToggleParam(DictionaryEn.Run, DictionaryEn.Run, DictionaryEn.Run, this, false));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Declared with item access, but Solve writes lists to outputs 0 through 5.
            pManager.AddTextParameter(DictionaryEn.Age, DictionaryEn.Age, DictionaryEn.Age, GH_ParamAccess.item);
            pManager.AddTextParameter(DictionaryEn.HouseholdSize, DictionaryEn.HouseholdSize, DictionaryEn.HouseholdSize, GH_ParamAccess.item);
            pManager.AddTextParameter(DictionaryEn.SchoolStatus, DictionaryEn.SchoolStatus, DictionaryEn.SchoolStatus, GH_ParamAccess.item);
            pManager.AddTextParameter(DictionaryEn.Vehicles, DictionaryEn.Vehicles, DictionaryEn.Vehicles, GH_ParamAccess.item);
            pManager.AddTextParameter(DictionaryEn.Children, DictionaryEn.Children, DictionaryEn.Children, GH_ParamAccess.item);
            pManager.AddTextParameter(DictionaryEn.Occupation, DictionaryEn.Occupation, DictionaryEn.Occupation, GH_ParamAccess.item);
            pManager.AddTextParameter(DictionaryEn.SpClassificationLog, DictionaryEn.SpClassificationLog, DictionaryEn.SpClassificationLog, GH_ParamAccess.item);
        }

        /// <summary>
        /// Returns defaultValue whenever int.TryParse fails, for example on null, empty text,
        /// non-digits or a value outside the int range.
        /// </summary>
        private static int ParseIntOrDefault(string text, int defaultValue)
        {
            if (!int.TryParse(text, out var parsed))
            {
                return defaultValue;
            }
            return parsed;
        }


        /// <summary>
        /// After the download, the JSON is read as a list of string lists. The first row is skipped
        /// as a header, and columns 0 to 6 go to the PUMS_Person constructor in order. Column 5
        /// stays text and the rest go through Convert.ToInt32, which throws FormatException on
        /// non-numeric text.
        /// </summary>
        protected override void Solve(IGH_DataAccess DA)
        {
            // Inputs: API key, PUMA + Run button
            string censusApiKey = string.Empty;
            DA.GetData(0, ref censusApiKey);
            string puma = string.Empty;
            DA.GetData(1, ref puma);
            var run = false;
            DA.GetData(2, ref run);

            // Run
            if (!run)
            {
                // With Run off, every output is left unset.
                return;
            }

            // Run and log messages
            var message_download = string.Empty;

            // For the code "0601234", the parts "06" and "01234" go to GenPumsUrl.
            var url = DownloadExtension.GenPumsUrl(puma.Substring(0, 2), puma.Substring(2)) + "&key=" + censusApiKey;

            // Download information
            var downloaded = string.Empty;
            // download PUMS people

            try
            {
                using var client = new WebClient();
                // The URL is passed through DataServer.Map before it is fetched.
                downloaded = client.DownloadString(Prisarix.Core.Process.DataServer.Map(url));

                message_download = DictionaryEn.SamplesSuccessfullyDownloaded;
            }
            catch (Exception ex)
            {
                // The error shows as the component's Message, and the outputs stay unset for this
                // solve.
                Message = DictionaryEn.UnableToDownloadSamples + ex.Message;
                return;
            }
            
            // Put people data into data tables
            var dt = JsonSerializer.Deserialize<List<List<string>>>(downloaded)
                .Skip(1).Select(list => new PUMS_Person(Convert.ToInt32(list[0]), Convert.ToInt32(list[1]), Convert.ToInt32(list[2]), Convert.ToInt32(list[3]), Convert.ToInt32(list[4]), list[5], Convert.ToInt32(list[6]))).ToList();
            // Reclassify the data into cateogies
            foreach (var person in dt)
            {
                // Age:
                if (person.AGEP <= 17) { person.AGEP = 1; }
                else if (person.AGEP <= 24) { person.AGEP = 2; }
                else if (person.AGEP <= 64) { person.AGEP = 3; }
                else { person.AGEP = 4; }

                // Household Size:
                if (person.NP <= 2) { person.NP = 1; }
                else if (person.NP <= 7) { person.NP = 2; }
                else { person.NP = 3; }

                // School Status:
                person.SCHL = new[] { 21, 22, 23, 24 }.Contains(person.SCHL) ? 1 : 0;

                // Vehicles:
                if (person.VEH == -1 || person.VEH == 0) { person.VEH = 0; }
                else { person.VEH = 1; }

                // Children:
                if (person.HUPAC == 0 || person.HUPAC == 4) { person.HUPAC = 0; }
                else { person.HUPAC = 1; }

                // Reclassify Occupation Categories
                if (person.OCCP == "1065")
                {
                    person.OCCP = "1010";
                }
                else if (person.OCCP == "0205" || person.OCCP == "0140" || person.OCCP == "0120" || person.OCCP == "0110" ||
                         person.OCCP == "0100")
                {
                    person.OCCP = "0010";
                }
                else if (person.OCCP == "0330" || person.OCCP == "0320" || person.OCCP == "0310" ||
                         person.OCCP == "0300" || person.OCCP == "0260")
                {
                    person.OCCP = "0230";
                }
                else if (person.OCCP == "0240" || person.OCCP == "0640" || person.OCCP == "0630" || person.OCCP == "0610" ||
                         person.OCCP == "0600" || person.OCCP == "0550" || person.OCCP == "0540")
                {
                    // Only the first matching branch of this else-if chain runs, so "0240" becomes
                    // "0500" and stops there, while an original "0500" is caught by the next
                    // branch and becomes "0420".
                    person.OCCP = "0500";
                }
                else if (person.OCCP == "0530" || person.OCCP == "0520" || person.OCCP == "0510" || person.OCCP == "0500" ||
                         person.OCCP == "0440" || person.OCCP == "0430")
                {
                    person.OCCP = "0420";
                }
                else if (person.OCCP == "0950" || person.OCCP == "0940" || person.OCCP == "0930" || person.OCCP == "0910" ||
                         person.OCCP == "0900" || person.OCCP == "0840")
                {
                    person.OCCP = "0800";
                }
                // Runs after the grouping, so FSCHLP 1 replaces any code, grouped or not, with
                // "0960".
                if (person.FSCHLP == 1)
                {
                    person.OCCP = "0960";
                }
                // Runs last, so a "0960" set just above is never regrouped here.
                if (person.OCCP == "9140" || person.OCCP == "9130" || person.OCCP == "9090")
                {
                    person.OCCP = "9030";
                }
            }


            // Categories by now: age 0–17 is 1, 18–24 is 2, 25–64 is 3 and 65+ is 4, so 30 becomes
            // 3. Household size up to 2 is 1, 3–7 is 2 and 8+ is 3. Schooling 21–24 is 1, else 0.
            // Vehicles -1 or 0 is 0, else 1. HUPAC 0 or 4 is 0, else 1.
            DA.SetDataList(0, dt.Select(e => e.AGEP));
            DA.SetDataList(1, dt.Select(e => e.NP));
            DA.SetDataList(2, dt.Select(e => e.SCHL));
            DA.SetDataList(3, dt.Select(e => e.VEH));
            DA.SetDataList(4, dt.Select(e => e.HUPAC));
            DA.SetDataList(5, dt.Select(e => e.OCCP));
            // Holds the success text, since a failed download returns before this point.
            DA.SetData(6, message_download);
            
        }

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid => new Guid(DictionaryEn.PopulationSourceGuid);
    }
}
