/*
 * A pool policy that creates each new pooled object through its parameterless constructor and
 * keeps the base class's capacity and expiry defaults.
 */
namespace IxdaLia.Pure.Utils.ObjectPool
{
    public class DefaultPooledObjectPolicy<T> : AbstractPooledObjectPolicy<T> where T : AbstractRecyclable<T>, new()
    {
        public override T Create()
        {
            return new T();
        }
    }
}
