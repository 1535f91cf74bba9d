/*
 * Checks, one rule per test, how ruleset text is parsed and written back, how semicolon-and-hash
 * records decode when short or unparsable, what composing gives for an absent characteristic, and
 * that stored rows and database statements report failure with a return value. Only the last test
 * opens a database, a temporary file of its own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DuoSerialKeyboardEmulator.Data;
using DuoSerialKeyboardEmulator.Data.Serializer;
using DuoSerialKeyboardEmulator.Helpers;
using DuoSerialKeyboardEmulator.Model;
using Xunit;

namespace DuoSerialKeyboardEmulator.Tests
{
	/// <summary>
	/// The rules the workflows rest on: ruleset text, record decoding, composition and stored rows.
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// Runs the stores' statement helpers on a database file of its own.
		/// </summary>
		private class Store : GeneralSerializer
		{
			/// <summary>
			/// Points the inherited connection string at the given file, so statements never reach
			/// the program's own stores.
			/// </summary>
			public Store(string aFile)
			{
				databaseConnectionString = "Data Source = " + aFile + "; Version = 3;";
			}

			/// <summary>
			/// These wrappers only expose the protected helpers; the test expects NonQuery to give
			/// 0 for a table creation and -1 on failure, and the two bool helpers false on failure.
			/// </summary>
			public int	NonQuery(string aQuery) => executeNonQuery(aQuery);
			public bool	Parametrized(string aQuery, params object[] aValues) => performParametrizedQuery(aQuery, aValues);
			public bool	Update(string aQuery, params object[] aValues) => performUpdateQuery(aQuery, aValues);
		}

		/// <summary>
		/// One characteristic of ten semicolon-separated fields; tests append it after a '#' and
		/// alter single fields of it.
		/// </summary>
		private const string Characteristic = "D1;12.3456;mm;G;12.3;0.05;-0.05;0.03;-0.03;3";

		public RuleTests()
		{
			// Fixed culture so parsed decimals and N3 texts match the expected strings; xUnit runs
			// this before every test.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}

		[Fact]
		public void	RulesetTextIsParsedAndWrittenBack()
		{
			CompositionRuleset ruleset = new CompositionRuleset();

			// Number tags map to zero-based indices, so {Name 2} becomes index 1; unknown names, a
			// space before the brace and misspelled tags all stay literal text.
			ruleset.ParseRuleset("a{Name 2}{Name #}{Tabulation}b {x}{Value }{Valu 1}");

			Assert.Equal(new[] { "Literal a", "Variable CharName 1", "Variable CharName 0", "Constant Tabulation", "Literal b ", "Literal {x}", "Literal {Value }", "Literal {Valu 1}" },
				ruleset.GetRuleList().Select(aRule => aRule.Type + " " + (aRule.Type == RuleType.Literal ? aRule.LiteralValue : aRule.Type == RuleType.Constant ? aRule.Constant.ToString() : aRule.Element + " " + aRule.CharacteristicIndex)));
			// A "#" tag keeps index 0 and is written back as characteristic 1.
			Assert.Equal("a{Name 2}{Name 1}{Tabulation}b {x}{Value }{Valu 1}", ruleset.GetDescriptiveRuleset());
		}

		[Theory]
		[InlineData("G", "OK")]
		[InlineData("R", "NOK")]
		[InlineData("T", "OK +/-")]
		[InlineData("NV", "Invalid")]
		[InlineData("X", "Invalid")]
		public void	TestOutcomeCodesAreDecoded(string aCode, string aOutcome)
		{
			// The fourth header field holds the test outcome code; NV and any unknown code both
			// read as Invalid.
			Assert.Equal(aOutcome, new TestMeasure("2026-12-13 10:20:30;T;O;" + aCode + "#" + Characteristic).MeasureOutcome);
		}

		[Theory]
		[InlineData("G", "OK")]
		[InlineData("R+", "NOK+")]
		[InlineData("R-", "NOK-")]
		[InlineData("T+", "OK+")]
		[InlineData("T-", "OK-")]
		[InlineData("NV", "Invalid")]
		[InlineData("X", "Invalid")]
		public void	CharacteristicOutcomeCodesAreDecoded(string aCode, string aOutcome)
		{
			// Only the characteristic's fourth field is swapped, so its sign suffix decides the
			// outcome while the header keeps G.
			Assert.Equal(aOutcome, new TestMeasure("2026-12-13;T;O;G#" + Characteristic.Replace(";G;", ";" + aCode + ";")).CharacteristicsList[0].MeasureOutcome);
		}

		[Fact]
		public void	IncompleteRecordsDecodeWhatTheyCan()
		{
			// A short header is skipped but its characteristic is read.
			TestMeasure shortHeader = new TestMeasure("T;O;G#" + Characteristic);
			// Three header fields are too few, so the test name stays null and the outcome
			// Invalid.
			Assert.Null(shortHeader.TestName);
			Assert.Equal("Invalid", shortHeader.MeasureOutcome);
			Assert.Equal("D1", shortHeader.CharacteristicsList.Single().CharacteristicName);

			// A full header with code G still reads Invalid when no characteristic follows it.
			TestMeasure noCharacteristic = new TestMeasure("2026-12-13;T;O;G");
			Assert.Empty(noCharacteristic.CharacteristicsList);
			Assert.Equal("Invalid", noCharacteristic.MeasureOutcome);

			// A characteristic with fewer than ten fields stays not available.
			CharacteristicMeasure shortCharacteristic = new TestMeasure("2026-12-13;T;O;G#D1;1;mm;G").CharacteristicsList.Single();
			Assert.Equal(new[] { null, "Invalid" }, new[] { shortCharacteristic.CharacteristicName, shortCharacteristic.MeasureOutcome });

			Assert.Equal(2, new TestMeasure("2026-12-13;T;O;G#" + Characteristic + "#" + Characteristic).CharacteristicsList.Count);
		}

		[Fact]
		public void	UnparsableNumbersFallBack()
		{
			CharacteristicMeasure measure = new TestMeasure("2026-12-13;T;O;G#D1;x;mm;G;x;x;x;x;x;x").CharacteristicsList.Single();

			// Positive limit and trend fall back to float.MaxValue, the value, nominal and
			// negative side to float.MinValue, each shown with three decimals.
			Assert.Equal(new[] { float.MinValue.ToString("N3"), float.MinValue.ToString("N3"), float.MaxValue.ToString("N3"), float.MinValue.ToString("N3"), float.MaxValue.ToString("N3"), float.MinValue.ToString("N3") },
				new[] { measure.FinalValue, measure.NominalValue, measure.PositiveLimit, measure.NegativeLimit, measure.PositiveTrend, measure.NegativeTrend });
		}

		[Fact]
		public void	SecondCharacteristicOfAOneCharacteristicRecordIsEmpty()
		{
			DataHandler dataHandler = new DataHandler();
			KeyboardComposer composer = new KeyboardComposer(dataHandler, new MeasureHandler(new SerialReceiver(dataHandler)));
			CompositionRuleset ruleset = new CompositionRuleset();
			// With terminator None the text is the rules alone: D1, then nothing for
			// characteristic 2's name and value.
			ruleset.ParseRuleset("{Name 1}|{Name 2}|{Value 2}|");
			ruleset.Terminator = CompositionTerminator.None;

			Assert.Equal("D1|||", composer.Compose(new TestMeasure("2026-12-13;T;O;G#" + Characteristic), ruleset));
		}

		[Fact]
		public void	StoredRowsThatAreShortOrUnparsableAreRefused()
		{
			List<object> row(params object[] aValues) => aValues.ToList();

			// Six values are too few for Settings, and seven are refused when the third is not a
			// number.
			Assert.False(new Settings().LoadFromRecord(row(0, "COM1", 9600, 0, 1, 8)));
			Assert.False(new Settings().LoadFromRecord(row(0, "COM1", "fast", 0, 1, 8, 0)));
			// Status refuses a lone value and a non-numeric second one.
			Assert.False(new Status().LoadFromRecord(row(0)));
			Assert.False(new Status().LoadFromRecord(row(0, "x")));
			// A rule needs seven values and a number as its third.
			Assert.False(new CompositionRule().LoadFromRecord(row(1, 1, 0, "a", 0, 0)));
			Assert.False(new CompositionRule().LoadFromRecord(row(1, 1, "x", "a", 0, 0, 0)));
		}

		[Fact]
		public void	FailedStatementsAreReportedAsFailures()
		{
			string file = Path.GetTempFileName();
			Store store = new Store(file);
			Assert.Equal(0, store.NonQuery("CREATE TABLE t (id INTEGER PRIMARY KEY)"));
			Assert.True(store.Parametrized("INSERT INTO t VALUES (@id)", 1));
			Assert.True(store.Parametrized("INSERT INTO t VALUES (@id)", 2));

			// Each statement below breaks the table's key or recreates it.
			Assert.False(store.Parametrized("INSERT INTO t VALUES (@id)", 1));
			// Ids 1 and 2 both exist, so moving one onto the other breaks the key whichever value
			// binds to which parameter.
			Assert.False(store.Update("UPDATE t SET id=@newId WHERE id=@id", 2, 1));
			Assert.Equal(-1, store.NonQuery("CREATE TABLE t (id INTEGER PRIMARY KEY)"));
			File.Delete(file);
		}
	}
}
