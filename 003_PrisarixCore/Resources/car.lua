-- Car profile (Itinero stand-in format, see stubs/Itinero/Profiles/DynamicVehicle.cs).
-- edge(tags) returns the speed in km/h (0: no access) and the weight factor of the "prisarix"
-- profile (1).
name = "car"

profiles = {
  { name = "prisarix", metric = "custom" },
  { name = "fastest", metric = "time" },
  { name = "shortest", metric = "distance" },
}

speeds = {
  motorway = 100, motorway_link = 60, trunk = 90, trunk_link = 50, primary = 65, primary_link = 40,
  secondary = 55, secondary_link = 40, tertiary = 45, tertiary_link = 30, unclassified = 40,
  residential = 30, living_street = 10, service = 20, road = 30,
}

function edge(tags)
  local speed = speeds[tags.highway]
  if speed == nil or tags.vehicle == "no" or tags.motor_vehicle == "no" or tags.access == "no" then
    return 0
  end
  return speed, 1
end
