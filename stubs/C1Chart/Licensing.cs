// Stand-in for ComponentOne's licence check C1.Util.Licensing.LicenseHelper. The real check looks for a
// purchased ComponentOne licence; no licence can be had here, so the stand-in always refuses: the three
// controls that call it (C1AxisScrollbar, C1RangeSelector, C1LineMarker) cannot be created.
using System;
using System.ComponentModel;

namespace C1.Util.Licensing
{
    internal static class LicenseHelper
    {
        public static void Validate(Type type, object instance)
        {
            throw new LicenseException(type, instance,
                "No ComponentOne licence for " + type.Name + ": this control is not available.");
        }
    }
}
