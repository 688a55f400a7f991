using System.Collections.Generic;

namespace DIMTool
{
    /// <summary>
    /// Distance units and the service intervals that the ID block's codes stand for.
    /// </summary>
    public static class IX_
    {
        // kilometres per mile
        public const double AI_ = 1.609344;

        // distance unit: kilometres or miles
        public enum JA_ { C0_, G_ }

        // a service interval and its unit
        public class Q2_
        {
            public int h9_;
            public JA_ vP_;

            public Q2_(int interval, JA_ unit)
            {
                h9_ = interval;
                vP_ = unit;
            }
        }

        // codes at offset 0x35 of the ID block
        public static readonly Dictionary<int, Q2_> D6_ = new Dictionary<int, Q2_>()
        {
            { 1, new Q2_(10000, JA_.C0_) },
            { 2, new Q2_(15000, JA_.C0_) },
            { 3, new Q2_(20000, JA_.C0_) },
            { 4, new Q2_(12500, JA_.G_) },
        };

        // codes at offset 0xE5 of the ID block, which override those at 0x35
        public static readonly Dictionary<int, Q2_> yYb_ = new Dictionary<int, Q2_>()
        {
            { 1, new Q2_(30000, JA_.C0_) },
            { 2, new Q2_(10000, JA_.G_) },
        };
    }
}
