/*
 * Bundles the toolbar items that belong together, such as a label followed by its input, and marks
 * one of them as the item being controlled. Single and label-plus-item forms pick index 0 and 1;
 * the array form takes any index, and EMPTY uses -1 to mean no controlled item.
 */
using LorleZo;

namespace DalleZo.Avalanche.Toolbars
{
    public struct ControlledToolbarItem
    {
        public readonly IToolbarItem[] Items;
        private readonly int ControlledItemIndex;

        public ControlledToolbarItem(IToolbarItem item)
        {
            Items = new IToolbarItem[] { item };
            ControlledItemIndex = 0;
        }

        public ControlledToolbarItem(IToolbarItem label, IToolbarItem item)
        {
            Items = new IToolbarItem[] { label, item };
            ControlledItemIndex = 1;
        }

        public ControlledToolbarItem(IToolbarItem[] items, int controlledItemIndex)
        {
            Items = items;
            ControlledItemIndex = controlledItemIndex;
        }

        public IToolbarItem ControlledItem
        {
            // Indexes with no range check, so on EMPTY (index -1, zero items) this throws
            // IndexOutOfRangeException; HasControlledItem tests the range first.
            get { return Items[ControlledItemIndex]; }
        }

        public bool HasControlledItem
        {
            get { return ControlledItemIndex >= 0 && ControlledItemIndex < Items.Length; }
        }

        public static readonly ControlledToolbarItem EMPTY = new ControlledToolbarItem(new IToolbarItem[0], -1);
    }
}
