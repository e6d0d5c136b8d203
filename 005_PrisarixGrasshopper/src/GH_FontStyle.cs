namespace Prisarix.Grasshopper
{
    /// <summary>
    /// Font faces for text drawn in the Rhino viewport.
    /// </summary>
    public static class GH_FontStyle
    {
        public const string Regular = "Arial";
    }
}
