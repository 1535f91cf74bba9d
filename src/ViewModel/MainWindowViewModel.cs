using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Windows;
using DuoSerialKeyboardEmulator.Model;
using DuoSerialKeyboardEmulator.Helpers;
using DuoSerialKeyboardEmulator.Data;

namespace DuoSerialKeyboardEmulator.ViewModel
{
    /// <summary>
    /// Binds the port settings, the ruleset choice and the output switch to the window. The state
    /// itself is kept in DataHandler, SerialReceiver and MeasureHandler.
    /// </summary>
    public class MainWindowViewModel : INotifyPropertyChanged
    {
        #region Fields

        private DataHandler dataHandler;
        private SerialReceiver serialReceiver;
        private MeasureHandler measureHandler;
        private KeyboardComposer keyboardComposer;
        private string selectedComPort;
        private int selectedBaudRate;
        private Parity selectedParity;
        private StopBits selectedStopBits;
        private int selectedDataBits;
        private ObservableDictionary<int, string> rulesetList;
        private int selectedRuleset;
        private string outputTitle;

        #endregion

        #region Events

        /// <summary>
        /// Delegate for the OpenConfig event.
        /// </summary>
        /// <param name="sender"></param>
        public delegate void OpenConfigHandler(object sender);

        /// <summary>
        /// Requests that the configuration be opened.
        /// </summary>
        public event OpenConfigHandler OpenConfig;

        protected virtual void OnOpenConfig()
        {
            // With no subscriber the event is null and nothing happens.
            OpenConfig?.Invoke(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the label for the connection status.
        /// </summary>
        public string StatusLabel
        {
            // Read live from serialReceiver on each get. The ConnectionStatusChanged handler in
            // the constructor raises this and StatusColor so the view refreshes both.
            get { return serialReceiver.IsConnected ? "Open" : "Closed"; }
        }

        /// <summary>
        /// Get the color for the connection status.
        /// </summary>
        public string StatusColor
        {
            get { return serialReceiver.IsConnected ? "ForestGreen" : "Firebrick"; }
        }

        /// <summary>
        /// Get a list of the available COM ports.
        /// </summary>
        public List<string> AvailableComPorts
        {
            get { return SerialPort.GetPortNames().ToList(); }
        }

        /// <summary>
        /// Get a list of the available baud rates.
        /// </summary>
        public List<int> BaudRateList
        {
            get { return new List<int> { 75, 110, 300, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 }; }
        }

        /// <summary>
        /// Get a list of options for Parity.
        /// </summary>
        public List<Parity> ParityList
        {
            get { return Enum.GetValues(typeof(Parity)).Cast<Parity>().ToList(); }
        }

        /// <summary>
        /// Get a list of options for StopBits.
        /// </summary>
        public List<StopBits> StopBitsList
        {
            // StopBits.None is left out because SerialPort rejects it as a StopBits value.
            get { return Enum.GetValues(typeof(StopBits)).Cast<StopBits>().Where(aStopBits => aStopBits != StopBits.None).ToList(); }
        }

        /// <summary>
        /// Get a list of options for DataBits.
        /// </summary>
        public List<int> DataBitsList
        {
            get { return new List<int> { 5, 6, 7, 8 }; }
        }

        /// <summary>
        /// Set or get the selected port.
        /// </summary>
        public string SelectedComPort
        {
            get { return selectedComPort; }
            set
            {
                selectedComPort = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set or get the selected baud rate.
        /// </summary>
        public int SelectedBaudRate
        {
            get { return selectedBaudRate; }
            set
            {
                selectedBaudRate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set or get the selected parity.
        /// </summary>
        public Parity SelectedParity
        {
            get { return selectedParity; }
            set
            {
                selectedParity = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set or get the selected stop bits.
        /// </summary>
        public StopBits SelectedStopBits
        {
            get { return selectedStopBits; }
            set
            {
                selectedStopBits = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set or get the selected data bits.
        /// </summary>
        public int SelectedDataBits
        {
            get { return selectedDataBits; }
            set
            {
                selectedDataBits = value;
                OnPropertyChanged();
            }
        }

        public bool OutputEnabled
        {
            get { return measureHandler.OutputEnabled; }
            set
            {
                measureHandler.OutputEnabled = value;
                // The labels derive from measureHandler's flag, so they are re-read after it
                // changes.
                OnPropertyChanged("OutputStatusLabel");
                OnPropertyChanged("OutputStatusColor");
            }
        }

        public string OutputStatusLabel
        {
            get { return OutputEnabled ? "Output enabled" : "Output disabled"; }
        }

        public string OutputStatusColor
        {
            get { return OutputEnabled ? "ForestGreen" : "Firebrick"; }
        }

        public ObservableDictionary<int, string> RulesetList
        {
            get { return rulesetList; }
        }

        public int SelectedRuleset
        {
            get { return selectedRuleset; }
            set
            {
                selectedRuleset = value;
                OnPropertyChanged();
                // Runs on every set, including when the view assigns the same id again, and always
                // sends a new Status to dataHandler.
                changeRuleset();
            }
        }

        public string OutputTitle
        {
            get { return outputTitle; }
            set
            {
                outputTitle = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<string> DataHistory { get; set; }

        public DelegateCommand ReconnectCommand { get; set; }

        public DelegateCommand RefreshCommand { get; set; }

        public DelegateCommand OpenConfigurationCommand { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Create a new ViewModel
        /// </summary>
        /// <param name="aDataHandler">DataHandler instance to use.</param>
        /// <param name="aReceiver">SerialReceiver instance to use.</param>
        /// <param name="aMeasureHandler">MeasureHandler instance to use.</param>
        /// <param name="aComposer">KeyboardComposer instance to use.</param>
        public MainWindowViewModel(DataHandler aDataHandler, SerialReceiver aReceiver, MeasureHandler aMeasureHandler, KeyboardComposer aComposer)
        {
            OutputTitle = "Duo Serial Receiver -" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Set up the dataHandler.
            dataHandler = aDataHandler;
            // dataHandler must be assigned before ActiveSettings and the ruleset list are read
            // further down.
            dataHandler.RulesetListUpdated += handleRulesetListUpdated;
            dataHandler.StatusUpdated += handleStatusUpdated;

            // Set up the serialReceiver.
            serialReceiver = aReceiver;
            serialReceiver.DataReceived += handleDataReceived;
            serialReceiver.ConnectionStatusChanged += delegate {
                OnPropertyChanged("StatusLabel");
                OnPropertyChanged("StatusColor");
            };

            // Store measureHandler instance;
            measureHandler = aMeasureHandler;

            // Store keyboardComposer instance.
            keyboardComposer = aComposer;

            // Load default settings.
            SelectedComPort = dataHandler.ActiveSettings.ComPort;
            // These go through the property setters, so each raises PropertyChanged. Nothing is
            // listening yet at this point.
            SelectedBaudRate = dataHandler.ActiveSettings.BaudRate;
            SelectedParity = dataHandler.ActiveSettings.Parity;
            SelectedStopBits = dataHandler.ActiveSettings.StopBits;
            SelectedDataBits = dataHandler.ActiveSettings.DataBits;

            // Load the ruleset list.
            reloadRulesets();

            // Create a data history collection.
            DataHistory = new ObservableCollection<string>();
            
            // Create commands.
            ReconnectCommand = new DelegateCommand(reconnect);
            RefreshCommand = new DelegateCommand(refresh);
            OpenConfigurationCommand = new DelegateCommand(openConfiguration);
        }

        #endregion

        #region Command Actions

        /// <summary>
        /// Only passes the chosen settings to dataHandler; this view model does not open or close
        /// the port itself.
        /// </summary>
        private void reconnect(object param)
        {
            saveSettings();
        }

        private void refresh(object param)
        {
            handleSerialPortListChanged();
        }

        private void saveSettings()
        {
            // A fresh Settings is built from the current selections, not a copy of ActiveSettings.
            Settings settings = new Settings();
            settings.ComPort = SelectedComPort;
            settings.BaudRate = SelectedBaudRate;
            settings.Parity = SelectedParity;
            settings.StopBits = SelectedStopBits;
            settings.DataBits = SelectedDataBits;

            dataHandler.UpdateSettings(settings);
        }

        private void changeRuleset()
        {
            Status newStatus = new Status();
            // Only ActiveRulesetId is filled in; the other Status members keep their defaults.
            newStatus.ActiveRulesetId = SelectedRuleset;
            dataHandler.UpdateStatus(newStatus);
        }

        private void reloadRulesets()
        {
            // Ensure the collection exists, then (re)fill it.
            if (rulesetList == null)
            {
                rulesetList = new ObservableDictionary<int, string>();
            }
            else
            {
                // Cleared in place rather than replaced because RulesetList has no setter and
                // raises no change. The view stays bound to this one instance.
                RulesetList.Clear();
            }
            foreach (CompositionRuleset r in dataHandler.RulesetList)
            {
                RulesetList.Add(r.Id, r.Name);
            }

            // Update the selected dropdown item.
            selectedRuleset = dataHandler.ActiveRuleset.Id;
            OnPropertyChanged("SelectedRuleset");
        }

        private void openConfiguration(object param)
        {
            OnOpenConfig();
        }

        #endregion

        #region Event Handlers

        private void handleRulesetListUpdated()
        {
            reloadRulesets();
        }

        private void handleStatusUpdated()
        {
            // Sets the field, not the property, so changeRuleset is not called. That would send
            // the same id back through UpdateStatus and raise StatusUpdated again.
            selectedRuleset = dataHandler.ActiveStatus.ActiveRulesetId;
            OnPropertyChanged("SelectedRuleset");
        }

        private void handleSerialPortListChanged()
        {
            SerialPort.GetPortNames();
            // AvailableComPorts builds a fresh list on each read, so this notification makes the
            // view fetch the current port names.
            OnPropertyChanged("AvailableComPorts");
            // With no ports left, FirstOrDefault gives null, so the selection becomes empty.
            if (!AvailableComPorts.Any(aPort => aPort == selectedComPort))
            {
                // The selected port is no longer available.
                SelectedComPort = AvailableComPorts.FirstOrDefault();
            }
        }

        private void handleDataReceived(string data)
        {
            Console.WriteLine("Received " + data);
            // DataReceived may be raised off the UI thread. Invoke runs the insert on the
            // dispatcher thread, because WPF does not allow a bound ObservableCollection to be
            // changed from another thread, and it blocks until the insert is done.
            Application.Current.Dispatcher.Invoke(new Action(() => {
                // Insert the latest received item at the start of the list.
                DataHistory.Insert(0, data);
            }));
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Property changed event to listen for.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// OnPropertyChanged event to trigger the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the modified property.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // When called from a setter with no argument, CallerMemberName supplies that
            // property's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
