/*
 * Orders CacheDiagnostic objects by ascending OverlayID for ArrayList.Sort, by subtracting one ID
 * from the other.
 */
using System.Collections.Generic;

namespace LANLETRA.HDT.Features.CacheDiagnosticLoader
{
    public class CacheComparer : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            CacheDiagnostic p_x = x as CacheDiagnostic;
            CacheDiagnostic p_y = y as CacheDiagnostic;

            return p_x.OverlayID - p_y.OverlayID;
        }
    }
}
