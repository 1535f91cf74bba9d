/*
 * Turns a received TestMeasure into keystrokes. On each MeasureAvailable event it keeps only the
 * newest queued measure and walks the ruleset's rules in order, appending literal text, a measure
 * or characteristic property value found through its ElementType tag, or a constant's ElementCode
 * value. It then adds the ruleset terminator, escapes SendKeys special characters, and types the
 * result into the focused window.
 */
using DuoSerialKeyboardEmulator.Data;
using DuoSerialKeyboardEmulator.Helpers;
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DuoSerialKeyboardEmulator.Model
{
	public class KeyboardComposer
	{
		// Reference to data handler
		DataHandler dataHandler;

		// Reference to measure handler
		MeasureHandler measureHandler;

		// Constructor
		public KeyboardComposer(DataHandler aDataHandler, MeasureHandler aMeasureHandler)
		{
			dataHandler = aDataHandler;

			measureHandler = aMeasureHandler;
			measureHandler.MeasureAvailable += new MeasureHandler.MeasureAvailableHandler(handleMeasureAvailable);
		}

		// Public methods
		/// <summary>
		/// Execute the composition of the string to be sent to the keyboard
		/// according to the active ruleset and the passed measure received
		/// </summary>
		public string Compose(TestMeasure aMeasure, CompositionRuleset rulesetOverride = null)
		{
			if (rulesetOverride == null)
				rulesetOverride = dataHandler.ActiveRuleset;

			string composition = string.Empty;
			foreach (CompositionRule rule in rulesetOverride.GetRuleList())
			{
				string output = string.Empty;

				switch (rule.Type)
				{
					case RuleType.Literal:
						output = rule.LiteralValue;
						break;
					case RuleType.Variable:
						// This relies on enum order: elements declared before CharName are read
						// from the TestMeasure itself, while CharName and later ones are read from
						// one of its characteristics.
						if (rule.Element < CompositionElement.CharName)
						{
							PropertyInfo[] properties = typeof(TestMeasure).GetProperties();
							foreach (PropertyInfo property in properties)
							{
								ElementType elementType = property.GetElementType();
								if (elementType != null)
								{
									if (elementType.Element == rule.Element)
									{
										output = (string) property.GetValue(aMeasure, null);
										break;
									}
								}
							}
						}
						else
						{
							PropertyInfo[] properties = typeof(CharacteristicMeasure).GetProperties();
							foreach (PropertyInfo property in properties)
							{
								ElementType elementType = property.GetElementType();

								if (elementType != null)
								{
									if (elementType.Element == rule.Element)
									{
										// Index 0 reads the first characteristic, so the list must
										// not be empty. Index 1 gives empty output when there is
										// no second characteristic, and any other index always
										// gives empty output.
										switch (rule.CharacteristicIndex)
										{
											case 0:
												output = (string)property.GetValue(aMeasure.CharacteristicsList[0], null);
												break;
											case 1:
												if (aMeasure.CharacteristicsList.Count > 1)
													output = (string)property.GetValue(aMeasure.CharacteristicsList[1], null);
												break;
										}
										break;
									}
								}
							}
						}
						break;
					case RuleType.Constant:
						// A constant whose enum field has no ElementCode adds nothing.
						ElementCode elementCode = rule.Constant.GetElementCode();

						if (elementCode != null)
							output = elementCode.Value;
						
						break;
				}

				composition += output;
			}

			// GetElementCode returns null for a field without ElementCode, so the terminator's
			// enum value must carry one.
			composition += rulesetOverride.Terminator.GetElementCode().Value;

			// Each of + ^ % ~ ( ) { } is wrapped in braces so SendKeys types it literally. For
			// example, "+0.05" becomes "{+}0.05".
			return Regex.Replace(composition, "[" + Regex.Escape("+^%~()" + @"{}") + "]", "{$0}");
		}

		// Private methods - Events handling 
		private void handleMeasureAvailable()
		{
			// Takes the newest measure and drops those queued while output was disabled. SendWait
			// blocks until the keystrokes have been processed.
			while (measureHandler.MeasureList.Count > 1)
				measureHandler.MeasureList.Dequeue();
			string outputString = Compose(measureHandler.MeasureList.Dequeue());
			SendKeys.SendWait(outputString);
		}
	}
}
