/*
 * Reads an ONNX classifier's long labels and, through OnnxSequenceType, its sequence of per-row
 * maps from each long label to its probability score.
 */
using Microsoft.ML.Data;
using Microsoft.ML.Transforms.Onnx;
using System.Collections.Generic;

namespace Prisarix.Core.Data
{
    public class TripCountActivityOnnxOutput
    {
        [ColumnName("output_label")]
        public long[] OutputLabel { get; set; }

        [OnnxSequenceType(typeof(IDictionary<long, float>))]
        [ColumnName("output_probability")]
        public IEnumerable<IDictionary<long, float>> OutputProbability { get; set; }
    }
}
