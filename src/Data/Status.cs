/*
 * Holds the persisted selection of the active ruleset by its Id, which DataHandler compares with
 * the ruleset Ids to pick ActiveRuleset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DuoSerialKeyboardEmulator.Data
{
    public class Status
    {
        public int Id { get; set; }
        public int ActiveRulesetId { get; set; }

        public Status()
        {
            Id = 0;
            ActiveRulesetId = 0;
        }
        public Status(Status aStatus)
        {
            CopyFrom(aStatus);
        }

        public void CopyFrom(Status aStatus)
        {
            Id = aStatus.Id;
            ActiveRulesetId = aStatus.ActiveRulesetId;
        }
        /// <summary>
        /// Reads 0 id and 1 active ruleset id; extra fields are ignored. Fewer than two fields, or
        /// a parse failure, returns false.
        /// </summary>
        public bool LoadFromRecord(List<Object> aRecord)
        {
            if (aRecord.Count < 2)
            {
                return false;
            }

            try
            {
                Id = int.Parse(aRecord[0].ToString());
                ActiveRulesetId = int.Parse(aRecord[1].ToString());
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }
    }
}
