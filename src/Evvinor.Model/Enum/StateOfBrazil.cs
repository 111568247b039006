/*
 * Lists the 27 Brazilian federative units as byte values, in alphabetical order.
 */
namespace Evvinor.Model.Enum
{
	/// <summary>
	/// Unidades federativas do Brasil.
	/// </summary>
	public enum StateOfBrazil : byte
	{
		/// <summary>
		/// Numbering starts at 1, so zero matches no unit and Tocantins is 27.
		/// </summary>
		Acre = 1,
		Alagoas,
		Amapa,
		Amazonas,
		Bahia,
		Ceara,
		DistritoFederal,
		EspiritoSanto,
		Goias,
		Maranhao,
		MatoGrosso,
		MatoGrossoDoSul,
		MinasGerais,
		Para,
		Paraiba,
		Parana,
		Pernambuco,
		Piaui,
		RioDeJaneiro,
		RioGrandeDoNorte,
		RioGrandeDoSul,
		Rondonia,
		Roraima,
		SantaCatarina,
		SaoPaulo,
		Sergipe,
		Tocantins,
	}
}
