/*
 * LINQ to SQL mapping for one row of ProjectTable: a project name, its Guid, its major and minor
 * version, and an integer key.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SydaRio.FdtContainer.DbAdapter.Database
{
    /// <summary>
    /// 工程项目实体
    /// </summary>
    [Table(Name="ProjectTable")]
    public class Project
    {
        [Column(CanBeNull = false)]
        public string ProjectName { get; set; }
        
        [Column(CanBeNull = false)]
        public Guid ProjectId { get; set; }
        
        /// <summary>
        /// IsDbGenerated makes the database assign Id on insert, and LINQ to SQL reads the value
        /// back into the object.
        /// </summary>
        [Column(CanBeNull = false, IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column(CanBeNull = false)]
        public int MajorVersion { get; set; }

        [Column(CanBeNull = false)]
        public int MinorVersion { get; set; }
    }
}
