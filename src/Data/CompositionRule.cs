/*
 * Represents one piece of an output format: a literal string, a variable measure element with a
 * characteristic index, or a constant, with Type deciding which of the other fields is read. A
 * rule can be built in code, loaded from a seven-field record, or parsed from descriptive text.
 * GetDescriptiveRule writes a rule as text. ParseRule reads such text back by comparing it with
 * the same descriptions from GetElementCode, where a "#" in a description stands for the one-based
 * characteristic number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using DuoSerialKeyboardEmulator.Helpers;

namespace DuoSerialKeyboardEmulator.Data
{
    /// <summary>
    /// A single element of a composition ruleset: a literal text, a variable element of the measure or a constant.
    /// It can be turned into its descriptive text and parsed back from it.
    /// </summary>
    public class CompositionRule
    {
        public int Id { get; set; }
        public RuleType Type { get; set; }
        public string LiteralValue { get; set; }
        public CompositionElement Element { get; set; }
        public int CharacteristicIndex { get; set; }
        public CompositionConstant Constant { get; set; }

        /// <summary>
        /// Defaults to a Variable rule for TestName at characteristic index 0; Constant keeps its
        /// enum default.
        /// </summary>
        public CompositionRule()
        {
            Id = -1;
            Type = RuleType.Variable;
            LiteralValue = string.Empty;
            Element = CompositionElement.TestName;
            CharacteristicIndex = 0;
        }
        /// <summary>
        /// Copies every field, so a ruleset can hold rules that later edits to the source rule do
        /// not change.
        /// </summary>
        public CompositionRule(CompositionRule aRule)
        {
            Id = aRule.Id;
            Type = aRule.Type;
            LiteralValue = aRule.LiteralValue;
            Element = aRule.Element;
            CharacteristicIndex = aRule.CharacteristicIndex;
            Constant = aRule.Constant;
        }
        /// <summary>
        /// LiteralValue is not assigned here and stays null, unlike in the parameterless
        /// constructor.
        /// </summary>
        public CompositionRule(CompositionElement aElement, int aIndex = 0)
        {
            Id = -1;
            Type = RuleType.Variable;
            Element = aElement;
            CharacteristicIndex = aIndex;
        }
        public CompositionRule(CompositionConstant aConstant)
        {
            Id = -1;
            Type = RuleType.Constant;
            Constant = aConstant;
        }
        /// <summary>
        /// Element and CharacteristicIndex keep their type defaults; only LiteralValue is read for
        /// a Literal rule.
        /// </summary>
        public CompositionRule(string aLiteral)
        {
            Id = -1;
            Type = RuleType.Literal;
            LiteralValue = aLiteral;
        }
        /// <summary>
        /// Record layout: 0 id, 2 type, 3 literal, 4 element, 5 characteristic index, 6 constant;
        /// field 1 is not read. Each number is parsed from ToString. Fewer than seven fields, or
        /// any parse failure, returns false, and a failure partway leaves the earlier fields
        /// already assigned.
        /// </summary>
        public bool LoadFromRecord(List<Object> aRecord)
        {
            if (aRecord.Count < 7)
            {
                return false;
            }

            try
            {
                Id = int.Parse(aRecord[0].ToString());
                // The casts do not check that the number is a defined member of the enum.
                Type = (RuleType)int.Parse(aRecord[2].ToString());
                LiteralValue = aRecord[3].ToString();
                Element = (CompositionElement)int.Parse(aRecord[4].ToString());
                CharacteristicIndex = int.Parse(aRecord[5].ToString());
                Constant = (CompositionConstant)int.Parse(aRecord[6].ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// For a Variable rule every "#" in the description becomes CharacteristicIndex + 1, so
        /// index 2 writes "3". Index -1 leaves "#" as written. A missing element code gives an
        /// empty string.
        /// </summary>
        public string GetDescriptiveRule()
        {
            string descriptiveRule = string.Empty;

            if (Type == RuleType.Literal)
            {
                descriptiveRule = LiteralValue;
            }
            else if (Type == RuleType.Variable)
            {
                ElementCode element = Element.GetElementCode();
                if (element != null)
                {
                    string codified = element.Description;
                    if (CharacteristicIndex != -1)
                    {
                        codified = codified.Replace("#", (CharacteristicIndex + 1).ToString());
                    }
                    descriptiveRule += codified;
                }
            }
            else if (Type == RuleType.Constant)
            {
                ElementCode element = Constant.GetElementCode();
                if (element != null)
                {
                    descriptiveRule += element.Description;
                }
            }

            return descriptiveRule;
        }
        public void ParseRule(string aParsedRule)
        {
            bool parsingSucceeded = false;
            string writtenRule = aParsedRule;

            // Looks for a brace tag ending in a space and digits; "{X 3}" captures "3". Because
            // ".*" is greedy, the last such number in the tag is taken.
            Match matchIndex = Regex.Match(aParsedRule, "{.* ([0-9]+)}");
            int index = -1;
            if(matchIndex.Success)
            {
                string indexGroup = matchIndex.Groups[1].ToString();
                if (!int.TryParse(indexGroup, out index))
                {
                    // Digits that overflow an int fail TryParse, so no index is stored, but they
                    // are still replaced by "#" below.
                    index = -1;
                }
                // Replaces every occurrence of the digit string in the text, not only the one
                // inside the braces. "{X 3}" becomes "{X #}" and can then equal a "#" description,
                // which gives a stored index of 2.
                aParsedRule = aParsedRule.Replace(indexGroup, "#");
            }

            foreach (CompositionElement elem in Enum.GetValues(typeof(CompositionElement)))
            {
                if (elem.GetElementCode().Description == aParsedRule)
                {
                    Type = RuleType.Variable;
                    Element = elem;
                    // With no number found, CharacteristicIndex keeps its previous value, which is
                    // 0 for a new rule.
                    if (index != -1)
                    {
                        CharacteristicIndex = index - 1;
                    }
                    parsingSucceeded = true;
                    break;
                }
            }

            if (parsingSucceeded)
            {
                return;
            }

            // Constants are compared with the text after the "#" substitution.
            foreach (CompositionConstant constant in Enum.GetValues(typeof(CompositionConstant)))
            {
                if (constant.GetElementCode().Description == aParsedRule)
                {
                    Type = RuleType.Constant;
                    Constant = constant;
                    parsingSucceeded = true;
                    break;
                }
            }

            if (parsingSucceeded)
            {
                return;
            }

            // Anything not matching a known description falls back to literal text as it was
            // written, so parsing never fails.
            Type = RuleType.Literal;
            // writtenRule keeps the text as it was before any "#" substitution, so a literal is
            // stored unchanged.
            LiteralValue = writtenRule;
        }
    }
}
