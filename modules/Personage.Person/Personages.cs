/*
 * Defines the tenant-scoped person entity, its repository interface and an application service
 * that creates one. CreateAsync maps a PersonagesCreateDto field by field into a new Personages
 * and inserts it with immediate saving. There is no lookup or validation, so whatever the DTO
 * holds is stored as it stands.
 */
using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Personage.Person.Admin.Dtos;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Personage.Person
{
    /// <summary>
    /// 人物
    /// </summary>
    public class Personages : Entity<Guid>, IMultiTenant
    {
        /// <summary>
        /// Never set by CreateAsync.
        /// </summary>
        public Guid? TenantId { get; set; }
        public Guid ChannelId { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Kept on the entity as lists of ids rather than as separate link rows.
        /// </summary>
        public List<Guid> CategoryIds { get; set; }
        public List<Guid> SpecialityIds { get; set; }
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
        /// <summary>
        /// Uses the shared Status enum from QuaviNia.XTime.Enum, unlike the module-specific status
        /// enums of stores and articles.
        /// </summary>
        public Status Status { get; set; }
        public int VirtualViewCount { get; set; }
        public int VirtualFavoriteCount { get; set; }
        public int VirtualShareCount { get; set; }
    }

    public interface IPersonagesRepository : IRepository<Personages, Guid>
    {
    }

    public interface IPersonagesAdminAppService
    {
        Task<Personages> CreateAsync(PersonagesCreateDto input);
    }

    /// <summary>
    /// 人物管理
    /// </summary>
    public class PersonagesAdminAppService(IPersonagesRepository personagesRepository) : IPersonagesAdminAppService
    {
        /// <summary>
        /// Returns the repository's task directly instead of awaiting it, so an insert exception
        /// surfaces where the caller awaits.
        /// </summary>
        public Task<Personages> CreateAsync(PersonagesCreateDto input)
        {
            // TenantId and Id are not taken from the input; true asks the repository to save at
            // once.
            return personagesRepository.InsertAsync(new Personages
            {
                ChannelId = input.ChannelId,
                Code = input.Code,
                Title = input.Title,
                CategoryIds = input.CategoryIds,
                SpecialityIds = input.SpecialityIds,
                ProvinceId = input.ProvinceId,
                CityId = input.CityId,
                CountyId = input.CountyId,
                Description = input.Description,
                Synopsis = input.Synopsis,
                Thumb = input.Thumb,
                Image = input.Image,
                Phone = input.Phone,
                IsHot = input.IsHot,
                IsTop = input.IsTop,
                SEOTitle = input.SEOTitle,
                SEOKeywords = input.SEOKeywords,
                SEODescription = input.SEODescription,
                Sort = input.Sort,
                Status = input.Status,
                VirtualViewCount = input.VirtualViewCount,
                VirtualFavoriteCount = input.VirtualFavoriteCount,
                VirtualShareCount = input.VirtualShareCount
            }, true);
        }
    }
}
