/*
 * Defines the root record stored through LiteDB, with a bit-flag sync status. Its assets,
 * products, measurements and 2D image links are nested inside it as child lists and objects.
 */
using System;
using System.Collections.Generic;
using LiteDB;

namespace BRIRETO.TT.ABD.Common.DTO.Data
{
    /// <summary>
    /// Each member is a distinct bit, so several can be combined with bitwise OR, for example
    /// Synced | Signed gives 2 | 128 = 130.
    /// </summary>
    [Flags]
    public enum AbdStatus
    {
        LocalOnly = 1 << 0,
        Synced = 1 << 1,
        Locked = 1 << 2,
        Computed = 1 << 3,
        FailedToSync = 1 << 4,
        Deleted = 1 << 5,
        NoSynced = 1 << 6,
        Signed = 1 << 7,
        Pending = 1 << 8,
    }

    public class Data
    {
        /// <summary>
        /// LiteDB uses this property as the document key.
        /// </summary>
        [BsonId]
        public string DataId { get; set; }

        /// <summary>
        /// A read-only alias that always returns DataId.
        /// </summary>
        public string Id => DataId;

        public string Name { get; set; }

        public string SketchNumber { get; set; }

        /// <summary>
        /// The lists and the Measurements object start out empty or newly created, so a new
        /// instance can be filled without first creating them.
        /// </summary>
        public List<Asset> Assets { get; set; } = new List<Asset>();

        public List<Product> Products { get; set; } = new List<Product>();

        public Measurements Measurements { get; set; } = new Measurements();

        /// <summary>
        /// New records start as LocalOnly, which is bit value 1.
        /// </summary>
        public AbdStatus Status { get; set; } = AbdStatus.LocalOnly;

        public DateTime? LastModificationTime { get; set; }

        public List<Sketch2DImage> Sketch2DImages { get; set; } = new List<Sketch2DImage>();
    }

    public class Sketch2DImage
    {
        public string ImageUrl { get; set; }
    }
}
