/*
 * Builds a TestMeasure from each string that SerialReceiver delivers and queues it. While
 * OutputEnabled is true it raises MeasureAvailable so a subscriber can consume the queue. With
 * output off, measures pile up in the public queue until a subscriber drains it.
 */
using System;
using System.Collections.Generic;
using DuoSerialKeyboardEmulator.Data;

namespace DuoSerialKeyboardEmulator.Model
{
	public class MeasureHandler
	{
		// Reference to serial receiver
		private SerialReceiver serialReceiver;

		// Implementation of MeasureAvailable event
		public delegate void MeasureAvailableHandler();
		public event MeasureAvailableHandler MeasureAvailable;

		protected virtual void OnMeasureAvailable()
		{
			if (MeasureAvailable != null)
				MeasureAvailable();
		}

		// Output-enabling flag
		public bool OutputEnabled { get; set; }

		// Queue for received measures
		public Queue<TestMeasure> MeasureList { get; set; }

		// Constructor
		public MeasureHandler(SerialReceiver aReceiver)
		{
			serialReceiver = aReceiver;
			serialReceiver.DataReceived += new SerialReceiver.DataReceivedHandler(handleDataReceived);

			OutputEnabled = true;

			MeasureList = new Queue<TestMeasure>();
		}

		// Private methods - Events handling 
		private void	handleDataReceived(String data)
		{
			TestMeasure m = new TestMeasure(data);
			if (m != null)
			{
				MeasureList.Enqueue(m);
				// Subscribers run synchronously on whatever thread raised DataReceived.
				if (OutputEnabled)
					OnMeasureAvailable();
			}
		}
	}
}
