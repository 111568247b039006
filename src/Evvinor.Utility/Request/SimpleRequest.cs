/*
 * Request payload carrying only an application scope details string.
 */
namespace Evvinor.Utility.Request
{
    public class SimpleRequest
    {
        public string ApplicationScopeDetails { get; set; }
    }
}
