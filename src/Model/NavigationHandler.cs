/*
 * Creates the main window and composition configuration view models from shared handlers. It wires
 * their events so the configuration view is shown after ReloadRuleset is called on its view model,
 * and hidden rather than closed. Hiding keeps the single view instance, so later open requests can
 * show it again.
 */
using DuoSerialKeyboardEmulator.Data;
using DuoSerialKeyboardEmulator.View;
using DuoSerialKeyboardEmulator.ViewModel;

namespace DuoSerialKeyboardEmulator.Model
{
	public class NavigationHandler
	{
		// View Models
		public MainWindowViewModel MainWindowViewModel { get; set; }
		public CompositionConfigurationViewModel CompositionViewModel { get; set; }

		// Constructor
		public NavigationHandler(SerialReceiver aReceiver, MeasureHandler aMeasureHandler, DataHandler aDataHandler, KeyboardComposer aComposer)
		{
			MainWindowViewModel = new MainWindowViewModel(aDataHandler, aReceiver, aMeasureHandler, aComposer);
			MainWindowViewModel.OpenConfig += new MainWindowViewModel.OpenConfigHandler(openConfigurationWindow);

			CompositionViewModel = new CompositionConfigurationViewModel(aDataHandler, aComposer);
			CompositionViewModel.Close += new CompositionConfigurationViewModel.CloseHandler(closeConfigurationWindow);
		}

		// Private methods
		private void	openConfigurationWindow(object sender)
		{
			CompositionViewModel.ReloadRuleset();
			CompositionConfigurationView.Instance.Show();
		}

		private void	closeConfigurationWindow(object sender)
		{
			CompositionConfigurationView.Instance.Hide();
		}
	}
}
