/*
 * Maps one row of the BinaryData table through LINQ to SQL: one piece of binary content, grouped
 * by Id, ordered by Index and keyed by its own PrimaryKey.
 */
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System;

namespace SydaRio.FdtContainer.DbAdapter.Database
{
    [Table(Name="BinaryData")]
    public class BinaryData
    {
        [Column(CanBeNull = false)]
        public Guid Id { get; set; }

        /// <summary>
        /// Orders the pieces that share one Id.
        /// </summary>
        [Column(CanBeNull = false)]
        public int Index { get; set; }

        [Column(CanBeNull = false)]
        public Binary Data { get; set; }

        [Column(CanBeNull = false, IsPrimaryKey = true)]
        public Guid PrimaryKey { get; set; }
    }
}
