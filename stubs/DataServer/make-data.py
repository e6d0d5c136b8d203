# Makes the stand-in data server's made-up data for one small area around lon -71.08 lat 42.35
# (Boston, Suffolk County, MA): a street grid with a few buildings and shops (.osm), an SRTM tile
# with one hill (zipped .hgt), a Boston Logan weather file (zipped .epw) and a county subdivision.
# The .osm.pbf extract is the same .osm written by OsmSharp (see README).
import io, json, math, os, struct, zipfile
here = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'data')
def path(*p):
    f = os.path.join(here, *p); os.makedirs(os.path.dirname(f), exist_ok=True); return f

# OSM: streets every 0.004 deg over lon -71.10..-71.06, lat 42.34..42.36
lons = [round(-71.10 + 0.004 * i, 3) for i in range(11)]
lats = [round(42.34 + 0.004 * j, 3) for j in range(6)]
nodes, ways, nid = [], [], 1
grid = {}
for j, la in enumerate(lats):
    for i, lo in enumerate(lons):
        grid[i, j] = nid; nodes.append((nid, lo, la, {})); nid += 1
for j in range(len(lats)):
    ways.append(([grid[i, j] for i in range(len(lons))], {'highway': 'primary' if j == 2 else 'residential', 'name': 'Street %d' % (j + 1)}))
for i in range(len(lons)):
    ways.append(([grid[i, j] for j in range(len(lats))], {'highway': 'residential', 'name': 'Avenue %d' % (i + 1)}))
for i in range(0, len(lons) - 1, 2):          # one building per second block of the middle row
    lo, la, d = lons[i] + 0.001, lats[2] + 0.001, 0.002
    ring = []
    for x, y in ((lo, la), (lo + d, la), (lo + d, la + d), (lo, la + d)):
        nodes.append((nid, round(x, 4), round(y, 4), {})); ring.append(nid); nid += 1
    ways.append((ring + ring[:1], {'building': 'yes', 'building:levels': str(2 + i % 3)}))
for k, tag in enumerate(('shop=supermarket', 'amenity=school', 'amenity=restaurant', 'office=company')):
    nodes.append((nid, round(lons[2 * k + 1] + 0.002, 4), round(lats[3] + 0.002, 4), dict([tag.split('=')]))); nid += 1
def tags(t): return ''.join('<tag k="%s" v="%s"/>' % kv for kv in t.items())
with open(path('www.openstreetmap.org', 'area.osm'), 'w') as f:
    f.write('<?xml version="1.0" encoding="UTF-8"?>\n<osm version="0.6" generator="make-data.py">\n')
    f.write(' <bounds minlat="42.34" minlon="-71.1" maxlat="42.36" maxlon="-71.06"/>\n')
    for n, lo, la, t in nodes:
        f.write(' <node id="%d" visible="true" version="1" changeset="1" timestamp="2024-01-01T00:00:00Z" user="made-up" uid="1" lat="%s" lon="%s"%s\n' % (n, la, lo, '>' + tags(t) + '</node>' if t else '/>'))
    for w, (nds, t) in enumerate(ways, 1):
        f.write(' <way id="%d" visible="true" version="1" changeset="1" timestamp="2024-01-01T00:00:00Z" user="made-up" uid="1">%s%s</way>\n' % (w, ''.join('<nd ref="%d"/>' % n for n in nds), tags(t)))
    f.write('</osm>\n')

# SRTM N42W072 (3 arc-seconds, 1201 x 1201, row 0 = north): 5 m, with a 40 m hill at -71.08, 42.35
rows = bytearray()
for r in range(1201):
    la = 43 - r / 1200
    for c in range(1201):
        d2 = ((-72 + c / 1200 + 71.08) ** 2 + (la - 42.35) ** 2) / 0.02 ** 2
        rows += struct.pack('>h', 5 + round(40 * math.exp(-d2)) if d2 < 25 else 5)
with zipfile.ZipFile(path('files.example', 'public', 'SRTM_KOREA_USA_251.zipN42W072.hgt.zip'), 'w', zipfile.ZIP_DEFLATED) as z:
    z.writestr(zipfile.ZipInfo('N42W072.hgt', (2024, 1, 1, 0, 0, 0)), bytes(rows), zipfile.ZIP_DEFLATED)

# EPW for Boston Logan: 8 header lines, 8760 hours; each month repeats one day
name = 'USA_MA_Boston-Logan.Intl.AP.725090_TMYx.2009-2023'
epw = io.StringIO()
epw.write('LOCATION,Boston-Logan Intl AP,MA,USA,made-up,725090,42.361,-71.010,-5.0,6.0\n')
for h in ('DESIGN CONDITIONS,0', 'TYPICAL/EXTREME PERIODS,0', 'GROUND TEMPERATURES,0', 'HOLIDAYS/DAYLIGHT SAVINGS,No,0,0,0',
          'COMMENTS 1,made-up data', 'COMMENTS 2,made-up data', 'DATA PERIODS,1,1,Data,Sunday, 1/ 1,12/31'):
    epw.write(h + '\n')
days = (31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31)
for m, n in enumerate(days, 1):
    for d in range(1, n + 1):
        for h in range(1, 25):
            sun = max(0, math.sin((h - 6) / 12 * math.pi))
            t = 10 - 12 * math.cos((m - 1) / 6 * math.pi) + 4 * math.sin((h - 9) / 12 * math.pi)
            ghi = round(sun * (300 + 60 * (6 - abs(m - 7))))
            row = [2020, m, d, h, 60, 'made-up', round(t, 1), round(t - 5, 1), 70, 101300, 0, 0, 300, ghi, round(ghi * 0.6),
                   round(ghi * 0.4), ghi * 110, round(ghi * 60), round(ghi * 50), 0, 230, 3.5, 5, 3, 16.0, 77777, 9, 999999999, 0, 0.1, 0, 88, 0.0, 0.0, 0.0]
            epw.write(','.join(map(str, row)) + '\n')
with zipfile.ZipFile(path('climate.onebuilding.org', 'WMO_Region_4_North_and_Central_America', 'USA_United_States_of_America',
                          'MA_Massachusetts', name + '.zip'), 'w', zipfile.ZIP_DEFLATED) as z:
    z.writestr(zipfile.ZipInfo(name + '.epw', (2024, 1, 1, 0, 0, 0)), epw.getvalue(), zipfile.ZIP_DEFLATED)

# County subdivisions (geocoder): Boston city as a box around the area, and around it a made-up
# rest of the state (a box with Boston as its hole), so that boxes too large for the map API still
# lie in Massachusetts (the regional extract's path)
props = {'GEOID': '2502507000', 'STATE': '25', 'COUNTY': '025', 'COUSUB': '07000', 'NAME': 'Boston city', 'BASENAME': 'Boston'}
rest = {'GEOID': '2501799999', 'STATE': '25', 'COUNTY': '017', 'COUSUB': '99999', 'NAME': 'Rest of the state (made-up)', 'BASENAME': 'Rest'}
def ring(w, s, e, n): return [[w, s], [e, s], [e, n], [w, n], [w, s]]
boston = ring(-71.2, 42.22, -70.95, 42.4)
with open(path('geocoding.geo.census.gov', 'county-subdivisions.geojson'), 'w') as f:
    json.dump({'type': 'FeatureCollection', 'features': [
        {'type': 'Feature', 'properties': props, 'geometry': {'type': 'Polygon', 'coordinates': [boston]}},
        {'type': 'Feature', 'properties': rest, 'geometry': {'type': 'Polygon', 'coordinates': [ring(-73.5, 41.2, -69.9, 42.9), boston]}}]}, f, indent=1)

# Workflow templates of the plug-in's version (the stand-in host reads no .gh: made-up bytes)
for name in ('Street Network.gh', 'Travel Flow.gh'):
    with open(path('raw.githubusercontent.com', 'Prisarix-io', 'Prisarix2-GH-Templates', '2.2.0.4', name), 'wb') as f:
        f.write(b'made-up workflow template: ' + name.encode() + b'\n')
