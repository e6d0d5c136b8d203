using Eto.Forms;

namespace Prisarix.Grasshopper
{
    public static class HandleEto
    {
        /// <summary>
        /// To avoid unable to load DLL 'eto': cannot find response file error
        /// </summary>
        public static void HandleEtoPlatform()
        {
            // check if instance is null
            if (Eto.Platform.Instance == null)
            {
                // create the instance and attach events for unload
                var application = new Eto.Forms.Application();
                // Reached only when no Eto platform exists, so one the host already created is
                // never replaced.
                application.Attach();
            }
        }
    }
}
