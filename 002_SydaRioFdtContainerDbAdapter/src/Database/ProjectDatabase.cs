/*
 * Maps project storage onto LINQ to SQL tables over a connection the caller supplies; each
 * property fetches the table for one entity type from the DataContext, and DTMInstanceData
 * describes the rows of one of those tables.
 */
using System.Data.Linq;
using System.Data;
using System.Data.Linq.Mapping;

namespace SydaRio.FdtContainer.DbAdapter.Database
{
    /// <summary>
    ///     工程数据库模型。
    /// </summary>
    class ProjectDatabase : DataContext
    {
        public ProjectDatabase(IDbConnection connection) : base(connection)
        {
        }

        public Table<BinaryData> BinaryData { get { return GetTable<BinaryData>(); } }
        public Table<DTM> DTMs { get { return GetTable<DTM>(); } }
        public Table<DTMInstanceData> DTMInstanceData { get { return GetTable<DTMInstanceData>(); } }
        public Table<Project> Projects { get { return GetTable<Project>(); } }
        public Table<Topology> TopologyNodes { get { return GetTable<Topology>(); } }
        public Table<XmlData> XmlData { get { return GetTable<XmlData>(); } }
    }

    /// <summary>
    /// The mapping marks only DataIndex as the primary key, so Id alone does not identify a row; Id
    /// and Key are required, and Descriptor may be null.
    /// </summary>
    [Table(Name="DTMInstanceDataTable")]
    public class DTMInstanceData
    {
        [Column(CanBeNull = false)]
        public System.Guid Id
        { get; set; }

        [Column(CanBeNull = false)]
        public string Key
        { get; set;}

        [Column(CanBeNull = true)]
        public string Descriptor { get; set; }

        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public System.Guid DataIndex { get; set; }
    }
}
