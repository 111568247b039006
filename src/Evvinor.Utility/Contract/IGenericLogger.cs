/*
 * Declares one logging call that takes any number of message strings through params.
 */
namespace Evvinor.Utility.Contract
{
    public interface IGenericLogger
    {
        void Log(params string[] messages);
    }
}
