// Stand-in for Itinero's Itinero.Profiles.DynamicVehicle: a vehicle defined by a Lua script, run
// with MoonSharp (a managed Lua interpreter). The script this stand-in reads sets:
//   name = "walk"
//   profiles = { { name = "fastest", metric = "time" }, { name = "shortest", metric = "distance" },
//                { name = "prisarix", metric = "custom" } }
//   function edge(tags) ... return speed_kmh, factor end
// edge gets a table of an edge's tags and returns the speed in km/h (nil or 0: no access) and an
// optional weight factor (default 1) that "custom" profiles multiply the travel time by.
using System;
using System.Collections.Generic;
using System.Linq;
using Itinero.Attributes;
using MoonSharp.Interpreter;

namespace Itinero.Profiles
{
    public class DynamicVehicle : Vehicle
    {
        private readonly Script _script;
        private readonly DynValue _edgeFunction;
        private readonly string _name;

        private DynamicVehicle(Script script, string source)
        {
            _script = script;
            Script = source;
            _name = script.Globals.Get("name").CastToString()
                ?? throw new ArgumentException("The vehicle script sets no name.");
            _edgeFunction = script.Globals.Get("edge");
            if (_edgeFunction.Type != DataType.Function)
                throw new ArgumentException($"The vehicle script '{_name}' has no function edge(tags).");

            var profiles = script.Globals.Get("profiles");
            if (profiles.Type != DataType.Table)
                throw new ArgumentException($"The vehicle script '{_name}' has no profiles table.");
            foreach (var entry in profiles.Table.Values)
            {
                var profileName = entry.Table.Get("name").CastToString();
                var metric = entry.Table.Get("metric").CastToString();
                AddProfile(profileName, ParseMetric(metric));
            }
        }

        public override string Name => _name;

        /// <summary>
        /// The Lua text the vehicle was loaded from.
        /// </summary>
        public string Script { get; }

        /// <summary>
        /// Runs the Lua script and builds the vehicle it describes.
        /// </summary>
        public static DynamicVehicle Load(string script)
        {
            var lua = new Script(CoreModules.Preset_SoftSandbox);
            lua.DoString(script);
            return new DynamicVehicle(lua, script);
        }

        private static ProfileMetric ParseMetric(string metric)
        {
            switch (metric)
            {
                case "time": return ProfileMetric.TimeInSeconds;
                case "distance": return ProfileMetric.DistanceInMeters;
                case "custom": return ProfileMetric.Custom;
                default: throw new ArgumentException($"Unknown profile metric '{metric}'.");
            }
        }

        protected override EdgeFactor CalculateEdgeFactor(IAttributeCollection tags)
        {
            // A MoonSharp script is not safe to call from several threads at once.
            lock (_script)
            {
                var table = new Table(_script);
                foreach (var tag in tags) table[tag.Key] = tag.Value;
                var result = _script.Call(_edgeFunction, table);
                var values = result.Type == DataType.Tuple ? result.Tuple : new[] { result };
                var speed = values.Length > 0 && values[0].Type == DataType.Number ? (float)values[0].Number : 0f;
                var factor = values.Length > 1 && values[1].Type == DataType.Number ? (float)values[1].Number : 1f;
                return new EdgeFactor(speed, factor);
            }
        }
    }
}
