/*
 * Runs StoreCollectJob against stubbed site pages and a seeded database, then checks the rows it
 * stored. Start builds the run with its job parameters and seed data, and Listing and Detail
 * register the pages the job will fetch. Each test calls RunAsync before reading results through
 * Db. The pages go into SitePages, whose Requests list also shows which addresses the job asked
 * for.
 */
using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Store.Store;
using Xunit;

namespace QuaviNia.XTime.Store.Tasks.Tests
{
    public class StoreCollectJobTests
    {
        private static readonly Guid ChannelId = Guid.NewGuid();
        private const string Site = "www.xingfulaonian.com/yanglao/";

        /// <summary>
        /// The parameters ask for listing page 1 only, so the single page stubbed by Listing is
        /// enough; the prefix XF plus a listing id gives codes such as XF101.
        /// </summary>
        private static JobRun Start()
        {
            var run = new JobRun("StoreCollectJob", new
            {
                TenantId = JobRun.TenantId, ChannelId, TaskCount = 2, CodePre = "XF", StartPageIndex = 1, EndPageIndex = 1
            });
            // Regions form two chains linked by ParentId and Level, 1→2→3 for Beijing and 10→11→12
            // for Zhejiang. Two categories belong to the job's channel; the third, 自理, gets a
            // fresh channel id, and the expected category titles leave it out.
            run.Seed(
                new Regions { Id = 1, Name = "北京市", Level = 1 }, new Regions { Id = 2, Name = "北京市", Level = 2, ParentId = 1 },
                new Regions { Id = 3, Name = "朝阳区", Level = 3, ParentId = 2 }, new Regions { Id = 10, Name = "浙江省", Level = 1 },
                new Regions { Id = 11, Name = "杭州市", Level = 2, ParentId = 10 }, new Regions { Id = 12, Name = "西湖区", Level = 3, ParentId = 11 },
                new Categories { ChannelId = ChannelId, Title = "养老院" }, new Categories { ChannelId = ChannelId, Title = "医养结合" },
                new Categories { ChannelId = Guid.NewGuid(), Title = "自理" });
            return run;
        }

        /// <summary>
        /// Each id becomes one anchor to /yanglao/u_{id}.html on the page 1 listing, so
        /// Listing("101", "102") yields two detail links.
        /// </summary>
        private static void Listing(params string[] ids)
        {
            SitePages.Add(Site + "list-0-0-0-0-0-0.html?page=1",
                string.Concat(ids.Select(id => $"<a href=\"/yanglao/u_{id}.html\" target=\"_blank\" title=\"t\"><img src=\"x\"></a>")));
        }

        /// <summary>
        /// Every detail page shares price 2500.5, 120 beds, latitude 39.92, type 养老院 and the
        /// introduction and contact blocks. Only the title and the two area link texts vary, and
        /// passing an empty title produces an untitled page.
        /// </summary>
        private static void Detail(string id, string title, string province, string city)
        {
            SitePages.Add(Site + $"u_{id}.html", $"title : \"<b>{title}</b>\" Ulng=116.48; Ulat=39.92;" +
                "<p class=\"level\">收费：&nbsp;&nbsp;<strong>2500.5 </strong></p><p>床位：&nbsp;&nbsp;120 张</p><p>类型：&nbsp;&nbsp;养老院 </p>" +
                $"<p>地区：&nbsp;&nbsp;<a href='/yanglao/list-1-0-0-0-0-0.html'>{province}</a> / <a href='/yanglao/list-0-2-0-0-0-0.html'>{city}</a></p>" +
                "<per class='utrait_1'><i class='fa fa-check'></i> 医养结合</per><i class='fa fa-star-half-o'></i> 自理&nbsp;" +
                "<div><h3>机构介绍：</h3> 介绍 </div><div><h3>联系我们：</h3> 电话 </div>");
        }

        [Fact]
        public async Task Collects_listings_into_stores_with_region_and_category_ids()
        {
            using var run = Start();
            Listing("101", "102");
            Detail("101", "北京朝阳养老院", "北京", "朝阳区");
            Detail("102", "杭州西湖颐养院", "浙江", "杭州");

            await run.RunAsync();

            using var db = run.Db();
            var stores = await db.Set<Stores>().OrderBy(x => x.Code).ToListAsync();
            Assert.Equal(new[] { "XF101", "XF102" }, stores.Select(x => x.Code));
            // Municipality: province and city are both "北京市", the county is the second area text.
            Assert.Equal((1, 2, 3), (stores[0].ProvinceId, stores[0].CityId, stores[0].CountyId));
            // Province: matched by substring, no county.
            Assert.Equal((10, 11, 0), (stores[1].ProvinceId, stores[1].CityId, stores[1].CountyId));
            Assert.Equal(2500.5m, stores[0].MinPrice);
            Assert.Equal(120, stores[0].CarryingCapacity);
            Assert.Equal("39.92", stores[0].Latitude);
            var info = await db.Set<StoreInfos>().SingleAsync(x => x.StoreId == stores[0].Id);
            Assert.Equal(("介绍", "电话"), (info.Description, info.Description4));
            var titles = await db.Set<StoreCategories>().Where(x => x.StoreId == stores[0].Id)
                .Join(db.Set<Categories>(), x => x.CategoryId, c => c.Id, (x, c) => c.Title).OrderBy(x => x).ToListAsync();
            Assert.Equal(new[] { "养老院", "医养结合" }, titles);
        }

        [Fact]
        public async Task Untitled_listing_is_skipped_and_stored_code_is_not_fetched_again()
        {
            using var run = Start();
            // A store coded XF101 already exists, so listing id 101 must be recognised from its
            // code before its detail page is requested.
            run.Seed(new Stores { Code = "XF101", Name = "已有" });
            Listing("101", "103");
            Detail("101", "北京朝阳养老院", "北京", "朝阳区");
            Detail("103", "", "北京", "朝阳区");

            await run.RunAsync();

            using var db = run.Db();
            Assert.Equal("已有", (await db.Set<Stores>().SingleAsync()).Name);
            // Id 103 is fetched but, being untitled, adds no store, so the seeded row stays the
            // only one.
            Assert.Contains(Site + "u_103.html", SitePages.Requests);
            Assert.DoesNotContain(Site + "u_101.html", SitePages.Requests);
        }
    }
}
