/*
 * Describes a chart date that may be relative or absolute and is resolved against a given time.
 */
using System;

using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Charts {
    public interface AtDate {
        DateTime DateTime { get; }
        Boolean IsRelative { get; }
        Boolean IsAbsolute { get; }

        DateTime GetDateTime( DateTime now );
    }
}
