/*
 * Reads and adds BundleVersion rows through a context supplied by the caller. The highest version
 * Id is cached in static fields. The parameterless GetVersion queries again, through the current
 * thread's context from BundleServer, only when the cached value is older than
 * BundleServer.CacheKeySeconds.
 */
using System;
using System.Linq;
using Obravel.Bundles.DAL.Models;
using Obravel.Common;

namespace Obravel.Bundles.DAL.Service
{
    public static class BundleVersionService
    {
        /// <summary>
        /// Guards the refresh of _version and _lastVersionUpdate.
        /// </summary>
        private static readonly object LockVersion = new object();
        private static int _version;
        private static int _lastVersionUpdate;

        public static BundleVersion LastOrDefault(BundleItemContext context, int bundleVersionId)
        {
            return context.BundleVersions.OrderByDescending(x => x.Id).FirstOrDefault(x => x.Id == bundleVersionId);
        }

        public static BundleVersion Create(BundleItemContext entity, Guid userId, string reason)
        {
            var versionEntity = new BundleVersion(userId, reason);  
            return entity.BundleVersions.Add(versionEntity);
        }

        public static IQueryable<BundleVersion> Query(BundleItemContext context, Guid? userId = null, int? created = null, string reason = null)
        {
            IQueryable<BundleVersion> query = context.BundleVersions;
            if (userId != null)
                query = query.Where(request => request.UserId == userId.Value);
            // Keeps only versions created strictly after the given value.
            if (created != null)
                query = query.Where(request => request.Created > created.Value);
            if (reason != null)
                query = query.Where(request => request.Reason == reason);

            return query;
        }

        public static bool Any(BundleItemContext context, int bundleVersionId)
        {
            return context.BundleVersions.Any(x => x.Id == bundleVersionId);
        }

        public static BundleVersion Find(BundleItemContext context, int bundleVersionId)
        {
            return context.BundleVersions.FirstOrDefault(x => x.Id == bundleVersionId);
        }

        public static int GetVersion(BundleItemContext context)
        {
            // The highest Id is taken as the current version; with no rows the result is 0.
            return context.BundleVersions.OrderByDescending(x => x.Id).Select(x => x.Id).FirstOrDefault();
        }

        public static int GetVersion()
        {
            var now = CustomDate.Now;

            // Fast path without the lock: for example, with CacheKeySeconds at 60 and a last
            // update at 1000, any now up to 1060 returns the cached value.
            if ((_lastVersionUpdate + BundleServer.CacheKeySeconds) >= now) return _version;

            lock (LockVersion)
            {
                // Checked again inside the lock so that threads which waited do not repeat the
                // query another thread has just made.
                if ((_lastVersionUpdate + BundleServer.CacheKeySeconds) < now)
                {
                    _version = GetVersion(BundleServer.BundleItemContextCurrent());
                    _lastVersionUpdate = now;
                }
            }
            return _version;
        }
    }
}
