/*
 * Merges a saved Grasshopper document into the active canvas next to a component. ImportGHDocument
 * opens the file, selects its objects and gives them new ids, shifts them by the vector from
 * GetMoveVector, then merges them into the canvas document after clearing its selection.
 */
using Eto.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using System;
using System.IO;
using System.Windows.Forms;
using Prisarix.Core.Process;
using Clipboard = System.Windows.Forms.Clipboard;

namespace Prisarix.Grasshopper
{
    public static class GHDocExtensions
    {
        public static void ImportGHDocument(this GH_Component component, string filePath)
        {
            var canvas = Instances.ActiveCanvas;
            // When the canvas lacks focus or the file is missing, the method returns without doing
            // anything and shows no message.
            if (canvas.Focused && File.Exists(filePath))
            {

                GH_DocumentIO docIO = new GH_DocumentIO();
                if (!docIO.Open(filePath))
                {
                    Eto.Forms.MessageBox.Show("Failed to add template.", MessageBoxType.Information);
                    return;
                }
                GH_Document importDoc = docIO.Document;
                importDoc.SelectAll();
                // New instance ids keep the merged objects from clashing with objects already on
                // the canvas, for example when the same file is imported twice.
                importDoc.MutateAllIds();

                var bounds = importDoc.BoundingBox(false);

                var moveVector = component.GetMoveVector(bounds.Location);
                importDoc.TranslateObjects(moveVector, true);
                importDoc.ExpireSolution();

                var doc = canvas.Document;
                doc.DeselectAll();
                doc.MergeDocument(importDoc);
            }
        }

        private static System.Drawing.Size GetMoveVector(this GH_Component root, System.Drawing.PointF FromLocation)
        {
            // The top-left of the imported bounds lands 80 units left of the component and 180
            // below its top. For example, a component at (500, 300) and bounds at (0, 0) give
            // (420, 480), rounded to whole units.
            var distanceToWestern = root.Attributes.Bounds.Left - 80 - FromLocation.X;

            var distanceToNorthern = root.Attributes.Bounds.Y + 180 - FromLocation.Y;

            var p = new System.Drawing.Point(Convert.ToInt32(distanceToWestern), Convert.ToInt32(distanceToNorthern));
            return new System.Drawing.Size(p);
        }

    }
}
