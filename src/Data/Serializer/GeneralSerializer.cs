using System;
using System.Data.SQLite;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace DuoSerialKeyboardEmulator.Data.Serializer
{
    /// <summary>
    /// Base for the SQLite-backed stores. A subclass sets databasePath, databaseName and
    /// databaseConnectionString before calling any helper, since every helper opens its own
    /// connection from that string.
    /// </summary>
    public abstract class GeneralSerializer : IDisposable
    {
        /// <summary>
        /// Path of the database
        /// </summary>
        protected String databasePath;
        /// <summary>
        /// Name of the database
        /// </summary>
        protected String databaseName;
        /// <summary>
        /// ConnectionString used to access the database
        /// </summary>
        protected String databaseConnectionString;

        /// <summary>
        /// Returns the name of the database
        /// </summary>
        /// <returns>Name of the database</returns>
        public String GetDatabaseName()
        {
            return databaseName;
        }

        /// <summary>
        /// Returns the path of the database
        /// </summary>
        /// <returns>Path of the database</returns>
        public String GetDatabasePath()
        {
            return databasePath;
        }

        /// <summary>
        /// Returns the complete qualifier of the database (path + name + extension)
        /// </summary>
        /// <returns>Complete qualifier of the database</returns>
        public String GetFullDatabaseQualifier()
        {
            // Uses a ".db3" extension while both subclasses open and check a ".sqlite" file,
            // so this name does not match the file they actually use.
            return databasePath + databaseName + ".db3";
        }

        /// <summary>
        /// Creates a database with the given path and name. If necessary it creates the path.
        /// </summary>
        protected void createDatabase()
        {
            // Creates path if it doesn't already exist
            if (!Directory.Exists(databasePath))
            {
                // The SQLite provider creates a missing database file on Open but not a missing
                // folder, so the folder has to exist first.
                Directory.CreateDirectory(databasePath);
            }
            try
            {
                // Try to create and close a connection in order to create the database file
                using (SQLiteConnection conn = new SQLiteConnection(databaseConnectionString))
                {
                    // Opening the connection is what makes the empty database file appear on disk;
                    // nothing is written here.
                    conn.Open();
                    conn.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Performs a release of all remaining resources (sqlite or sqlCommand objects are disposed through 'using' statement)
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Executes a database query
        /// </summary>
        /// <param name="aQueryString">Query to be executed</param>
        /// <returns>Returned rows from the query</returns>
        protected List<List<object>> executeQuery(String aQueryString)
        {
            // Empty string check
            if (aQueryString == String.Empty)
            {
                // Returns null only for an empty string, while every other path returns a list,
                // possibly empty. A null string is not caught here and reaches the command
                // instead.
                return null;
            }

            List<List<object>> returnValues = new List<List<object>>();
            try
            {
                // Open connection
                using (SQLiteConnection conn = new SQLiteConnection(databaseConnectionString))
                {
                    conn.Open();
                    using (SQLiteCommand sqlComand = new SQLiteCommand(aQueryString, conn))
                    {
                        // Rows are copied out one at a time, so the caller gets plain lists that
                        // stay usable after the connection closes.
                        SQLiteDataReader sqlReader = sqlComand.ExecuteReader();
                        while (sqlReader.Read())
                        {
                            object[] rowValues = new object[sqlReader.FieldCount];
                            for (int i = 0; i < sqlReader.FieldCount; i++)
                            {
                                // Type fix: tinyint and smallint are obtained as int
                                if (sqlReader.GetDataTypeName(i) == "tinyint" || sqlReader.GetDataTypeName(i) == "smallint")
                                    rowValues[i] = sqlReader.GetInt32(i);
                                else
                                    rowValues[i] = sqlReader.GetValue(i);
                            }
                            returnValues.Add(new List<object>(rowValues));
                        }

                        sqlComand.Dispose();
                    }

                    conn.Close();
                }
            }
            catch (Exception)
            {
                // On any error the rows read so far are returned. Callers cannot tell a failed
                // query from a partial or empty result.
                return returnValues;
            }
            
            return returnValues;
        }

        /// <summary>
        /// Executes a check query (one with a SELECT statement and condition)
        /// </summary>
        /// <param name="aQueryString">Query to be executed</param>
        /// <returns>True if falls within the expected rows number (the query is correct), false otherwise</returns>
        protected Boolean executeCheckQuery(String aQueryString)
        {
            // Empty string check
            if (aQueryString == String.Empty)
            {
                return false;
            }

            Boolean checkPassed = false;
            try
            {
                // Open connection
                using (SQLiteConnection conn = new SQLiteConnection(databaseConnectionString))
                {
                    conn.Open();
                    using (SQLiteCommand sqlComand = new SQLiteCommand(aQueryString, conn))
                    {
                        using (SQLiteDataReader sqlReader = sqlComand.ExecuteReader())
                        {
                            // Only whether at least one row exists is checked. Column values are
                            // never read.
                            checkPassed = sqlReader.HasRows;

                            sqlComand.Dispose();


                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception)
            {
            }

            return checkPassed;
        }

        /// <summary>
        /// Executes a non query (one with commands of type INSERT, UPDATE, DELETE etc.)
        /// </summary>
        /// <param name="aQueryString">Query to be executed</param>
        /// <returns>Number of rows affected by the query, -1 if it fails</returns>
        protected int executeNonQuery(String aQueryString)
        {
            // Empty string check
            if (aQueryString == String.Empty)
            {
                return 0;
            }

            int affectedRows = 0;
            try
            {
                // Open connection
                using (SQLiteConnection conn = new SQLiteConnection(databaseConnectionString))
                {
                    conn.Open();
                    using (SQLiteCommand sqlComand = new SQLiteCommand(aQueryString, conn))
                    {
                        affectedRows = sqlComand.ExecuteNonQuery();

                        sqlComand.Dispose();
                    }

                    conn.Close();
                }
            }
            catch (Exception)
            {
                return -1;
            }
            return affectedRows;
        }

        /// <summary>
        /// Executes a list of queries under the same transaction
        /// </summary>
        /// <param name="aQueryList">List of queries to be executed within the transaction (in order)</param>
        /// <returns>Returns true if the execution performs well, false otherwise</returns>
        protected Boolean executeQueryListAsTransaction(List<String> aQueryList)
        {
            // Empty list check
            if (aQueryList.Count == 0)
            {
                // An empty list counts as success and never opens a connection.
                return true;
            }

            Boolean singleExecOkFlag = true;

            // Open connection
            using (SQLiteConnection conn = new SQLiteConnection(databaseConnectionString))
            {
                conn.Open();

                // Starting transaction
                using (SQLiteTransaction sqlTransaction = conn.BeginTransaction())
                {
                    foreach (String aQueryString in aQueryList)
                    {
                        // Query string check
                        if (aQueryString == String.Empty)
                            continue;
                        try
                        {
                            using (SQLiteCommand sqlCommand = new SQLiteCommand(aQueryString, conn))
                            {
                                // A failing statement does not stop the loop. Later statements
                                // still run inside the same transaction and are then rolled back
                                // with it.
                                sqlCommand.ExecuteNonQuery();

                                sqlCommand.Dispose();
                            }

                        }
                        catch (Exception)
                        {
                            singleExecOkFlag = false;
                        }

                    }

                    // Final result check
                    if (singleExecOkFlag)
                    {
                        sqlTransaction.Commit();
                    }
                    else
                    {
                        // One failure undoes every statement in the list, so the list is applied
                        // completely or not at all.
                        sqlTransaction.Rollback();
                    }

                }

                conn.Close();
            }

            return singleExecOkFlag;

        }

        /// <summary>
        /// Checks if a table exists within the database
        /// </summary>
        /// <param name="tableName">Name of the table to check</param>
        /// <returns>True if the specified table exists, false otherwise</returns>
        protected Boolean tableExists(String tableName)
        {
            // The table name is placed straight into the SQL text. COLLATE NOCASE matches the name
            // regardless of letter case.
            String checkQuery = "SELECT * FROM sqlite_master WHERE type='table' AND name = '" + tableName + "' COLLATE NOCASE";
            return executeCheckQuery(checkQuery);
        }

        /// <summary>
        /// Executes a selection query and return the first found record
        /// </summary>
        /// <param name="aQueryString">Query to be executed</param>
        /// <returns>Values of the columns returned of the first matching table row</returns>
        protected List<object> selectFirstRecord(String aQueryString)
        {
            // Executes the select query
            List<List<object>> resQuery = executeQuery(aQueryString);

            // If executeQuery returned null (empty query string), this line throws instead of
            // returning null.
            if(resQuery.Count == 0)
                return null;

            // Returns the first matching table row
            return resQuery[0];

        }
        /// <summary>
        /// Executes a selection query and return all records
        /// </summary>
        /// <param name="aQueryString">Query to be executed</param>
        /// <returns>Rows values returned</returns>
        protected List<List<object>> performSelectQuery(String aQueryString)
        {
            return executeQuery(aQueryString);
        }

        /// <summary>
        /// Performs a parametrized query
        /// </summary>
        /// <param name="aQueryString">Query statement (parameters are in the form @name)</param>
        /// <param name="aParameterList">List of parameters values within the query (in order)</param>
        /// <returns>False if the query is empty, the parameters number doesn't match or the execution fails, true otherwise</returns>
        protected Boolean performParametrizedQuery(String aQueryString, params object[] aParameterList)
        {
            // Empty string check
            if (aQueryString == String.Empty)
            {
                return false;
            }

            // Find parameters without knowing their number
            MatchCollection matches = Regex.Matches(aQueryString, "(@[^,); ]*)");

            // Passed parameters number doesn't match the one declared within the query
            if (matches.Count != aParameterList.Length)
                return false;

            try
            {
                // Open connection
                using (SQLiteConnection conn = new SQLiteConnection(databaseConnectionString))
                {
                    conn.Open();
                    using (SQLiteCommand sqlComand = new SQLiteCommand(aQueryString, conn))
                    {
                        // Add parameters
                        for (int i = 0; i < matches.Count; i++)
                        {
                            // The whole match includes the '@', which is the form the SQLite
                            // provider accepts as a parameter name.
                            sqlComand.Parameters.AddWithValue(matches[i].Groups[0].Value, aParameterList[i]);
                        }

                        sqlComand.ExecuteNonQuery();

                        sqlComand.Dispose();
                    }

                    conn.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Performs an insert query with a retrival of the ID that has been assigned to the new row
        /// </summary>
        /// <param name="aQueryString">Query statement (parameters are in the form @name)</param>
        /// <param name="aTableName">Table name on which to perform the insertion</param>
        /// <param name="aValueList">List of values within the statement (VALUES field)</param>
        /// <returns>An int value representing the inserted ID if everything goes well, -1 otherwise</returns>
        protected int performInsertQuery(String aQueryString, String aTableName, params object[] aValueList)
        {
            // Empty string check
            if (aQueryString == String.Empty)
            {
                return -1;
            }

            // Find parameters without knowing their number
            MatchCollection matches = Regex.Matches(aQueryString, "(@[^,)]*)");

            // Passed parameters number doesn't match the one declared within the query
            if (matches.Count != aValueList.Length)
                return -1;

            int insertedId = -1;

            try
            {
                // Open connection
                using (SQLiteConnection conn = new SQLiteConnection(databaseConnectionString))
                {
                    conn.Open();
                    // last_insert_rowid() belongs to this connection, so it has to run on the same
                    // connection right after the insert. The FROM clause makes it return one row
                    // per existing table row, and ExecuteScalar takes the first.
                    using (SQLiteCommand retIdCommand = new SQLiteCommand("SELECT last_insert_rowid() AS id FROM " + aTableName, conn))
                    {
                        // Perform insertion
                        using (SQLiteCommand insertCommand = new SQLiteCommand(aQueryString, conn))
                        {

                            // Add parameters
                            for (int i = 0; i < matches.Count; i++)
                            {
                                insertCommand.Parameters.AddWithValue(matches[i].Groups[0].Value, aValueList[i]);
                            }

                            insertCommand.ExecuteNonQuery();
                            // Stays -1 if the insert or the id lookup throws, which callers use as
                            // the failure signal.
                            insertedId = int.Parse(retIdCommand.ExecuteScalar().ToString());

                            retIdCommand.Dispose();
                            insertCommand.Dispose();
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception)
            {
            }

            return insertedId;
        }

        /// <summary>
        /// Performs an update query
        /// </summary>
        /// <param name="aQueryString">Query statement (parameters are in the form @name)</param>
        /// <param name="aValueList">List of values within the statement (SET field)</param>
        /// <returns>False if the query is empty, the parameters number doesn't match or the execution fails, true otherwise</returns>
        protected Boolean performUpdateQuery(String aQueryString, params object[] aValueList)
        {
            // Empty string check
            if (aQueryString == String.Empty)
            {
                return false;
            }

            // Find parameters without knowing their number
            MatchCollection matches = Regex.Matches(aQueryString, "(@[^,);@ ]*)");

            // Passed parameters number doesn't match the one declared within the query
            if (matches.Count != aValueList.Length)
                return false;

            try
            {
                // Open connection
                using (SQLiteConnection conn = new SQLiteConnection(databaseConnectionString))
                {
                    conn.Open();
                    using (SQLiteCommand sqlComand = new SQLiteCommand(aQueryString, conn))
                    {
                        // Add parameters
                        for (int i = 0; i < matches.Count; i++)
                        {
                            sqlComand.Parameters.AddWithValue(matches[i].Groups[0].Value, aValueList[i]);
                        }

                        sqlComand.ExecuteNonQuery();

                        sqlComand.Dispose();
                    }

                    conn.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if a column exists within a given table
        /// </summary>
        /// <param name="aTableName">Name of the table where to perform the check</param>
        /// <param name="aColumnName">Name of the column to search within the table</param>
        /// <returns>True if the specified column exists within the table, false otherwise</returns>
        protected Boolean checkColumnExistence(String aTableName, String aColumnName)
        {
            String query = "PRAGMA table_info(" + aTableName + ")";
            List<List<Object>> columns = performSelectQuery(query);

            return columns.Any(aRecord => aRecord[1].ToString() == aColumnName);

        }

        /// <summary>
        /// Checks if all columns in the passed list exist within the table specified
        /// </summary>
        /// <param name="aTableName">Name of the table where to perform the check</param>
        /// <param name="aColumnNameList">List of required columns name within the table</param>
        /// <returns>True if every specified column exists within the table, false otherwise</returns>
        protected Boolean checkColumnsExistence(String aTableName, List<String> aColumnNameList)
        {
            Boolean checkResult = true;
            foreach (String columnName in aColumnNameList)
            {
                checkResult &= checkColumnExistence(aTableName, columnName);
            }
            return checkResult;
        }


    }

}
