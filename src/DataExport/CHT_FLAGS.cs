/*
 * Defines integer bit-flag constants, each a distinct single bit, so several can be OR-ed into one
 * value and tested with AND.
 */
namespace DataExport
{
    class CHT_FLAGS
    {
        public const int CHT_FLAG_VOI_EXISTS                = 0x00000001;
        public const int CHT_FLAG_32                        = 0x00000002;
        public const int CHT_FLAG_SIGNED                    = 0x00000004;
        public const int CHT_FLAG_AUTO_UPDATE               = 0x00000008;
        public const int CHT_FLAG_AUTO_UPDATE_VOI           = 0x00000010;
        public const int CHT_FLAG_ARCHIVE                   = 0x00008000;

        /// <summary>
        /// Unlike the flags above, 0x7FFF sets all fifteen low bits, covering every flag here
        /// except ARCHIVE.
        /// </summary>
        public const int CHT_SIGNED_SHIFT                   = 0x00007FFF;
    }
}
