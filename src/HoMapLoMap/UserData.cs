using System;

namespace HoMapLoMap
{
    /// <summary>
    /// The birth data a chart is computed from.
    /// </summary>
    public struct UserData
    {
        public enum Latitude
        {
            Nothern = 0,
            Southern = 1
        }

        public enum Longitude
        {
            Western = 0,
            Eastern = 1
        }

        public enum TimezoneNameType
        {
            Win32 = 0,
            Olson = 1
        }

        public DateTime TimeOfBirth;
        public string TimeZoneName;
        public TimezoneNameType TimeZoneType;
        public int LongitudeDegrees;
        public int LongitudeMinutes;
        public Longitude LongitudeHemisphere;
        public Latitude LatitudeHemisphere;
        public HoMapLoMapBase.Gender Sex;
        public bool NotConsiderDST;
    }
}
