using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.CMS.Article;
using QuaviNia.XTime.Personage.Person;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Spider.Spider;
using QuaviNia.XTime.Store.Site;
using QuaviNia.XTime.Store.Store;
using QuaviNia.XTime.Store.User;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.MultiTenancy;

namespace QuaviNia.XTime.EntityFrameworkCore
{
    /// <summary>
    /// 平台数据库
    /// </summary>
    public class XTimeDbContext(DbContextOptions<XTimeDbContext> options, ICurrentTenant currentTenant)
        : AbpDbContext<XTimeDbContext>(options, currentTenant)
    {
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Regions>().ToTable("Regions");
            modelBuilder.Entity<Categories>().ToTable("Categories");
            modelBuilder.Entity<Channels>().ToTable("Channels");
            modelBuilder.Entity<Specialities>().ToTable("Specialities");
            modelBuilder.Entity<PreContents>().ToTable("PreContents");
            modelBuilder.Entity<PreContentInfos>().ToTable("PreContentInfos");
            modelBuilder.Entity<Stores>().ToTable("Stores");
            modelBuilder.Entity<StoreInfos>().ToTable("StoreInfos");
            modelBuilder.Entity<StoreCategories>().ToTable("StoreCategories");
            modelBuilder.Entity<Store.Article.Articles>().ToTable("StoreArticles");
            modelBuilder.Entity<StaffInfos>().ToTable("StaffInfos");
            modelBuilder.Entity<Articles>().ToTable("Articles");
            modelBuilder.Entity<ArticleInfos>().ToTable("ArticleInfos");
            modelBuilder.Entity<ArticleTags>().ToTable("ArticleTags");
            modelBuilder.Entity<Personages>().ToTable("Personages");
            base.OnModelCreating(modelBuilder);
        }
    }

    public class XTimeRepository<TEntity, TKey>(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, TEntity, TKey>(f) where TEntity : class;
    public class RegionsRepository(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, Regions, int>(f), IRegionsRepository;
    public class CategoriesRepository(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, Categories, Guid>(f), ICategoriesRepository;
    public class SpecialitiesRepository(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, Specialities, Guid>(f), ISpecialitiesRepository;
    public class PreContentsRepository(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, PreContents, Guid>(f), IPreContentsRepository;
    public class PreContentInfosRepository(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, PreContentInfos, Guid>(f), IPreContentInfosRepository;
    public class StoresRepository(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, Stores, Guid>(f), IStoresRepository;
    public class StoreInfosRepository(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, StoreInfos, Guid>(f), IStoreInfosRepository;
    public class StoreCategoriesRepository(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, StoreCategories, Guid>(f), IStoreCategoriesRepository;
    public class StoreArticlesRepository(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, QuaviNia.XTime.Store.Article.Articles, Guid>(f), QuaviNia.XTime.Store.Article.IStoreArticlesRepository;
    public class ArticlesRepository(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, Articles, Guid>(f), IArticlesRepository;
    public class ArticleInfosRepository(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, ArticleInfos, Guid>(f), IArticleInfosRepository;
    public class PersonagesRepository(IDbContextFactory<XTimeDbContext> f) : EfCoreRepository<XTimeDbContext, Personages, Guid>(f), IPersonagesRepository;
}
