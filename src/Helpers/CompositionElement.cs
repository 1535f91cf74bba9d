/*
 * Lists fourteen data fields a rule can place in output; unlike the constants, each ElementCode
 * pairs a braced label with null rather than literal characters.
 */
namespace DuoSerialKeyboardEmulator.Helpers
{
    public enum CompositionElement
    {
        [ElementCode("{Date}", null)]
        Date,

        [ElementCode("{Time}", null)]
        Time,

        [ElementCode("{Test name}", null)]
        TestName,

        /// <summary>
        /// Outcome is shown under the label {Status}.
        /// </summary>
        [ElementCode("{Status}", null)]
        Outcome,

        [ElementCode("{Operator}", null)]
        Operator,

        /// <summary>
        /// Members from here on carry labels ending in '#'; RulesetSerializer builds their rules
        /// with a second argument of 0 or 1.
        /// </summary>
        [ElementCode("{Name #}", null)]
        CharName,

        [ElementCode("{Status #}", null)]
        CharOutcome,

        [ElementCode("{Value #}", null)]
        CharValue,

        [ElementCode("{MU #}", null)]
        CharUM,

        [ElementCode("{Nominal #}", null)]
        CharNominal,

        [ElementCode("{Limit+ #}", null)]
        CharPositiveReject,

        [ElementCode("{Limit- #}", null)]
        CharNegativeReject,

        [ElementCode("{Trend+ #}", null)]
        CharPositiveTrend,

        [ElementCode("{Trend- #}", null)]
        CharNegativeTrend

    }
}
