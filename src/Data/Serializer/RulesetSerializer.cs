/*
 * Stores composition rulesets and their ordered rules in a SQLite file under the common
 * application data folder, using the query helpers of GeneralSerializer. Construction creates the
 * file, then both tables, then four default rulesets when each is missing, in that order, since
 * each step queries what the one before made. A ruleset is a row in the rulesets table, and its
 * rules are rows in the rules table linked by rulesetId and reloaded by ascending id, so insertion
 * order is their order. Saving inserts or updates the ruleset row, then deletes and reinserts
 * every rule, giving each rule a fresh id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DuoSerialKeyboardEmulator.Helpers;
using System.Data.SQLite;

namespace DuoSerialKeyboardEmulator.Data.Serializer
{
    /// <summary>
    /// Each call opens its own connections through the base helpers, which report query failures as
    /// empty lists, null, false or -1 rather than exceptions.
    /// </summary>
    public class RulesetSerializer : GeneralSerializer
    {
        /// <summary>
        /// Table Name
        /// </summary>
        private static String rulesetTableName = "rulesets";

        /// <summary>
        /// Table Name
        /// </summary>
        private static String rulesTableName = "rules";

        /// <summary>
        /// The file name tested here must match the one in the connection string; createDatabase
        /// makes the directory and opens a connection, which leaves an empty database file behind.
        /// </summary>
        public RulesetSerializer()
        {
            // Database preset parameters
            databasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Cyrino\DuoSerialKeyboardEmulator\");
            databaseName = "RulesetDatabase";
            databaseConnectionString = "Data Source = " + databasePath + databaseName + ".sqlite; Version = 3;";

            // Creates database file anyway if doesn't exist
            if (!File.Exists(databasePath + databaseName + ".sqlite"))
                createDatabase();

            // Initialize database contents
            initializeRulesetTable();
        }

        /// <summary>
        /// Initializes the database tables (creates them and their default contents if they don't already exist);
        /// </summary>
        private void initializeRulesetTable()
        {
            // Tables are created before the row check because selecting from a missing table fails
            // inside executeQuery, which then returns an empty list that would look like no
            // rulesets.
            if (!tableExists(rulesetTableName))
                createRulesetTable();

            if (!tableExists(rulesTableName))
                createRulesTable();

            // Defaults are inserted only when the rulesets table has no row at all, so they come
            // back only once every ruleset row is gone.
            if (!anyRulesetExist())
                insertDefaultRulesets();
        }

        /// <summary>
        /// Creates db tables for saving rulesets
        /// </summary>
        private void createRulesetTable()
        {
            // id is assigned by SQLite and read back after each insert through last_insert_rowid
            // in performInsertQuery.
            String createTableString = "CREATE TABLE " + rulesetTableName + " (id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, name string, terminator int)";
            executeNonQuery(createTableString);
        }

        private Boolean anyRulesetExist()
        {
            String searchQuery = "SELECT * FROM " + rulesetTableName;
            // selectFirstRecord gives null for zero rows, so a single row is enough to count as
            // existing rulesets.
            return (selectFirstRecord(searchQuery) != null);
        }

        /// <summary>
        /// Builds four rulesets that differ only in name, terminator and separator: Excel uses tabs
        /// with CR, the two Csv sets use ',' or ';' with LF, and Space separated uses spaces with
        /// LF.
        /// </summary>
        private void insertDefaultRulesets()
        {
            // Example 1: Excel

            CompositionRuleset aRuleset = new CompositionRuleset();
            aRuleset.Name = "Excel";
            aRuleset.Terminator = CompositionTerminator.CarriageReturn;
            applyStandardRules(aRuleset, CompositionConstant.Tabulation);
            // SaveRuleset takes the insert path only when no row has this ruleset's current Id,
            // and then writes the new Id back to it.
            SaveRuleset(aRuleset);

            // Example 2: CSV (,)

            aRuleset = new CompositionRuleset();
            aRuleset.Name = "Csv (,)";
            aRuleset.Terminator = CompositionTerminator.NewLine;
            applyStandardRules(aRuleset, ",");
            SaveRuleset(aRuleset);

            // Example 3: CSV (;)

            aRuleset = new CompositionRuleset();
            aRuleset.Name = "Csv (;)";
            aRuleset.Terminator = CompositionTerminator.NewLine;
            applyStandardRules(aRuleset, ";");
            SaveRuleset(aRuleset);

            // Example 4: Space separated

            aRuleset = new CompositionRuleset();
            aRuleset.Name = "Space separated";
            aRuleset.Terminator = CompositionTerminator.NewLine;
            applyStandardRules(aRuleset, CompositionConstant.Space);
            SaveRuleset(aRuleset);
            

        }

        /// <summary>
        /// A string separator wins; the Space constant passed on is used only if aSeparator is
        /// null.
        /// </summary>
        private void applyStandardRules(CompositionRuleset aRuleset, String aSeparator)
        {
            applyStandardRules(aRuleset, aSeparator, CompositionConstant.Space);
        }
        private void applyStandardRules(CompositionRuleset aRuleset, CompositionConstant aConstant)
        {
            // Passing null sends the three-argument overload into its constant branch.
            applyStandardRules(aRuleset, null, aConstant);
        }
        private void applyStandardRules(CompositionRuleset aRuleset, String aSeparator, CompositionConstant constantSeparator)
        {
            // Ten elements in output order: Date, Time, TestName, Outcome, then CharName,
            // CharValue and CharUM twice.
            foreach (CompositionElement aElement in new List<CompositionElement>() { CompositionElement.Date, CompositionElement.Time, CompositionElement.TestName, CompositionElement.Outcome,
                                                                                    CompositionElement.CharName, CompositionElement.CharValue, CompositionElement.CharUM,
                                                                                    CompositionElement.CharName, CompositionElement.CharValue, CompositionElement.CharUM })
            {
                // An element already present in the ruleset gets 1, a new one 0; with the list
                // above the first CharName, CharValue and CharUM get 0 and their repeats get 1,
                // provided the earlier rules report the element they were built with.
                if (aRuleset.GetRuleList().Any(aRule => aRule.Element == aElement))
                {
                    aRuleset.AddRule(new CompositionRule(aElement, 1));
                }
                else
                {
                    aRuleset.AddRule(new CompositionRule(aElement, 0));
                }

                // Every element is followed by one separator, the last included, so each call adds
                // 20 rules.
                if (aSeparator == null)
                {
                    aRuleset.AddRule(new CompositionRule(constantSeparator));
                }
                else
                {
                    aRuleset.AddRule(new CompositionRule(aSeparator));
                }
                
            }
        }

        /// <summary>
        /// Creates db tables for saving rules
        /// </summary>
        private void createRulesTable()
        {
            // rulesetId links each rule to its ruleset row; the remaining columns receive the rule
            // fields in the order SaveRule binds them.
            String createTableString = "CREATE TABLE " + rulesTableName + " (id INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, rulesetId int, type int, literal varchar(100), element int, characteristicIndex int, constant int)";
            executeNonQuery(createTableString);
        }

        /// <summary>
        /// Loads all the rulesets
        /// </summary>
        /// <returns>The list of the loaded rulesets</returns>
        public List<CompositionRuleset> LoadRulesets()
        {
            String resRowQuery = "SELECT * FROM " + rulesetTableName;
            // A failed select yields an empty list here, so the method then returns an empty list
            // rather than throwing.
            List<List<Object>> resRowContainer = performSelectQuery(resRowQuery);

            List<CompositionRuleset> rulesetList = new List<CompositionRuleset>();

            foreach (List<Object> resRow in resRowContainer)
            {
                CompositionRuleset newRuleset = new CompositionRuleset();
                // Ruleset rows that LoadFromRecord rejects are skipped together with their rules.
                if (newRuleset.LoadFromRecord(resRow))
                {
                    // Ordering by id ascending returns rules in the order SaveRule inserted them;
                    // one rules query runs per ruleset.
                    String rulesRowQuery = "SELECT * FROM " + rulesTableName + " WHERE rulesetId = " + newRuleset.Id + " ORDER BY id ASC";

                    List<List<Object>> rulesRowContainer = performSelectQuery(rulesRowQuery);

                    foreach (List<Object> rulesRow in rulesRowContainer)
                    {
                        CompositionRule newRule = new CompositionRule();
                        // Rule rows that fail to load are dropped while the rest of the ruleset is
                        // kept.
                        if (newRule.LoadFromRecord(rulesRow))
                            newRuleset.AddRule(newRule);
                    }

                    rulesetList.Add(newRuleset);
                }
            }


            return rulesetList;
        }

        /// <summary>
        /// Loads a ruleset
        /// </summary>
        /// <param name="aId">Id of the ruleset (if -1 it loads the first ruleset founded)</param>
        /// <returns>The loaded ruleset</returns>
        public CompositionRuleset LoadRuleset(int aId = -1)
        {
            CompositionRuleset loadRuleset = new CompositionRuleset();

            String resRowQuery = "SELECT * FROM " + rulesetTableName;
            // With the default -1 no WHERE is added and, lacking ORDER BY, whichever row SQLite
            // returns first is used; LoadRuleset(3) selects id = 3.
            if (aId != -1)
                resRowQuery += " WHERE id = " + aId;
            
            // selectFirstRecord gives null when nothing matches and that null goes to
            // LoadFromRecord; a false result makes the method return null.
            List<Object> resRow = selectFirstRecord(resRowQuery);
            if (!loadRuleset.LoadFromRecord(resRow))
                return null;

            String rulesQuery = "SELECT * FROM " + rulesTableName + " WHERE rulesetId = " + loadRuleset.Id + " ORDER BY id ASC";
            List<List<Object>> rulesRowContainer = performSelectQuery(rulesQuery);

            foreach (List<Object> rulesRow in rulesRowContainer)
            {
                CompositionRule newRule = new CompositionRule();
                if (newRule.LoadFromRecord(rulesRow))
                    loadRuleset.AddRule(newRule);
            }

            return loadRuleset;
        }
        
        /// <summary>
        /// Checks the existance of a ruleset within the table
        /// </summary>
        /// <param name="aId">Id of the ruleset</param>
        /// <returns>True if the ruleset with the specified Id exists, false otherwise</returns>
        private Boolean rulesetExists(int aId)
        {
            // A failing query also gives an empty list, so this reports false and SaveRuleset then
            // takes the insert path.
            String searchQuery = "SELECT * FROM " + rulesetTableName + " WHERE id = " + aId;
            List<List<Object>> searchResult = performSelectQuery(searchQuery);

            return searchResult.Count > 0;
        }

        /// <summary>
        /// Checks the existance of a rule within the table
        /// </summary>
        /// <param name="aId">Id of the rule</param>
        /// <returns>True if the rule with the specified Id exists, false otherwise</returns>
        private Boolean ruleExists(int aId)
        {
            // Same check as rulesetExists, against the rules table by rule id.
            String searchQuery = "SELECT * FROM " + rulesTableName + " WHERE id = " + aId;
            List<List<Object>> searchResult = performSelectQuery(searchQuery);

            return searchResult.Count > 0;
        }

        /// <summary>
        /// Saves a ruleset
        /// </summary>
        /// <param name="aRuleset">The ruleset to be saved</param>
        public Boolean SaveRuleset(CompositionRuleset aRuleset)
        {
            Boolean rowRes = true;

            // Update case
            if (rulesetExists(aRuleset.Id))
            {
                String updateRowQuery = "UPDATE " + rulesetTableName + " SET name=@name, terminator=@terminator WHERE id=@id";
                // The update pattern finds @name, @terminator and @id in that order, so the values
                // follow it as Name, Terminator, Id; any count other than three makes
                // performParametrizedQuery return false.
                rowRes &= performParametrizedQuery(updateRowQuery, aRuleset.Name, aRuleset.Terminator, aRuleset.Id);
            }
            else // New table row case
            {
                String insertRowQuery = "INSERT INTO " + rulesetTableName + " (name, terminator) VALUES (@name, @terminator)";
                // performInsertQuery binds @name and @terminator to the two values and returns the
                // new rowid read on the same connection, or -1 on any failure.
                int insertedId = performInsertQuery(insertRowQuery, rulesetTableName, aRuleset.Name, aRuleset.Terminator);
                // On -1 aRuleset.Id stays as it was and the rule rewrite below is skipped.
                if (insertedId == -1)
                {
                    rowRes = false;
                }
                else
                    aRuleset.Id = insertedId;
            }

            // Ruleset was inserted/updated ok
            if(rowRes)
            {
                // Delete all the old saved rules (if they exist)
                String deleteRulesQuery = "DELETE FROM " + rulesTableName + " WHERE rulesetId=" + aRuleset.Id;
                // Old rules are removed before reinsertion so a shorter rule list leaves no stale
                // rows; each statement runs on its own connection, so if a later SaveRule fails
                // the earlier rules stay written and the result is false.
                executeNonQuery(deleteRulesQuery);

                // Save every current rule
                foreach (CompositionRule aRule in aRuleset.GetRuleList())
                {
                    // &= keeps saving the remaining rules after a failure and only records it in
                    // the result.
                    rowRes &= SaveRule(aRule, aRuleset.Id);
                }
            }

            return rowRes;
        }

        /// <summary>
        /// Saves a rule
        /// </summary>
        /// <param name="aRule">The rule to be saved</param>
        /// <param name="aRulesetId">Id of the parent ruleset</param>
        /// <returns>True if the operation goes well, false otherwise</returns>
        public Boolean SaveRule(CompositionRule aRule, int aRulesetId)
        {
            Boolean rowRes = true;

            String insertRowQuery = "INSERT INTO " + rulesTableName + " (rulesetId, type, literal, element, characteristicIndex, constant) VALUES (@rulesetId, @type, @literal, @element, @characteristicIndex, @constant)";
            // The six values follow the six @ names of the VALUES list: @rulesetId takes
            // aRulesetId, then Type, LiteralValue, Element, CharacteristicIndex and Constant; any
            // other count returns -1 before the database is opened.
            int insertedId = performInsertQuery(insertRowQuery, rulesTableName, aRulesetId, aRule.Type, aRule.LiteralValue, aRule.Element, aRule.CharacteristicIndex, aRule.Constant);
            // On success the rule takes its new row id, so a rule saved again receives a new id
            // each time.
            if (insertedId == -1)
            {
                rowRes = false;
            }
            else
                aRule.Id = insertedId;

            return rowRes;
        }
    }
}
