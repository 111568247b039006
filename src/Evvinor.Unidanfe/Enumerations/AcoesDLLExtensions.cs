using System;

namespace Evvinor.Unidanfe.Enumerations
{
    /// <summary>
    /// Textos de cada ação para a DLL nativa e para a linha de comando do console
    /// </summary>
    public static class AcoesDLLExtensions
    {
        /// <summary>
        /// Texto da ação entregue ao DFEINITB
        /// </summary>
        public static string ToInitDll(this AcoesDLL acao)
        {
            switch (acao)
            {
                case AcoesDLL.DFE:
                    return "DFE";
                case AcoesDLL.EMAIL_EXT:
                    return "EMAIL_EXT";
                case AcoesDLL.INFO:
                    return "INFO";
                case AcoesDLL.EMAILS:
                    return "EMAILS";
                case AcoesDLL.CONFIGURAR:
                    return "CONFIGURAR";
                case AcoesDLL.LICENCAS:
                    return "LICENCAS";
                case AcoesDLL.ENVIAEMAIL:
                    return "ENVIAEMAIL";
                case AcoesDLL.CONTAEMAIL:
                    return "CONTAEMAIL";
            }

            throw new ArgumentOutOfRangeException(nameof(acao), $"Ação '{acao}' inválida.");
        }

        /// <summary>
        /// Segundo argumento do console: o nome que o Program lê de volta com Enum.TryParse
        /// </summary>
        public static string ToAction(this AcoesDLL acao) => acao.ToInitDll();
    }
}
