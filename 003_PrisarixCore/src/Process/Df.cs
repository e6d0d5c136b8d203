using Microsoft.Data.Analysis;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Prisarix.Core.Process;

/// <summary>
/// A class containing operations on a DataFrame less commonly found in pandas or the DataFrame class itself.
/// </summary>
public class Df {
    DataFrame _df;
    public DataFrame Dataframe { get => _df; }

    /// <summary>
    /// Creates a Df from csv
    /// </summary>
    /// <param name="csvFilePath"></param>
    public Df(string csvFilePath) {

        // Substring throws for paths shorter than the suffix; any other extension leaves _df null.
        if (csvFilePath.Substring(csvFilePath.Length - 4) == ".csv")
            _df = DataFrame.LoadCsv(csvFilePath);
        else if (csvFilePath.Substring(csvFilePath.Length - 7) == ".csv.gz") {
            // read compressed csv text
            using (var stream1 = File.OpenRead(csvFilePath))
            using (var zipStream = new GZipStream(stream1, CompressionMode.Decompress, true))
            using (var sr = new StreamReader(zipStream)) {
                while (!sr.EndOfStream) {
                    // ReadToEnd consumes the whole stream, so the loop body runs at most once.
                    string data = sr.ReadToEnd();
                    // UTF-8 encoding keeps non-ASCII characters intact.
                    byte[] byteArray = Encoding.UTF8.GetBytes(data);

                    MemoryStream stream = new MemoryStream(byteArray);

                    _df = DataFrame.LoadCsv(stream);

                }
            }
        }



    }

    /// <summary>
    /// Creates a Df from an existing DataFrame 
    /// </summary>
    /// <param name="df"></param>
    public Df(DataFrame df) {
        _df = df;
    }
    /// <summary>
    /// Append the rows of dfToAppend to _df.
    /// </summary>
    /// <param name="dfToAppend"></param>
    public void Append(Df dfToAppend) {

        // Rows are matched by position, so the column layouts of both frames must line up.
        _df = _df.Append(dfToAppend.Dataframe.Rows);



    }

    /// <summary>
    /// Save dataframe as csv : memory is temporarily copied when writing to csv
    /// </summary>
    /// <param name="csvFilePath"></param>
    public void WriteToCsv(string csvFilePath)
    {
        

         DataFrame.WriteCsv(_df,  csvFilePath, ',',  true, null, null);
        
      
    }



    public DataFrameRow FindRow<T>(string columnName, T targetValue) {
        PrimitiveDataFrameColumn<bool> mask = _df[columnName].ElementwiseEquals<T>(targetValue);

        // Throws when no row matches; with several matches it returns the first.
        return _df[mask].Rows[0];
    }
}
