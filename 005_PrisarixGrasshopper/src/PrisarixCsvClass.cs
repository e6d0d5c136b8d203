using System;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// One record of block attributes; the numbered job counts follow the option order given in the
    /// field comments.
    /// </summary>
    public class PrisarixCsvClass
    {
        public PrisarixCsvClass()
        {
        }

        #region Fields

        private int _index;


        private string _id;


        /// <summary>
        /// The suffix of each job count field is its position in that option list, starting at 0.
        /// </summary>
        private int _jobCount_0; // 'MandatoryWork'

        private int _jobCount_1; // 		<Option value="MandatoryEducation" displayName="MandatoryEducation"/>
        private int _jobCount_2; // 		<Option value="SchoolBasedAfterSchoolActivity" displayName="SchoolBasedAfterSchoolActivity"/> 
        private int _jobCount_3; // 		<Option value="AfterSchoolActivity" displayName="AfterSchoolActivity"/> 
        private int _jobCount_4; // 		<Option value="Recreational" displayName="Recreational"/> 
        private int _jobCount_5; // 		<Option value="NonRecreational" displayName="NonRecreational"/> 
        private int _jobCount_6; // 		<Option value="BackToBasePeak" displayName="BackToBasePeak"/> 


        private int _totalPopulation;


        private int _areaLandSqm;


        private int _areaLeisureParkSqm;

        private int _poiCount_Leisure;


        private int _poiCount_Shop;


        private int _poiCount_Food;

        private int _poiCount_Parking;

        private int _poiCount_Hotel;

        private int _poiCount_School;

        /// <summary>
        /// Travel times to other blocks are held as raw strings with no parsing here.
        /// </summary>
        private string _walkTimeToOthers;
        private string _bikeTimeToOthers;
        private string _vehicleTimeToOthers;
        private string _transitTimeToOthers;

        private int _totalPoiCount;
        /// <summary>
        /// Kept as a string, with no parsing here.
        /// </summary>
        private string _travelerDistribution;

        #endregion

        /// <summary>
        /// Gets and sets the Index property.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        /// <summary>
        /// Gets and sets the Id property.
        /// </summary>
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Gets and sets the JobCount property.
        /// </summary>
        public int JobCount_0
        {
            get { return _jobCount_0; }
            set { _jobCount_0 = value; }
        }

        public int JobCount_1 { get => _jobCount_1; set => _jobCount_1 = value; }
        public int JobCount_2 { get => _jobCount_2; set => _jobCount_2 = value; }
        public int JobCount_3 { get => _jobCount_3; set => _jobCount_3 = value; }
        public int JobCount_4 { get => _jobCount_4; set => _jobCount_4 = value; }
        public int JobCount_5 { get => _jobCount_5; set => _jobCount_5 = value; }
        public int JobCount_6 { get => _jobCount_6; set => _jobCount_6 = value; }


        /// <summary>
        /// Gets and sets the TotalPopulation property.
        /// </summary>
        public int TotalPopulation
        {
            get { return _totalPopulation; }
            set { _totalPopulation = value; }
        }

        /// <summary>
        /// Gets and sets the AreaLandSqm property.
        /// </summary>
        public int AreaLandSqm
        {
            get { return _areaLandSqm; }
            set { _areaLandSqm = value; }
        }

        /// <summary>
        /// Gets and sets the AreaLeisureParkSqm property.
        /// </summary>
        public int AreaLeisureParkSqm
        {
            get { return _areaLeisureParkSqm; }
            set { _areaLeisureParkSqm = value; }
        }

        /// <summary>
        /// Gets and sets the PoiCount_Leisure property.
        /// </summary>
        public int PoiCount_Leisure
        {
            get { return _poiCount_Leisure; }
            set { _poiCount_Leisure = value; }
        }

        /// <summary>
        /// Gets and sets the PoiCount_Shop property.
        /// </summary>
        public int PoiCount_Shop
        {
            get { return _poiCount_Shop; }
            set { _poiCount_Shop = value; }
        }

        /// <summary>
        /// Gets and sets the PoiCount_Food property.
        /// </summary>
        public int PoiCount_Food
        {
            get { return _poiCount_Food; }
            set { _poiCount_Food = value; }
        }

        /// <summary>
        /// Gets and sets the PoiCount_Parking property.
        /// </summary>
        public int PoiCount_Parking
        {
            get { return _poiCount_Parking; }
            set { _poiCount_Parking = value; }
        }
        /// <summary>
        /// Gets and sets the PoiCount_Hotel property.
        /// </summary>
        public int PoiCount_Hotel
        {
            get { return _poiCount_Hotel; }
            set { _poiCount_Hotel = value; }
        }

        /// <summary>
        /// Gets and sets the PoiCount_School property.
        /// </summary>
        public int PoiCount_School
        {
            get { return _poiCount_School; }
            set { _poiCount_School = value; }
        }

        /// <summary>
        /// Gets and sets the WalkTimeToOthers property.
        /// </summary>
        public string WalkTimeToOthers
        {
            get { return _walkTimeToOthers; }
            set { _walkTimeToOthers = value; }
        }
        public string BikeTimeToOthers
        {
            get { return _bikeTimeToOthers; }
            set { _bikeTimeToOthers = value; }
        }
        public string VehicleTimeToOthers
        {
            get { return _vehicleTimeToOthers; }
            set { _vehicleTimeToOthers = value; }
        }
        public string TransitTimeToOthers
        {
            get { return _transitTimeToOthers; }
            set { _transitTimeToOthers = value; }
        }

        /// <summary>
        /// Gets and sets the TotalPoiCount property.
        /// </summary>
        public int TotalPoiCount
        {
            get { return _totalPoiCount; }
            set { _totalPoiCount = value; }
        }

        /// <summary>
        /// Gets and sets the TravelerDistribution property.
        /// </summary>
        public string TravelerDistribution
        {
            get { return _travelerDistribution; }
            set { _travelerDistribution = value; }
        }

    }
}
