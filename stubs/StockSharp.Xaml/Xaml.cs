// Stands in for the trading library's WPF helpers and log window, written from this program's calls.
namespace Ecng.Xaml
{
	using System;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Threading;

	public static class XamlHelper
	{
		public static void GuiAsync(this DispatcherObject obj, Action action)
		{
			obj.Dispatcher.InvokeAsync(action);
		}

		/// <summary>Runs the action on the object's thread and waits for it; at once when called there.</summary>
		public static void GuiSync(this DispatcherObject obj, Action action)
		{
			obj.Dispatcher.Invoke(action);
		}

		public static void MakeHideable(this Window window)
		{
			window.Closing += HideOnClosing;
		}

		public static void DeleteHideable(this Window window)
		{
			window.Closing -= HideOnClosing;
		}

		private static void HideOnClosing(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
			((Window)sender).Hide();
		}
	}
}

namespace StockSharp.Xaml
{
	using System;
	using System.Windows;
	using System.Windows.Controls;

	using Ecng.Xaml;
	using StockSharp.Logging;

	public class EquityData
	{
		public DateTime Time { get; set; }
		public decimal Value { get; set; }
	}

	public class MonitorWindow : Window
	{
		private readonly ListBox _messages = new ListBox();

		public MonitorWindow()
		{
			Content = _messages;
		}

		public void AddMessage(LogMessage message)
		{
			_messages.Items.Add($"{message.Time}  {message.Source.Name}  {message.Message}");
		}
	}

	public class GuiLogListener : ILogListener
	{
		private readonly MonitorWindow _window;

		public GuiLogListener(MonitorWindow window)
		{
			_window = window;
		}

		public void WriteMessage(LogMessage message)
		{
			_window.GuiAsync(() => _window.AddMessage(message));
		}
	}
}
