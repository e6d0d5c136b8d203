namespace Prisarix.Grasshopper
{
    /// <summary>
    /// double.IsFinite, which net48 lacks and Polyfill does not add.
    /// </summary>
    internal static class DoubleIsFinite
    {
        extension(double)
        {
            public static bool IsFinite(double d) => !double.IsNaN(d) && !double.IsInfinity(d);
        }
    }
}
