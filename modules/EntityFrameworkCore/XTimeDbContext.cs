/*
 * Defines the EF Core database context that maps the platform's entities to named tables, plus one
 * repository class for each entity interface. Each repository passes its context factory f and
 * unit of work manager u to the framework's EfCoreRepository base and adds nothing else. All query
 * and save behaviour therefore comes from that base. Every entity uses a Guid key except Regions,
 * which uses int.
 */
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
using Volo.Abp.Uow;

namespace QuaviNia.XTime.EntityFrameworkCore
{
    /// <summary>
    /// 平台数据库
    /// </summary>
    public class XTimeDbContext(DbContextOptions<XTimeDbContext> options, ICurrentTenant currentTenant)
        : AbpDbContext<XTimeDbContext>(options, currentTenant)
    {
        /// <summary>
        /// Each entity is bound to an explicit table name, and the context declares no DbSet
        /// properties, so this method is where every entity enters the model.
        /// </summary>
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
            // Two classes are named Articles. The store one is qualified through its namespace and
            // gets the table StoreArticles, so it does not share the CMS Articles table below.
            modelBuilder.Entity<Store.Article.Articles>().ToTable("StoreArticles");
            modelBuilder.Entity<StaffInfos>().ToTable("StaffInfos");
            // Unqualified Articles resolves to the CMS entity through the
            // QuaviNia.XTime.CMS.Article using directive, because the store namespace is not
            // imported.
            modelBuilder.Entity<Articles>().ToTable("Articles");
            modelBuilder.Entity<ArticleInfos>().ToTable("ArticleInfos");
            modelBuilder.Entity<ArticleTags>().ToTable("ArticleTags");
            modelBuilder.Entity<Personages>().ToTable("Personages");
            // Runs after the table mappings so the framework's own model configuration is still
            // applied to these entities.
            base.OnModelCreating(modelBuilder);
        }
    }

    /// <summary>
    /// Generic repository usable for any entity class and key type; like the others, it only
    /// forwards f and u to the base.
    /// </summary>
    public class XTimeRepository<TEntity, TKey>(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, TEntity, TKey>(f, u) where TEntity : class;
    /// <summary>
    /// The only int-keyed repository, matching Regions deriving from Entity&lt;int&gt;.
    /// </summary>
    public class RegionsRepository(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, Regions, int>(f, u), IRegionsRepository;
    public class CategoriesRepository(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, Categories, Guid>(f, u), ICategoriesRepository;
    public class SpecialitiesRepository(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, Specialities, Guid>(f, u), ISpecialitiesRepository;
    public class PreContentsRepository(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, PreContents, Guid>(f, u), IPreContentsRepository;
    public class PreContentInfosRepository(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, PreContentInfos, Guid>(f, u), IPreContentInfosRepository;
    public class StoresRepository(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, Stores, Guid>(f, u), IStoresRepository;
    public class StoreInfosRepository(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, StoreInfos, Guid>(f, u), IStoreInfosRepository;
    public class StoreCategoriesRepository(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, StoreCategories, Guid>(f, u), IStoreCategoriesRepository;
    /// <summary>
    /// Fully qualified on both sides because the short name Articles already means the CMS entity
    /// in this file.
    /// </summary>
    public class StoreArticlesRepository(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, QuaviNia.XTime.Store.Article.Articles, Guid>(f, u), QuaviNia.XTime.Store.Article.IStoreArticlesRepository;
    public class ArticlesRepository(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, Articles, Guid>(f, u), IArticlesRepository;
    public class ArticleInfosRepository(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, ArticleInfos, Guid>(f, u), IArticleInfosRepository;
    public class PersonagesRepository(IDbContextFactory<XTimeDbContext> f, UnitOfWorkManager u) : EfCoreRepository<XTimeDbContext, Personages, Guid>(f, u), IPersonagesRepository;
}
