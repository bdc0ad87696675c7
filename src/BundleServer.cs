/*
 * Keeps one context per thread, created on first request with automatic change detection and lazy
 * loading off and kept until BundleItemContextDispose. It also holds a cache interval, set by the
 * first Initialize call, that BundleVersionService uses for its cached version lookup.
 */
using System;
using Obravel.Common;

namespace Obravel.Bundles.DAL
{
    public static class BundleServer
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy of this field, so each thread gets its own
        /// context.
        /// </summary>
        [ThreadStatic] private static BundleItemContext _current;
        private static bool _initialized;
        internal static int CacheKeySeconds = 0;

        public static BundleItemContext BundleItemContextCurrent()
        {
            if (_current != null)
                return _current;

            _current = new BundleItemContext();
            _current.Configuration.AutoDetectChangesEnabled = false;
            _current.Configuration.LazyLoadingEnabled = false;
            return _current;
        }

        public static void BundleItemContextDispose()
        {
            if (_current == null)
                return;

            _current.Dispose();
            _current = null;
        }

        public static void Initialize(int cacheKeySeconds)
        {
            if (_initialized)
                return;
            CacheKeySeconds = cacheKeySeconds;


            _initialized = true;
        }
    }
}
