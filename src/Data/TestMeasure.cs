/*
 * Decodes one result string into a date and time, test name, operator, outcome and up to two
 * characteristic measures. Properties carrying ElementType expose each value as text for the
 * matching composition element. The outcome is kept as a pair of an Outcome value and its display
 * text, taken by position from a fixed table. That table is built only by the string constructor
 * and is shared with every CharacteristicMeasure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DuoSerialKeyboardEmulator.Helpers;

namespace DuoSerialKeyboardEmulator.Data
{
    public class TestMeasure
    {
        /// <summary>
        /// Set only by decode or SetDefault; otherwise it keeps DateTime's default value.
        /// </summary>
        private DateTime measureDate;
        private Tuple<Outcome, string> measureOutcome;

        private List<Tuple<Outcome, string>> listOutcomeMultilanguage;

        [ElementType(CompositionElement.Date)]
        public string Date { get { return measureDate.ToString("dd/MM/yyyy"); } }

        [ElementType(CompositionElement.Time)]
        public string Time { get { return measureDate.ToString("HH:mm:ss"); } }

        [ElementType(CompositionElement.TestName)]
        public string TestName { get; set; }

        [ElementType(CompositionElement.Operator)]
        public string Operator { get; set; }

        [ElementType(CompositionElement.Outcome)]
        public string MeasureOutcome { get { return measureOutcome.Item2; } }

        public List<CharacteristicMeasure> CharacteristicsList { get; set; }

        /// <summary>
        /// Builds nothing: the outcome table, the outcome and CharacteristicsList all stay null.
        /// </summary>
        public TestMeasure()
        {

        }
        public TestMeasure(string aData)
        {
            // decode and SetDefault pick entries by position, so this order matters: 0 Good, 5
            // Reject, 6 Trend, 7 Invalid.
            listOutcomeMultilanguage = new List<Tuple<Outcome, string>>();
            listOutcomeMultilanguage.Add(new Tuple<Outcome, string>(Outcome.Good,"OK"));
            listOutcomeMultilanguage.Add(new Tuple<Outcome, string>(Outcome.PositiveReject, "NOK+"));
            listOutcomeMultilanguage.Add(new Tuple<Outcome, string>(Outcome.NegativeReject, "NOK-"));
            listOutcomeMultilanguage.Add(new Tuple<Outcome, string>(Outcome.PositiveTrend, "OK+"));
            listOutcomeMultilanguage.Add(new Tuple<Outcome, string>(Outcome.NegativeTrend, "OK-"));
            listOutcomeMultilanguage.Add(new Tuple<Outcome, string>(Outcome.Reject, "NOK"));
            listOutcomeMultilanguage.Add(new Tuple<Outcome, string>(Outcome.Trend, "OK +/-"));
            listOutcomeMultilanguage.Add(new Tuple<Outcome, string>(Outcome.Invalid, "Invalid"));

            //Set Invalid as default outcome
            measureOutcome = listOutcomeMultilanguage.ElementAt(7);

            CharacteristicsList = new List<CharacteristicMeasure>();

            decode(aData);
        }

        private void decode(string aData)
        {
            // Expected layout is header#characteristic with an optional #characteristic. Input
            // with no "#" leaves the outcome Invalid, the list empty, and TestName and Operator
            // null.
            string[] splittedData = aData.Split('#');
            if (splittedData.Count() >= 2)
            {
                //First element = Date+';'+Test+';'+Operator+';'+Outcome
                string[] firstSplit = splittedData[0].Split(';');
                // With fewer than four header fields, the header is skipped but characteristics
                // are still parsed. Example: "x;T1;Op;G#a#b" gives the current time (because "x"
                // is not a date), TestName "T1", Operator "Op", outcome "OK" and two
                // characteristics.
                if (firstSplit.Count() >= 4)
                {
                    // TryParse follows the current culture's date format; a failure uses the
                    // current time.
                    if(!DateTime.TryParse(firstSplit[0], out measureDate)) {
                        measureDate = DateTime.Now;
                    }
                    TestName = firstSplit[1];
                    Operator = firstSplit[2];

                    //Match Outcome character
                    switch (firstSplit[3])
                    {
                        case "G":
                            measureOutcome = listOutcomeMultilanguage.ElementAt(0);
                            break;
                        case "R":
                            measureOutcome = listOutcomeMultilanguage.ElementAt(5);
                            break;
                        case "T":
                            measureOutcome = listOutcomeMultilanguage.ElementAt(6);
                            break;
                        case "NV":
                        default:
                            //set invalid as default Outcome
                            measureOutcome = listOutcomeMultilanguage.ElementAt(7);
                            break;
                    }
                }

                //second and third elements = characteristics
                CharacteristicMeasure measureChar = new CharacteristicMeasure(splittedData[1], listOutcomeMultilanguage);
                if (measureChar != null)
                {
                    CharacteristicsList.Add(measureChar);
                }

                // The third part is optional; any parts after it are ignored.
                if (splittedData.Count() >= 3)
                {
                    measureChar = new CharacteristicMeasure(splittedData[2], listOutcomeMultilanguage);
                    if (measureChar != null)
                    {
                        CharacteristicsList.Add(measureChar);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces every value with sample data: current time, outcome Good, and two
        /// characteristics named C1 and C2. It reads the outcome table, which only the string
        /// constructor builds.
        /// </summary>
        public void SetDefault(string aName)
        {
            measureDate = DateTime.Now;
            TestName = aName;
            Operator = "Operator";
            measureOutcome = listOutcomeMultilanguage.ElementAt(0);

            CharacteristicsList = new List<CharacteristicMeasure>();
            CharacteristicMeasure measureC1 = new CharacteristicMeasure(listOutcomeMultilanguage);
            measureC1.SetDefault("C1");
            CharacteristicMeasure measureC2 = new CharacteristicMeasure(listOutcomeMultilanguage);
            measureC2.SetDefault("C2");
            CharacteristicsList.Add(measureC1);
            CharacteristicsList.Add(measureC2);
        }
    }
}
