/*
 * Defines the store model: the Stores header, its long description texts in StoreInfos, its
 * category links in StoreCategories, and a repository interface for each. StoreInfos and
 * StoreCategories point back to a store only through StoreId. Stores keeps business hours, email
 * and phone as strings. It also offers small setter methods for thumbnail, logo, image and status
 * next to its public property setters.
 */
using QuaviNia.XTime.Store.Enum.Store;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Store.Store
{
    /// <summary>
    /// 机构
    /// </summary>
    public class Stores : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }
        public Guid ChannelId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Epithet { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Has no counterpart on StoresCreateDto.
        /// </summary>
        public string AddressDetail { get; set; }
        public int ProvinceId { get; set; }
        public int CityId { get; set; }
        public int CountyId { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Advantage { get; set; }
        /// <summary>
        /// 营业时间、邮箱、电话：Json
        /// </summary>
        public string BusinessHours { get; set; }
        /// <summary>
        /// Stored as a string like BusinessHours, while the DTO carries a list.
        /// </summary>
        public string Email { get; set; }
        public string Phone { get; set; }
        public DateOnly EstablishmentTime { get; set; }
        public string Thumb { get; set; }
        public string Image { get; set; }
        public string Logo { get; set; }
        public bool IsHot { get; set; }
        public bool IsTop { get; set; }
        public string PrincipalCertName { get; set; }
        public PrincipalCertStatus PrincipalCertStatus { get; set; }
        public string PrincipalName { get; set; }
        public string PrincipalPhone { get; set; }
        public PrincipalType PrincipalType { get; set; }
        /// <summary>
        /// Decimal, matching the DTO.
        /// </summary>
        public decimal Score { get; set; }
        public string SEOTitle { get; set; }
        public string SEOKeywords { get; set; }
        public string SEODescription { get; set; }
        public string Synopsis { get; set; }
        public int Sort { get; set; }
        public StoreStatus Status { get; set; }
        public int VirtualViewCount { get; set; }
        public int VirtualFavoriteCount { get; set; }
        public int VirtualShareCount { get; set; }
        public decimal MinPrice { get; set; }
        public decimal MaxPrice { get; set; }
        public int CarryingCapacity { get; set; }

        /// <summary>
        /// These methods only assign, with no checks; the public property setters reach the same
        /// fields.
        /// </summary>
        public void SetThumb(string thumb) => Thumb = thumb;

        public void SetLogo(string logo) => Logo = logo;

        public void SetImage(string image) => Image = image;

        public void SetStatus(StoreStatus status) => Status = status;
    }

    /// <summary>
    /// 机构详情
    /// </summary>
    public class StoreInfos : Entity<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }
        /// <summary>
        /// Ties the info row to its store.
        /// </summary>
        public Guid StoreId { get; set; }
        public string Description { get; set; }
        public string Description1 { get; set; }
        public string Description2 { get; set; }
        public string Description3 { get; set; }
        public string Description4 { get; set; }
        public string Description5 { get; set; }
        public string Description6 { get; set; }
        public string Description7 { get; set; }
        public string Description8 { get; set; }
        public string Description9 { get; set; }
        public string Description10 { get; set; }

        /// <summary>
        /// Only Description5 and Description6 have setter methods; the other texts are changed
        /// through their properties.
        /// </summary>
        public void SetDescription5(string description5) => Description5 = description5;

        public void SetDescription6(string description6) => Description6 = description6;
    }

    /// <summary>
    /// 机构分类
    /// </summary>
    public class StoreCategories : Entity<Guid>, IMultiTenant
    {
        /// <summary>
        /// Lets the ORM build instances when loading rows; code outside subclasses uses the full
        /// constructor.
        /// </summary>
        protected StoreCategories()
        {
        }

        /// <summary>
        /// Each row links one store to one category.
        /// </summary>
        public StoreCategories(Guid? tenantId, Guid storeId, Guid categoryId)
        {
            TenantId = tenantId;
            StoreId = storeId;
            CategoryId = categoryId;
        }

        public Guid? TenantId { get; set; }
        public Guid StoreId { get; set; }
        public Guid CategoryId { get; set; }
    }

    /// <summary>
    /// The three repository interfaces add no members beyond IRepository.
    /// </summary>
    public interface IStoresRepository : IRepository<Stores, Guid>
    {
    }

    public interface IStoreInfosRepository : IRepository<StoreInfos, Guid>
    {
    }

    public interface IStoreCategoriesRepository : IRepository<StoreCategories, Guid>
    {
    }
}
