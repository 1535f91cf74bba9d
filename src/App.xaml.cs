using System.Windows;
using DuoSerialKeyboardEmulator.Data;
using DuoSerialKeyboardEmulator.Model;
using DuoSerialKeyboardEmulator.View;

namespace DuoSerialKeyboardEmulator
{
	/// <summary>
	/// Creates the program's objects in the order their constructors need them and shows the main
	/// window.
	/// </summary>
	public partial class App : Application
	{
		private void	handleStartup(object sender, StartupEventArgs args)
		{
			DataHandler dataHandler = new DataHandler();
			SerialReceiver receiver = new SerialReceiver(dataHandler);
			MeasureHandler measureHandler = new MeasureHandler(receiver);
			KeyboardComposer composer = new KeyboardComposer(dataHandler, measureHandler);
			NavigationHandler navigationHandler = new NavigationHandler(receiver, measureHandler, dataHandler, composer);

			CompositionConfigurationView.Instance.DataContext = navigationHandler.CompositionViewModel;

			// The configuration window is created first, so the main window is named explicitly:
			// closing it ends the program.
			MainWindow = new View.MainWindow();
			MainWindow.DataContext = navigationHandler.MainWindowViewModel;
			MainWindow.Show();
		}
	}
}
