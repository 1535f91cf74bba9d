/*
 * Holds a named, ordered list of rules and the terminator that ends the composed output. The rule
 * list is private and is replaced wholesale by loading from records, by copying from other rules,
 * or by parsing. ParseRuleset cuts a descriptive string into brace tags and the text between them
 * and passes each piece to CompositionRule.ParseRule. GetDescriptiveRuleset joins each rule's
 * description in order, so its result can be parsed back into rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using DuoSerialKeyboardEmulator.Helpers;

namespace DuoSerialKeyboardEmulator.Data
{
    public class CompositionRuleset
    {
        /// <summary>
        /// Rules in output order; GetRuleList hands out this same list, so callers can change it
        /// directly.
        /// </summary>
        private List<CompositionRule> ruleset;

        public int Id { get; set; }
        public string Name { get; set; }
        public CompositionTerminator Terminator { get; set; }

        public CompositionRuleset()
        {
            Id = -1;
            Name = string.Empty;
            Terminator = CompositionTerminator.NewLine;

            ruleset = new List<CompositionRule>();
        }

        /// <summary>
        /// Header layout: 0 id, 1 name, 2 terminator. Rules are cleared only on success; on a
        /// failure Id or Name may already be changed while the old rules stay.
        /// </summary>
        public bool LoadFromRecord(List<Object> aRecord)
        {
            if (aRecord.Count < 3)
            {
                return false;
            }

            bool loadSucceeded = true;
            try
            {
                Id = int.Parse(aRecord[0].ToString());
                Name = aRecord[1].ToString();
                Terminator = (CompositionTerminator)int.Parse(aRecord[2].ToString());
            }
            catch (Exception)
            {
                loadSucceeded = false;
            }

            if (loadSucceeded)
            {
                ruleset.Clear();
            }

            return loadSucceeded;
        }
        /// <summary>
        /// Each rule record is loaded into a new rule that is added even when its load fails, with
        /// partly set fields. Any failed rule makes the result false. Rule records are not checked
        /// against this ruleset's Id.
        /// </summary>
        public bool LoadFromRecord(List<Object> aRecord, List<List<Object>> aRuleRecordList)
        {
            if (aRecord.Count < 3)
            {
                return false;
            }

            bool loadSucceeded = true;
            try
            {
                Id = int.Parse(aRecord[0].ToString());
                Name = aRecord[1].ToString();
                Terminator = (CompositionTerminator)int.Parse(aRecord[2].ToString());
            }
            catch (Exception)
            {
                loadSucceeded = false;
            }

            if (loadSucceeded)
            {
                ruleset.Clear();

                foreach (var record in aRuleRecordList)
                {
                    CompositionRule rule = new CompositionRule();
                    loadSucceeded &= rule.LoadFromRecord(record);
                    ruleset.Add(rule);
                }
            }
            return loadSucceeded;
        }
        public List<CompositionRule> GetRuleList()
        {
            return ruleset;
        }
        /// <summary>
        /// Stores copies of the given rules, so later edits to them do not reach this ruleset; Id
        /// and Name are left unchanged.
        /// </summary>
        public void UpdateRuleset(List<CompositionRule> aRuleset, CompositionTerminator aTerminator)
        {
            ruleset.Clear();
            foreach (var rule in aRuleset)
            {
                ruleset.Add(new CompositionRule(rule));
            }
            Terminator = aTerminator;
        }
        /// <summary>
        /// Takes Id, Terminator and copies of the rules from the other ruleset, but not its Name.
        /// </summary>
        public void UpdateRuleset(CompositionRuleset aRuleset)
        {
            Id = aRuleset.Id;
            Terminator = aRuleset.Terminator;
            ruleset.Clear();
            foreach (var rule in aRuleset.GetRuleList())
            {
                ruleset.Add(new CompositionRule(rule));
            }
        }
        /// <summary>
        /// Adds the given instance itself, without copying it.
        /// </summary>
        public void AddRule(CompositionRule aRule)
        {
            ruleset.Add(aRule);
        }
        public string GetDescriptiveRuleset()
        {
            string descriptiveRuleset = string.Empty;

            foreach (CompositionRule rule in ruleset)
            {
                descriptiveRuleset += rule.GetDescriptiveRule();
            }

            return descriptiveRuleset;
        }
        /// <summary>
        /// Example: "{A}, {B}." gives the tokens "{A}", ", ", "{B}" and ".". Text before the first
        /// tag and after the last becomes a token, and two adjacent tags produce no empty token
        /// between them. A "{" with no closing brace stays inside literal text.
        /// </summary>
        public void ParseRuleset(string aCodifiedRuleset)
        {
            MatchCollection matches = Regex.Matches(aCodifiedRuleset, @"({[^}]*})");
            List<string> tokens = new List<string>();
            int lastMatch = 0;
            int lastLength = 0;

            foreach(Match match in matches)
            {
                // Text is taken only when there is a gap between the end of the previous tag and
                // the start of this one.
                if (lastMatch + lastLength < match.Index)
                {
                    int startText = lastMatch + lastLength;
                    int lengthText = match.Index - startText;
                    tokens.Add(aCodifiedRuleset.Substring(startText, lengthText));
                }

                string matchTag = match.Groups[1].ToString();
                tokens.Add(matchTag);

                lastMatch = match.Index;
                lastLength = match.Length;
            }

            // Adds any text after the last tag, or the whole string when it has no tags.
            if (lastMatch + lastLength < aCodifiedRuleset.Length)
            {
                int startText = lastMatch + lastLength;
                int lengthText = aCodifiedRuleset.Length - startText;
                tokens.Add(aCodifiedRuleset.Substring(startText, lengthText));
            }

            // The old rules are cleared only after tokenizing; an empty string leaves the ruleset
            // with no rules.
            ruleset.Clear();

            foreach (string token in tokens)
            {
                CompositionRule rule = new CompositionRule();
                rule.ParseRule(token);
                ruleset.Add(rule);
            }
        }
    }
}
