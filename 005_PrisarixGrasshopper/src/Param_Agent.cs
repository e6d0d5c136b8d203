/*
 * Defines the Grasshopper parameter that carries traveler agents. AgentDescription supplies its
 * name, nickname and description (all Key.TRAVELER), no icon and a fixed GUID.
 */
using System;
using Prisarix.Core.Data;

namespace Prisarix.Grasshopper
{
    public struct AgentDescription : GH_EntityDescription
    {
        public string TypeName
        {
            get { return Key.TRAVELER; }
        }

        public string TypeNickname
        {
            get { return Key.TRAVELER; ; }
        }

        public string TypeDescription
        {
            get { return Key.TRAVELER; }
        }

        public System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        public Guid ComponentGuid
        {
            get
            {
                return new Guid("D5F5945A-8D16-4600-AA4F-DF94C6F2EAD5");
            }
        }
    }

    /// <summary>
    /// All behaviour comes from PrisarixParam, specialised to GH_Agent values and this description.
    /// </summary>
    public class AgentParam : PrisarixParam<GH_Agent, AgentDescription>
    {

    }
}
