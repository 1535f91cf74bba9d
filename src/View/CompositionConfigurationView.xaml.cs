using System.ComponentModel;
using System.Windows;

namespace DuoSerialKeyboardEmulator.View
{
	/// <summary>
	/// The one configuration window, shown and hidden by NavigationHandler.
	/// </summary>
	public partial class CompositionConfigurationView : Window
	{
		private static CompositionConfigurationView instance;

		public static CompositionConfigurationView Instance
		{
			get
			{
				if (instance == null)
					instance = new CompositionConfigurationView();
				return instance;
			}
		}

		private CompositionConfigurationView()
		{
			InitializeComponent();
		}

		private void	handleClosing(object sender, CancelEventArgs args)
		{
			// Closing from the title bar hides the window, so Instance can be shown again.
			args.Cancel = true;
			Hide();
		}
	}
}
