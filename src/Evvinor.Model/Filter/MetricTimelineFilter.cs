using System;

namespace Evvinor.Model.Filter
{
	/// <summary>
	/// Filtro para métricas de tipo MetricTimeline
	/// </summary>
	public class MetricTimelineFilter : BasicSubordinateFilter
	{
		#region Public-Properties
		/// <summary>
		/// Data inicial do intervalo de métricas
		/// </summary>
		public DateTime? StartTimeUtc { get; set; } = null;

		/// <summary>
		/// Data final do intervalo de métricas
		/// </summary>
		public DateTime? EndTimeUtc { get; set; } = null;
		/// <summary>
		/// Período da métrica em minutos
		/// </summary>
		public int? PeriodMinutes { get; set; } = null;

		#endregion Public-Properties
	}
}
