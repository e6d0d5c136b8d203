namespace Prisarix.Grasshopper
{
    /// <summary>
    /// An input's or output's name, nickname and description. The default value is only noted
    /// here; the component registers it itself.
    /// </summary>
    public class ParameterInfo
    {
        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }

        public ParameterInfo(string name, string nickName, string description, object defaultValue = null)
        {
            Name = name;
            NickName = nickName;
            Description = description;
        }
    }
}
