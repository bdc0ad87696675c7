/*
 * Entity for one published bundle version, recording who created it, when and why, together with
 * the items linked to it; the constructors stamp Created with the current CustomDate value.
 */
using System;
using System.Collections.Generic;
using Obravel.Common;

namespace Obravel.Bundles.DAL.Models
{
    [Serializable]
    public class BundleVersion
    {
        public int Id { get; set; }
        public Guid UserId { get; set; }
        public int Created { get; set; }
        public string Reason { get; set; }

        public virtual ICollection<BundleItem> BundleItems { get; set; }

        public BundleVersion()
        {
            Created = CustomDate.Now;
        }

        public BundleVersion(Guid userid, string reason) :this()
        {
            UserId = userid;
            Reason = reason;
        }
    }    
}
