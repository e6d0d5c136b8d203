/*
 * Fetches building footprints from the public Overture Maps release and turns them into local
 * files for a study area. Download opens an in-memory DuckDB session and queries the remote
 * buildings parquet set on S3, keeping rows inside a bounding box. It writes them to a local
 * parquet file and skips all work when that file already exists. ParquetToGeojson then runs an
 * external gpq executable three times in order (validate, describe, convert), echoing its output
 * to the console. It finally logs the outcome and the time taken to the shared progress bar.
 */
using DuckDB.NET.Data;
using Eto.Drawing;
using Prisarix.Core;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ProjectSetup;
#region  OVERTURE
/// <summary>
/// Stateless holder for the two steps; the parquet path written by Download is the input
/// ParquetToGeojson expects.
/// </summary>
public static class Overture
{
    /// <summary>
    /// Queries the specified Overture release online, then retrieves and saves building data to local parquet file
    /// </summary>
    public static void Download(ProgressBar pb, double progress,double top, double bottom, double left, double right, string parquetFilePath)
    {
        // Overture's S3 bucket path for buildings
        // https://stac.overturemaps.org/2025-12-17.0/buildings/building/collection.json
        var s3path = "s3://overturemaps-us-west-2/release/2025-12-17.0/theme=buildings/type=building/*.parquet";

        // Check if Overture file already exists
        if (!File.Exists(parquetFilePath))
        {
            var sw = new Stopwatch();
            sw.Start();
            // Query the all files, filter by bounding box and save directly to parquet
            using var conn = new DuckDBConnection("DataSource=:memory:");
            // The database lives only in memory, so the COPY at the end is the only lasting
            // result; the connection is disposed when the if block ends.
            conn.Open();

            // Helper local function to load extensions and run Overture query
            void Execute(string sql)
            {
                // Each statement gets its own command, disposed after it runs; nothing is read
                // back.
                using var cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }

            // Load extensions
            Execute("INSTALL spatial; LOAD spatial;");
            Execute("INSTALL httpfs;  LOAD httpfs;");
            Execute("INSTALL azure;   LOAD azure;");
            // The region matches the bucket named in s3path.
            Execute("SET s3_region='us-west-2';");

            // Enable progress bar in terminal
            Execute("PRAGMA enable_progress_bar;");
            Execute("PRAGMA enable_print_progress_bar;");

            // Invariant culture keeps a period as the decimal separator, so 12.5 becomes "12.5"
            // and not "12,5", which the SQL would misread.
            var leftText = left.ToString(CultureInfo.InvariantCulture);
            var rightText = right.ToString(CultureInfo.InvariantCulture);
            var bottomText = bottom.ToString(CultureInfo.InvariantCulture);
            var topText = top.ToString(CultureInfo.InvariantCulture);
            // Doubling quotes lets the path sit inside a SQL string literal, e.g. a'b.parquet
            // becomes a''b.parquet. The query first scans only id and filename for rows whose bbox
            // minimum corner lies inside the box, then joins back on both keys to fetch name,
            // height and geometry. Only xmin and ymin are tested, so a building whose minimum
            // corner falls outside the box is excluded even if it overlaps it.
            var outputPath = parquetFilePath?.Replace("'", "''");

            // Query all Overture buildings in specified study area
            Execute($@"
                    CREATE TEMP TABLE buildings AS
                    WITH cte_candidates AS (
                        SELECT id, filename
                        FROM read_parquet('{s3path}',filename = TRUE,hive_partitioning = 1)
                        WHERE bbox.xmin BETWEEN {leftText} AND {rightText}
                        AND bbox.ymin BETWEEN {bottomText} AND {topText}
                    )
                    SELECT  b.id,
                            b.names.primary AS primary_name,
                            b.height,
                            b.geometry
                    FROM read_parquet('{s3path}',filename = TRUE,hive_partitioning = 1) AS b
                    JOIN cte_candidates USING (id, filename);

                    COPY buildings TO '{outputPath}' (FORMAT PARQUET);");
            sw.Stop();
            var elapsed = sw.Elapsed;
        }
    }

    /// <summary>
    /// Converts Overture's parquet file to geojson file
    /// </summary>
    public static void ParquetToGeojson(ProgressBar pb, double progress, string parquetFilePath, string geojsonFilePath, string gpqPath)
    {
        // Define a stopwatch to track time
        Stopwatch sw = new Stopwatch();
        sw.Start();

        // Picks the leading gpq argument by platform; it is passed as a single argument before the
        // input and output paths.
        string outputFormat = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? @"convert --from=""geoparquet"" --to=""geojson"" """ : "convert";

        // BEFORE CONVERTION VALDIATION
        if (File.Exists(gpqPath))
        {
            // Validation runs first; its exit code is not inspected, and describe and convert run
            // whatever it reports.
            var psi = new ProcessStartInfo
            {
                FileName = gpqPath,
                ArgumentList = { "validate", parquetFilePath },
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            using (var proc = Process.Start(psi))
            {
                // A null Data marks the end of the stream, so only real lines are echoed.
                proc.OutputDataReceived += (_, e) => { if (e.Data != null) Console.WriteLine(e.Data); };
                proc.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };

                // Asynchronous reading must start before waiting so a full output pipe cannot
                // stall the child process.
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                proc.WaitForExit();

                // Print schema
                var psi2 = new ProcessStartInfo
                {
                    FileName = gpqPath,
                    ArgumentList = { "describe", parquetFilePath },
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };

                // Describe and convert are nested so each starts only after the previous process
                // has exited.
                using (var proc2 = Process.Start(psi2))
                {
                    proc2.OutputDataReceived += (_, e) => { if (e.Data != null) Console.WriteLine(e.Data); };
                    proc2.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };

                    proc2.BeginOutputReadLine();
                    proc2.BeginErrorReadLine();
                    proc2.WaitForExit();

                    // CONVERT
                    var psi3 = new ProcessStartInfo
                    {
                        FileName = gpqPath,
                        ArgumentList = { outputFormat, parquetFilePath, geojsonFilePath },
                        RedirectStandardOutput = true,
                        RedirectStandardError = true
                    };

                    using (var proc3 = Process.Start(psi3))
                    {
                        proc3.OutputDataReceived += (_, e) => { if (e.Data != null) Console.WriteLine(e.Data); };
                        proc3.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };

                        proc3.BeginOutputReadLine();
                        proc3.BeginErrorReadLine();
                        proc3.WaitForExit();

                        // Check the exit code
                        if (proc3.ExitCode == 0 && File.Exists(geojsonFilePath))
                        {
                            // Log details
                            pb.Log($"--------- Wrote {geojsonFilePath}" + "\n");

                            // Progress advances by the same amount in every branch, so the
                            // caller's total moves equally on success, failure or a missing
                            // binary.
                            pb.Update(pb.Progress + progress);
                        }
                        else
                        {
                            // Error during file convertion
                            pb.Log(Console.Error.ToString());
                            pb.Update(pb.Progress + progress);
                        }
                    }
                }
            }
        }
        else // GPQ binary is not found in root. Ask user to manually run command in terminal.
        {
            // Without the binary, nothing is converted and the command is logged for manual use.
            pb.Log($"--------- gpq binary not found in solution root. Run this manually when ready:\ngpq convert \"{parquetFilePath}\" \"{geojsonFilePath}\"\n");

            pb.Update(pb.Progress + progress);
        }

        // Stop the stopwatch
        sw.Stop();
        // Get the elapsed time
        var elapsed = sw.Elapsed;

        // Time covers the whole method, including the missing-binary branch; e.g. 3.14159 s is
        // logged as "3.14".
        pb.Log($@"--------- Converted in: {elapsed.TotalSeconds.ToString("F2")} s");
    }
}
#endregion
