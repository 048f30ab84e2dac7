using DaltaNia.Services.Core;
using System;
using System.Collections.Generic;

namespace DaltaNia.Services
{
    internal static class MServiceManager
    {
        private static readonly Dictionary<Type, IService> Services = new Dictionary<Type, IService>();

        /// <summary>
        /// The cache is not synchronised, so concurrent first calls for the same type can race on
        /// Add.
        /// </summary>
        public static T GetService<T>() where T : IService, new()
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
