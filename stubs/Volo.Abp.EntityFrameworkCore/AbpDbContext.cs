// Stand-in for ABP's EF Core integration (Volo.Abp.EntityFrameworkCore): rows of IMultiTenant
// entities are written with the current tenant and read only under it; a repository works in the
// current unit of work's DbContext (see Volo.Abp.Uow), or outside one in its own that saves at once.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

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
            // Only this tenant filter is set up here, and it can never be switched off; ABP also
            // hides soft-deleted rows and lets both filters be disabled through IDataFilter.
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

    public class EfCoreRepository<TDbContext, TEntity, TKey>(IDbContextFactory<TDbContext> dbContextFactory, UnitOfWorkManager unitOfWorkManager)
        : IRepository<TEntity, TKey> where TDbContext : DbContext where TEntity : class
    {
        public Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate)
        {
            return UseAsync(x => x.Set<TEntity>().FirstOrDefaultAsync(predicate), false);
        }

        public Task<List<TEntity>> GetListAsync()
        {
            return UseAsync(x => x.Set<TEntity>().ToListAsync(), false);
        }

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate)
        {
            return UseAsync(x => x.Set<TEntity>().Where(predicate).ToListAsync(), false);
        }

        public Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
        {
            return UseAsync(x => Task.FromResult(x.Add(entity).Entity), autoSave);
        }

        public Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false)
        {
            return UseAsync(x => Task.FromResult(x.Update(entity).Entity), autoSave);
        }

        /// <summary>
        /// In a unit of work the call uses its DbContext and saves only for autoSave; outside one it
        /// uses a DbContext of its own and saves at once.
        /// </summary>
        private async Task<TResult> UseAsync<TResult>(Func<TDbContext, Task<TResult>> action, bool autoSave)
        {
            var unitOfWork = unitOfWorkManager.Current;
            if (unitOfWork != null)
            {
                var dbContext = await unitOfWork.GetDbContextAsync(dbContextFactory);
                var result = await action(dbContext);
                if (autoSave)
                {
                    await dbContext.SaveChangesAsync();
                }
                return result;
            }

            await using var ownDbContext = await dbContextFactory.CreateDbContextAsync();
            var ownResult = await action(ownDbContext);
            await ownDbContext.SaveChangesAsync();
            return ownResult;
        }
    }
}
