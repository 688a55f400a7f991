using System.Collections.Generic;

namespace DIMTool
{
    /// <summary>
    /// Distance units and the service intervals that the ID block's codes stand for.
    /// </summary>
    public static class ServiceIntervals
    {
        // kilometres per mile
        public const double KilometersPerMile = 1.609344;

        // distance unit: kilometres or miles
        public enum DistanceUnit { Kilometers, Miles }

        // a service interval and its unit
        public class ServiceInterval
        {
            public int Distance;
            public DistanceUnit Unit;

            public ServiceInterval(int distance, DistanceUnit unit)
            {
                Distance = distance;
                Unit = unit;
            }
        }

        // codes at offset 0x35 of the ID block
        public static readonly Dictionary<int, ServiceInterval> ByCode = new Dictionary<int, ServiceInterval>()
        {
            { 1, new ServiceInterval(10000, DistanceUnit.Kilometers) },
            { 2, new ServiceInterval(15000, DistanceUnit.Kilometers) },
            { 3, new ServiceInterval(20000, DistanceUnit.Kilometers) },
            { 4, new ServiceInterval(12500, DistanceUnit.Miles) },
        };

        // codes at offset 0xE5 of the ID block, which override those at 0x35
        public static readonly Dictionary<int, ServiceInterval> ByOverrideCode = new Dictionary<int, ServiceInterval>()
        {
            { 1, new ServiceInterval(30000, DistanceUnit.Kilometers) },
            { 2, new ServiceInterval(10000, DistanceUnit.Miles) },
        };
    }
}
