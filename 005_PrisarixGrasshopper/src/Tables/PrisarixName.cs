namespace Prisarix.Grasshopper
{
    /// <summary>
    /// The product name put before component names.
    /// </summary>
    public static class PrisarixName
    {
        public const string Default = "Prisarix";
    }
}
