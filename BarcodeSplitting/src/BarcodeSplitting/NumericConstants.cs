using System.Collections.Generic;

namespace BarcodeSplitting
{
    /// <summary>
    /// Numbers the code's logic needs, by id; each value follows from its call site. An id that is
    /// not listed throws KeyNotFoundException.
    /// </summary>
    internal static class NumericConstants
    {
        private static readonly Dictionary<int, int> Values = new Dictionary<int, int>
        {
            // N stacks: pages count from 1; inclusive ranges
            { 3572, 1 }, { 3600, 1 }, { 3604, 1 }, { 3652, 1 }, { 3700, 1 },
            // a stack with no barcode is an error document; error paths separate by page
            { 3656, 1 }, { 3724, 1 },
            // keep only the first barcode of a stack
            { 3692, 1 }, { 3696, 1 },
            // barcoded stacks are no error documents; no page separation; Result true for them
            { 3704, 0 }, { 3772, 0 }, { 3824, 0 },
            // index from 0, step 1, shown from 1
            { 3716, 0 }, { 3820, 1 }, { 3760, 1 }, { 3808, 1 },
            // as BarcodeSplitter marks error documents
            { 3720, (int)BarcodeOCR.Contracts.Models.ErrorReason.IsErrorDocument },
            // report codes for summary, error and regular parts
            { 3708, 1 }, { 3712, 0x7FD }, { 3728, 1 }, { 3732, 0x7F1 }, { 3776, 1 }, { 3780, 0x7F8 },
            // rename without split: pages from 1; the four message parts
            { 3164, 1 }, { 3224, 0 }, { 3228, 1 }, { 3232, 2 }, { 3236, 3 }, { 3220, 4 },
            // no error document; no page separation
            { 3168, 0 }, { 3184, 0 }, { 3200, 0 }, { 3208, 0 },
            { 3172, (int)BarcodeOCR.Contracts.Models.ErrorReason.NoBarcodeFound },
            { 3204, (int)BarcodeOCR.Contracts.Models.ErrorReason.None },
            // Result true: neither is an error document
            { 3188, 1 }, { 3240, 1 },
            // report codes
            { 3176, 1 }, { 3180, 0x7F1 }, { 3192, 1 }, { 3196, 0x7F8 }, { 3212, 1 }, { 3216, 0x7F8 },
            // installed by MSI; licence check without dialog; no temp files counted; top folder only
            { 2688, 1 }, { 2692, 0 }, { 2696, 0 }, { 2700, 0 },
            // temp file warning threshold; core counts start at 0
            { 2704, 1000 }, { 2708, 0 }, { 2712, 0 },
            // first start is marked; service start; the five-minute wait and exit code; at least one configuration
            { 2716, 1 }, { 2720, 1 }, { 2724, 300000 }, { 2728, -1 }, { 2732, 0 },
            // Result true for non-error documents; next page
            { 8901, 0 }, { 8929, 1 },
        };

        internal static int GetValue(int id)
        {
            int value;
            if (!Values.TryGetValue(id, out value))
                throw new KeyNotFoundException("No numeric constant " + id);
            return value;
        }

        internal static int ReadInt(int id)
        {
            return GetValue(id);
        }
    }
}
