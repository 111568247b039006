namespace Evvinor.Model.Gemini.Enum {

    /// <summary>
    /// Tipo de frequência de backup.
    /// </summary>
    public enum BackupFrequencyType : byte {

        /// <summary>
        /// A cada minuto.
        /// </summary>
        Minutely = 1,

        /// <summary>
        /// Uma vez por hora.
        /// </summary>
        Hourly,

        /// <summary>
        /// Uma vez ao dia.
        /// </summary>
        Daily,

        /// <summary>
        /// Uma vez por semana.
        /// </summary>
        Weekly,

        /// <summary>
        /// Uma vez por mês.
        /// </summary>
        Monthly

    }

}
