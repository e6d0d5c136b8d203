-- Walking profile (Itinero stand-in format, see stubs/Itinero/Profiles/DynamicVehicle.cs).
-- edge(tags) returns the speed in km/h (0: no access) and the weight factor of the "prisarix"
-- profile: the street network's "pedestrian" tag (1000 on bridges of fast roads) times its
-- "pedestrianfactor" (elevation and walking biases).
name = "walk"

profiles = {
  { name = "prisarix", metric = "custom" },
  { name = "fastest", metric = "time" },
  { name = "shortest", metric = "distance" },
}

speeds = {
  footway = 5, path = 5, pedestrian = 5, steps = 3, living_street = 5, residential = 5,
  service = 5, track = 5, unclassified = 5, road = 5, cycleway = 5, bridleway = 5,
  tertiary = 5, tertiary_link = 5, secondary = 5, secondary_link = 5,
  primary = 5, primary_link = 5, trunk = 5, trunk_link = 5, corridor = 5, platform = 5,
}

function edge(tags)
  local speed = speeds[tags.highway]
  if speed == nil or tags.foot == "no" or tags.access == "no" then
    return 0
  end
  return speed, (tonumber(tags.pedestrian) or 1) * (tonumber(tags.pedestrianfactor) or 1)
end
