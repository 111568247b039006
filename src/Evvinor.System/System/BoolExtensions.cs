namespace System
{
    /// <summary>
    /// Extensão de boolean para converter um booleano para o positivo ou negativo, Sim ou Não.
    /// </summary>
    public static class BoolExtensions
    {
        /// <summary>
        /// Converter para "Sim" ou "Não"
        /// </summary>
        public static string ToSimNao(this bool value) => value == true ? "Sim" : "Não";
    }
}
