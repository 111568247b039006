/*
 * Holds an ErrorMessage string and nothing else.
 */
namespace Evvinor.Utility.Basic
{
	public sealed class ExecutionResult
	{
		public string ErrorMessage { get; set; }
	}
}
