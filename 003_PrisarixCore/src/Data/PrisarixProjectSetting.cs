/*
 * Holds a project's bounds, granularity, coordinate reference, folder, data file paths and layer
 * list, and round-trips them through System.Text.Json. The bounds default to infinities, which is
 * why every serializer here allows named floating-point literals. TryLoad scans a folder for saved
 * settings and copies in the first one whose bounds, granularity and layer files satisfy a
 * request, using IsFileMissing to test each layer file.
 */
using SRTM;
using System.Text.Json;
using System.Text.Json.Serialization;
using Prisarix.Core.Process;

namespace Prisarix.Core.Data
{
    public class PrisarixProjectSetting
    {
        /// <summary>
        /// The defaults leave the extent unbounded on every side; JSON writes them as the strings
        /// Infinity and -Infinity.
        /// </summary>
        public double Top { get; set; } = double.PositiveInfinity;
        public double Bottom { get; set; } = double.NegativeInfinity;
        public double Left { get; set; } = double.NegativeInfinity;
        public double Right { get; set; } = double.PositiveInfinity;

        public List<string> Layers { get; set; } = new List<string>();
        public string Folder { get; set; }
        public string Granularity { get; set; }
        public WorldOrigin CoordinateReference { get; set; }
        public string OsmFilePath { get; set; }
        public string BlockFilePath { get; set; }
        public string ElevationFilePath { get; set; }
        public string OvertureFilePath { get; set; }
        /// <summary>
        /// Kept out of JSON; each read calls DownloadSrtmData again with the current Folder, so
        /// keep the result when it is needed more than once.
        /// </summary>
        [JsonIgnore]
        public SRTMData SrtmData
        {
            get
            {
                return ElevationExtensions.DownloadSrtmData(Folder);
            }
        }

        public PrisarixProjectSetting()
        {

        }


        /// <summary>
        /// Copies every stored field; Layers is the same list object as the source's, so editing
        /// one changes the other.
        /// </summary>
        public PrisarixProjectSetting(PrisarixProjectSetting setting)
        {
            Folder = setting.Folder;
            Granularity = setting.Granularity;
            CoordinateReference = setting.CoordinateReference;
            Top = setting.Top;
            Bottom = setting.Bottom;
            Left = setting.Left;
            Right = setting.Right;
            OsmFilePath = setting.OsmFilePath;
            BlockFilePath = setting.BlockFilePath;
            ElevationFilePath = setting.ElevationFilePath;
            OvertureFilePath = setting.OvertureFilePath;
            Layers = setting.Layers;
        }

        /// <summary>
        /// Parses into a temporary instance and copies its fields; JSON text of null gives a null
        /// object and the copying then throws NullReferenceException.
        /// </summary>
        public PrisarixProjectSetting(string jsonString)
        {
            var deserializedObject = JsonSerializer.Deserialize<PrisarixProjectSetting>(jsonString, new JsonSerializerOptions() { WriteIndented = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals });
            Folder = deserializedObject.Folder;
            Granularity = deserializedObject.Granularity;
            CoordinateReference = deserializedObject.CoordinateReference;
            Top = deserializedObject.Top;
            Bottom = deserializedObject.Bottom;
            Left = deserializedObject.Left;
            Right = deserializedObject.Right;
            OsmFilePath = deserializedObject.OsmFilePath;
            BlockFilePath = deserializedObject.BlockFilePath;
            ElevationFilePath = deserializedObject.ElevationFilePath;
            OvertureFilePath = deserializedObject.OvertureFilePath;
            Layers = deserializedObject.Layers;
        }

        public string ToJson()
        {
            return JsonSerializer.Serialize(this, new JsonSerializerOptions() { WriteIndented = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals });
        }

        /// <summary>
        /// Returns true only when, at a file whose bounds string and granularity equal the
        /// arguments, the missing-layer list is still empty. The folder argument only says where to
        /// search; Folder and the paths come from the file. Fields are copied as soon as bounds and
        /// granularity match, before the layer check, so a false return can still leave this
        /// instance holding the last matching file's values.
        /// </summary>
        public bool TryLoad(string folder, string boundStr, string granularity, IEnumerable<string> requestedLayers)
        {
            var layers = new List<string>();   // ← сюда собираем недостающие слои

            // 1) ищем подходящий файл
            string[] files = Directory.GetFiles(folder, "*_project_setting.json");
            if (files.Length == 0) return false;

            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                var json = File.ReadAllText(Path.Combine(folder, fileName));
                var setting = JsonSerializer.Deserialize<PrisarixProjectSetting>(json, new JsonSerializerOptions() { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals });
                if (setting is null) continue;

                // Bounds are compared as the string GetBoundString builds, not as numbers, so
                // boundStr must be produced the same way.
                var tmpBoundStr = GeoProcessing.GetBoundString(setting.Top, setting.Bottom, setting.Right, setting.Left);
                if (tmpBoundStr != boundStr) continue;
                if (granularity != setting.Granularity) continue;

                // ===== МАТЧ по bound/granularity состоялся: заполняем пути из setting =====
                Folder = setting.Folder;
                Granularity = setting.Granularity;
                CoordinateReference = setting.CoordinateReference;
                Top = setting.Top; Bottom = setting.Bottom; Left = setting.Left; Right = setting.Right;
                OsmFilePath = setting.OsmFilePath;
                BlockFilePath = setting.BlockFilePath;
                ElevationFilePath = setting.ElevationFilePath;
                OvertureFilePath = setting.OvertureFilePath;
                

                // 2) Решаем, каких слоёв не хватает на ФС
                var reqSet = new HashSet<string>((requestedLayers ?? Array.Empty<string>()).Where(s => !string.IsNullOrWhiteSpace(s)), StringComparer.Ordinal);
                var setSet = new HashSet<string>((setting.Layers ?? new List<string>()).Where(s => !string.IsNullOrWhiteSpace(s)), StringComparer.Ordinal);
                

       

                // Запрошенные слои, файлы которых отсутствуют
                foreach (var name in reqSet)
                {
                    if (name == Key.PROJECTSETTING_DATA_LAYER_NAME_OSM && IsFileMissing(OsmFilePath))   layers.Add(name);
                    else if (name == Key.PROJECTSETTING_DATA_LAYER_NAME_CENSUS && IsFileMissing(BlockFilePath)) layers.Add(name);
                    else if (name == Key.PROJECTSETTING_DATA_LAYER_NAME_OVERTURE && IsFileMissing(OvertureFilePath)) layers.Add(name);
                    // climate — виртуальный слой; если запросили, считаем его недостающим всегда
                    else if (name == Key.PROJECTSETTING_DATA_LAYER_NAME_CLIMATE) layers.Add(name);
                }

                // Запрошенные слои, которых нет в списке слоёв, тоже недостающие
                foreach (var name in reqSet)
                    if (!setSet.Contains(name) && !layers.Contains(name))
                        layers.Add(name);

                // On success Layers comes from the file, not from requestedLayers, so it can list
                // more layers than were asked for.
                if (layers.Count == 0)
                {
                    // всё запрошенное есть — берём список слоёв из setting
                    Layers = setting.Layers;
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// A path counts as missing when it is null, blank, the literal tbd, or names no existing
        /// file. Example: "tbd" returns true without touching the disk, because the first operand
        /// short-circuits the or.
        /// </summary>
        internal static bool IsFileMissing(string? path)
        {
            return !(!string.IsNullOrWhiteSpace(path) && path != "tbd") || !File.Exists(path);
        }

    }
}
