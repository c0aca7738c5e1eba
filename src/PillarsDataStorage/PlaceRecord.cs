using System;
using System.Collections;
using System.IO;
using System.Reflection;
using FourPillarsOfWisdom;
using HoMapLoMap;

namespace PillarsDataStorage
{
    /// <summary>
    /// A place from the embedded places list (Places.csv): its country, name, division, population
    /// and longitude.
    /// </summary>
    public struct PlaceRecord
    {
        public string m_Country;
        public string m_Name;
        public string m_Division;
        public string m_Population;
        public int LongitudeDegrees;
        public int LongitudeMinutes;
        public UserData.Longitude LongitudeHemisphere;
        public UserData.Latitude LatitudeHemisphere;

        /// <summary>
        /// Each country of the list once, in list order.
        /// </summary>
        public static ArrayList GetCountryNames()
        {
            ArrayList countryNames = new ArrayList();
            foreach (PlaceRecord place in GetAllPlaces())
            {
                if (!countryNames.Contains(place.m_Country))
                {
                    countryNames.Add(place.m_Country);
                }
            }
            return countryNames;
        }

        public static ArrayList GetPlacesForCountry(string country)
        {
            ArrayList places = new ArrayList();
            foreach (PlaceRecord place in GetAllPlaces())
            {
                if (place.m_Country == country)
                {
                    places.Add(place);
                }
            }
            return places;
        }

        /// <summary>
        /// Reads the list: a header line, then one place a line as Country, Name, Division,
        /// Population, longitude degrees, longitude minutes, W or E, N or S.
        /// </summary>
        private static ArrayList GetAllPlaces()
        {
            ArrayList places = new ArrayList();
            string resourceName = ResourceNames.ResourceModuleName + ".Places.csv";
            using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)))
            {
                reader.ReadLine();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] fields = line.Split(',');
                    PlaceRecord place = new PlaceRecord();
                    place.m_Country = fields[0];
                    place.m_Name = fields[1];
                    place.m_Division = fields[2];
                    place.m_Population = fields[3];
                    place.LongitudeDegrees = Convert.ToInt32(fields[4]);
                    place.LongitudeMinutes = Convert.ToInt32(fields[5]);
                    place.LongitudeHemisphere = fields[6] == "E" ? UserData.Longitude.Eastern : UserData.Longitude.Western;
                    place.LatitudeHemisphere = fields[7] == "S" ? UserData.Latitude.Southern : UserData.Latitude.Nothern;
                    places.Add(place);
                }
            }
            return places;
        }
    }
}
