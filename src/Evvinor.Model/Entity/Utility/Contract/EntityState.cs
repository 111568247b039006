using Evvinor.Model.Entity.Contract;

namespace Evvinor.Model.Entity.Utility.Contract
{
	/// <summary>
	/// Classse base para manter o estado da entidade
	/// </summary>
	/// <typeparam name="TEntity">Tipo da entidade</typeparam>
	public class EntityState<TEntity> : IEntityState<TEntity> where TEntity : IEntity
	{
		#region Properties

		/// <summary>
		/// The current entity; Original is null when the one-argument constructor is used.
		/// </summary>
		public TEntity Entity { get; }

		public TEntity Original { get; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Construtor do EntityState
		/// </summary>
		/// <param name="entity">Entidade</param>
		public EntityState(TEntity entity) => this.Entity = entity;

		/// <summary>
		/// Construtor da EntityState
		/// </summary>
		/// <param name="entity">Entidade</param>
		/// <param name="original">Entidade original</param>
		public EntityState(TEntity entity, TEntity original) : this(entity) => this.Original = original;

		#endregion Constructors
	}
}
