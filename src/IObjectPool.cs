namespace Brivatia
{
    /// <summary>
    /// Provides a pooling interface.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IObjectPool<T> where T : class
    {
        /// <summary>
        /// Provides a possibly-optimized state transfer mechanism for writing
        /// code that does not require two steps to get an object to use.
        /// </summary>
        /// <param name="output"></param>
        /// <returns></returns>
        PooledObject<T> Get(out T output);
        /// <summary>
        /// Unlike Get(out T), this returns the object directly and leaves returning it to the pool
        /// to the caller via Release.
        /// </summary>
        T Get();
        void Release(T element);

        /// <summary>
        /// Counts only objects held by the pool and ready for reuse, not those handed out.
        /// </summary>
        int CountInactive { get; }

        void Clear();
    }
}
