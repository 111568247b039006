using Evvinor.Model.Entity.Contract;

namespace Evvinor.Model.Entity.Utility.Contract
{
	/// <summary>
	/// Contract para o EntityState
	/// </summary>
	/// <typeparam name="TEntity">Entidade</typeparam>
	public interface IEntityState<out TEntity> where TEntity : IEntity
	{
		/// <summary>
		/// Entidade
		/// </summary>
		TEntity Entity { get; }

		/// <summary>
		/// Entidade original
		/// </summary>
		TEntity Original { get; }
	}
}
