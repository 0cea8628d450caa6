/*
 * Describes a single toolbar item by name, description and image, with internal links to its
 * controller and owning group.
 */
using System;
using System.Drawing;
using LorleZo;

namespace DalleZo.Avalanche.Toolbars
{
    public class ToolbarItemInfo
    {
        public readonly String Name;
        public readonly String Description;
        public readonly Image Image;
        internal IToolbarItemController Controller;
        internal ToolbarItemGroupInfo GroupInfo;

        public ToolbarItemInfo(string name, string description, Image image)
        {
            Name = name;
            Description = description;
            // Stores a separate Bitmap built from the given image, so disposing the caller's image
            // leaves this one usable.
            Image = image != null ? new Bitmap(image) : null;
        }
    }
}
