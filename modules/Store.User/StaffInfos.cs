/*
 * Defines the tenant-aware staff entity and a service that inserts one built from
 * StaffInfosCreateDto, copying each DTO field to the property of the same name and saving at once.
 */
using QuaviNia.XTime.Store.User.Admin.Dtos;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Store.User
{
    /// <summary>
    /// 机构员工
    /// </summary>
    public class StaffInfos : Entity<Guid>, IMultiTenant
    {
        /// <summary>
        /// Required by IMultiTenant. InsertAsync below never assigns it, so it keeps whatever value
        /// the repository or entity gives it.
        /// </summary>
        public Guid? TenantId { get; set; }
        public Guid StoreId { get; set; }
        public Guid? UserId { get; set; }
        public Guid PersonageId { get; set; }
        public string Name { get; set; }
        public string Avatar { get; set; }
        public string Position { get; set; }
        public string Synopsis { get; set; }
        public string Desctription { get; set; }
        public bool IsShow { get; set; }
        public int Sort { get; set; }
    }

    public interface IStaffInfosAdminAppService
    {
        Task<StaffInfos> InsertAsync(StaffInfosCreateDto input);
    }

    /// <summary>
    /// 机构员工管理
    /// </summary>
    public class StaffInfosAdminAppService(IRepository<StaffInfos, Guid> staffInfosRepository) : IStaffInfosAdminAppService
    {
        /// <summary>
        /// Returns the repository's task without awaiting it. The true argument saves immediately,
        /// and Id is left for the repository to fill.
        /// </summary>
        public Task<StaffInfos> InsertAsync(StaffInfosCreateDto input)
        {
            return staffInfosRepository.InsertAsync(new StaffInfos
            {
                StoreId = input.StoreId,
                UserId = input.UserId,
                PersonageId = input.PersonageId,
                Name = input.Name,
                Avatar = input.Avatar,
                Position = input.Position,
                Synopsis = input.Synopsis,
                Desctription = input.Desctription,
                IsShow = input.IsShow,
                Sort = input.Sort
            }, true);
        }
    }
}
