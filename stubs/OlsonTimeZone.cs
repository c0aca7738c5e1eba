// Stand-in for the outside library TZ4Net, which no registry serves. Only the members the program
// calls are here; the time zone work is handed to NodaTime's tz database.
using System;
using System.Linq;
using NodaTime;
using NodaTime.TimeZones;

namespace TZ4Net
{
    public class OlsonTimeZone
    {
        private readonly DateTimeZone m_Zone;

        private OlsonTimeZone(DateTimeZone zone)
        {
            m_Zone = zone;
        }

        /// <summary>
        /// The range the compiled zone data is good for: that of a 32-bit time_t.
        /// </summary>
        public static DateTime MinTime
        {
            get { return new DateTime(1901, 12, 13, 20, 45, 52); }
        }

        public static DateTime MaxTime
        {
            get { return new DateTime(2038, 1, 19, 3, 14, 7); }
        }

        public static string[] AllNames
        {
            get { return DateTimeZoneProviders.Tzdb.Ids.ToArray(); }
        }

        public static OlsonTimeZone DefaultUtcTimeZone
        {
            get { return GetInstanceFromOlsonName("Etc/UTC"); }
        }

        /// <summary>
        /// This machine's zone; UTC when it cannot be told.
        /// </summary>
        public static OlsonTimeZone CurrentTimeZone
        {
            get
            {
                DateTimeZone zone = null;
                try
                {
                    zone = DateTimeZoneProviders.Tzdb.GetSystemDefault();
                }
                catch (DateTimeZoneNotFoundException)
                {
                }
                return zone == null ? DefaultUtcTimeZone : new OlsonTimeZone(zone);
            }
        }

        public string Name
        {
            get { return m_Zone.Id; }
        }

        /// <summary>
        /// The standard offset in force now, without daylight saving.
        /// </summary>
        public TimeSpan RawUtcOffset
        {
            get { return m_Zone.GetZoneInterval(SystemClock.Instance.GetCurrentInstant()).StandardOffset.ToTimeSpan(); }
        }

        public static OlsonTimeZone GetInstanceFromOlsonName(string name)
        {
            return new OlsonTimeZone(DateTimeZoneProviders.Tzdb[name]);
        }

        public static OlsonTimeZone GetInstanceFromWin32Name(string name)
        {
            return GetInstanceFromOlsonName(TzdbDateTimeZoneSource.Default.WindowsMapping.PrimaryMapping[name]);
        }

        /// <summary>
        /// Wall time in the source zone to wall time in the destination zone.
        /// </summary>
        public static DateTime Convert(string srcName, DateTime time, string dstName)
        {
            return GetInstanceFromOlsonName(srcName).InZone(time)
                .WithZone(DateTimeZoneProviders.Tzdb[dstName]).ToDateTimeUnspecified();
        }

        public DateTime ToUniversalTime(DateTime localTime)
        {
            return InZone(localTime).ToDateTimeUtc();
        }

        public bool IsDaylightSavingTime(DateTime localTime)
        {
            return InZone(localTime).IsDaylightSavingTime();
        }

        private ZonedDateTime InZone(DateTime localTime)
        {
            return LocalDateTime.FromDateTime(localTime).InZoneLeniently(m_Zone);
        }
    }
}
