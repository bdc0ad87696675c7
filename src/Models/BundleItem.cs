/*
 * Entity row for one bundle file, keyed by platform, name and version in that column order, with
 * the key values supplied by the code rather than generated by the database. Version also links
 * the item to its owning BundleVersion. Every constructor stamps ChangedAt with the current
 * CustomDate value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Obravel.Common;

namespace Obravel.Bundles.DAL.Models
{
    public class BundleItem
    {
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public byte Platform { get; set; }

        [Key]
        [Column(Order = 10)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string Name { get; set; }

        [Key]
        [Column(Order = 20)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Version { get; set; }

        public string FilePath { get; set; }
        public int ChangedAt { get; set; }
        public string Crc { get; set; }
        public string Manifest { get; set; }

        /// <summary>
        /// Version doubles as the foreign key, so an item's version number is the Id of its
        /// BundleVersion.
        /// </summary>
        [ForeignKey("Version")]
        public virtual BundleVersion BundleVersions { get; set; }

        public BundleItem()
        {
            ChangedAt = CustomDate.Now;
        }

        public BundleItem(byte platform, string name, string crc, string manifest, string filePath, int version)
            : this()
        {
            Platform = platform;
            Name = name;
            Version = version;

            Crc = crc;
            Manifest = manifest;
            FilePath = filePath;
        }

        public BundleItem(byte platform, string name, string crc, string manifest, string filePath, BundleVersion bundleVersion)
            : this()
        {
            Platform = platform;
            Name = name;
            // Version is left unset here; Entity Framework fills the key from the attached
            // BundleVersion when the context saves changes.
            BundleVersions = bundleVersion;

            Crc = crc;
            Manifest = manifest;
            FilePath = filePath;
        }
    }
}
