/*
 * Keeps the application's settings, status and ruleset list in memory, loading each once at
 * construction and using built-in defaults when nothing can be loaded. The update methods copy
 * values into the existing active objects, persist them through the serializers and then raise the
 * matching event. ActiveRuleset is found through the status's ActiveRulesetId. Listeners re-read
 * the properties when notified.
 */
using System.Collections.Generic;
using System.Linq;

using DuoSerialKeyboardEmulator.Data.Serializer;
using DuoSerialKeyboardEmulator.Helpers;

namespace DuoSerialKeyboardEmulator.Data
{
    public class DataHandler
    {
        public delegate void SettingsUpdatedHandler();
        public event SettingsUpdatedHandler SettingsUpdated;
        /// <summary>
        /// Raised only after the new values have been copied and saved.
        /// </summary>
        protected virtual void OnSettingsUpdated()
        {
            if (SettingsUpdated != null)
                SettingsUpdated();
        }

        public delegate void StatusUpdatedHandler();
        public event StatusUpdatedHandler StatusUpdated;
        protected virtual void OnStatusUpdated()
        {
            if (StatusUpdated != null)
                StatusUpdated();
        }

        public delegate void RulesetListUpdatedHandler();
        public event RulesetListUpdatedHandler RulesetListUpdated;
        protected virtual void OnRulesetListUpdated()
        {
            if (RulesetListUpdated != null)
                RulesetListUpdated();
        }

        private SettingsSerializer settingsSerializer;
        private RulesetSerializer rulesetSerializer;

        public Settings ActiveSettings { get; private set; }
        public Status ActiveStatus { get; private set; }
        public List<CompositionRuleset> RulesetList { get; private set; }
        /// <summary>
        /// Returns the first ruleset whose Id equals ActiveRulesetId, or the first ruleset in the
        /// list when none matches. reloadRuleset adds a default when the loaded list is empty, so
        /// RulesetList[0] exists unless the list itself is null.
        /// </summary>
        public CompositionRuleset ActiveRuleset 
        { 
            get
            {
                return RulesetList.Any(ruleset => ruleset.Id == ActiveStatus.ActiveRulesetId) ?
                    RulesetList.Where(ruleset => ruleset.Id == ActiveStatus.ActiveRulesetId).First() :
                    RulesetList[0];
            }
        }

        public DataHandler()
        {
            settingsSerializer = new SettingsSerializer();
            rulesetSerializer = new RulesetSerializer();

            // ActiveStatus must be set before ActiveRuleset is read, because the lookup depends on
            // it.
            reloadSettings();
            reloadStatus();
            reloadRuleset();
        }

        private void reloadSettings()
        {
            // A null result is replaced by defaults held in memory; those defaults are not saved
            // here.
            ActiveSettings = settingsSerializer.LoadSettings();

            if(ActiveSettings == null)
            {
                ActiveSettings = new Settings();
            }
        }
        private void reloadStatus()
        {
            ActiveStatus = settingsSerializer.LoadStatus();

            if (ActiveStatus == null)
            {
                ActiveStatus = new Status();
            }
        }
        private void reloadRuleset()
        {
            RulesetList = rulesetSerializer.LoadRulesets();

            // The default ruleset is Date, tab, Time, tab, TestName, tab, Outcome with a NewLine
            // terminator. It keeps Id -1 and is not saved. A default status has ActiveRulesetId 0,
            // which does not match -1, so ActiveRuleset falls back to this first entry.
            if(RulesetList.Count == 0)
            {
                //default ruleset
                CompositionRuleset defaultRuleset = new CompositionRuleset();
                defaultRuleset.Name = "Default";
                defaultRuleset.AddRule(new CompositionRule(CompositionElement.Date));
                defaultRuleset.AddRule(new CompositionRule(CompositionConstant.Tabulation));
                defaultRuleset.AddRule(new CompositionRule(CompositionElement.Time));
                defaultRuleset.AddRule(new CompositionRule(CompositionConstant.Tabulation));
                defaultRuleset.AddRule(new CompositionRule(CompositionElement.TestName));
                defaultRuleset.AddRule(new CompositionRule(CompositionConstant.Tabulation));
                defaultRuleset.AddRule(new CompositionRule(CompositionElement.Outcome));

                RulesetList.Add(defaultRuleset);
            }
        }

        public void UpdateSettings(Settings aSettings)
        {
            // Copying into the existing object keeps its identity, so any holder of ActiveSettings
            // sees the new values. The argument, not the copy, is saved.
            ActiveSettings.CopyFrom(aSettings);
            settingsSerializer.SaveSettings(aSettings);
            OnSettingsUpdated();
        }
        public void UpdateStatus(Status aStatus)
        {
            // As with settings, the existing Status object is updated in place before saving.
            ActiveStatus.CopyFrom(aStatus);
            settingsSerializer.SaveStatus(aStatus);
            OnStatusUpdated();
        }
        /// <summary>
        /// An Id not found in the list, such as -1, creates a new ruleset and adds it to the list.
        /// Its Id is left at -1 here. The rules are replaced by parsing aRulesetString, then the
        /// name and terminator are set before saving.
        /// </summary>
        public void SaveRuleset(int aRulesetId, string aRulesetName, string aRulesetString, CompositionTerminator aTerminator)
        {
            CompositionRuleset ruleset;
            if (RulesetList.Any(r => r.Id == aRulesetId))
            {
                ruleset = RulesetList.Where(r => r.Id == aRulesetId).First();
            }
            else
            {
                ruleset = new CompositionRuleset();
                RulesetList.Add(ruleset);
            }

            ruleset.ParseRuleset(aRulesetString);
            ruleset.Name = aRulesetName;
            ruleset.Terminator = aTerminator;

            rulesetSerializer.SaveRuleset(ruleset);

            OnRulesetListUpdated();
        }
    }
}
