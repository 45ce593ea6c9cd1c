namespace Analyzer
{
	using System.Windows;

	public partial class App : Application
	{
	}
}
