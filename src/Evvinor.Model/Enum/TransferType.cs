namespace Evvinor.Model.Enum
{
	/// <summary>
	/// Tipo de transferência dos dados.
	/// </summary>
	public enum TransferType : byte
	{
		/// <summary>
		/// Tipo da transferência é o download.
		/// </summary>
		Download = 0,
		
		/// <summary>
		/// Tipo da transferência é o upload.
		/// </summary>
		Upload = 1,
		
		/// <summary>
		/// Tipo da transferência é o delete.
		/// </summary>
		Delete = 2,
	}
}
