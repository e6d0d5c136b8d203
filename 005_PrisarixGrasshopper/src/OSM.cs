namespace Prisarix.Grasshopper
{
    public static class OSM
    {
        /// <summary>
        /// Positions in a block's UrbanFeatures.JobCounts, in the order of the Key.BLOCK_JOB_*
        /// columns: retail, recreation, accommodation and food, health and social, agriculture to
        /// construction, professional, education.
        /// </summary>
        public enum UrbanFunc
        {
            Shop,
            Leisure,
            Food,
            Admin,
            Manufacture,
            Professional,
            School
        }
    }
}
