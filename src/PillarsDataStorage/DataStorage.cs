using System;
using System.Collections;
using System.Data;
using System.IO;
using HoMapLoMap;

namespace PillarsDataStorage
{
    /// <summary>
    /// The horoscopes kept in one XML file. Every change is written to the file at once.
    /// </summary>
    public class DataStorage
    {
        public DataStorage(string dataStorageFilePath)
        {
            m_DataStorageFilePath = dataStorageFilePath;
            m_DataSet = CreateDataSet();
            if (File.Exists(m_DataStorageFilePath))
            {
                m_DataSet.ReadXml(m_DataStorageFilePath, XmlReadMode.IgnoreSchema);
            }
        }

        public ArrayList GetAllDivinationData()
        {
            ArrayList allDivinationData = new ArrayList();
            foreach (DataRow row in Table.Rows)
            {
                allDivinationData.Add(ReadRow(row));
            }
            return allDivinationData;
        }

        public void AddDivinationData(DivinationData divinationData)
        {
            DataRow row = Table.NewRow();
            WriteRow(row, divinationData);
            Table.Rows.Add(row);
            Save();
        }

        /// <summary>
        /// Replaces the stored horoscope that has the same name.
        /// </summary>
        public void UpdateDivinationData(DivinationData divinationData)
        {
            DataRow row = FindRow(divinationData.m_DivinationName);
            if (row != null)
            {
                WriteRow(row, divinationData);
                Save();
            }
        }

        /// <summary>
        /// Removes the stored horoscope that has the same name.
        /// </summary>
        public void RemoveDivinationData(DivinationData divinationData)
        {
            DataRow row = FindRow(divinationData.m_DivinationName);
            if (row != null)
            {
                Table.Rows.Remove(row);
                Save();
            }
        }

        private DataTable Table
        {
            get
            {
                return m_DataSet.Tables[m_DataTableName];
            }
        }

        private DataRow FindRow(string divinationName)
        {
            foreach (DataRow row in Table.Rows)
            {
                if ((string)row["DivinationName"] == divinationName)
                {
                    return row;
                }
            }
            return null;
        }

        private void Save()
        {
            m_DataSet.WriteXml(m_DataStorageFilePath);
        }

        private static DivinationData ReadRow(DataRow row)
        {
            DivinationData divinationData = new DivinationData();
            divinationData.m_DivinationName = (string)row["DivinationName"];
            divinationData.m_FirstName = (string)row["FirstName"];
            divinationData.m_LastName = (string)row["LastName"];
            divinationData.m_Country = (string)row["Country"];
            divinationData.m_Place = (string)row["Place"];
            divinationData.m_UserData.TimeOfBirth = (DateTime)row["TimeOfBirth"];
            divinationData.m_UserData.TimeZoneName = (string)row["TimeZoneName"];
            divinationData.m_UserData.TimeZoneType = (UserData.TimezoneNameType)Enum.Parse(typeof(UserData.TimezoneNameType), (string)row["TimeZoneType"]);
            divinationData.m_UserData.LongitudeDegrees = (int)row["LongitudeDegrees"];
            divinationData.m_UserData.LongitudeMinutes = (int)row["LongitudeMinutes"];
            divinationData.m_UserData.LongitudeHemisphere = (UserData.Longitude)Enum.Parse(typeof(UserData.Longitude), (string)row["LongitudeHemisphere"]);
            divinationData.m_UserData.LatitudeHemisphere = (UserData.Latitude)Enum.Parse(typeof(UserData.Latitude), (string)row["LatitudeHemisphere"]);
            divinationData.m_UserData.Sex = (HoMapLoMapBase.Gender)Enum.Parse(typeof(HoMapLoMapBase.Gender), (string)row["Sex"]);
            divinationData.m_UserData.NotConsiderDST = (bool)row["NotConsiderDST"];
            return divinationData;
        }

        private static void WriteRow(DataRow row, DivinationData divinationData)
        {
            row["DivinationName"] = divinationData.m_DivinationName;
            row["FirstName"] = divinationData.m_FirstName;
            row["LastName"] = divinationData.m_LastName;
            row["Country"] = divinationData.m_Country;
            row["Place"] = divinationData.m_Place;
            row["TimeOfBirth"] = divinationData.m_UserData.TimeOfBirth;
            row["TimeZoneName"] = divinationData.m_UserData.TimeZoneName;
            row["TimeZoneType"] = divinationData.m_UserData.TimeZoneType.ToString();
            row["LongitudeDegrees"] = divinationData.m_UserData.LongitudeDegrees;
            row["LongitudeMinutes"] = divinationData.m_UserData.LongitudeMinutes;
            row["LongitudeHemisphere"] = divinationData.m_UserData.LongitudeHemisphere.ToString();
            row["LatitudeHemisphere"] = divinationData.m_UserData.LatitudeHemisphere.ToString();
            row["Sex"] = divinationData.m_UserData.Sex.ToString();
            row["NotConsiderDST"] = divinationData.m_UserData.NotConsiderDST;
        }

        private static DataSet CreateDataSet()
        {
            DataSet dataSet = new DataSet(m_DataSetName);
            DataTable table = dataSet.Tables.Add(m_DataTableName);
            foreach (string column in new string[] { "DivinationName", "FirstName", "LastName", "Country", "Place" })
            {
                table.Columns.Add(column, typeof(string));
            }
            // Unspecified keeps the birth time as entered, without the machine's offset.
            table.Columns.Add("TimeOfBirth", typeof(DateTime)).DateTimeMode = DataSetDateTime.Unspecified;
            table.Columns.Add("TimeZoneName", typeof(string));
            table.Columns.Add("TimeZoneType", typeof(string));
            table.Columns.Add("LongitudeDegrees", typeof(int));
            table.Columns.Add("LongitudeMinutes", typeof(int));
            foreach (string column in new string[] { "LongitudeHemisphere", "LatitudeHemisphere", "Sex" })
            {
                table.Columns.Add(column, typeof(string));
            }
            table.Columns.Add("NotConsiderDST", typeof(bool));
            return dataSet;
        }

        private string m_DataStorageFilePath;
        private DataSet m_DataSet;

        private const string m_DataSetName = "Divinations";
        private const string m_DataTableName = "Divination";
    }
}
