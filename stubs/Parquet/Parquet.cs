// Stands in for Parquet.Net (which ships no net48 build): the reader types that GeoParquetReader
// uses, handing the reading on to ParquetSharp.
using System;
using System.Linq;
using System.Threading.Tasks;
using Parquet.Data;
using Parquet.Schema;
using ParquetSharp;

namespace Parquet
{
    public class ParquetReader : IDisposable
    {
        private readonly ParquetFileReader file;

        private ParquetReader(string path)
        {
            file = new ParquetFileReader(path);
            var schema = file.FileMetaData.Schema;
            Schema = new ParquetSchema(Enumerable.Range(0, schema.NumColumns).Select(i =>
            {
                var column = schema.Column(i);
                var (_, _, elementType) = column.GetSystemTypes(LogicalTypeFactory.Default, null);
                return new DataField(column.Name, elementType, i);
            }).ToArray());
        }

        /// <summary>
        /// The file is opened synchronously and an already completed task is returned. As a result,
        /// a failure to open throws from this call itself. Parquet.Net's async CreateAsync would
        /// instead report the failure through the returned task.
        /// </summary>
        public static Task<ParquetReader> CreateAsync(string filePath) => Task.FromResult(new ParquetReader(filePath));

        public ParquetSchema Schema { get; }

        public int RowGroupCount => file.FileMetaData.NumRowGroups;

        public ParquetRowGroupReader OpenRowGroupReader(int index) => new ParquetRowGroupReader(file.RowGroup(index));

        public void Dispose() => file.Dispose();
    }

    public class ParquetRowGroupReader : IDisposable
    {
        private readonly RowGroupReader rowGroup;

        internal ParquetRowGroupReader(RowGroupReader rowGroup)
        {
            this.rowGroup = rowGroup;
        }

        /// <summary>All values of one column in this row group, nulls included.</summary>
        public Task<DataColumn> ReadColumnAsync(DataField field)
        {
            using (var reader = rowGroup.Column(field.ColumnIndex).LogicalReader())
            {
                var data = reader.Apply(new ReadAll(checked((int)rowGroup.MetaData.NumRows)));
                return Task.FromResult(new DataColumn(field, data));
            }
        }

        public void Dispose() => rowGroup.Dispose();

        private class ReadAll : ILogicalColumnReaderVisitor<Array>
        {
            private readonly int rows;

            public ReadAll(int rows)
            {
                this.rows = rows;
            }

            public Array OnLogicalColumnReader<TValue>(LogicalColumnReader<TValue> columnReader) => columnReader.ReadAll(rows);
        }
    }
}

namespace Parquet.Schema
{
    public class DataField
    {
        public DataField(string name, Type clrType, int columnIndex)
        {
            Name = name;
            ClrType = clrType;
            ColumnIndex = columnIndex;
        }

        public string Name { get; }
        public Type ClrType { get; }
        internal int ColumnIndex { get; }
    }

    public class ParquetSchema
    {
        private readonly DataField[] fields;

        public ParquetSchema(DataField[] fields)
        {
            this.fields = fields;
        }

        public DataField[] GetDataFields() => fields;
    }
}

namespace Parquet.Data
{
    public class DataColumn
    {
        public DataColumn(DataField field, Array data)
        {
            Field = field;
            Data = data;
        }

        public DataField Field { get; }
        public Array Data { get; }
    }
}
