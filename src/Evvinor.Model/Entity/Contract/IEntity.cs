using System;

namespace Evvinor.Model.Entity.Contract
{
	/// <summary>
	/// Interface para entidades identificadas por ID
	/// </summary>
	public interface IEntity : IObject 
	{
		/// <summary>
		/// Sorting always adds this ID property as a tiebreaker, so entities must expose it under
		/// that exact name.
		/// </summary>
		long ID { get; set; }
	}

	/// <summary>
	/// Interface para entidades versionadas por data e hora
	/// </summary>
	public interface IVersionedEntity : IEntity 
	{
		DateTime Timestamp { get; set; }
	}
}
