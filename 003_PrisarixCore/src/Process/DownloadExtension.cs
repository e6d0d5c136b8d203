/*
 * Builds request addresses for public census, map and weather data services, mostly by inserting
 * state, county or area codes into fixed query strings and returning them without any network
 * call. GenLodesUrl and GenEpwUrl work differently: each sends HEAD requests for a list of
 * candidate files in a set order and returns the first address that answers with success.
 * GenLocationId sends a GET request and pulls an identifier out of the JSON it gets back. The
 * probing methods pass each address through DataServer.Map before sending it, but they return the
 * unmapped address. No state is shared between calls, and each network method creates and disposes
 * its own HttpClient.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.Collections.Specialized;
using System.Web;
using Prisarix.Core.Data;

namespace Prisarix.Core.Process
{
    public static class DownloadExtension
    {
        public static string CensusGeoCode(double lon, double lat)
        {
            // The coordinates are interpolated with the invariant culture, so 42.5 is always
            // written as "42.5" whatever the current culture.
            string url = $"https://geocoding.geo.census.gov/geocoder/geographies/coordinates?" +
                    FormattableString.Invariant($"x={lon}&y={lat}&benchmark=2020&vintage=2020&") + $"layers=County+Subdivisions&format=json";
            return url;
        }
        public static string GenLodesUrl(string stateShortName)
        {
            // The loop counts down from yearStart to yearEnd, so the newest year is tried first
            // and at most five HEAD requests are sent; for "ny" the first probe is
            // ny_wac_S000_JT00_2019.csv.gz, then 2018, and so on.
            int yearStart = 2019;
            int yearEnd = 2015;
            using var client = new HttpClient();

            // Try years from start down to end
            for (int year = yearStart; year >= yearEnd; year--)
            {
                var url = $"https://lehd.ces.census.gov/data/lodes/LODES7/{stateShortName}/wac/" +
                    $"{stateShortName}_wac_S000_JT00_{year}.csv.gz";

                try
                {
                    // Only headers are requested, so the file's presence is checked without
                    // downloading it; the mapped address is what is probed, but the original url
                    // is what gets returned.
                    var request = new HttpRequestMessage(HttpMethod.Head, DataServer.Map(url));
                    // Send is the synchronous HttpClient call, so the caller blocks on each probe;
                    // a non-success status moves on to the next year, and a thrown exception is
                    // swallowed by the catch below.
                    var response = client.Send(request);

                    if (response.IsSuccessStatusCode)
                    {
                        return url;
                    }
                }
                catch (Exception) { /* Ignore exception and try the next year */ }
            }
            // Reached only after every year in the range failed or threw, so callers get an
            // exception rather than an empty address.
            throw new Exception($"No LODES file found for {stateShortName} from {yearStart} to {yearEnd}");
        }
        public static string GenCensusPopulationUri(string stateFips, List<string> countyFipsList)
        {
            // Asks for B01001_001E for every block group in every tract of the listed counties;
            // the county codes are joined with commas, so ["001","005"] becomes county:001,005.
            string url = $"https://api.census.gov/data/2020/acs/acs5?get=B01001_001E&for=block%20group:*" +
                $"&in=state:{stateFips}&in=county:{string.Join(",", countyFipsList)}" +
                $"&in=tract:*&key=YOUR_CENSUS_API_KEY";
            return url;
        }
        public static string GenTigerCbUrl(string stateFips)
        {
            // Unlike the two-argument overload, this returns the path of a whole-state zip file
            // rather than a county query.
            string url = $"https://www2.census.gov/geo/tiger/TIGER2015/TABBLOCK/tl_2015_{stateFips}_tabblock10.zip";
            return url;
        }
        public static string GenTigerCbUrl(string stateFips, string countyFips)
        {
            // Filters by STATE and COUNTY in a where clause and does not set returnGeometry, so
            // features come back as GeoJSON with their shapes plus the AREALAND, AREAWATER, POP100
            // and GEOID fields.
            string url = $"https://tigerweb.geo.census.gov/arcgis/rest/services/TIGERweb/tigerWMS_Census2010/MapServer/18/query" +
                $"?where=STATE='{stateFips}' AND COUNTY='{countyFips}'" +
                $"&outFields=AREALAND,AREAWATER,POP100,GEOID&f=geojson";
            return url;
        }
        public static string GenTigerCbAttributesUri(string stateFips, string countyFips)
        {
            // Uses the same layer and filter as GenTigerCbUrl(state, county), but sets
            // returnGeometry=false and asks only for POP100 and GEOID, so the response carries
            // attributes without shapes.
            string url = $"https://tigerweb.geo.census.gov/arcgis/rest/services/TIGERweb/tigerWMS_Census2010/MapServer/18/query" +
                $"?where=STATE='{stateFips}' AND COUNTY='{countyFips}'" +
                $"&outFields=POP100,GEOID&returnGeometry=false&f=geojson";
            return url;
        }
        public static string GenTigerCbgAttributesUri(string stateFips, string countyFips)
        {
            // Differs from GenTigerCbAttributesUri only in querying layer 16 instead of 18.
            string url = $"https://tigerweb.geo.census.gov/arcgis/rest/services/TIGERweb/tigerWMS_Census2010/MapServer/16/query" +
                $"?where=STATE='{stateFips}' AND COUNTY='{countyFips}'" +
                $"&outFields=POP100,GEOID&returnGeometry=false&f=geojson";

            return url;
        }
        public static string GenTigerCbgUri(string stateFips, List<string> countyFipsList)
        {
            // Each county adds "COUNTY='xx' OR " and the trailing four-character " OR " is cut off
            // afterwards; for ["001","003"] the result is COUNTY='001' OR COUNTY='003', which is
            // wrapped in parentheses so the STATE test applies to every county.
            string countyCondition = string.Empty;
            foreach (var countyFips in countyFipsList)
                countyCondition += "COUNTY=" + string.Format($"'{countyFips}'") + " OR ";
            // The list must hold at least one county: with an empty list the string is empty and
            // Substring(0, -4) throws ArgumentOutOfRangeException.
            countyCondition = countyCondition.Substring(0, countyCondition.Length - 4);

            string url = $"https://tigerweb.geo.census.gov/arcgis/rest/services/TIGERweb/Tracts_Blocks/MapServer/11/query?where=STATE='{stateFips}' AND ({countyCondition})"
                + $"&outFields=AREALAND,AREAWATER,POP100,GEOID&f=geojson";

            return url;
        }
        public static string GenTigerCbgUri(string stateFips, string countyFips)
        {
            // Single-county form of the overload above, against the same layer 11 with the same
            // output fields.
            string url = $"https://tigerweb.geo.census.gov/arcgis/rest/services/TIGERweb/Tracts_Blocks/MapServer/11/query?where=STATE='{stateFips}' AND COUNTY='{countyFips}'" +
                $"&outFields=AREALAND,AREAWATER,POP100,GEOID&f=geojson";
            return url;
        }
        public static string GenTigerCTractUrl(string stateFips, string countyFips)
        {
            // Same filter and output fields as GenTigerCbgUri, but against layer 10 of the same
            // service.
            string url = $"https://tigerweb.geo.census.gov/arcgis/rest/services/TIGERweb/Tracts_Blocks/MapServer/10/query?where=STATE='{stateFips}' AND COUNTY='{countyFips}'" +
                $"&outFields=AREALAND,AREAWATER,POP100,GEOID&f=geojson";
            return url;
        }
        public static string GenCensusPumaUrl(string stateFips)
        {
            string url = $"https://www2.census.gov/geo/tiger/TIGER2024/PUMA20/tl_2024_{stateFips}_puma20.zip";
            return url;
        }
        public static string GenTigerPumaUri(string stateFips)
        {
            // Matches every feature whose STATE equals the given code and returns only the GEOID,
            // CENTLAT and CENTLON fields.
            string url = $"https://tigerweb.geo.census.gov/arcgis/rest/services/TIGERweb/tigerWMS_ACS2019/MapServer/0/query" +
                $"?where=STATE='{stateFips}'&outFields=GEOID,CENTLAT,CENTLON&f=geojson";
            
            return url;
        }
        public static string GenOsmUrl(string regionName1, string regionName2, string regionName3)
        {
            // The three names become successive path segments, and the last one also forms the
            // file name, so ("europe","germany","berlin") gives
            // europe/germany/berlin-latest.osm.pbf.
            string url = $"https://download.geofabrik.de/{regionName1}/{regionName2}/{regionName3}-latest.osm.pbf";
            return url;
        }
        public static string GenOsmUrl(string usStateName)
        {
            string url = $"https://download.geofabrik.de/north-america/us/{usStateName}-latest.osm.pbf";
            return url;
        }
        public static string GetOsmUri_Small(double left, double right, double top, double bottom)
        {
            // The box is written as left, bottom, right, top with invariant formatting;
            // left=-74.01, bottom=40.70, right=-73.99, top=40.72 gives "-74.01,40.7,-73.99,40.72".
            var bbox = FormattableString.Invariant($"{left},{bottom},{right},{top}");
            string uri = $"https://www.openstreetmap.org/api/0.6/map?bbox=" + bbox;
            return uri;
        }
        public static string GenPumsUri(string stateFips)
        {
            // The wildcard requests the listed columns for every microdata area in the state,
            // whereas GenPumsUrl below targets the single area given by pumsId.
            string url = $"https://api.census.gov/data/2020/acs/acs5/pums" +
                $"?get=AGEP,SCHL,SEX,OCCP,SCH,COW,NPF,HHT,VEH,HINCP,HUPAC,RAC1P&for=public%20use%20microdata%20area:*" +
                $"&in=state:{stateFips}&key=YOUR_CENSUS_API_KEY";
            return url;
        }
        public static string GenPumsUrl(string stateId, string pumsId)
        {
            // Queries a different survey year and dataset from GenPumsUri, with a shorter column
            // list and no key parameter.
            var url = $"https://api.census.gov/data/2023/acs/acs1/pums" +
                $"?get=AGEP,NP,SCHL,VEH,HUPAC,OCCP,FSCHLP" +
                $"&for=public%20use%20microdata%20area:{pumsId}&in=state:{stateId}";
            return url;
        }
        public static async Task<string> GenLocationId(string wkt, string dataset, string apiKey)
        {
            // Prepare the WKT parameter
            string wktEncoded = wkt.Replace(" ", "+");

            // Build the request URL
            string url = $"https://maps-api.nrel.gov/bigdata/v2/sample-code" + 
                $"?email=insert.your.email%40example.com" + 
                $"&wkt={wktEncoded}&attributes=dew_point" + 
                $"&names=%272023%27" + 
                $"&interval=15" + 
                $"&to_utc=false" + 
                $"&api_key={apiKey}&dataset={dataset}";

            using var httpClient = new HttpClient();

            // Make the GET request
            var response = await httpClient.GetAsync(url);
            // EnsureSuccessStatusCode throws HttpRequestException on any non-success status, so
            // the parsing below runs only on a successful response.
            response.EnsureSuccessStatusCode();

            // Parse the response JSON
            string responseText = await response.Content.ReadAsStringAsync();
            using var jsonDoc = JsonDocument.Parse(responseText);

            // The identifier is not a JSON field of its own but sits inside the script text at
            // outputs.script, and both levels must exist or the method throws.
            if (!jsonDoc.RootElement.TryGetProperty("outputs", out var outputs) ||
                !outputs.TryGetProperty("script", out var scriptElement))
            {
                throw new Exception("Invalid API response: missing 'outputs.script'");
            }

            string script = scriptElement.GetString();

            // Use regex to extract the 'POINTS = [...]' block
            var match = Regex.Match(script, @"POINTS = \[(.*?)\]", RegexOptions.Singleline);
            if (!match.Success)
            {
                throw new Exception("POINTS block not found in the script");
            }

            string pointsBlock = match.Groups[1].Value;

            // Extract all numbers from the points block
            var points = Regex.Matches(pointsBlock, @"\d+");

            if (points.Count == 0)
            {
                throw new Exception("No numeric location_id found in POINTS block");
            }
            else
            {
                // Every run of digits in the block is matched, but only the first is returned; in
                // the example above that is "123456".
                return points[0].Value;
            }
        }
        public static string GenClimateUrl(string apiKey, string year, string wkt, string dataset, 
            string email, string locationId, string interval = "60")
        {
            string baseUrl = $"https://developer.nrel.gov/api/nsrdb/v2/solar/{dataset}-download.csv?";
            // The collection from ParseQueryString(string.Empty) URL-encodes each value and joins
            // the pairs with '&' in its ToString, so the commas in the attribute list are encoded;
            // baseUrl already ends with '?'.
            NameValueCollection queryParams = HttpUtility.ParseQueryString(string.Empty);
            queryParams["attributes"] = "ghi,air_temperature,dhi,dni,wind_speed,relative_humidity";
            // interval is "60" when the caller omits it.
            queryParams["interval"] = interval;
            queryParams["to_utc"] = "false";
            queryParams["api_key"] = apiKey;
            queryParams["email"] = email;
            queryParams["names"] = year;
            queryParams["location_ids"] = locationId;

            return baseUrl + queryParams.ToString();
        }
        public static string GenEpwUrl(string state, string station, string wmo)
        {
            // Failures here and at the end are returned as strings starting with "Error:" rather
            // than thrown, so callers must check the text before using it as an address.
            if (!Key.StateToFull.TryGetValue(state, out string fullStateName))
                return $"Error: Unknown state abbreviation '{state}'";

            // If "NY" maps to "New York", the folder becomes NY_New_York/.
            string fullNameUnderscored = fullStateName.Replace(" ", "_");

            string baseUrl = "https://climate.onebuilding.org/WMO_Region_4_North_and_Central_America/USA_United_States_of_America/";
            string stateFolder = $"{state}_{fullNameUnderscored}/";

            // The 4 ordered file patterns (as full candidate strings)
            var candidateFiles = new List<string>
            {
                $"USA_{state}_{station}.{wmo}_TMYx.2009-2023.zip",
                $"USA_{state}_{station}.{wmo}_TMYx.2007-2021.zip",
                $"USA_{state}_{station}.{wmo}_TMYx.2004-2018.zip",
                $"USA_{state}_{station}.{wmo}_TMYx.zip"
            };

            using var client = new HttpClient();

            foreach (var file in candidateFiles)
            {
                string url = baseUrl + stateFolder + file;

                try
                {
                    // As in GenLodesUrl, the mapped address is probed while the unmapped url is
                    // returned, and any exception is swallowed so that the next candidate is
                    // tried.
                    var request = new HttpRequestMessage(HttpMethod.Head, DataServer.Map(url));
                    var response = client.Send(request);
                    if (response.IsSuccessStatusCode)
                    {
                        return url;
                    }
                }
                catch { /* Ignore errors and try the next */ }
            }

            // Reached when all four candidates fail or throw.
            return "Error: No valid EPW URL found for this station.";
        }
    }
}
