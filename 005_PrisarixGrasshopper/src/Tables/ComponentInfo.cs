using System;

namespace Prisarix.Grasshopper
{
    /// <summary>
    /// A component's GUID, name and description, handed to its constructor through Base.
    /// </summary>
    public class ComponentInfo
    {
        public BaseInfo Base { get; }

        /// <summary>
        /// The name serves as nickname too. The short description is the first sentence of the
        /// description, which is what the component shows.
        /// </summary>
        public ComponentInfo(Guid guid, string name, string shortDescription, string description)
        {
            Base = new BaseInfo(guid, name, name, description);
        }

        public class BaseInfo
        {
            public Guid Guid { get; }
            public string Name { get; }
            public string NickName { get; }
            public string Description { get; }

            public BaseInfo(Guid guid, string name, string nickName, string description)
            {
                Guid = guid;
                Name = name;
                NickName = nickName;
                Description = description;
            }
        }
    }
}
