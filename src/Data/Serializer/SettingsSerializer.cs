using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

namespace DuoSerialKeyboardEmulator.Data.Serializer
{
    /// <summary>
    /// Holds one serial settings row and one status row. Both are seeded with id 0 and afterwards
    /// always updated, never inserted again.
    /// </summary>
    public class SettingsSerializer : GeneralSerializer
    {
        /// <summary>
        /// Table Name
        /// </summary>
        private static String settingsTableName = "settings";

        /// <summary>
        /// Table Name
        /// </summary>
        private static String statusTableName = "status";

        public SettingsSerializer()
        {

            // Database preset parameters
            databasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Cyrino\DuoSerialKeyboardEmulator\");
            databaseName = "SettingsDatabase";
            databaseConnectionString = "Data Source = " + databasePath + databaseName + ".sqlite; Version = 3;";

            // Creates database file anyway if doesn't exist
            if (!File.Exists(databasePath + databaseName + ".sqlite"))
                createDatabase();

            // Initialize database contents
            initializeSettingsTable();
            // Settings come before status. The two are independent; each creates its own table and
            // row.
            initializeStatusTable();
        }

        /// <summary>
        /// Initializes the settings table (creates them and their default contents if they don't already exist);
        /// </summary>
        private void initializeSettingsTable()
        {
            if (!tableExists(settingsTableName))
                createSettingsTable();

            if (!defaultSettingsExist())
                insertDefaultSettings();
        }

        /// <summary>
        /// Creates the settings table
        /// </summary>
        private void createSettingsTable()
        {
            String createTableString = "CREATE TABLE " + settingsTableName + " (id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, comPort varchar(10), baudRate int, parity int, stopBits int, dataBits int, handshake int)";
            executeNonQuery(createTableString);
        }

        /// <summary>
        /// Checks if a default settings line exists
        /// </summary>
        /// <returns>True if default settings line exists, false otherwise</returns>
        private Boolean defaultSettingsExist()
        {
            String searchQuery = "SELECT * FROM " + settingsTableName;
            return (selectFirstRecord(searchQuery) != null);
        }

        /// <summary>
        /// Inserts the default settings values within the settings table
        /// </summary>
        /// <returns>The Id of the created line if everything goes well, -1 otherwise</returns>
        private int insertDefaultSettings()
        {
            String insertDefaultSettings = "INSERT INTO " + settingsTableName + " VALUES (@id, @comPort, @baudRate, @parity, @stopBits, @dataBits, @handshake)";
            // Passing id 0 explicitly gives the row id 0, which the UPDATEs later target through
            // the loaded object's Id.
            return performInsertQuery(insertDefaultSettings, settingsTableName, 0, "COM1", 115200, Parity.None, StopBits.One, 8, Handshake.None);
        }

        /// <summary>
        /// Loads the last saved settings within the database
        /// </summary>
        /// <returns>The Settings object filled with the last saved settings</returns>
        public Settings LoadSettings()
        {
            Settings loadSettings = new Settings();

            String selectQuery = "SELECT * FROM " + settingsTableName;
            List<object> selectRecord = selectFirstRecord(selectQuery);
            // Failed to retrieve a valid record
            if (!loadSettings.LoadFromRecord(selectRecord))
                return null;

            return loadSettings;
        }

        /// <summary>
        /// Saves the current settings within the database
        /// </summary>
        /// <param name="aSettings">The current object to be saved</param>
        /// <returns>False if the query could not be prepared or failed, true otherwise</returns>
        public Boolean SaveSettings(Settings aSettings)
        {
            String savingQuery = "UPDATE " + settingsTableName + " SET comPort=@comPort, baudRate=@baudRate, parity=@parity, stopBits=@stopBits, dataBits=@dataBits, handshake=@handshake WHERE id=@id";

            // The Id comes last to match @id, which is the last name in the UPDATE text.
            return performParametrizedQuery(savingQuery, aSettings.ComPort, aSettings.BaudRate, aSettings.Parity, aSettings.StopBits, aSettings.DataBits, aSettings.Handshake, aSettings.Id);
        }


        /// <summary>
        /// Initializes the status table (creates them and their default contents if they don't already exist);
        /// </summary>
        private void initializeStatusTable()
        {
            if (!tableExists(statusTableName))
                createStatusTable();

            if (!defaultStatusExist())
                insertDefaultStatus();
        }

        /// <summary>
        /// Creates the status table
        /// </summary>
        private void createStatusTable()
        {
            String createTableString = "CREATE TABLE " + statusTableName + " (id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, activeRulesetId int)";
            executeNonQuery(createTableString);
        }

        /// <summary>
        /// Checks if a default status line exists
        /// </summary>
        /// <returns>True if default status line exists, false otherwise</returns>
        private Boolean defaultStatusExist()
        {
            String searchQuery = "SELECT * FROM " + statusTableName;
            return (selectFirstRecord(searchQuery) != null);
        }

        /// <summary>
        /// Inserts the default values within the status table
        /// </summary>
        /// <returns>The Id of the created line if everything goes well, -1 otherwise</returns>
        private int insertDefaultStatus()
        {
            String insertDefaultStatus = "INSERT INTO " + statusTableName + " VALUES (@id, @activeRulesetId)";
            // The seeded status row has id 0 and activeRulesetId 0.
            return performInsertQuery(insertDefaultStatus, statusTableName, 0, 0);
        }

        /// <summary>
        /// Loads the last saved status within the database
        /// </summary>
        /// <returns>The status object filled with the last saved values</returns>
        public Status LoadStatus()
        {
            Status loadStatus = new Status();

            String selectQuery = "SELECT * FROM " + statusTableName;
            List<object> selectRecord = selectFirstRecord(selectQuery);
            // Failed to retrieve a valid record
            if (!loadStatus.LoadFromRecord(selectRecord))
                return null;

            return loadStatus;
        }

        /// <summary>
        /// Saves the current status within the database
        /// </summary>
        /// <param name="aStatus">The current object to be saved</param>
        /// <returns>False if the query could not be prepared or failed, true otherwise</returns>
        public Boolean SaveStatus(Status aStatus)
        {
            String savingQuery = "UPDATE " + statusTableName + " SET activeRulesetId=@activeRulesetId WHERE id=@id";

            // If no row has the given Id, nothing is updated and the method still returns true.
            return performParametrizedQuery(savingQuery, aStatus.ActiveRulesetId, aStatus.Id);
        }


    }
}
