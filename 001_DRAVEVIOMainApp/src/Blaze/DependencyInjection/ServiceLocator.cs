using System;
using System.Collections.Generic;

namespace Blaze.DependencyInjection
{
    /// <summary>
    /// Keeps one instance per type, registered by the package at start and resolved by the views
    /// and view models.
    /// </summary>
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        /// <summary>
        /// Registers the instance under T, replacing an earlier one.
        /// </summary>
        public static void RegisterInstance<T>(T instance)
        {
            lock (instances)
            {
                instances[typeof(T)] = instance;
            }
        }

        /// <summary>
        /// The instance registered under T, or default(T) when none is.
        /// </summary>
        public static T Resolve<T>()
        {
            lock (instances)
            {
                object instance;
                return instances.TryGetValue(typeof(T), out instance) ? (T)instance : default(T);
            }
        }
    }
}
