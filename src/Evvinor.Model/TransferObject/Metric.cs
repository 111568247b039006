/*
 * Carries one named metric with a decimal value and optional minimum, maximum, alarm, warning and
 * ok values, and inherits memberwise cloning from the base entity class.
 */
using Evvinor.Model.Entity.Basic;
using Evvinor.Model.Entity.Contract;

namespace Evvinor.Model.TransferObject
{
	public sealed class Metric : Entity.Basic.Entity, IEntity, IObject
	{
		#region Properties
		public long ID { get; set; }

		public string Name { get; set; }

		public decimal Value { get; set; }

		/// <summary>
		/// These five values are nullable, so each may be absent.
		/// </summary>
		public decimal? MinimumValue { get; set; }

		public decimal? MaximumValue { get; set; }

		public decimal? AlarmValue { get; set; }

		public decimal? WarningValue { get; set; }

		public decimal? OkValue { get; set; }

		#endregion Public-Properties
	}
}
