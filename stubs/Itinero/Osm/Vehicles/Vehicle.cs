// Stand-in for Itinero's built-in OSM vehicles (Itinero.Osm.Vehicles.Vehicle.Car, .Pedestrian):
// two plain vehicles given as short Lua scripts, with speeds by highway type.
namespace Itinero.Osm.Vehicles
{
    public static class Vehicle
    {
        private const string CarScript = @"
name = 'car'
profiles = { { name = 'fastest', metric = 'time' }, { name = 'shortest', metric = 'distance' } }
speeds = { motorway = 100, motorway_link = 60, trunk = 90, trunk_link = 50, primary = 65, primary_link = 40,
           secondary = 55, secondary_link = 40, tertiary = 45, tertiary_link = 30, unclassified = 40,
           residential = 30, living_street = 10, service = 20, road = 30 }
function edge(tags)
  if tags.access == 'no' or tags.motor_vehicle == 'no' or tags.vehicle == 'no' then return 0 end
  return speeds[tags.highway] or 0
end";

        private const string PedestrianScript = @"
name = 'pedestrian'
profiles = { { name = 'fastest', metric = 'time' }, { name = 'shortest', metric = 'distance' } }
speeds = { footway = 5, path = 5, pedestrian = 5, steps = 3, living_street = 5, residential = 5, service = 5,
           track = 5, unclassified = 5, tertiary = 5, tertiary_link = 5, secondary = 5, secondary_link = 5,
           primary = 5, primary_link = 5, cycleway = 5, road = 5 }
function edge(tags)
  if tags.access == 'no' or tags.foot == 'no' then return 0 end
  return speeds[tags.highway] or 0
end";

        private static Itinero.Profiles.Vehicle _car, _pedestrian;

        public static Itinero.Profiles.Vehicle Car => _car ??= Itinero.Profiles.DynamicVehicle.Load(CarScript);

        public static Itinero.Profiles.Vehicle Pedestrian => _pedestrian ??= Itinero.Profiles.DynamicVehicle.Load(PedestrianScript);
    }
}
