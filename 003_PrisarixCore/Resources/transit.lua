-- Public transit profile (Itinero stand-in format, see stubs/Itinero/Profiles/DynamicVehicle.cs).
-- Transit networks built from OSM route relations carry "transittype" (the route type, or "link"
-- for the links between nearby stops) and the speed factor "transpdfactor" (Key.TransitSpeedFactor:
-- 2.5 for subway, tram, funicular and rail, 0.65 for links, 1 otherwise); on them the speed is the
-- transit speed times that factor. On street networks (highway tags only) it walks.
name = "transit"

profiles = {
  { name = "prisarix", metric = "custom" },
  { name = "fastest", metric = "time" },
  { name = "shortest", metric = "distance" },
}

transit_speed = 20
walk_speed = 5

function edge(tags)
  if tags.access == "no" then
    return 0
  end
  if tags.transittype ~= nil then
    return transit_speed * (tonumber(tags.transpdfactor) or 1), 1
  end
  if tags.highway ~= nil and tags.highway ~= "motorway" and tags.foot ~= "no" then
    return walk_speed, 1
  end
  return 0
end
