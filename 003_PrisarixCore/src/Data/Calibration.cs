/*
 * Contract for calibration data that can be saved to a file and loaded back from one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Prisarix.Core.Data;

public interface Calibration
{
    void SaveToFile(string filePath);
    void LoadFromFile(string filePath);
}
