/*
 * Defines the int-keyed region entity and its repository. Each row names one region, its depth in
 * the tree and its parent's id.
 */
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace QuaviNia.XTime.Site.Common
{
    /// <summary>
    /// 地区：省(Level 1)、市、区县，ParentId 指向上级
    /// </summary>
    public class Regions : Entity<int>
    {
        public string Name { get; set; }

        public int Level { get; set; }

        public int ParentId { get; set; }
    }

    public interface IRegionsRepository : IRepository<Regions, int>
    {
    }
}
