/*
 * Keeps one instance per service type, built on first use. Register stores a factory under
 * typeof(T), and Get runs that factory the first time and returns the same object on every later
 * call. One lock guards both maps. Factories run while that lock is held, so a slow factory holds
 * up every other Register and Get. Get throws InvalidOperationException for a type that was never
 * registered.
 */
using System;
using System.Collections.Generic;

namespace Print.Shared.Common.Injection
{
    /// <summary>
    /// Registry of services: one instance each, created on its first Get.
    /// </summary>
    public static class CompositionRoot
    {
        private static readonly object mLock = new object();
        private static readonly Dictionary<Type, Func<object>> mFactories = new Dictionary<Type, Func<object>>();
        private static readonly Dictionary<Type, object> mInstances = new Dictionary<Type, object>();

        public static void Register<T>(Func<T> factory) where T : class
        {
            lock (mLock)
            {
                mFactories[typeof(T)] = () => factory();
                // Registering a type again drops its built instance, so the next Get uses the new
                // factory. Callers that already hold the old object keep it.
                mInstances.Remove(typeof(T));
            }
        }

        public static T Get<T>() where T : class
        {
            lock (mLock)
            {
                object instance;
                if (!mInstances.TryGetValue(typeof(T), out instance))
                {
                    Func<object> factory;
                    if (!mFactories.TryGetValue(typeof(T), out factory))
                        throw new InvalidOperationException("Service is not registered: " + typeof(T).Name);
                    instance = factory();
                    mInstances[typeof(T)] = instance;
                }
                return (T)instance;
            }
        }
    }
}
