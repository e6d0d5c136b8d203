/*
 * Classifies a list of travelers with an ONNX model and reports how the group splits across
 * clusters. Each Traveler becomes a TravelerClassificationOnnxInput, and the model returns
 * per-cluster probabilities for each one. These probabilities are summed per cluster and divided
 * by the grand total, so the output shares add up to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CsvHelper;
using Grasshopper;
using Grasshopper.Kernel;
using Newtonsoft.Json;
using System.IO;
using Prisarix.Core.Data;



namespace Prisarix.Grasshopper
{
    public class CreatePopulationComponent : GH_BeautifulComponent
    {
       
        public CreatePopulationComponent()
          : base(Key.CREATE_POPULATION, Key.CREATE_POPULATION, Key.CREATE_POPULATION, PrisarixDefalut.Category, PrisarixDefalut.SubCateogryCreateEdit)
        {
        }
        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.tertiary;
            }
        }
        protected override void RegisterInputParams(
            GH_InputParamManager pManager)
        {
            pManager.AddParameter(new AgentParam(), Key.CREATE_AGENT, Key.CREATE_AGENT, Key.CREATE_AGENT, GH_ParamAccess.list);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddTextParameter(Key.RESULT, Key.RESULT, Key.BLOCK_CLUSTER_PERCENT, GH_ParamAccess.list);
        }

      

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The model file is looked up by name inside PrisarixPath.Bin.
            string onnxModelLocation = Path.Combine(PrisarixPath.Bin, Key.TRAVELER_CLASSIFICATION_MODEL);

            var agents = new List<Traveler>();
            var readCheck = DA.GetDataList(0, agents);
            var taveralOnnxInput = new List<TravelerClassificationOnnxInput>();
            for (var i = 0; i < agents.Count; i++)
            {
                var traveler = agents[i];
                // The argument order here (age, education, occupation, household size, vehicles,
                // child) differs from the input order of CreateAgentComponent and must match what
                // this constructor expects.
                var newInput = new TravelerClassificationOnnxInput(
                    traveler.Age,
                    traveler.Education,
                    traveler.OccupationIndex,
                    traveler.HouseholdSize,
                    traveler.VehicleCount,
                    traveler.HaveChild);
                taveralOnnxInput.Add(newInput);
            }
            var result = OnnxExtensions.PredictFromOnnxModel(onnxModelLocation, taveralOnnxInput, Key.OnnxInputFeatures_TravelerClassification);

            // One slot per cluster. The model must return at most Key.COUNT_OF_CLUSTER
            // probabilities per traveler, or mySum[j] throws.
            var mySum = new float[Key.COUNT_OF_CLUSTER];
            
            for (var i = 0; i < agents.Count; i++)
            {
               // result[i] is paired with agents[i], so predictions are taken in input order; only
               // the values of the first OutputProbability entry are used.
               var floatArr = result[i].OutputProbability.First().Values.Select(x => x).ToArray();
                for (var j =0; j < floatArr.Length; j ++)
                {
                    mySum[j] += floatArr[j];
                }
             }

            // ToArray finishes before mySum is reassigned, so every element is divided by the same
            // original total. Example: [0.2, 0.8] and [0.6, 0.4] sum to [0.8, 1.2], with a total
            // of 2.0, giving [0.4, 0.6]. If the sum is all zeros, each share becomes NaN.
            mySum = mySum.Select(x => x / mySum.Sum()).ToArray();


            // The float shares go out through a text list parameter.
            DA.SetDataList(0, mySum);
        }

       

     

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("432c2bcc-8a0e-45e3-a6a2-7f3f1892fcf3"); }
        }
    }

}
