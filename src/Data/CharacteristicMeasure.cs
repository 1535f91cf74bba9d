/*
 * Holds one measured characteristic decoded from a semicolon-separated record: name, value, unit,
 * outcome code, nominal value, reject and trend limits, and decimal precision. Numbers are kept as
 * floats and exposed as strings formatted with the current precision, and each exposed property
 * carries an ElementType tag so a composer can find it by reflection. The outcome is taken by
 * position from a caller-supplied list of (Outcome, text) pairs, so that list needs at least eight
 * entries, with index 7 used whenever no outcome is known.
 */
using DuoSerialKeyboardEmulator.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DuoSerialKeyboardEmulator.Data
{
	public class CharacteristicMeasure
	{
		// Multilanguage string list for outcomes
		private List<Tuple<Outcome, string>> listOutcomeMultilanguage;

		// Characteristic Name
		[ElementType(CompositionElement.CharName)] public string CharacteristicName { get; set; }

		// Number of decimal digits
		private int precision;
		public int Precision { get { return precision; } set { precision = value; } }

		// Final Value
		private float finalValue;
		/// <summary>
		/// The "N" format uses the current culture and adds group separators, so with precision 3 a
		/// value of 1234.5 shows as "1,234.500" under an English culture.
		/// </summary>
		[ElementType(CompositionElement.CharValue)] public string FinalValue { get { return (finalValue.ToString("N" + precision.ToString())); } }

		// Measure Unit
		[ElementType(CompositionElement.CharUM)] public string MeasureUnit { get; set; }

		// Outcome
		private Tuple<Outcome, string> measureOutcome;
		/// <summary>
		/// Only the text half of the chosen pair is exposed.
		/// </summary>
		[ElementType(CompositionElement.CharOutcome)] public string MeasureOutcome { get { return (measureOutcome.Item2); } }

		// Nominal Value
		private float nominalValue;
		[ElementType(CompositionElement.CharNominal)] public string NominalValue { get { return (nominalValue.ToString("N" + precision.ToString())); } }

		// Positive limit (upper reject)
		private float positiveLimit;
		[ElementType(CompositionElement.CharPositiveReject)] public string PositiveLimit { get { return (positiveLimit.ToString("N" + precision.ToString())); } }

		// Negative limit (lower reject)
		private float negativeLimit;
		[ElementType(CompositionElement.CharNegativeReject)] public string NegativeLimit { get { return (negativeLimit.ToString("N" + precision.ToString())); } }

		// Positive trend (upper trend)
		private float positiveTrend;
		[ElementType(CompositionElement.CharPositiveTrend)] public string PositiveTrend { get { return (positiveTrend.ToString("N" + precision.ToString())); } }

		// Negative trend (lower trend)
		private float negativeTrend;
		[ElementType(CompositionElement.CharNegativeTrend)] public string NegativeTrend { get { return (negativeTrend.ToString("N" + precision.ToString())); } }

		// Constructor - with no codified data
		public CharacteristicMeasure(List<Tuple<Outcome, string>> aListOutcomeMultilanguage)
		{
			listOutcomeMultilanguage = aListOutcomeMultilanguage;

			// ElementAt throws ArgumentOutOfRangeException if the supplied list has fewer than
			// eight entries.
			measureOutcome = listOutcomeMultilanguage.ElementAt(7);	// Default to NotAvailable message
		}

		// Constructor - with codified data
		public CharacteristicMeasure(string aCodifiedData, List<Tuple<Outcome, string>> aListOutcomeMultilanguage)
		{
			listOutcomeMultilanguage = aListOutcomeMultilanguage;

			// Initialize as defeault
			measureOutcome = listOutcomeMultilanguage.ElementAt(7);

			// Decode data
			decode(aCodifiedData);
		}

		/// <summary>
		/// Fills the measure with sample values: 0 mm against a nominal of 0, reject limits of
		/// ±0.1, trend limits of ±99999, three decimals, and the outcome at index 0, the one decode
		/// picks for "G".
		/// </summary>
		public void	SetDefault(string aName)
		{
			CharacteristicName = aName;
			precision = 3;
			finalValue = 0;
			MeasureUnit = "mm";
			measureOutcome = listOutcomeMultilanguage.ElementAt(0);
			nominalValue = 0;
			positiveLimit = 0.1f;
			negativeLimit = -0.1f;
			positiveTrend = 99999;
			negativeTrend = -99999;
		}

		/// <summary>
		/// Field layout: 0 name, 1 value, 2 unit, 3 outcome code, 4 nominal, 5 and 6 upper and
		/// lower reject limits, 7 and 8 upper and lower trend limits, 9 precision. A record with
		/// fewer than ten fields leaves every member unchanged, and fields after the tenth are
		/// ignored.
		/// </summary>
		public void	decode(string aCodifiedData)
		{
			string[] parsedMeasure = aCodifiedData.Split(';');

			if (parsedMeasure.Count() >= 10)
			{
				CharacteristicName = parsedMeasure[0];

				// Precision is parsed with the current culture, and anything that is not an
				// integer falls back to 3.
				if (!Int32.TryParse(parsedMeasure[9], out precision))
					precision = 3;

				// The invariant culture makes "." the decimal separator whatever the machine's
				// locale. A value that fails to parse becomes float.MinValue.
				if (!float.TryParse(parsedMeasure[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out finalValue))
					finalValue = float.MinValue;

				MeasureUnit = parsedMeasure[2];

				// Codes G, R+, R-, T+ and T- map to indices 0 to 4. "NV" and any unknown code both
				// use index 7, and indices 5 and 6 are never chosen here.
				switch (parsedMeasure[3])
				{
					case "G":
						measureOutcome = listOutcomeMultilanguage.ElementAt(0);
						break;
					case "R+":
						measureOutcome = listOutcomeMultilanguage.ElementAt(1);
						break;
					case "R-":
						measureOutcome = listOutcomeMultilanguage.ElementAt(2);
						break;
					case "T+":
						measureOutcome = listOutcomeMultilanguage.ElementAt(3);
						break;
					case "T-":
						measureOutcome = listOutcomeMultilanguage.ElementAt(4);
						break;
					case "NV":
						measureOutcome = listOutcomeMultilanguage.ElementAt(7);
						break;
					default:
						measureOutcome = listOutcomeMultilanguage.ElementAt(7);
						break;
				}

				if (!float.TryParse(parsedMeasure[4], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out nominalValue))
					nominalValue = float.MinValue;

				// A limit that fails to parse is pushed to the far end of its own side: upper
				// limits to float.MaxValue, lower ones to float.MinValue.
				if (!float.TryParse(parsedMeasure[5], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out positiveLimit))
					positiveLimit = float.MaxValue;

				if (!float.TryParse(parsedMeasure[6], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out negativeLimit))
					negativeLimit = float.MinValue;

				if (!float.TryParse(parsedMeasure[7], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out positiveTrend))
					positiveTrend = float.MaxValue;

				if (!float.TryParse(parsedMeasure[8], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out negativeTrend))
					negativeTrend = float.MinValue;
			}
		}
	}
}
