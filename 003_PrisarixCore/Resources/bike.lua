-- Cycling profile (Itinero stand-in format, see stubs/Itinero/Profiles/DynamicVehicle.cs).
-- edge(tags) returns the speed in km/h (0: no access) and the weight factor of the "prisarix"
-- profile: the street network's "bikefactor" (elevation and cycling biases).
name = "bike"

profiles = {
  { name = "prisarix", metric = "custom" },
  { name = "fastest", metric = "time" },
  { name = "shortest", metric = "distance" },
}

speeds = {
  cycleway = 18, path = 12, track = 12, living_street = 12, residential = 15, service = 12,
  unclassified = 15, road = 15, tertiary = 15, tertiary_link = 15, secondary = 15,
  secondary_link = 15, primary = 15, primary_link = 15, trunk = 15, trunk_link = 15,
  footway = 6, pedestrian = 6,
}

function edge(tags)
  local speed = speeds[tags.highway]
  if speed == nil or tags.bicycle == "no" or tags.access == "no" then
    return 0
  end
  return speed, tonumber(tags.bikefactor) or 1
end
