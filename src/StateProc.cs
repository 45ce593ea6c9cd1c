namespace Analyzer
{
	/// <summary>
	/// Ход отрисовки свечек: сколько обработано и сколько всего
	/// </summary>
	public class StateProc
	{
		public int CandlesCount { get; set; }

		public int CandlesCountAll { get; set; }
	}
}
