// Stand-in for ABP's multi-tenancy (Volo.Abp.MultiTenancy), which no registry here serves:
// the current tenant is ambient per async flow, so tasks started under a tenant keep it.
namespace Volo.Abp.MultiTenancy
{
    public interface ICurrentTenant
    {
        Guid? Id { get; }

        IDisposable Change(Guid? id, string name = null);
    }

    public interface IMultiTenant
    {
        Guid? TenantId { get; }
    }

    public class CurrentTenant : ICurrentTenant
    {
        private static readonly AsyncLocal<Guid?> _currentId = new AsyncLocal<Guid?>();

        public Guid? Id => _currentId.Value;

        public IDisposable Change(Guid? id, string name = null)
        {
            var parentId = _currentId.Value;
            _currentId.Value = id;
            return new TenantScope(() => _currentId.Value = parentId);
        }

        private sealed class TenantScope(Action restore) : IDisposable
        {
            public void Dispose() => restore();
        }
    }
}
