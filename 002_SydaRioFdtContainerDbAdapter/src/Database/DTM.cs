/*
 * Maps rows of DTMTable for LINQ to SQL, with a Guid key, a required format Guid and an integer
 * project id.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SydaRio.FdtContainer.DbAdapter.Database
{
    [Table(Name = "DTMTable")]
    public class DTM
    {
        /// <summary>
        /// DTMId is the sole primary key, so no two rows share one Guid.
        /// </summary>
        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public Guid DTMId { get; set; }

        [Column(CanBeNull = false)]
        public Guid FormatId { get; set; }

        [Column(CanBeNull = false)]
        public int ProjectId { get; set; }
    }
}
