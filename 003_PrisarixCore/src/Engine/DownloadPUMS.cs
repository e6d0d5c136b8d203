/*
 * Fetches public-use microdata person rows for one state and PUMA as a JSON array of string
 * arrays. Each data row is mapped by column position to PUMS_Person and then converted to
 * PrisarixPerson. A download failure is written to the console and yields an empty list.
 */
using System.Net;
using System.Text.Json;
using Prisarix.Core.Data;
using Prisarix.Core.Process;

namespace Prisarix.Core.Engine;

public static class DownloadPUMS
{
    /// <summary>
    /// 安全地将字符串转换为整数，适用于缺少 TryParse 的环境
    /// </summary>
    private static int TryParseInt(string input, int defaultValue)
    {
        int result;
        // Null, empty or non-numeric text gives defaultValue, for example "N/A" becomes 0.
        return int.TryParse(input, out result) ? result : defaultValue;
    }

    public static List<PrisarixPerson> Run(string stateId, string pumaId)
    {
        string state = string.Empty;
        string finalUri = string.Empty;
        string requestUri = DownloadExtension.GenPumsUrl(stateId, pumaId);
        string jsonString = string.Empty;
        try
        {
            using (var wc = new WebClient())
            {
                jsonString = wc.DownloadString(requestUri);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
            return new List<PrisarixPerson>();
        }
        
        var jsonDat = JsonSerializer.Deserialize<List<List<string>>>(jsonString);
        // The first row is a header and is skipped. Columns are read by fixed position and occp is
        // kept as text, so a row with fewer than seven fields throws.
        List<PUMS_Person> peopleList = jsonDat!.Skip(1)
            .Select(row => new PUMS_Person(
                age: TryParseInt(row[0], 0),
                np: TryParseInt(row[1], 0),
                schl: TryParseInt(row[2], 0),
                veh: TryParseInt(row[3], 0),
                hupac: TryParseInt(row[4], 0),
                occp: row[5],
                fschlp: TryParseInt(row[6], 0)
            )).ToList();
        List<PrisarixPerson> prisarixList = new List<PrisarixPerson>();
        foreach (var person in peopleList)
        {
            prisarixList.Add(person.ToPrisarixPerson());
        }
        return prisarixList;
    }
}
