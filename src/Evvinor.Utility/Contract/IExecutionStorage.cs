/*
 * Declares storage keyed by any object; Get limits its results to classes, while GetAs also allows
 * value types.
 */
namespace Evvinor.Utility.Contract
{
    public interface IExecutionStorage
    {
        TObject Get<TObject>(object key) where TObject : class;

        TObject GetAs<TObject>(object key);

        void Set(object key, object value);

        void Remove(object key);
    }
}
