-- Public transit profile (Itinero stand-in format, see stubs/Itinero/Profiles/DynamicVehicle.cs).
-- Transit networks built from OSM route relations carry "transittype" (the route type, or "link"
-- for walking links between nearby stops) and the speed factor "transpdfactor"; on them the speed
-- is the route type's speed times that factor. On street networks (highway tags) it walks.
name = "transit"

profiles = {
  { name = "prisarix", metric = "custom" },
  { name = "fastest", metric = "time" },
  { name = "shortest", metric = "distance" },
}

route_speeds = {
  bus = 20, trolleybus = 20, monorail_bus = 30, tram = 20, funicular = 10, subway = 35,
  rail = 50, train = 50, light_rail = 35, ferry = 15, link = 5,
}

walk_speed = 5

function edge(tags)
  if tags.access == "no" then
    return 0
  end
  local transit = tags.transittype or tags.route
  if transit ~= nil then
    local speed = route_speeds[transit] or route_speeds.bus
    return speed * (tonumber(tags.transpdfactor) or 1), 1
  end
  if tags.highway ~= nil and tags.foot ~= "no" then
    return walk_speed, 1
  end
  return 0
end
