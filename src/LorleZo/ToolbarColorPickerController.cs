using System.Drawing;

namespace LorleZo
{
    /// <summary>
    /// Keeps every ToolbarColorPicker copy of one item in sync and passes their colour changes to
    /// the proxy.
    /// </summary>
    public class ToolbarColorPickerController : ToolbarControlController
    {
        public ToolbarColorPickerController(string name)
            : base(name)
        {
        }

        public override void AddItem(IToolbarItem item)
        {
            // See if it is time to attach our handler and keep track of it
            ToolbarColorPicker picker = item as ToolbarColorPicker;
            // Items that are not ToolbarColorPicker are skipped silently and never tracked.
            if (picker != null)
            {
                // Each picker added is hooked; adding the same picker twice would hook it twice.
                base.AddItem(item);
                // Attach value changed event to it since one of these could become active at any time
                picker.ColorChanged += new ColorChangedHandler(OnColorChanged);
            }
        }

        public override void RemoveItem(IToolbarItem item)
        {
            // See if time to detach our handler and remove tracking of the item
            ToolbarColorPicker picker = item as ToolbarColorPicker;
            if (picker != null)
            {
                // Unhook from events
                picker.ColorChanged -= new ColorChangedHandler(OnColorChanged);
                // Unhooked before removal so a removed picker can no longer update CurrentItem or
                // the proxy.
                base.RemoveItem(item);
            }
        }

        public override void AttachProxy(IToolbarItemProxy proxy)
        {
            ToolbarColorPickerProxy cpproxy = proxy as ToolbarColorPickerProxy;
            if (cpproxy != null)
            {
                // A proxy of any other type is ignored, so ColorPickerProxy's cast always holds
                // while a proxy is attached.
                base.AttachProxy(cpproxy);
            }
        }

        #region Proxy

        protected ToolbarColorPickerProxy ColorPickerProxy
        {
            get
            {
                return (ToolbarColorPickerProxy)this.Proxy;
            }
        }

        #endregion

        internal void SetColor(Color color)
        {
            foreach (IToolbarItem item in Items)
            {
                // Cast holds because AddItem only admits ToolbarColorPicker items.
                ToolbarColorPicker picker = (ToolbarColorPicker)item;
                // Each picker raises ColorChanged in turn, so the last one in Items ends up
                // current.
                picker.Color = color;
            }
        }

        #region Event Handling
        
        private void OnColorChanged(object sender, Color color)
        {
            // The picker that changed becomes current before the proxy is told, so Color getters
            // read the fresh value.
            UpdateCurrentColorPicker(sender);
            if (IsProxyAttached)
                ColorPickerProxy.OnColorChanged(sender, color);
        }

        #endregion

        #region Helper Methods

        // Changes CurrentItem property to the specified value
        private void UpdateCurrentColorPicker(object sender)
        {
            ToolbarColorPicker picker = sender as ToolbarColorPicker;
            if (picker != null)
            {
                UpdateCurrentItem(picker);
            }
        }

        #endregion
    }
}
