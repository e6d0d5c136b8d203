using System;

namespace TestWebMap2
{
    public partial class WebViewerComponent
    {
        /// <summary>
        /// The viewer window's button: solves the component again so its output is read anew.
        /// </summary>
        private void OnButtonClick(object sender, EventArgs e)
        {
            ExpireSolution(true);
        }
    }
}
