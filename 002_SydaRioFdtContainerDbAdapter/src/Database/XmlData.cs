/*
 * LINQ to SQL mapping for rows of the XmlData table. PrimaryKey identifies a row, while several
 * rows may share an Id and are told apart by Index.
 */
using System;
using System.Data.Linq.Mapping;

namespace SydaRio.FdtContainer.DbAdapter.Database
{
    [Table(Name = "XmlData")]
    public class XmlData
    {
        [Column(CanBeNull = false)]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        public int Index { get; set; }

        [Column(CanBeNull = false)]
        public string Data { get; set; }

        [Column(CanBeNull = false, IsPrimaryKey = true)]
        public Guid PrimaryKey { get; set; }
    }
}
