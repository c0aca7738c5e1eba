/*
 * Keeps two boolean settings in a one-row DataTable inside a DataSet, stored as an XML file with
 * schema. The constructor tries to read the file and falls back to in-memory defaults, with both
 * flags true, when the file is missing or unreadable. The properties read and write row 0
 * directly, and changes reach disk only when Save is called.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;

namespace FourPillarsOfWisdom
{
    internal class PillarsProperties
    {

        // Constructor.
        public PillarsProperties(string propertiesFilePath)
        {
            m_PropertiesFilePath = propertiesFilePath;
            // A null result covers both a missing file and any read error, so either case starts
            // from defaults instead of failing.
            m_DataSet = LoadPropertiesDataSet(m_PropertiesFilePath);
            if (m_DataSet == null)
            {
                m_DataSet = CreatePropertiesDataSet();
            }
        }

        // Public methods.
        public bool Save()
        {
            try
            {
                // WriteSchema stores the column types in the file, so a later ReadXml returns bool
                // values and the casts in the properties hold.
                m_DataSet.WriteXml(m_PropertiesFilePath, XmlWriteMode.WriteSchema);
            }
            catch (Exception)
            {
                // A write failure is reported only through the false return, and the in-memory
                // values are kept.
                return false;
            }
            return true;
        }

        // Public properties.
        public bool FirstRun
        {
            get
            {
                // This assumes row 0 exists and holds a bool; a DBNull value or a missing row
                // throws here.
                return (bool)m_DataSet.Tables[m_DataTableName].Rows[0][m_FirstRunProperty];
            }
            set
            {
                m_DataSet.Tables[m_DataTableName].Rows[0][m_FirstRunProperty] = value;
            }
        }

        public bool ShowIChingCards
        {
            get
            {
                return (bool)m_DataSet.Tables[m_DataTableName].Rows[0][m_ShowIChingCardsProperty];
            }
            set
            {
                m_DataSet.Tables[m_DataTableName].Rows[0][m_ShowIChingCardsProperty] = value;
            }
        }

        // Private methods.
        private DataSet LoadPropertiesDataSet(string propertiesFilePath)
        {
            if (!File.Exists(propertiesFilePath))
            {
                // Properties file does not exist.
                return null;
            }

            DataSet propertiesData = new DataSet(m_DataSetName);
            try
            {
                propertiesData.ReadXml(propertiesFilePath);
                // A file without this column gets it added, with row 0 set to true to match
                // CreatePropertiesDataSet. A missing table throws here and is caught below.
                if (!propertiesData.Tables[m_DataTableName].Columns.Contains(m_ShowIChingCardsProperty))
                {
                    //added 'Show I Ching cards' property later
                    propertiesData.Tables[m_DataTableName].Columns.Add(m_ShowIChingCardsProperty, typeof(bool));
                    propertiesData.Tables[m_DataTableName].Rows[0][m_ShowIChingCardsProperty] = true;
                }
            }
            catch (Exception)
            {
                // Any parse error discards the whole file, and the constructor then builds
                // defaults.
                return null;
            }

            return propertiesData;
        }

        private DataSet CreatePropertiesDataSet()
        {
            DataSet propertiesData = new DataSet(m_DataSetName);

            // Create data table.
            DataTable propertiesTable = propertiesData.Tables.Add(m_DataTableName);

            // Create columns.
            propertiesTable.Columns.Add(m_FirstRunProperty, typeof(bool));
            propertiesTable.Columns.Add(m_ShowIChingCardsProperty, typeof(bool));

            // Create default data row.
            DataRow propertiesRow = propertiesTable.NewRow();
            // With this default, FirstRun reads true until it is set false and saved.
            propertiesRow[m_FirstRunProperty] = true;
            propertiesRow[m_ShowIChingCardsProperty ] = true;

            propertiesTable.Rows.Add(propertiesRow);

            return propertiesData;
        }
        
        private string m_PropertiesFilePath;
        private DataSet m_DataSet;

        // Properties names
        private const string m_DataSetName = "PillarsProperties";
        private const string m_DataTableName = "PillarsProperties";
        private const string m_FirstRunProperty = "FirstRun";
        private const string m_ShowIChingCardsProperty = "ShowIChingCards";

    }

}
