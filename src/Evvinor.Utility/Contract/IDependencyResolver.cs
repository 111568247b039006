/*
 * Declares two generic service lookups keyed by the type argument, one of them named as required.
 */
namespace Evvinor.Utility.Contract
{
    public interface IDependencyResolver
    {
        TService GetService<TService>();

        TService GetRequiredService<TService>();
    }
}
