namespace Evvinor.Model.Filter
{
    /// <summary>
    /// Adds a metric name to a filter scoped by ReferenceID.
    /// </summary>
    public class SubordinateMetricFilter : BasicSubordinateFilter
    {
        #region Public-Properties

        /// <summary>
        /// Nome da métrica que utuliza o filtro.
        /// </summary>
        public string Name { get; set; }

        #endregion Public-Properties
    }
}
