/*
 * Receives an ONNX model's results through ML.NET: string class labels in output_label, plus, for
 * each row, a map from each label string to its probability.
 */
using Microsoft.ML.Data;
using Microsoft.ML.Transforms.Onnx;
using System.Collections.Generic;

namespace Prisarix.Core.Data
{
    public class ModeDurationOnnxOutput
    {
        [ColumnName("output_label")]
        public string[] OutputLabel { get; set; }

        [OnnxSequenceType(typeof(IDictionary<string, float>))]
        [ColumnName("output_probability")]
        public IEnumerable<IDictionary<string, float>> OutputProbability { get; set; }
    }
}
