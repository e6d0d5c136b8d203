/*
 * Turns tag query strings into lookups against the OpenStreetMap taginfo API, and tests OSM tag
 * collections against parsed filters. Every query goes through TryParseQuery, which reads a
 * parenthesized string as a keyword and otherwise splits it into a key and a value, where "*" acts
 * as a wildcard. QueryOsmTag sends the parsed query to one of the taginfo search methods. Each of
 * those downloads synchronously and flattens the response's "data" array into parallel lists of
 * "key=value" strings and counts. ParseTagStrings builds a dictionary from keys to value sets, and
 * HasAnyTag then tests that dictionary against an element's tags, with "@" holding keywords.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Newtonsoft.Json.Linq;

using OsmSharp;
using OsmSharp.Tags;

using Prisarix.Core.Process;

namespace Prisarix.Core.Data;

public static class OsmTagExtension
{
    /// <summary>
    /// HasKey treats a key whose value is one of these as absent. The comparison is case-sensitive,
    /// so "No" still counts as present.
    /// </summary>
    private static readonly string[] BooleanFalseValues = ["no", "false", "0"];

    public static bool TryParseQuery(string query, out string keyword, out string key, out string value)
    {
        keyword = string.Empty;
        key = string.Empty;
        value = string.Empty;
        // "(park)" yields the keyword "park", and key and value stay empty.
        if (query.StartsWith("(") && query.EndsWith(")"))
        {
            keyword = query[1..(query.Length - 1)];
            return true;
        }

        try
        {
            // Only the first '=' separates, so "a=b=c" gives key "a" and value "b=c". A query with
            // no '=' gives the whole string as the key and an empty value.
            var parsed = query.Split('=');
            key = parsed[0];
            value = string.Join("=", parsed.Skip(1).Take(parsed.Length - 1));
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static (List<string> KeyValue, List<long> Count) QueryOsmTag(string query)
    {
        if (!TryParseQuery(query, out var keyword, out var key, out var value)) throw new ArgumentException("Invalid Query");

        var keyValueT = new List<string>();
        var countT = new List<long>();
        // The keyword path returns an empty Count list, so in that case the two lists are not
        // parallel.
        if (keyword != string.Empty)
        {
            keyValueT = SearchTagByKeyword(keyword);
            return (keyValueT, countT);
        }

        // "*=cafe" searches by value, "amenity=*" lists every value of the key, and "amenity=cafe"
        // searches the pair. "*=*" takes the first branch with the value "*".
        if (key == "*")
        {
            (keyValueT, countT) = SearchTagByValue(value);
        }
        else if (value == "*")
        {
            (keyValueT, countT) = SearchTagByExactKey(key);
        }
        else
        {
            (keyValueT, countT) = SearchTagByKeyValue(key, value);
        }

        return (keyValueT, countT);
    }

    public static List<string> SearchTagByKeyword(string keyword)
    {
        var url = $"https://taginfo.openstreetmap.org/api/4/search/by_keyword?query={keyword}";
        var prisarixDownload = new PrisarixDownload(url);
        prisarixDownload.StartDownloadToStringSync();

        // Each entry of the "data" array supplies its own key and value, so one keyword can yield
        // pairs under several keys.
        var res = prisarixDownload.ResultJson["data"]!.Children();
        var keyValue = new List<string>();
        foreach (var item in res)
        {
            keyValue.Add(item["key"] + "=" + item["value"]);
        }

        return keyValue;
    }

    public static (List<string> KeyValue, List<long> Count) SearchTagByKeyValue(string key, string value)
    {
        var url = $"https://taginfo.openstreetmap.org/api/4/search/by_key_and_value?query={key}={value}";
        var prisarixDownload = new PrisarixDownload(url);
        prisarixDownload.StartDownloadToStringSync();

        var res = prisarixDownload.ResultJson["data"]!.Children();

        var keyValue = new List<string>();
        var count = new List<long>();
        foreach (var item in res)
        {
            keyValue.Add(item["key"] + "=" + item["value"]);
            // count_all is the usage count across all element types that taginfo reports for the
            // pair.
            count.Add((long)item["count_all"]!);
        }

        return (KeyValue: keyValue, Count: count);
    }

    public static (List<string> KeyValue, List<long> Count) SearchTagByValue(string value)
    {
        var url = $"https://taginfo.openstreetmap.org/api/4/search/by_value?query={value}";
        var prisarixDownload = new PrisarixDownload(url);
        prisarixDownload.StartDownloadToStringSync();

        var res = prisarixDownload.ResultJson["data"]!.Children();
        var keyValue = new List<string>();
        var count = new List<long>();
        foreach (var item in res)
        {
            keyValue.Add(item["key"] + "=" + item["value"]);
            count.Add((long)item["count_all"]!);
        }

        return (KeyValue: keyValue, Count: count);
    }

    public static (List<string> KeyValue, List<long> Count) SearchTagByKey(string key)
    {
        // The requested key always comes first, followed by up to five similar keys ordered by
        // count_all descending. This costs one similarity request plus up to six prevalent-value
        // requests, whose results are concatenated in that order.
        var queryKeys = new List<string> { key };

        var url = $"https://taginfo.openstreetmap.org/api/4/key/similar?key={key}&sortname=count_all&sortorder=desc";
        var prisarixDownload = new PrisarixDownload(url);
        prisarixDownload.StartDownloadToStringSync();

        var res = prisarixDownload.ResultJson["data"]!.Children();

        var fetch = 0;
        foreach (var item in res)
        {
            if (fetch >= 5) break;
            queryKeys.Add(item["other_key"]!.ToString());
            fetch++;
        }

        var keyValue = new List<string>();
        var count = new List<long>();
        foreach (var k in queryKeys)
        {
            // A fraction of 0.001 keeps only values used on at least 0.1% of the key's
            // occurrences.
            var (kValue, kCount) = SearchPrevalentTagByExactKey(k, 0.001);
            keyValue.AddRange(kValue);
            count.AddRange(kCount);
        }

        return (KeyValue: keyValue, Count: count);
    }

    public static (List<string> KeyValue, List<long> Count) SearchTagByExactKey(string key)
    {
        var url = $"https://taginfo.openstreetmap.org/api/4/key/values?key={key}";
        var prisarixDownload = new PrisarixDownload(url);
        prisarixDownload.StartDownloadToStringSync();

        var res = prisarixDownload.ResultJson["data"]!.Children();
        var keyValue = new List<string>();
        var count = new List<long>();
        foreach (var item in res)
        {
            // This endpoint returns values only, so the caller's key is prefixed onto each one.
            // Its count field is named "count", not "count_all".
            keyValue.Add(key + "=" + item["value"]);
            count.Add((long)item["count"]!);
        }

        return (KeyValue: keyValue, Count: count);
    }

    public static (List<string> KeyValue, List<long> Count) SearchPrevalentTagByExactKey(string key, double fraction)
    {
        // Formatting with the invariant culture keeps the decimal point, so 0.001 is never sent as
        // "0,001".
        var url = $"https://taginfo.openstreetmap.org/api/4/key/prevalent_values?key={key}&min_fraction={fraction.ToString(CultureInfo.InvariantCulture)}";
        var prisarixDownload = new PrisarixDownload(url);
        prisarixDownload.StartDownloadToStringSync();

        var res = prisarixDownload.ResultJson["data"]!.Children();
        var keyValue = new List<string>();
        var count = new List<long>();
        foreach (var item in res)
        {
            keyValue.Add(key + "=" + item["value"]);
            count.Add((long)item["count"]!);
        }

        return (KeyValue: keyValue, Count: count);
    }

    public static bool HasKey(this TagsCollectionBase tags, string key)
    {
        // With "building=no", HasKey("building") is false, while "building=yes" makes it true.
        return tags is not null && tags.ContainsKey(key) && !BooleanFalseValues.Contains(tags[key]);
    }

    public static string GetValue(this TagsCollectionBase tags, string key, string defaultValue = "")
    {
        return tags is not null && tags.TryGetValue(key, out var value) ? value : defaultValue;
    }

    public static bool HasAnyTag(this TagsCollectionBase tags, Dictionary<string, HashSet<string>> keyValues)
    {
        // Entries are tried in dictionary order, and the first rule that matches returns true. A
        // key with several values needs an exact match on one of them, a "*" among the values
        // needs only the key, and a single value needs that exact tag.
        foreach (var (key, values) in keyValues)
        {
            // An entry "*" with "*" among its values matches every element, including one with no
            // tags.
            if (key == "*" && values.Contains("*")) return true;
            // "@" holds keywords, and any one of them found as a substring of any tag key or value
            // matches.
            if (key == "@" && values.Any(tags.HasAnyKeyword)) return true;
            // Key "*" matches when any tag value contains one of the listed values as a substring.
            if (key == "*" && tags.HasAnyValue(values.ToArray())) return true;
            if (values.Count > 1 && !values.Contains("*") && tags.HasAnyValue(key, values.ToArray())) return true;
            // HasKey applies here, so "building=*" does not match "building=no".
            if (values.Contains("*") && tags.HasKey(key)) return true;
            if (values.Count == 1 && tags.Contains(new Tag(key, values.First()))) return true;
        }

        return false;
    }

    public static Dictionary<string, HashSet<string>> ParseTagStrings(IEnumerable<string> tagStrings)
    {
        var tags = new Dictionary<string, HashSet<string>>();
        foreach (var tagString in tagStrings)
        {
            // One malformed entry aborts the whole parse with an exception.
            if (!TryParseQuery(tagString, out var keyword, out var key, out var value)) throw new ArgumentException("Invalid Query");

            if (keyword != string.Empty)
            {
                // Keywords gather under "@", and any of them matches.
                if (!tags.ContainsKey("@")) tags.Add("@", []);
                tags["@"].Add(keyword);
            }
            else
            {
                try
                {
                    // The first occurrence of a key throws, and the catch creates its set. So
                    // "amenity=cafe, amenity=bar" becomes {"amenity": {"cafe", "bar"}}, and
                    // repeated pairs collapse.
                    tags[key].Add(value);
                }
                catch
                {
                    tags.Add(key, [value]);
                }
            }
        }

        return tags;
    }

    /// <summary>
    /// One string of tag queries separated by commas, e.g. "highway=primary,(park)".
    /// </summary>
    public static Dictionary<string, HashSet<string>> ParseTagStrings(this string tagStrings)
    {
        // Blank pieces such as those from "a=b,,c=d" or a trailing comma are dropped. A value that
        // contains a comma cannot be written in this form.
        return ParseTagStrings(tagStrings.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0));
    }

    public static bool HasAnyKey(this TagsCollectionBase tags, string[] keys)
    {
        if (tags is null) return false;
        foreach (var key in keys)
        {
            if (tags.HasKey(key))
                return true;
        }

        return false;
    }

    public static bool HasAnyValue(this TagsCollectionBase tags, string key, string[] values)
    {
        if (tags is null || !tags.ContainsKey(key)) return false;

        // This is exact, case-sensitive equality with the key's single value.
        return values.Contains(tags[key]);
    }

    public static bool HasAnyValue(this TagsCollectionBase tags, string[] values)
    {
        foreach (var tag in tags)
        {
            foreach (var value in values)
            {
                // This uses substring matching, so the value "bar" also matches a tag value such
                // as "crossbar".
                if (tag.Value.Contains(value)) return true;
            }
        }

        return false;
    }

    public static bool HasAnyKeyword(this TagsCollectionBase tags, string keyword)
    {
        foreach (var tag in tags)
        {
            // Both keys and values are searched as case-sensitive substrings, so "park" also
            // matches the key "parking".
            if (tag.Value.Contains(keyword) || tag.Key.Contains(keyword)) return true;
        }

        return false;
    }
}
