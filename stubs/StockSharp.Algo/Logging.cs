// Stands in for the trading library's logging, written from this program's calls.
namespace StockSharp.Logging
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;

	public class LogMessage
	{
		public LogMessage(ILogSource source, DateTime time, string message)
		{
			Source = source;
			Time = time;
			Message = message;
		}

		public ILogSource Source { get; }
		public DateTime Time { get; }
		public string Message { get; }
	}

	public interface ILogSource
	{
		string Name { get; }
		event Action<LogMessage> Log;
	}

	public interface ILogListener
	{
		void WriteMessage(LogMessage message);
	}

	public class LogManager
	{
		public LogManager()
		{
			Sources.CollectionChanged += (sender, e) => e.NewItems?.OfType<ILogSource>().ToList()
				.ForEach(source => source.Log += message => Listeners.ForEach(listener => listener.WriteMessage(message)));
		}

		public List<ILogListener> Listeners { get; } = new List<ILogListener>();
		public ObservableCollection<ILogSource> Sources { get; } = new ObservableCollection<ILogSource>();
	}
}
