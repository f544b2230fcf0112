// Stand-in for ABP's tenant store (Volo.Abp.MultiTenancy): tenants are read from the "Tenants"
// list of the settings instead of the platform's tenant management database.
using Microsoft.Extensions.Configuration;

namespace Volo.Abp.MultiTenancy
{
    public class TenantConfiguration
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }

    public interface ITenantStore
    {
        Task<TenantConfiguration> FindAsync(Guid id);
    }

    public class ConfigurationTenantStore(IConfiguration configuration) : ITenantStore
    {
        public Task<TenantConfiguration> FindAsync(Guid id)
        {
            var tenants = configuration.GetSection("Tenants").Get<List<TenantConfiguration>>() ?? new List<TenantConfiguration>();
            return Task.FromResult(tenants.FirstOrDefault(x => x.Id == id));
        }
    }
}
