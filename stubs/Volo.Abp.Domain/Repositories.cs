// Stand-in for ABP's DDD base types (Volo.Abp.Domain.Entities, Volo.Abp.Domain.Repositories).
using System.Linq.Expressions;

namespace Volo.Abp.Domain.Entities
{
    public abstract class Entity<TKey>
    {
        /// <summary>
        /// Publicly settable here, unlike ABP's Entity&lt;TKey&gt;, whose Id setter is protected.
        /// </summary>
        public virtual TKey Id { get; set; }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : class
    {
        Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate);

        Task<List<TEntity>> GetListAsync();

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate);

        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);

        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false);
    }
}
