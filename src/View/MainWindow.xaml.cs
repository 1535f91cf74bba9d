/*
 * Main window; App assigns its data context once it is created.
 */
using System.Windows;

namespace DuoSerialKeyboardEmulator.View
{
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}
	}
}
