/*
 * Runs the migrations, takes the current thread's context, creates and saves one release with an
 * empty user id, then records each group of four arguments as an asset of that release and saves
 * again. It prints whether each asset was added, the newest release and each asset's latest
 * release, then disposes the context.
 */
using System;
using Obravel.Bundles.DAL;
using Obravel.Bundles.DAL.Migrations;
using Obravel.Bundles.DAL.Service;

namespace Obravel.Bundles.Example
{
    public static class Program
    {
        /// <summary>
        /// Records the assets given as: platform name crc path [platform name crc path ...]
        /// </summary>
        public static void Main(string[] args)
        {
            Migrate.RunMigrations();
            BundleServer.Initialize(30);
            var context = BundleServer.BundleItemContextCurrent();
            var release = BundleVersionService.Create(context, Guid.Empty, "example");
            context.SaveChanges();

            // A trailing group shorter than four is skipped, so seven arguments give one asset.
            for (var i = 0; i + 3 < args.Length; i += 4)
            {
                var item = BundleItemService.UpdateOrCreate(context, byte.Parse(args[i]), args[i + 1], args[i + 2], null, args[i + 3], release);
                Console.WriteLine($"{args[i + 1]}: {(item == null ? "unchanged" : "added")}");
            }
            context.SaveChanges();

            Console.WriteLine($"newest release: {BundleVersionService.GetVersion()}, newest item release: {BundleItemService.LastVersion(context)}");
            for (var i = 0; i + 3 < args.Length; i += 4)
                Console.WriteLine($"{args[i + 1]}: release {BundleItemService.FindLast(context, byte.Parse(args[i]), args[i + 1]).Version}");
            BundleServer.BundleItemContextDispose();
        }
    }
}
