/*
 * Reads and adds BundleItem rows through a context supplied by the caller. Query builds optional
 * filters, and FindLast picks the highest version for a given platform and name. UpdateOrCreate
 * adds a new item unless that latest item already carries the same Crc. Nothing here calls
 * SaveChanges, so added items stay pending until the caller saves.
 */
using System.Linq;
using Obravel.Bundles.DAL.Models;

namespace Obravel.Bundles.DAL.Service
{
    public static class BundleItemService
    {
        public static IQueryable<BundleItem> Query(BundleItemContext context, byte? platformName = null, string name = null, int? version = null)
        {
            IQueryable<BundleItem> query = context.BundleItems;
            if (platformName != null)
                query = query.Where(x => x.Platform == platformName.Value);                
            // An empty name is treated like null and applies no filter.
            if (!string.IsNullOrEmpty(name))
                query = query.Where(x => x.Name == name);
            if (version != null)
                query = query.Where(x => x.Version == version.Value);
            return query;
        }

        public static BundleItem UpdateOrCreate(BundleItemContext context, byte platformName, string name, string crc, string manifest, string filePath, BundleVersion bundleVersion)
        {
            var bundleItem = FindLast(context, platformName, name);
            if (bundleItem == null)
            {
                return Create(context, platformName, name, crc, manifest, filePath, bundleVersion);
            }
            // A matching Crc returns null, so callers can tell that nothing was added.
            if (bundleItem.Crc == crc)
                return null;
            
            return Create(context, platformName, name, crc, manifest, filePath, bundleVersion);
        }

        public static BundleItem FindLast(BundleItemContext context, byte platformName, string name)
        {
            return Query(context, platformName, name).OrderByDescending(x => x.Version).FirstOrDefault();
        }

        public static BundleItem Create(BundleItemContext context, byte platformName, string name, string crc, string manifest, string filePath, BundleVersion bundleVersion)
        {
            var entity = new BundleItem(platformName, name, crc, manifest, filePath, bundleVersion);
            // Add only attaches the entity in the Added state and returns it; nothing is written
            // until the context saves.
            return context.BundleItems.Add(entity);
        }

        public static int LastVersion(BundleItemContext context)
        {
            // With no rows, FirstOrDefault yields 0 for the int projection.
            return Query(context).OrderByDescending(x => x.Version).Select(x => x.Version).FirstOrDefault();
        }        
    }
}
