using DuoSerialKeyboardEmulator.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Timers;
using System.IO.Ports;

namespace DuoSerialKeyboardEmulator.Model
{
	/// <summary>
	/// Owns the serial port and reopens it on a timer. Fragments are joined into one message, and a
	/// message ends after a period of silence.
	/// </summary>
	public class SerialReceiver
	{
		// Reference to data handler
		private DataHandler dataHandler;

		// Max time interval between buffer concatenations
		long concatTimeLimit;

		// Private members
		private SerialPort duoSerialPort;
		/// <summary>
		/// Retries Open every 2 s until an attempt succeeds.
		/// </summary>
		private Timer connectionTimer;
		/// <summary>
		/// One-shot 500 ms timer, restarted by every new chunk, so a message is raised only after
		/// 500 ms with no data.
		/// </summary>
		private Timer completionTimer;

		// Receival time
		private long receivalTime;

		// Buffer for incoming data
		private List<byte> currentBuffer;

		// Connected port state
		private bool isConnected;

		// Implementation of DataReceived event
		public delegate void DataReceivedHandler(string args);
		public event DataReceivedHandler DataReceived;

		protected virtual void OnDataReceived(string args)
		{
			if (DataReceived != null)
				DataReceived(args);
		}

		// Implementation of ConnectionStatusChanged event
		public delegate void ConnectionStatusChangedHandler();
		public event ConnectionStatusChangedHandler ConnectionStatusChanged;

		protected virtual void OnConnectionStatusChanged()
		{
			if (ConnectionStatusChanged != null)
				ConnectionStatusChanged();
		}

		public bool IsConnected
		{
			get
			{
				return isConnected;
			}
			set
			{
				isConnected = value;
				OnConnectionStatusChanged();
			}
		}

		// Constructor
		public SerialReceiver(DataHandler aDataHandler)
		{
			// Initialize data handler
			dataHandler = aDataHandler;
			// New settings rebuild the port with the new parameters.
			dataHandler.SettingsUpdated += new DataHandler.SettingsUpdatedHandler(restartConnection);

			// Initialize data concatenation timeout
			concatTimeLimit = TimeSpan.FromMilliseconds(500d).Ticks;

			// Initialize port reference
			duoSerialPort = null;

			// Initialize reconnect timer
			connectionTimer = new Timer(2000d);
			connectionTimer.Elapsed += new ElapsedEventHandler(reopenConnection);

			// Initialize completion timer
			completionTimer = new Timer(500d);
			// AutoReset is off so each silence delivers the buffer exactly once.
			completionTimer.AutoReset = false;
			completionTimer.Elapsed += new ElapsedEventHandler(confirmData);

			// Initialize buffer
			receivalTime = 0;
			currentBuffer = new List<byte>();

			// Initialize connection state
			IsConnected = false;

			// Open the connection
			restartConnection();
		}

		// Private methods
		private void	restartConnection()
		{
			// Close the port if previously opened
			if (duoSerialPort != null)
			{
				// Handlers are detached before Close so the disposed port no longer calls into
				// this object.
				duoSerialPort.DataReceived -= new SerialDataReceivedEventHandler(handleSerialData);
				duoSerialPort.ErrorReceived -= new SerialErrorReceivedEventHandler(handleSerialError);
				duoSerialPort.Close();
				duoSerialPort.Dispose();

				IsConnected = false;
			}

			// Open the port
			duoSerialPort = new SerialPort(dataHandler.ActiveSettings.ComPort);
			duoSerialPort.DtrEnable = true;
			duoSerialPort.BaudRate = dataHandler.ActiveSettings.BaudRate;
			duoSerialPort.Parity = dataHandler.ActiveSettings.Parity;
			duoSerialPort.DataBits = dataHandler.ActiveSettings.DataBits;
			duoSerialPort.StopBits = dataHandler.ActiveSettings.StopBits;
			duoSerialPort.Handshake = dataHandler.ActiveSettings.Handshake;
			// Latin-1 maps every byte to one char, matching the decoding in confirmData.
			duoSerialPort.Encoding = Encoding.GetEncoding("iso-8859-1");
			duoSerialPort.DataReceived += new SerialDataReceivedEventHandler(handleSerialData);
			duoSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(handleSerialError);
			// Opening is left to the timer, so the first attempt happens 2 s after a restart.
			connectionTimer.Start();
		}

		// Private methods - Events handling
		private void reopenConnection(object sender, ElapsedEventArgs args)
		{
			try
			{
				duoSerialPort.Open();
				IsConnected = true;
				Console.WriteLine("Serial port opened");

				// Stopping after success ends the retries; after a failure the timer keeps firing.
				if (connectionTimer.Enabled)
					connectionTimer.Stop();
			}
			catch (Exception e)
			{
				Console.WriteLine("Serial port opening error! " + e.ToString());
				IsConnected = false;
			}
		}

		private void handleSerialData(object sender, SerialDataReceivedEventArgs args)
		{
			// Stop the confirmation timer
			if (completionTimer.Enabled)
				completionTimer.Stop();

			// Set the receival time (in ms)
			long currentTime = DateTime.Now.Ticks;

			// If the received data arrived after the concat time limit, clear the buffer before appending data
			Console.WriteLine("More data to add in the buffer at " + currentTime.ToString() + " vs " + receivalTime.ToString());
			// Ticks are 100 ns, so 500 ms is 5,000,000 ticks, the completion timer's interval. A
			// chunk arriving later than that after the previous one starts a fresh buffer.
			if (currentTime - receivalTime > concatTimeLimit)
			{
				Console.WriteLine("Reinitializing");
				lock (currentBuffer)
					currentBuffer.Clear();
			}
			else
			{
				Console.WriteLine("Appending");
			}

			// Transfer incoming data to receiving buffer
			int receivedDataLength = duoSerialPort.BytesToRead;
			byte[] incomingData = new byte[receivedDataLength];
			// Reads only the bytes available now; later bytes raise another DataReceived.
			duoSerialPort.Read(incomingData, 0, receivedDataLength);

			// Append the next data to the current buffer
			lock (currentBuffer)
				currentBuffer.AddRange(incomingData);

			// Update the validation time
			receivalTime = DateTime.Now.Ticks;

			Console.WriteLine("Buffer size is now " + currentBuffer.Count.ToString());
			Console.WriteLine("Receival time updated " + receivalTime.ToString());

			// Restart the confirmation timer
			completionTimer.Start();
		}

		private void confirmData(object sender, ElapsedEventArgs args)
		{
			// Parse the contents as string
			Console.WriteLine("Full data received, sending");
			// Runs on a timer thread, so the buffer is read under its lock. The buffer is not
			// cleared here but when the next chunk arrives after the gap.
			string parsedData;
			lock (currentBuffer)
				parsedData = Encoding.GetEncoding("iso-8859-1").GetString(currentBuffer.ToArray());

			// Raise the data received event
			OnDataReceived(parsedData);
		}

		private void handleSerialError(object sender, SerialErrorReceivedEventArgs args)
		{
			// Only flags the port as disconnected; the port is rebuilt only by restartConnection.
			IsConnected = false;
		}
	}
}
