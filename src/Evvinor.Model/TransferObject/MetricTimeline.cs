/*
 * Holds one dated metric timeline point with minimum, average and maximum as doubles, and inherits
 * memberwise cloning from the base entity class.
 */
using Evvinor.Model.Entity.Basic;
using Evvinor.Model.Entity.Contract;
using System;

namespace Evvinor.Model.TransferObject
{
	public sealed class MetricTimeline : Evvinor.Model.Entity.Basic.Entity, IEntity, IObject
	{
		#region Properties
		public long ID { get; set; }
		public DateTime Date { get; set; }
		public double Minimum { get; set; }
		public double Average { get; set; }
		public double Maximum { get; set; }

		#endregion Public-Properties
	}
}
