/*
 * Describes a named, described group of toolbar item infos with a context-sensitivity flag; params
 * lets callers list the item infos directly after the flag.
 */
namespace DalleZo.Avalanche.Toolbars
{
    public class ToolbarItemGroupInfo
    {
        public readonly string Name;
        public readonly string Description;
        public readonly ToolbarItemInfo[] ItemInfos;
        public readonly bool IsContextSensitive;
        internal IToolbarDefiner Definer;

        public ToolbarItemGroupInfo(string name, string description, bool isContextSensitive, params ToolbarItemInfo[] itemInfos)
        {
            Name = name;
            Description = description;
            IsContextSensitive = isContextSensitive;
            ItemInfos = itemInfos;
        }
    }
}
