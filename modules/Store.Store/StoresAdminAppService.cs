/*
 * Creates a store together with its detail row and its category links. It does this as a chain of
 * repository inserts, each saved as it is made. The store is inserted first. Its Id then keys the
 * StoreInfos row and every StoreCategories link, and each link also takes the ambient tenant's Id.
 * Business hours, email and phone are saved as JSON text produced by JsonHelper, while every other
 * field is copied as is from StoresCreateDto.
 */
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Store.Store.Admin.Dtos;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.Store.Store
{
    public interface IStoresAdminAppService
    {
        Task<Stores> InsertAsync(StoresCreateDto input);
    }

    /// <summary>
    /// 机构管理
    /// </summary>
    public class StoresAdminAppService(
        ICurrentTenant currentTenant,
        IStoresRepository storesRepository,
        IStoreInfosRepository storeInfosRepository,
        IStoreCategoriesRepository storeCategoriesRepository) : IStoresAdminAppService
    {
        /// <summary>
        /// 新增机构，及其详情和分类
        /// </summary>
        public async Task<Stores> InsertAsync(StoresCreateDto input)
        {
            // The true argument asks the repository to save right away, and store.Id is read from
            // the returned entity by both inserts below, so this insert must come first.
            var store = await storesRepository.InsertAsync(new Stores
            {
                ChannelId = input.ChannelId,
                Name = input.Name,
                Code = input.Code,
                Epithet = input.Epithet,
                Address = input.Address,
                ProvinceId = input.ProvinceId,
                CityId = input.CityId,
                CountyId = input.CountyId,
                Latitude = input.Latitude,
                Longitude = input.Longitude,
                Advantage = input.Advantage,
                BusinessHours = JsonHelper.SerializeObject(input.BusinessHours),
                Email = JsonHelper.SerializeObject(input.Email),
                Phone = JsonHelper.SerializeObject(input.Phone),
                EstablishmentTime = input.EstablishmentTime,
                Thumb = input.Thumb,
                Image = input.Image,
                Logo = input.Logo,
                IsHot = input.IsHot,
                IsTop = input.IsTop,
                PrincipalCertName = input.PrincipalCertName,
                PrincipalCertStatus = input.PrincipalCertStatus,
                PrincipalName = input.PrincipalName,
                PrincipalPhone = input.PrincipalPhone,
                PrincipalType = input.PrincipalType,
                Score = input.Score,
                SEOTitle = input.SEOTitle,
                SEOKeywords = input.SEOKeywords,
                SEODescription = input.SEODescription,
                Synopsis = input.Synopsis,
                Sort = input.Sort,
                Status = input.Status,
                VirtualViewCount = input.VirtualViewCount,
                VirtualFavoriteCount = input.VirtualFavoriteCount,
                VirtualShareCount = input.VirtualShareCount,
                MinPrice = input.MinPrice,
                MaxPrice = input.MaxPrice,
                CarryingCapacity = input.CarryingCapacity
            }, true);
            // One detail row per store, linked only through StoreId. Description through
            // Description10 are copied unchanged.
            await storeInfosRepository.InsertAsync(new StoreInfos
            {
                StoreId = store.Id,
                Description = input.Description,
                Description1 = input.Description1,
                Description2 = input.Description2,
                Description3 = input.Description3,
                Description4 = input.Description4,
                Description5 = input.Description5,
                Description6 = input.Description6,
                Description7 = input.Description7,
                Description8 = input.Description8,
                Description9 = input.Description9,
                Description10 = input.Description10
            }, true);
            // One link row per entry. An empty list adds none, a repeated id adds the same link
            // twice, and a null list makes the foreach throw NullReferenceException after the
            // store and its details are already saved.
            foreach (var categoryId in input.Categories)
            {
                // The tenant comes from ICurrentTenant at call time, not from the input, so the
                // caller's active tenant decides which tenant owns the links.
                await storeCategoriesRepository.InsertAsync(new StoreCategories(currentTenant.Id, store.Id, categoryId), true);
            }
            return store;
        }
    }
}
