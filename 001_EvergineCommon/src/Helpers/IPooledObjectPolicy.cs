/*
 * Create makes a new T; Return takes one back and answers with a bool.
 */
namespace Evergine.Common.Helpers
{
    public interface IPooledObjectPolicy<T>
    {
        T Create();
        bool Return(T obj);
    }
}
