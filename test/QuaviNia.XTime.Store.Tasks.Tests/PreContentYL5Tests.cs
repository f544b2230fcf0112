/*
 * Tests the YL5 collect job and PreContentDealJob against pages that SitePages serves. The collect
 * tests serve one listing page plus a detail page per home. They check which PreContents rows are
 * written, with codes formed from CodePre and the listing id, and which existing store each row is
 * matched to. The deal tests seed a confirmed record with its saved page and check what happens to
 * the store it points at: status, downloaded images, gallery articles, category link and JSON
 * service details.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Spider.Enum;
using QuaviNia.XTime.Spider.Spider;
using QuaviNia.XTime.Store.Enum.Store;
using QuaviNia.XTime.Store.Store;
using QuaviNia.XTime.Store.Tasks.Dtos.CYROVAN;
using QuaviNia.XTime.Store.Tasks.Job.CYROVAN;
using Xunit;
using CmsArticles = QuaviNia.XTime.CMS.Article.Articles;
using StoreArticles = QuaviNia.XTime.Store.Article.Articles;

namespace QuaviNia.XTime.Store.Tasks.Tests
{
    public class PreContentYL5Tests
    {
        /// <summary>
        /// Static values are shared by every test in the class. Each test has its own database, so
        /// the rows do not collide.
        /// </summary>
        private static readonly Guid ChannelId = Guid.NewGuid();
        private static readonly Guid ShowChannelId = Guid.NewGuid();
        private static readonly Guid SourceSiteId = Guid.NewGuid();

        /// <summary>
        /// StartPageIndex and EndPageIndex are both 1, so the only listing page that can be fetched
        /// is p1, which Listing serves.
        /// </summary>
        private static JobRun Collect() => new JobRun("PreContentYL5CollectJob", new
        {
            TenantId = JobRun.TenantId, ChannelId, TaskCount = 2, CodePre = "YL5", StartPageIndex = 1, EndPageIndex = 1, SourceSiteId
        });

        private static JobRun Deal() => new JobRun("PreContentDealJob", new { TenantId = JobRun.TenantId, ChannelId, ShowChannelId });

        /// <summary>
        /// Detail HTML with the class names the jobs read: the title with an icon, an optional
        /// address span, the nature label 民办 that matches the category seeded in SeedConfirmed, two
        /// image URLs that Photos serves, and one service block and one facility block. A null
        /// address leaves out the span entirely, while an empty one keeps an empty span.
        /// </summary>
        private static string Page(string title, string address) =>
            $"<h1 class=\"insit-title\">{title}<img src=\"v.png\"></h1>" + (address == null ? "" : $"<span class=\"address-txt\">地址：{address}</span>") +
            "<span class=\"cell-name\">民办</span> <span class=\"cell-label\">机构性质</span>" +
            "<li data-img=\"https://img.yanglao5.com/1.jpg\"></li><li data-img=\"https://img.yanglao5.com/2.jpg\"></li>" +
            "<h2>服务内容</h2><div class=\"insit-sv\"><dl class=\"insit-sv-cell\"><dt class=\"sv-cell-hd\">医疗服务：</dt>" +
            "<span class=\"sv-name\">康复</span><span class=\"sv-name\">护理</span></dl> </div>" +
            "<h2>配套设施</h2><div class=\"insit-sv\"><dl class=\"insit-sv-cell\"><dt class=\"sv-cell-hd\">公共设施：</dt>" +
            "<span class=\"sv-name\">花园</span></dl></div>";

        private static void Listing(params (string Id, string Title, string Address)[] homes)
        {
            // The listing page holds one link per home, and each link's id becomes the detail page
            // path and the code suffix.
            SitePages.Add("www.yanglao5.com/jg/all/p1", string.Concat(homes.Select(h => $"<div class=\"info-title\"> <a href=\"/jg/{h.Id}.html\">")));
            foreach (var home in homes) SitePages.Add($"www.yanglao5.com/jg/{home.Id}.html", Page(home.Title, home.Address));
        }

        private static void Photos()
        {
            // The bodies are plain text, so each downloaded file's content shows which image it
            // came from.
            SitePages.Add("img.yanglao5.com/1.jpg", "photo-1");
            SitePages.Add("img.yanglao5.com/2.jpg", "photo-2");
        }

        /// <summary>
        /// Image, Thumb and Logo start empty so the deal tests can see them filled. An image is
        /// given only to test the case where a gallery already exists.
        /// </summary>
        private static Stores Store(string name, StoreStatus status, string image = "") =>
            new Stores { Id = Guid.NewGuid(), Name = name, Status = status, Image = image, Thumb = "", Logo = "" };

        [Fact]
        public async Task Collect_writes_new_and_matched_pending_records_in_the_channel()
        {
            using var run = Collect();
            var store = Store("阳光颐养院", StoreStatus.Finish);
            run.Seed(store);
            // Home 301 has no store of the same name. Home 302 shares its name with the seeded
            // Finish store.
            Listing(("301", "新建护理院", "江苏省南京市2号"), ("302", "阳光颐养院", "浙江省杭州市1号"));

            await run.RunAsync();

            using var db = run.Db();
            var records = await db.Set<PreContents>().OrderBy(x => x.Code).ToListAsync();
            // Each code is CodePre followed by the listing id, for example YL5 plus 301 gives
            // YL5301.
            Assert.Equal(new[] { "YL5301", "YL5302" }, records.Select(x => x.Code));
            Assert.All(records, x => Assert.Equal((ChannelId, SourceSiteId, DealStatus.未处理), (x.ChannelId, x.SourceSiteId, x.DealStatus)));
            // With no match the row is 新增 and has no CorrespondingID. A match makes it 更新 and
            // links the store's Id.
            Assert.Equal((PreContentStatus.新增, (Guid?)null), (records[0].Status, records[0].CorrespondingID));
            Assert.Equal((PreContentStatus.更新, (Guid?)store.Id), (records[1].Status, records[1].CorrespondingID));
            var info = await db.Set<PreContentInfos>().SingleAsync(x => x.PreContentId == records[1].Id);
            // The whole detail page HTML is stored unchanged as the record's content.
            Assert.Equal(Page("阳光颐养院", "浙江省杭州市1号"), info.Content);
        }

        [Fact]
        public async Task Store_is_matched_by_address_detail_then_by_address_without_province_and_unfinished_store_is_skipped()
        {
            using var run = Collect();
            var byDetail = Store("甲", StoreStatus.Finish);
            byDetail.AddressDetail = "江苏省南京市2号";
            var byAddress = Store("乙", StoreStatus.Finish);
            byAddress.Address = "杭州市西湖区1号";
            var withoutAddress = Store("丙", StoreStatus.Finish);
            withoutAddress.Address = withoutAddress.AddressDetail = "";
            run.Seed(byDetail, byAddress, withoutAddress, Store("夕阳红养老院", StoreStatus.Open));
            // Home 401's address equals byDetail.AddressDetail, and home 402's address without its
            // leading province equals byAddress.Address. Home 403 has the name of a store that is
            // Open rather than Finish. Home 404 has no address, and the store with empty address
            // fields must not match it.
            Listing(("401", "南京某院", "江苏省南京市2号"), ("402", "杭州某院", "浙江省杭州市西湖区1号"), ("403", "夕阳红养老院", "浙江省宁波市3号"), ("404", "无址某院", null));

            await run.RunAsync();

            using var db = run.Db();
            var records = await db.Set<PreContents>().OrderBy(x => x.Code).ToListAsync();
            // No row is written for 403, so a name match with an unfinished store skips the home
            // entirely rather than adding it as new.
            Assert.Equal(new[] { "YL5401", "YL5402", "YL5404" }, records.Select(x => x.Code));
            // 404 stays unmatched even though a store with empty addresses exists.
            Assert.Equal(new Guid?[] { byDetail.Id, byAddress.Id, null }, records.Select(x => x.CorrespondingID));
            Assert.Equal(PreContentStatus.新增, records[2].Status);
        }

        private static (Stores Store, PreContents Record) SeedConfirmed(JobRun run, string storeImage)
        {
            // The store starts as Finish, which lets the deal tests tell apart a status change and
            // no change.
            var store = Store("阳光颐养院", StoreStatus.Finish, storeImage);
            // A record that is Confirmed and WaitDeal and already points at the store is the input
            // PreContentDealJob picks up.
            var record = new PreContents { Id = Guid.NewGuid(), ChannelId = ChannelId, Code = "YL5301", CorrespondingID = store.Id, Status = PreContentStatus.Confirmed, DealStatus = DealStatus.WaitDeal };
            // The 民办 category sits in ChannelId, matching the nature label on the page, and the
            // channel with ShowChannelId is where the gallery articles go.
            run.Seed(store, record, new StoreInfos { StoreId = store.Id }, new PreContentInfos { PreContentId = record.Id, Content = Page("阳光颐养院", "") },
                new Categories { ChannelId = ChannelId, Title = "民办" }, new Channels { Id = ShowChannelId, SiteId = Guid.NewGuid() });
            Photos();
            return (store, record);
        }

        [Fact]
        public async Task Deal_turns_a_confirmed_record_into_a_gallery_with_thumb_category_and_details()
        {
            using var run = Deal();
            var (seeded, _) = SeedConfirmed(run, "");

            await run.RunAsync();

            using var db = run.Db();
            var store = await db.Set<Stores>().SingleAsync();
            // A full deal moves the store from Finish to Enable.
            Assert.Equal(StoreStatus.Enable, store.Status);
            var images = store.Image.Split(',');
            Assert.Equal(2, images.Length);
            // Both photos are downloaded and joined with commas into Image, and the first one also
            // becomes Thumb and Logo.
            Assert.Equal((images[0], images[0]), (store.Thumb, store.Logo));
            Assert.StartsWith("http://files.test/sample/store/image/", store.Thumb);
            // Removing the FileServer:Url prefix gives the path under FileServer:Path, and the
            // content photo-1 proves Thumb is the first image.
            Assert.Equal("photo-1", File.ReadAllText(Path.Join(run.FilePath, store.Thumb["http://files.test/".Length..])));
            var articles = await db.Set<CmsArticles>().ToListAsync();
            // Each downloaded image becomes one CMS article in ShowChannelId with that image as
            // its thumb, and each article is linked to the store through a store article row.
            Assert.Equal(images.OrderBy(x => x), articles.Select(x => x.Thumb).OrderBy(x => x));
            Assert.All(articles, x => Assert.Equal(ShowChannelId, x.ChannelId));
            Assert.Equal(articles.Select(x => x.Id).OrderBy(x => x), (await db.Set<StoreArticles>().ToListAsync()).Select(x => x.ArticleId).OrderBy(x => x));
            Assert.Single(await db.Set<StoreCategories>().Where(x => x.StoreId == seeded.Id).ToListAsync());
            var info = await db.Set<StoreInfos>().SingleAsync();
            // Each block becomes a JSON map from its label, with the trailing full-width colon
            // removed, to its item names. For example, 医疗服务 with 康复 and 护理 goes into Description5,
            // and the facility block goes into Description6.
            Assert.Equal(("{\"医疗服务\":[\"康复\",\"护理\"]}", "{\"公共设施\":[\"花园\"]}"), (info.Description5, info.Description6));
            Assert.Equal(DealStatus.Dealed, (await db.Set<PreContents>().SingleAsync()).DealStatus);
        }

        [Fact]
        public async Task Store_with_a_gallery_only_gets_its_missing_thumb()
        {
            using var run = Deal();
            SeedConfirmed(run, "old.jpg");

            await run.RunAsync();

            using var db = run.Db();
            var store = await db.Set<Stores>().SingleAsync();
            // An existing gallery is kept as it is.
            Assert.Equal("old.jpg", store.Image);
            Assert.StartsWith("http://files.test/", store.Thumb);
            Assert.Empty(await db.Set<CmsArticles>().ToListAsync());
            // Exactly one file means only the thumb image was downloaded, and no gallery was
            // built, as the empty article table above also shows.
            Assert.Single(Directory.GetFiles(run.FilePath, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public async Task Overload_deals_handed_in_pairs_through_the_manager_without_gallery_articles()
        {
            using var run = Deal();
            var (_, record) = SeedConfirmed(run, "");
            // Resolvable because ConfigureServices registers every configured job class as
            // transient.
            var job = run.Services.GetRequiredService<PreContentDealJob>();

            // Here the content comes with the record as a DTO pair instead of being read from the
            // database.
            await job.ConfirmContentDeal(new List<PreContentDealDto>
            {
                new PreContentDealDto { PreContent = record, PreContentInfo = new PreContentInfos { Content = Page("阳光颐养院", "") } }
            });

            using var db = run.Db();
            var store = await db.Set<Stores>().SingleAsync();
            // This path leaves the status at Finish and adds no gallery articles, but it still
            // sets the thumb, the details and the deal status.
            Assert.Equal(StoreStatus.Finish, store.Status);
            Assert.Equal(store.Image.Split(',')[0], store.Thumb);
            Assert.Empty(await db.Set<CmsArticles>().ToListAsync());
            Assert.Equal(DealStatus.Dealed, (await db.Set<PreContents>().SingleAsync()).DealStatus);
            Assert.NotNull((await db.Set<StoreInfos>().SingleAsync()).Description5);
        }
    }
}
