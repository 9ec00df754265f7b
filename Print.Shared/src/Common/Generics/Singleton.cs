using System;
using System.Runtime.CompilerServices;

namespace Print.Shared.Common.Generics
{
    /// <summary>
    /// One instance of T, made on first use by the Factory that T's static constructor sets.
    /// </summary>
    public class Singleton<T> where T : class
    {
        private static readonly object mLock = new object();
        private static T mInstance;

        protected static Func<T> Factory { get; set; }

        public static T Instance
        {
            get
            {
                if (mInstance != null)
                    return mInstance;

                lock (mLock)
                {
                    if (mInstance == null)
                    {
                        RuntimeHelpers.RunClassConstructor(typeof(T).TypeHandle);
                        mInstance = Factory != null ? Factory() : (T)Activator.CreateInstance(typeof(T), true);
                    }
                }
                return mInstance;
            }
        }
    }
}
