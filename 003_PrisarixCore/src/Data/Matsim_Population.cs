/*
 * XML object model for a population document: a root with a description attribute holds one person
 * element per entry, each person carries an id, an integer class attribute and one plan, and a
 * plan holds an ordered mix of act and leg elements. XmlSerializer maps each field and property by
 * its attribute.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Prisarix.Core.Data
{
    [Serializable]
    [XmlRoot("population")]
    public class Matsim_Population
    {
        /// <summary>
        /// A public field, so XmlSerializer writes it; this default is used unless a caller
        /// overwrites it.
        /// </summary>
        [XmlAttribute("desc")]
        public string Desc = "population written from PRISARIX";

        [XmlElement("person")]
        public List<Matsim_Person> People { get; set; }
    }

    [Serializable]
    public class Matsim_Person
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("prisarix_class")]
        public int Class { get; set; }

        [XmlElement("plan")]
        public Matsim_Plan Plan { get; set; }
    }

    [Serializable]
    public class Matsim_Plan
    {
        [XmlAttribute("selected")]
        public string Selected { get; set; }

        /// <summary>
        /// Each item is written as act or leg according to its runtime type, and the list order is
        /// kept in the XML.
        /// </summary>
        [XmlElement("act", typeof(Matsim_Act))]
        [XmlElement("leg", typeof(Matsim_Leg))]
        public List<IPlanElement> PlanElements { get; set; }
    }

    // Base for polymorphic items under <plan>
    [XmlInclude(typeof(Matsim_Act))]
    [XmlInclude(typeof(Matsim_Leg))]
    public abstract class IPlanElement { 
        protected IPlanElement() { }    
    }

    [Serializable]
    public class Matsim_Act : IPlanElement
    {
        [XmlAttribute("type")]   public string Type { get; set; }
        [XmlAttribute("x")]      public double X { get; set; }
        [XmlAttribute("y")]      public double Y { get; set; }
        /// <summary>
        /// Kept as a string, so the serializer writes the value exactly as set.
        /// </summary>
        [XmlAttribute("end_time")] public string EndTime { get; set; }
    }

    [Serializable]
    public class Matsim_Leg : IPlanElement
    {
        [XmlAttribute("mode")] public string Mode { get; set; }
    }

} // namespace Prisarix.Core.Data
