/*
 * Tests a DataFrame column for membership in values: starts from an all-false bool column and ORs
 * in one equality mask per value, so rows matching any value become true.
 */
using Microsoft.Data.Analysis;
using System.Collections.Generic;
using System.Linq;

namespace Prisarix.Core.Process;

public static class CsvExtension {
    public static DataFrameColumn Contains<T>(this DataFrameColumn column, IEnumerable<T> values) {
        PrimitiveDataFrameColumn<bool> result = new PrimitiveDataFrameColumn<bool>("_", Enumerable.Repeat(false, (int)column.Length));

        foreach (T value in values)
        {
            var match = column.ElementwiseEquals(value);
            result = (PrimitiveDataFrameColumn<bool>)result.Or(match);

        }


        return result;
    }
}
