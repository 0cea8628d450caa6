/*
 * Base for the placeholder types: a ref-counted status source whose status and description are set
 * at construction and whose disposal releases nothing.
 */
using DalleZo.Avalanche;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche
{
    class NullRefCountedStatusSource : RefCountedStatusSource
    {
        public NullRefCountedStatusSource() { }

        public NullRefCountedStatusSource(StatusCode statusCode) : base(statusCode, new SimpleStatusDescription(statusCode)) { }

        public NullRefCountedStatusSource(StatusCode statusCode, string statusDescription)
            : base(statusCode, new SimpleStatusDescription(statusDescription))
        { }

        protected override void dispose() { }
    }
}
