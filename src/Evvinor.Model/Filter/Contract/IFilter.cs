namespace Evvinor.Model.Filter.Contract
{
	/// <summary>
	/// Interface de marcação para filtros de consulta.
	/// </summary>
	public interface IFilter
	{
	}
}
