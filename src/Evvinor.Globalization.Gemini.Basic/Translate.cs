namespace Evvinor.Globalization.Gemini.Basic
{
    /// <summary>
    /// Acesso tipado aos textos de <see cref="TranslationManager"/> (os nomes das propriedades são as chaves)
    /// </summary>
    public static class Translate
    {
        /// <summary>
        /// Textos genéricos
        /// </summary>
        public static class Generic
        {
            public static string Error => TranslationManager.Generic.Get(nameof(Error));

            public static string Wait => TranslationManager.Generic.Get(nameof(Wait));
        }

        /// <summary>
        /// Mensagens
        /// </summary>
        public static class Message
        {
            public static string WindowConfig_Message001 => TranslationManager.Message.Get(nameof(WindowConfig_Message001));
        }
    }
}
