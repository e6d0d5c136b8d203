// Stands in for DuckDB.NET.Data's DuckDBConnection and DuckDBCommand. The only caller is
// Overture.Download, whose SQL loads DuckDB extensions and reads Overture's buildings straight
// from its S3 bucket, a server that can't be reached from here. There is no DuckDB engine behind
// this stand-in, so a command plainly refuses to run with a NotSupportedException, which the
// callers of Overture.Download catch and report as a failed Overture download.
using System;

namespace DuckDB.NET.Data
{
    public class DuckDBConnection : IDisposable
    {
        internal bool IsOpen { get; private set; }

        /// <summary>
        /// Every connection is an empty in-memory one, so the connection string is not read.
        /// </summary>
        public DuckDBConnection(string connectionString) { }

        public void Open() => IsOpen = true;

        public DuckDBCommand CreateCommand() => new DuckDBCommand(this);

        public void Dispose() => IsOpen = false;
    }

    public class DuckDBCommand : IDisposable
    {
        private readonly DuckDBConnection connection;

        public string CommandText { get; set; }

        internal DuckDBCommand(DuckDBConnection connection)
        {
            this.connection = connection;
        }

        public int ExecuteNonQuery()
        {
            if (!connection.IsOpen)
                throw new InvalidOperationException("The connection is not open.");
            throw new NotSupportedException("DuckDB is not available here, so this query was not run: " + CommandText);
        }

        public void Dispose() { }
    }
}
