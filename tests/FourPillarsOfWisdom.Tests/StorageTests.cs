/*
 * Checks that the horoscope store finds records by their divination name and writes every change
 * to its file straight away. Each test uses a fresh temp file, adds two records, changes or
 * removes one, and then reads the file back through a second DataStorage. Records are compared
 * whole, so the asserts depend on DivinationData comparing equal by content rather than by
 * reference.
 */
using System;
using System.IO;
using HoMapLoMap;
using PillarsDataStorage;
using Xunit;

namespace FourPillarsOfWisdom.Tests
{
    /// <summary>
    /// The horoscope file: changes are found by name and written at once.
    /// </summary>
    public class StorageTests
    {
        /// <summary>
        /// Builds a complete record in which only the divination name and first name vary. Two
        /// calls with the same arguments give records that must compare equal.
        /// </summary>
        private static DivinationData Horoscope(string name, string firstName)
        {
            DivinationData divinationData = new DivinationData();
            divinationData.m_DivinationName = name;
            divinationData.m_FirstName = firstName;
            divinationData.m_LastName = "Lee";
            divinationData.m_Country = "Japan";
            divinationData.m_Place = "Tokyo";
            divinationData.m_UserData.TimeOfBirth = new DateTime(1990, 4, 1, 9, 30, 0);
            divinationData.m_UserData.TimeZoneName = "Asia/Tokyo";
            divinationData.m_UserData.TimeZoneType = UserData.TimezoneNameType.Olson;
            divinationData.m_UserData.LongitudeDegrees = 139;
            divinationData.m_UserData.LongitudeMinutes = 41;
            divinationData.m_UserData.LongitudeHemisphere = UserData.Longitude.Eastern;
            divinationData.m_UserData.Sex = HoMapLoMapBase.Gender.Female;
            return divinationData;
        }

        [Fact]
        public void UpdateReplacesTheHoroscopeOfThatNameOnly()
        {
            // A new file name per test, so the tests share no data.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            DataStorage storage = new DataStorage(path);
            storage.AddDivinationData(Horoscope("A", "Ann"));
            storage.AddDivinationData(Horoscope("B", "Bea"));
            DivinationData changed = Horoscope("B", "Beth");
            // The birth time changes along with the first name, so more than one field has to be
            // replaced.
            changed.m_UserData.TimeOfBirth = new DateTime(1991, 12, 31, 23, 59, 0);
            storage.UpdateDivinationData(changed);

            // A second store on the same path reads only what is in the file, which shows the
            // change was written at once. The untyped collection is copied into a typed array so
            // whole records can be compared.
            DivinationData[] stored = (DivinationData[])new DataStorage(path).GetAllDivinationData().ToArray(typeof(DivinationData));
            Assert.Equal(2, stored.Length);
            Assert.Equal(Horoscope("A", "Ann"), stored[0]);
            // The updated record keeps its second position.
            Assert.Equal(changed, stored[1]);
        }

        [Fact]
        public void RemoveDeletesTheHoroscopeOfThatName()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            DataStorage storage = new DataStorage(path);
            storage.AddDivinationData(Horoscope("A", "Ann"));
            storage.AddDivinationData(Horoscope("B", "Bea"));
            // The record passed in differs from the stored "A" in everything except its name, so
            // it is matched by name alone.
            storage.RemoveDivinationData(Horoscope("A", "edited, same name"));

            DivinationData[] stored = (DivinationData[])new DataStorage(path).GetAllDivinationData().ToArray(typeof(DivinationData));
            Assert.Equal(new DivinationData[] { Horoscope("B", "Bea") }, stored);
        }
    }
}
