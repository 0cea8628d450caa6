using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche
{
    class NullLiveFormatDef : NullRefCountedStatusSource, LiveFormatDef
    {
        public NullLiveFormatDef() : base(StatusCode.Ok)
        {
        }

        public event FormatDefChanged FormatDefChanged;

        public FormatDefinition FormatDef
        {
            get { return new FormatDefinition(PriceFormatType.Standard, 2, 1, 1, 1); }
        }

        public bool IsSnapshot
        {
            get { return false; }
            // Writes are discarded, so reads stay false.
            set { return; }
        }

        public void Refresh()
        {
        }
    }
}
