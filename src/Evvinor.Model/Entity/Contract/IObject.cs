namespace Evvinor.Model.Entity.Contract
{
	/// <summary>
	/// Interface de marcação para objetos do modelo.
	/// </summary>
	public interface IObject
	{
	}
}
