// Stand-in for ABP's unit of work (Volo.Abp.Uow). A unit of work is ambient per async flow and
// holds one DbContext for the repositories called in it: their changes are saved when it completes,
// or at once where a call asks for autoSave. A transactional one commits when it completes; one
// disposed without completing drops what is unsaved and rolls its transaction back. Begin joins the
// ambient unit of work unless requiresNew is set. Outside any, a repository call saves at once.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace Volo.Abp.Uow
{
    public class AbpUnitOfWorkOptions
    {
        public bool IsTransactional { get; set; }
    }

    public interface IUnitOfWork : IDisposable
    {
        Task CompleteAsync();
    }

    public class UnitOfWorkManager
    {
        private readonly AsyncLocal<UnitOfWork> _current = new AsyncLocal<UnitOfWork>();

        public UnitOfWork Current => _current.Value;

        public IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false)
        {
            return Begin(new AbpUnitOfWorkOptions { IsTransactional = isTransactional }, requiresNew);
        }

        public IUnitOfWork Begin(AbpUnitOfWorkOptions options, bool requiresNew = false)
        {
            var outer = _current.Value;
            if (outer != null && !requiresNew)
            {
                return new JoinedUnitOfWork();
            }

            var unitOfWork = new UnitOfWork(options, () => _current.Value = outer);
            _current.Value = unitOfWork;
            return unitOfWork;
        }

        /// <summary>
        /// A scope inside the ambient unit of work: that one saves what is done here.
        /// </summary>
        private sealed class JoinedUnitOfWork : IUnitOfWork
        {
            public Task CompleteAsync() => Task.CompletedTask;

            public void Dispose()
            {
            }
        }
    }

    public sealed class UnitOfWork(AbpUnitOfWorkOptions options, Action restoreOuter) : IUnitOfWork
    {
        private DbContext _dbContext;
        private IDbContextTransaction _transaction;
        private bool _disposed;

        public async Task<TDbContext> GetDbContextAsync<TDbContext>(IDbContextFactory<TDbContext> dbContextFactory) where TDbContext : DbContext
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_dbContext == null)
            {
                _dbContext = await dbContextFactory.CreateDbContextAsync();
                if (options.IsTransactional)
                {
                    _transaction = await _dbContext.Database.BeginTransactionAsync();
                }
            }
            return (TDbContext)_dbContext;
        }

        public async Task CompleteAsync()
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_dbContext != null)
            {
                await _dbContext.SaveChangesAsync();
            }
            if (_transaction != null)
            {
                await _transaction.CommitAsync();
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _transaction?.Dispose();
            _dbContext?.Dispose();
            restoreOuter();
        }
    }
}
