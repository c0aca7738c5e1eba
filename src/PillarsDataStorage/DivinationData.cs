using HoMapLoMap;

namespace PillarsDataStorage
{
    /// <summary>
    /// One stored horoscope: its name, the person and place, and the birth data.
    /// </summary>
    public struct DivinationData
    {
        public string m_DivinationName;
        public string m_FirstName;
        public string m_LastName;
        public string m_Country;
        public string m_Place;
        public UserData m_UserData;
    }
}
