// Stand-in for ABP's EF Core integration (Volo.Abp.EntityFrameworkCore): rows of IMultiTenant
// entities are written with the current tenant and read only under it; a repository saves at once
// through a DbContext of its own, so parallel spiders never share one.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.EntityFrameworkCore
{
    public abstract class AbpDbContext<TDbContext>(DbContextOptions<TDbContext> options, ICurrentTenant currentTenant)
        : DbContext(options) where TDbContext : DbContext
    {
        protected Guid? CurrentTenantId => currentTenant.Id;

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);
            foreach (var entityType in modelBuilder.Model.GetEntityTypes().Where(x => typeof(IMultiTenant).IsAssignableFrom(x.ClrType)))
            {
                typeof(AbpDbContext<TDbContext>).GetMethod(nameof(ApplyTenantFilter), BindingFlags.NonPublic | BindingFlags.Instance)!
                    .MakeGenericMethod(entityType.ClrType).Invoke(this, new object[] { modelBuilder });
            }
        }

        private void ApplyTenantFilter<TEntity>(ModelBuilder modelBuilder) where TEntity : class
        {
            modelBuilder.Entity<TEntity>().HasQueryFilter(e => EF.Property<Guid?>(e, nameof(IMultiTenant.TenantId)) == CurrentTenantId);
        }

        public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            foreach (var entry in ChangeTracker.Entries<IMultiTenant>().Where(x => x.State == EntityState.Added && x.Entity.TenantId == null))
            {
                entry.Property(nameof(IMultiTenant.TenantId)).CurrentValue = currentTenant.Id;
            }
            return base.SaveChangesAsync(cancellationToken);
        }
    }

    public class EfCoreRepository<TDbContext, TEntity, TKey>(IDbContextFactory<TDbContext> dbContextFactory)
        : IRepository<TEntity, TKey> where TDbContext : DbContext where TEntity : class
    {
        public async Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate)
        {
            await using var dbContext = await dbContextFactory.CreateDbContextAsync();
            return await dbContext.Set<TEntity>().FirstOrDefaultAsync(predicate);
        }

        public async Task<List<TEntity>> GetListAsync()
        {
            await using var dbContext = await dbContextFactory.CreateDbContextAsync();
            return await dbContext.Set<TEntity>().ToListAsync();
        }

        public async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate)
        {
            await using var dbContext = await dbContextFactory.CreateDbContextAsync();
            return await dbContext.Set<TEntity>().Where(predicate).ToListAsync();
        }

        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
        {
            await using var dbContext = await dbContextFactory.CreateDbContextAsync();
            dbContext.Add(entity);
            await dbContext.SaveChangesAsync();
            return entity;
        }

        public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false)
        {
            await using var dbContext = await dbContextFactory.CreateDbContextAsync();
            dbContext.Update(entity);
            await dbContext.SaveChangesAsync();
            return entity;
        }
    }
}
