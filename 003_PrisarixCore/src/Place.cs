/*
 * Models the places trips start from and go to. A Building is made from a curve, a router point
 * and the amenities parsed from the curve's user dictionary. Each Amenity lists its activities and
 * metadata and takes its routing point, geometry and GeoId from its host building. Parsing drops
 * entries that name no activities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Itinero;
using Prisarix.Core;

namespace Prisarix.Core
{
    public struct Amenity : Place
    {
        private static char[] LIST_SPLITTERS = new char[] {',', ' '};
        private string _activitiesConcated;
        
        public List<string> Activities { get; private set; }
        public Place Host { get; private set; }
        public string Name { get; private set; }
        public Metadata Metadata { get; private set; }
        public int Id { get; private set; }

        /// <summary>
        /// These delegate to Host, which must be set before they are read.
        /// </summary>
        public Itinero.RouterPoint RouterPoint => Host.RouterPoint;
        public Rhino.Geometry.GeometryBase Geometry => Host.Geometry;
        public int GeoId => Host.GeoId;

        /// <summary>
        /// Activities must be non-empty, since the default Name is the first activity in upper
        /// case; ': this()' lets the struct assign its auto-properties.
        /// </summary>
        public Amenity(
            List<string> activities,
            Metadata metadata = null,
            Place host = null
        ) : this()
        {
            Activities = activities;
            _activitiesConcated = string.Join(",", Activities);
            Metadata = metadata ?? new Metadata();
            Name = Metadata.GetString(Key.NAME, activities[0].ToUpper());
            Host = host;
            // Without an ID entry, Id is the hash of the host's GeoId text followed by Name; with
            // no host that prefix is empty.
            Id = (int)Metadata.GetNumber(Key.ID, Prisarix.Core.Hash.GetHashCode(Host?.GeoId.ToString() + Name));
        }

        public static bool TryParseAmenity(Rhino.Collections.ArchivableDictionary amenityDict, Place host,
            out Amenity amenity)
        {
            // The out value is set first so every false return still assigns a default amenity.
            amenity = new Amenity();
            
            if (!amenityDict.TryGetString(Key.AMENITY, out var activitiesString)) return false;
            
            // Splits on commas and spaces, so "shop, cafe" and "shop cafe" both give [shop, cafe]
            // once empty pieces are dropped.
            var activities = activitiesString.Split(LIST_SPLITTERS)
                .Select(activity => activity.Trim())
                .Where(activity => activity.Length > 0)
                .ToList();

            if (activities.Count == 0) return false;

            var metadata = new Metadata(amenityDict);
            amenity = new Amenity(activities, metadata, host);
            return true;
        }

        public static List<Amenity> ParseAmenities(Rhino.Collections.ArchivableDictionary amenitiesDict, Place host)
        {
            var amenities = new List<Amenity>();

            // Entries that are not dictionaries or fail to parse are skipped without error.
            foreach (var amenityKey in amenitiesDict.Keys)
            {
                if (amenitiesDict.TryGetDictionary(amenityKey, out var amenityDict) && TryParseAmenity(amenityDict, host, out Amenity amenity))
                {
                    amenities.Add(amenity);
                }
            }

            return amenities;
        }

        /// <summary>
        /// For activities [shop, cafe] and no NAME entry this gives "SHOP (shop,cafe)".
        /// </summary>
        public override string ToString() => Name + " (" + _activitiesConcated + ")";
    }
    

    public class Building : BaseGeometricEntity, Place
    {
        public Rhino.Geometry.AreaMassProperties AreaMassProperties { get; private set; }
        public List<Amenity> Amenities { get; private set; }
        public Itinero.RouterPoint RouterPoint { get; private set; }

        /// <summary>
        /// Population and height come from metadata, defaulting to 0, 0 and 3.5.
        /// </summary>
        public int ResPopulation => Metadata.GetInteger(Key.RESIDENTIAL_POPULATION, 0);
        public int OfficePopulation => Metadata.GetInteger(Key.OFFICE_POPULATION, 0);
        public double Height => Metadata.GetDouble(Key.HEIGHT, 3.5);

        public Building()
        {
        }

        private Building(Rhino.Geometry.Curve curve) : base(curve)
        {
        }

        /// <summary>
        /// Unlike the public constructor, this sets the router point and a non-null Amenities list.
        /// </summary>
        public static Building FromCurve(
            Rhino.Geometry.Curve curve,
            Rhino.Geometry.AreaMassProperties properties,
            RouterPoint routerPoint)
        {
            Building building = new Building(curve);
            building.AreaMassProperties = properties;
            building.RouterPoint = routerPoint;
            
            if (curve.UserDictionary.TryGetDictionary(Key.AMENITIES, out var amenitiesDict))
            {
                // Each parsed amenity takes this building as host, so it shares its router point
                // and GeoId.
                building.Amenities = Amenity.ParseAmenities(amenitiesDict, building);
            }
            else
            {
                building.Amenities = new List<Amenity>();
            }

            // Appends amenity names, such as "(CAFE,SHOP)"; a building without amenities gets
            // "()".
            building.Name += " (" + string.Join(",", building.Amenities.Select(amenity => amenity.Name)) + ")";
            return building;
        }
    }
}
