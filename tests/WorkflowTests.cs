/*
 * Drives the program end to end through its view models and handlers, starting each test with the
 * settings and ruleset databases deleted. TestReceiver raises a record straight into the
 * receiver's event, from which MeasureHandler queues it and KeyboardComposer composes it with the
 * active ruleset. Persistence is checked by building a second DataHandler, which reads back what
 * the first one saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using DuoSerialKeyboardEmulator.Data;
using DuoSerialKeyboardEmulator.Helpers;
using DuoSerialKeyboardEmulator.Model;
using DuoSerialKeyboardEmulator.ViewModel;
using Xunit;

namespace DuoSerialKeyboardEmulator.Tests
{
	/// <summary>
	/// Raises a received record as the port's completion timer would.
	/// </summary>
	public class TestReceiver : SerialReceiver
	{
		public TestReceiver(DataHandler aDataHandler) : base(aDataHandler) { }

		public void	Receive(string aData)
		{
			// Subscribers get aData exactly as given, so header and characteristics must already
			// be joined with ';' and '#'.
			OnDataReceived(aData);
		}
	}

	/// <summary>
	/// One test for each thing the program does, each from a fresh start, with the objects joined
	/// as App joins them.
	/// </summary>
	public class WorkflowTests
	{
		/// <summary>
		/// Two characteristics, D1 with code G and D2 with R+, under header code G; the '+' in the
		/// test name checks how typed output escapes it.
		/// </summary>
		public const string TwoCharacteristicRecord = "2026-12-13 10:20:30;Bore+Shaft;Anna;G#D1;12.3456;mm;G;12.3;0.05;-0.05;0.03;-0.03;3#D2;7.5;mm;R+;7.4;0.05;-0.05;0.03;-0.03;2";

		private DataHandler dataHandler;
		private TestReceiver receiver;
		private MeasureHandler measureHandler;
		private KeyboardComposer composer;
		private NavigationHandler navigationHandler;

		/// <summary>
		/// xUnit makes a new instance for every test, so deleting both database files here gives
		/// each test the first-start state.
		/// </summary>
		public WorkflowTests()
		{
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Cyrino\DuoSerialKeyboardEmulator\");
			File.Delete(folder + "SettingsDatabase.sqlite");
			File.Delete(folder + "RulesetDatabase.sqlite");
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		}

		// The main window's view model inserts received records through WPF's dispatcher, which
		// Mono lacks, so it may listen to a receiver of its own.
		private void	start(bool aViewModelsOnReceiver = true)
		{
			// Created in App's order, since each constructor takes objects made before it.
			dataHandler = new DataHandler();
			receiver = new TestReceiver(dataHandler);
			measureHandler = new MeasureHandler(receiver);
			composer = new KeyboardComposer(dataHandler, measureHandler);
			// When aViewModelsOnReceiver is false the view models get a second receiver that
			// Receive never raises, so only MeasureHandler and the composer see records.
			navigationHandler = new NavigationHandler(aViewModelsOnReceiver ? receiver : new TestReceiver(dataHandler), measureHandler, dataHandler, composer);
		}

		private static List<string>	propertyChanges(INotifyPropertyChanged aSource)
		{
			// The returned list keeps growing as notifications fire, so callers read it after
			// acting.
			List<string> changes = new List<string>();
			aSource.PropertyChanged += (sender, args) => changes.Add(args.PropertyName);
			return changes;
		}

		[Fact]
		public void	FirstStartCreatesSettingsAndPresetRulesets()
		{
			DataHandler data = new DataHandler();

			Settings settings = data.ActiveSettings;
			Assert.Equal(new object[] { "COM1", 115200, Parity.None, StopBits.One, 8 }, new object[] { settings.ComPort, settings.BaudRate, settings.Parity, settings.StopBits, settings.DataBits });

			string standard = "{Date}#{Time}#{Test name}#{Status}#{Name 1}#{Value 1}#{MU 1}#{Name 2}#{Value 2}#{MU 2}#";
			Assert.Equal(new[] { "Excel", "Csv (,)", "Csv (;)", "Space separated" }, data.RulesetList.Select(aRuleset => aRuleset.Name));
			// The four presets share one layout and differ only in the separator put where the
			// template has '#'.
			Assert.Equal(new[] { standard.Replace("#", "{Tabulation}"), standard.Replace("#", ","), standard.Replace("#", ";"), standard.Replace("#", "{Space}") }, data.RulesetList.Select(aRuleset => aRuleset.GetDescriptiveRuleset()));
			Assert.Equal(new[] { CompositionTerminator.CarriageReturn, CompositionTerminator.NewLine, CompositionTerminator.NewLine, CompositionTerminator.NewLine }, data.RulesetList.Select(aRuleset => aRuleset.Terminator).ToArray());
			// Same, not merely equal: the active ruleset is the very list entry.
			Assert.Same(data.RulesetList[0], data.ActiveRuleset);
		}

		[Fact]
		public void	ReconnectSavesThePortSettings()
		{
			start();
			MainWindowViewModel main = navigationHandler.MainWindowViewModel;
			main.SelectedBaudRate = 9600;
			main.SelectedParity = Parity.Even;
			main.SelectedStopBits = StopBits.Two;
			// Every offered data bits value is one the port takes.
			foreach (int dataBits in main.DataBitsList)
			{
				main.SelectedDataBits = dataBits;
				main.ReconnectCommand.Execute(null);
			}
			main.SelectedDataBits = 7;

			main.ReconnectCommand.Execute(null);

			// The second DataHandler reads the database afresh, so matching values show they were
			// written, not only held in memory; the port name stays as first created.
			foreach (Settings settings in new[] { dataHandler.ActiveSettings, new DataHandler().ActiveSettings })
				Assert.Equal(new object[] { "COM1", 9600, Parity.Even, StopBits.Two, 7 }, new object[] { settings.ComPort, settings.BaudRate, settings.Parity, settings.StopBits, settings.DataBits });
		}

		[Fact]
		public void	RefreshMovesAGonePortToTheFirstOffered()
		{
			start();
			MainWindowViewModel main = navigationHandler.MainWindowViewModel;
			main.SelectedComPort = "COM_GONE";
			List<string> changes = propertyChanges(main);

			main.RefreshCommand.Execute(null);

			Assert.Contains("AvailableComPorts", changes);
			// FirstOrDefault gives null when the system reports no port, and the selection must
			// then be null too.
			Assert.Equal(SerialPort.GetPortNames().FirstOrDefault(), main.SelectedComPort);
		}

		[Fact]
		public void	LinkStateIsAnnouncedAndReported()
		{
			start();
			MainWindowViewModel main = navigationHandler.MainWindowViewModel;
			List<string> reported = new List<string>();
			// The handler reads label or colour at the moment of each event, so the list records
			// values and their order together.
			main.PropertyChanged += (sender, args) => reported.Add(args.PropertyName + "=" + (args.PropertyName == "StatusLabel" ? main.StatusLabel : main.StatusColor));

			receiver.IsConnected = true;
			receiver.IsConnected = false;

			Assert.Equal(new[] { "StatusLabel=Open", "StatusColor=ForestGreen", "StatusLabel=Closed", "StatusColor=Firebrick" }, reported);
		}

		[Fact]
		public void	SelectedRulesetBecomesAndStaysActive()
		{
			start();
			int chosen = dataHandler.RulesetList[2].Id;

			// SelectedRuleset takes the ruleset's Id, not its position; index 2 is the third
			// preset.
			navigationHandler.MainWindowViewModel.SelectedRuleset = chosen;

			Assert.Equal(chosen, dataHandler.ActiveRuleset.Id);
			Assert.Equal(chosen, new DataHandler().ActiveRuleset.Id);
		}

		[Fact]
		public void	ReceivedRecordIsDecodedQueuedAndTyped()
		{
			dataHandler = new DataHandler();
			receiver = new TestReceiver(dataHandler);
			measureHandler = new MeasureHandler(receiver);
			TestMeasure queued = null;
			// Subscribed before the composer is built, so this handler runs first and can Peek the
			// record before the composer's handler empties the queue.
			measureHandler.MeasureAvailable += () => queued = measureHandler.MeasureList.Peek();
			composer = new KeyboardComposer(dataHandler, measureHandler);

			receiver.Receive(TwoCharacteristicRecord);

			Assert.Empty(measureHandler.MeasureList);
			// Excel preset: tab separators and a carriage return, the date written day first,
			// header code G shown as OK.
			Assert.Equal("13/12/2026\t10:20:30\tBore{+}Shaft\tOK\tD1\t12.346\tmm\tD2\t7.50\tmm\t\r", composer.Compose(queued, dataHandler.RulesetList.Single(aRuleset => aRuleset.Name == "Excel")));
		}

		[Fact]
		public void	OutputOffKeepsRecordsQueued()
		{
			start(false);
			MainWindowViewModel main = navigationHandler.MainWindowViewModel;

			main.OutputEnabled = false;
			receiver.Receive(TwoCharacteristicRecord);

			Assert.Single(measureHandler.MeasureList);
			Assert.Equal(new[] { "Output disabled", "Firebrick" }, new[] { main.OutputStatusLabel, main.OutputStatusColor });

			// Output on again: the next record is typed and the one held while off is dropped.
			main.OutputEnabled = true;
			receiver.Receive(TwoCharacteristicRecord);
			Assert.Empty(measureHandler.MeasureList);
		}

		[Fact]
		public void	RulesetIsEditedPreviewedSavedAndClosed()
		{
			start();
			CompositionConfigurationViewModel editor = navigationHandler.CompositionViewModel;
			int activeId = dataHandler.ActiveRuleset.Id;

			editor.ReloadRuleset();
			Assert.Equal(dataHandler.ActiveRuleset.GetDescriptiveRuleset(), editor.RulesetText);

			List<string> changes = propertyChanges(editor);
			editor.RulesetText = "{Test name};";
			editor.AddTagCommand.Execute(editor.TagList.Single(aTag => aTag == "{Value 2}"));
			editor.SelectedTerminator = CompositionTerminator.CarriageNewLine;
			// Setting the text, appending a tag through RulesetText and changing the terminator
			// each raise Preview once, three in all.
			Assert.Equal(3, changes.Count(aName => aName == "Preview"));
			// The sample's test name is Test and its second value shows as 0.000; CarriageNewLine
			// adds \r\n.
			Assert.Equal("Test;0.000\r\n", editor.Preview);
			Assert.Single(editor.TagList, "{Date}");

			editor.RulesetName = "Edited";
			bool listRefreshed = false;
			// The main view model's list is keyed by ruleset Id, as the index check below relies
			// on.
			navigationHandler.MainWindowViewModel.RulesetList.CollectionChanged += (sender, args) => listRefreshed = true;
			// Saving raises the list's change event, so a bound view refreshes without a new
			// collection.
			editor.SaveCommand.Execute(null);

			Assert.True(listRefreshed);
			Assert.Equal("Edited", dataHandler.RulesetList.Single(aRuleset => aRuleset.Id == activeId).Name);
			Assert.Equal("Edited", navigationHandler.MainWindowViewModel.RulesetList[activeId]);
			// Read back through a fresh DataHandler: the edited ruleset keeps its Id and stays
			// active.
			CompositionRuleset reloaded = new DataHandler().ActiveRuleset;
			Assert.Equal(new object[] { activeId, "Edited", "{Test name};{Value 2}", CompositionTerminator.CarriageNewLine }, new object[] { reloaded.Id, reloaded.Name, reloaded.GetDescriptiveRuleset(), reloaded.Terminator });

			// NavigationHandler's own handler hides the WPF window, which Mono cannot create.
			CompositionConfigurationViewModel closing = new CompositionConfigurationViewModel(dataHandler, composer);
			object closed = null;
			closing.Close += sender => closed = sender;
			closing.CloseCommand.Execute(null);
			// The event passes the view model itself as sender.
			Assert.Same(closing, closed);
		}
	}
}
