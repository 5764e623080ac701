using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace SydaRio.FdtContainer.DbAdapter.Database
{
    /// <summary>
    /// 拓扑结构信息实体
    /// </summary>
    [Table(Name="TopologyTable")]
    public class Topology
    {
        /// <summary>
        /// 节点编号
        /// </summary>
        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public Guid NodeId { get; set; }

        /// <summary>
        /// 数据索引
        /// </summary>
        [Column(CanBeNull = false)]
        public Guid DataIndex { get; set; }

        /// <summary>
        /// 项目编号
        /// </summary>
        [Column(CanBeNull = false)]
        public int ProjectId { get; set; }
    }
}
