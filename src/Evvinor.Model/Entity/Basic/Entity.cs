namespace Evvinor.Model.Entity.Basic
{
	/// <summary>
	/// Classe base para todas as entidades
	/// Não requer implementação de nenhuma interface que força a implementação de propriedades
	/// </summary>
	public abstract class Entity 
	{
		/// <summary>
		/// Método para clonar a entidade
		/// </summary>
		/// <typeparam name="TEntity">Tipo da entidade</typeparam>
		/// <returns>Retorna a instância clonada</returns>
		public TEntity Clone<TEntity>()
		{
			// Shallow copy: reference-typed members are shared with the source; a TEntity that is
			// not this type throws InvalidCastException.
			return (TEntity )this.MemberwiseClone();
		}
	}
}
