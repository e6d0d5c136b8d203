/*
 * Holds one project's folder, coordinate reference, bounding-box edges and OSM and block file
 * paths as plain settable properties. The copy constructor clones one setting field by field. SRTM
 * data is not kept in a field but fetched through the folder each time it is asked for.
 */
using Rhino.Geometry;
using SRTM;
using System.Xml.Serialization;
using Prisarix.Core.Process;

namespace Prisarix.Grasshopper
{
    /* ProjectSetting Wrapper */
    public class PrisarixProjectSetting
    {
        public PrisarixProjectSetting()
        {
        }

        /// <summary>
        /// Copies all eight stored settings from another instance; SrtmData is not copied because
        /// it is computed from Folder when read.
        /// </summary>
        public PrisarixProjectSetting(PrisarixProjectSetting setting)
        {
            Folder = setting.Folder;
            CoordinateReference = setting.CoordinateReference;
            Top = setting.Top;
            Bottom = setting.Bottom;
            Left = setting.Left;
            Right = setting.Right;
            OsmFilePath = setting.OsmFilePath;
            BlockFilePath = setting.BlockFilePath;
        }

        /* Project */
        private string _folder;
        private WorldOrigin _coordinateReference;

        /* Bounding Box*/
        private double _top = double.PositiveInfinity;
        /// <summary>
        /// Edges start at infinities so an unset box bounds nothing: Bottom and Left at negative
        /// infinity, Top and Right at positive infinity.
        /// </summary>
        private double _bottom = double.NegativeInfinity;
        private double _left = double.NegativeInfinity;
        private double _right = double.PositiveInfinity;
        private string _osmFilePath;
        private string _blockFilePath;

        /*Getters*/
        public string Folder
        {
            get => _folder;
            set => _folder = value;
        }

        public WorldOrigin CoordinateReference
        {
            get => _coordinateReference;
            set => _coordinateReference = value;
        }
        public double Top
        {
            get => _top;
            set => _top = value;
        }
        public double Bottom
        {
            get => _bottom;
            set => _bottom = value;
        }
        public double Left
        {
            get => _left;
            set => _left = value;
        }
        public double Right
        {
            get => _right;
            set => _right = value;
        }

        public string OsmFilePath
        {
            get => _osmFilePath;
            set => _osmFilePath = value;
        }

        public string BlockFilePath
        {
            get => _blockFilePath;
            set => _blockFilePath = value;
        }
        /// <summary>
        /// Calls DownloadSrtmData on Folder at every read; no result is stored in the object.
        /// </summary>
        public SRTMData SrtmData => this.Folder.DownloadSrtmData();
    }
}
