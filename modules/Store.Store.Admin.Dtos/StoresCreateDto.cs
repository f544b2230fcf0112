/*
 * Input for creating a store. It carries the header fields of Stores, the extra description texts,
 * the category ids, and structured business hours, email and phone settings. These three nested
 * values differ in type from the entity, which keeps each as a single string. Description through
 * Description10 belong to StoreInfos rather than Stores, so a creator has to split and convert
 * this DTO. The entity field AddressDetail has no counterpart here.
 */
using QuaviNia.XTime.Store.Enum.Store;

namespace QuaviNia.XTime.Store.Store.Admin.Dtos
{
    /// <summary>
    /// 新增机构
    /// </summary>
    public class StoresCreateDto
    {
        public Guid ChannelId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string Epithet { get; set; }
        public string Address { get; set; }
        public int ProvinceId { get; set; }
        public int CityId { get; set; }
        public int CountyId { get; set; }
        /// <summary>
        /// Coordinates are kept as text, the same type as on the entity.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Advantage { get; set; }
        /// <summary>
        /// An object wrapping a list of time slots; the entity keeps this as one string.
        /// </summary>
        public StoreBusinessHoursDto BusinessHours { get; set; }
        public List<StoreEmailConfigDto> Email { get; set; }
        /// <summary>
        /// Each entry names a contact, a number and a title; the entity keeps the list as one
        /// string.
        /// </summary>
        public List<StorePhoneConfigDto> Phone { get; set; }
        /// <summary>
        /// Category ids, the kind held by StoreCategories rows, not a field of Stores.
        /// </summary>
        public List<Guid> Categories { get; set; }
        /// <summary>
        /// Holds a date only, with no time part.
        /// </summary>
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
        /// Description and its ten numbered siblings match StoreInfos, not Stores.
        /// </summary>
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
    }

    /// <summary>
    /// 营业时间
    /// </summary>
    public class StoreBusinessHoursDto
    {
        /// <summary>
        /// The slot type has no members, so each entry carries no data.
        /// </summary>
        public List<StoreBusinessHoursConfigDto> HoursConfig { get; set; }
    }

    /// <summary>
    /// 营业时间段（采集任务只给出空列表）
    /// </summary>
    public class StoreBusinessHoursConfigDto
    {
    }

    /// <summary>
    /// 邮箱（采集任务只给出空列表）
    /// </summary>
    public class StoreEmailConfigDto
    {
    }

    /// <summary>
    /// 电话
    /// </summary>
    public class StorePhoneConfigDto
    {
        public string Name { get; set; }
        public string Phone { get; set; }
        public string Title { get; set; }
    }
}
