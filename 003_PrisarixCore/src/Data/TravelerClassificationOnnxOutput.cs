/*
 * Receives a classifier's long class labels and, through OnnxSequenceType, its sequence of per-row
 * maps from each long label to its probability.
 */
using Microsoft.ML.Data;
using Microsoft.ML.Transforms.Onnx;
using System.Collections.Generic;

namespace Prisarix.Core.Data
{
    public class TravelerClassificationOnnxOutput
    {
        [ColumnName("output_label")]
        public long[] OutputLabel { get; set; }

        [OnnxSequenceType(typeof(IDictionary<long, float>))]
        [ColumnName("output_probability")]
        public IEnumerable<IDictionary<long, float>> OutputProbability { get; set; }
    }
}
