/*
 * Enumerates eight result states, from good through reject and trend variants to invalid.
 */
namespace DuoSerialKeyboardEmulator.Data
{
    public enum Outcome
    {
        Good,
        PositiveReject,
        NegativeReject,
        PositiveTrend,
        NegativeTrend,
        Reject,
        Trend,
        Invalid

    }
}
