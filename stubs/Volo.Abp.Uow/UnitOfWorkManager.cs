// Stand-in for ABP's unit of work (Volo.Abp.Uow). No caller completes a unit of work, so every
// repository call saves at once and a unit of work only marks a scope.
namespace Volo.Abp.Uow
{
    public class AbpUnitOfWorkOptions
    {
    }

    public class UnitOfWorkManager
    {
        public IDisposable Begin(bool requiresNew = false)
        {
            return Begin(new AbpUnitOfWorkOptions(), requiresNew);
        }

        public IDisposable Begin(AbpUnitOfWorkOptions options, bool requiresNew = false)
        {
            return new UnitOfWorkScope();
        }

        private sealed class UnitOfWorkScope : IDisposable
        {
            // Nothing is pending at the end of a scope: the repositories have saved already.
            public void Dispose()
            {
            }
        }
    }
}
