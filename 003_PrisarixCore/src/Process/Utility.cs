/*
 * Shared helpers for timing steps, reading embedded resources, chunking lists, copying
 * dictionaries, running work on the thread pool, reading or writing properties along dotted paths,
 * printing progress lines and diffing two lists. The methods are independent and keep no state
 * between calls.
 */
using System.Diagnostics;
using System.Reflection;
using Prisarix.Core.Data;
namespace Prisarix.Core.Process
{
    public static class Utility
    {
        /// <summary>
        /// Stops the watch, prints the elapsed milliseconds, then resets and restarts it, so the
        /// next call measures only from this point. A null name is printed as empty.
        /// </summary>
        public static void WriteTimeAndRestart(Stopwatch stopwatch, string? processName = null)
        {
            stopwatch.Stop();
            var timeInMs = stopwatch.ElapsedMilliseconds;
            processName ??= string.Empty;
            Console.WriteLine($"------------- {processName} takes time : {timeInMs.ToString()} milliseconds -------------");
            stopwatch.Reset();
            stopwatch.Start();
        }

        /// <summary>
        /// The name must be the full manifest name, such as
        /// "Prisarix.Core.Resources.LabelCsv.Label_0.csv". An unknown name returns null.
        /// </summary>
        public static Stream GetEmbeddedResourceStream(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            return assembly.GetManifestResourceStream(resourceName);
        }

        public static string[] GetEmbeddedResourceNames()
        {
            var assembly = Assembly.GetExecutingAssembly();
            return assembly.GetManifestResourceNames();
        }

        /// <summary>
        /// Reads the whole resource as text. For an unknown name the null stream makes the
        /// StreamReader constructor throw.
        /// </summary>
        public static string ReadResourceFiletoString(string resourceName)
        {
            using (var stream = GetEmbeddedResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Yields ceil(Count / size) chunks lazily; e.g. 10 items with size 4 give chunks of 4, 4
        /// and 2. Each chunk re-skips from the start of the list, and size must be positive.
        /// </summary>
        public static IEnumerable<List<T>> Partition<T>(this IList<T> source, Int32 size)
        {
            for (int i = 0; i < Math.Ceiling(source.Count / (Double)size); i++)
                yield return new List<T>(source.Skip(size * i).Take(size));
        }

        /// <summary>
        /// Shallow copy: reference-type values are shared with the original. The clone uses the
        /// default key comparer, not the original's comparer.
        /// </summary>
        public static Dictionary<TKey, TValue> CloneDictionary<TKey, TValue>(Dictionary<TKey, TValue> original)
        {
            Dictionary<TKey, TValue> clone = new Dictionary<TKey, TValue>();
            foreach (var kvp in original)
            {
                // Dictionary's indexer will add or overwrite entries
                clone[kvp.Key] = kvp.Value;
            }
            return clone;
        }

        /// <summary>
        /// The token only stops Task.Run from starting if cancellation has already been requested.
        /// Once running, the function must check the token itself to stop.
        /// </summary>
        public async static Task<T> DoWorkAsync<T>(CancellationTokenSource cts, Func<CancellationToken, T> function)
        {
            var token = cts.Token;
            return await Task.Run(() => function.Invoke(token), token);
        }

        /// <summary>
        /// Walks a dotted path such as "A.B.C". Select runs lazily, so each name is looked up on
        /// the object reached by the previous step. A missing name or a null value along the way
        /// throws NullReferenceException.
        /// </summary>
        public static object GetPropertyValue(object obj, string propertyName)
        {
            foreach (var prop in propertyName.Split('.').Select(s => obj.GetType().GetProperty(s)))
                obj = prop.GetValue(obj, null);
            return obj;
        }

        /// <summary>
        /// Walks every segment except the last, then sets the last one on the object reached. It
        /// returns that owning object, not the root; for "A.B.C" it returns the value of A.B.
        /// </summary>
        public static object SetPropertyValue(object obj, string propertyName, object value)
        {
            var parts = propertyName.Split('.').ToList();
            foreach (var prop in propertyName.Split('.').Take(parts.Count - 1).Select(s => obj.GetType().GetProperty(s)))
                obj = prop.GetValue(obj, null);
            var targetProperty = obj.GetType().GetProperty(parts.Last());
            targetProperty.SetValue(obj, value);
            return obj;
        }

        public static void UpdateEtoProgressBar(double progressPercent)
        {
            // Writes the percentage behind the Key progress prefix as a single console line.
            Console.WriteLine(Key.PROGRESSBAR_PREFIX + progressPercent.ToString());
        }

        public static void UpdateEtoStepInfo(string stepInfo)
        {
            Console.WriteLine(Key.STEPINFO_PREFIX + stepInfo);
        }

        /// <summary>
        /// Classifies each distinct item of both lists. Example: old {1, 2} and new {2, 3} give
        /// added {3}, removed {1} and same {2}. Duplicates collapse into one entry, and output
        /// order follows HashSet enumeration.
        /// </summary>
        public static (List<T> TobeAdded, List<T> TobeRemoved, List<T> Same) CompareList<T>(List<T> oldList, List<T> newList)
        {
            var tobeAdded = new List<T>();
            var tobeRemoved = new List<T>();
            var same = new List<T>();

            var oldSet = new HashSet<T>(oldList);
            var newSet = new HashSet<T>(newList);
            var concatList = new List<T>();
            concatList.AddRange(newList);
            concatList.AddRange(oldList);
            var concatSet = new HashSet<T>(concatList);
            foreach (var item in concatSet)        
            {
                bool inOldSet = oldSet.Contains(item);
                bool inNewSet = newSet.Contains(item);

                if (inOldSet && inNewSet)
                {
                    same.Add(item);
                }
                else if (inOldSet)
                {
                    tobeRemoved.Add(item);
                }
                else
                {
                    tobeAdded.Add(item);
                }
            }

            return (tobeAdded, tobeRemoved, same);
        }
    }
}
