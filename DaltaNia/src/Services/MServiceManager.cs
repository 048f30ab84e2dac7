using DaltaNia.Services.Core;
using System;
using System.Collections.Generic;

namespace DaltaNia.Services
{
    internal static class MServiceManager
    {
        private static readonly Dictionary<Type, IService> Services = new Dictionary<Type, IService>();

        /// <summary>
        /// The cache is locked, so concurrent first calls for the same type share one instance.
        /// </summary>
        public static T GetService<T>() where T : IService, new()
        {
            lock (Services)
            {
                if (Services.TryGetValue(typeof(T), out var exist))
                {
                    return (T)exist;
                }
                else
                {
                    var instance = new T();
                    Services.Add(typeof(T), instance);
                    return instance;
                }
            }
        }
    }
}
