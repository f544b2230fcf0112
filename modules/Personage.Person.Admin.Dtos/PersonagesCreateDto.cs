/*
 * Input for creating a person record. PersonagesAdminAppService copies every property one to one
 * into Personages, which has the same field set plus TenantId.
 */
using QuaviNia.XTime.Enum;

namespace QuaviNia.XTime.Personage.Person.Admin.Dtos
{
    /// <summary>
    /// 新增人物
    /// </summary>
    public class PersonagesCreateDto
    {
        public Guid ChannelId { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// These lists are handed to the entity as the same list objects, not as copies.
        /// </summary>
        public List<Guid> CategoryIds { get; set; }
        public List<Guid> SpecialityIds { get; set; }
        /// <summary>
        /// Plain integer ids; nothing in the create path checks that they exist or nest correctly.
        /// </summary>
        public int ProvinceId { get; set; }
        public int CityId { get; set; }
        public int CountyId { get; set; }
        public string Description { get; set; }
        public string Synopsis { get; set; }
        public string Thumb { get; set; }
        public string Image { get; set; }
        public string Phone { get; set; }
        public bool IsHot { get; set; }
        public bool IsTop { get; set; }
        public string SEOTitle { get; set; }
        public string SEOKeywords { get; set; }
        public string SEODescription { get; set; }
        public int Sort { get; set; }
        public Status Status { get; set; }
        public int VirtualViewCount { get; set; }
        public int VirtualFavoriteCount { get; set; }
        public int VirtualShareCount { get; set; }
    }
}
