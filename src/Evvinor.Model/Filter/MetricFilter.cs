namespace Evvinor.Model.Filter
{
    /// <summary>
    /// Adds a metric name to the basic paging and sort settings.
    /// </summary>
    public class MetricFilter : BasicFilter
    {
        #region Public-Properties

        /// <summary>
        /// Nome da métrica que utuliza o filtro.
        /// </summary>
        public string Name { get; set; }

        #endregion Public-Properties
    }
}
