/*
 * Tests the CCTV search collect job and its deal job against pages that SitePages serves.
 * Collecting searches each keyword and takes every result block between marker comments. It
 * fetches the article that the block points to and writes one confirmed, undealt record per
 * distinct id, whose content is the block followed by the article page. Dealing turns each record
 * whose page has a marked body into a published, tagged article, leaves the others undealt, and
 * keeps nothing for an item whose tag insert fails.
 */
using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.CMS.Article;
using QuaviNia.XTime.CMS.Enum.Article;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Spider.Enum;
using QuaviNia.XTime.Spider.Spider;
using Xunit;

namespace QuaviNia.XTime.Store.Tasks.Tests
{
    public class PreContentYangShiWangTests
    {
        private static readonly Guid ChannelId = Guid.NewGuid();
        private static readonly Guid SourceSiteId = Guid.NewGuid();

        /// <summary>
        /// Keywords are passed through to the job. With none, no search page is requested.
        /// </summary>
        private static JobRun Collect(params string[] keywords) => new JobRun("PreContentYangShiWangCollectJob", new
        {
            TenantId = JobRun.TenantId, ChannelId, TaskCount = 3, CodePre = "CCTV", StartPageIndex = 1, EndPageIndex = 1, SourceSiteId, Keywords = keywords
        });

        /// <summary>
        /// A result item: the img src becomes the article's thumb and the h3's lanmu1 attribute is
        /// the article URL. The id also ends the record code.
        /// </summary>
        private static string Block(string id) =>
            $"<li><img onerror=\"nofind('1','2');\" src=\"https://p1.img.cctvpic.com/{id}.jpg\"><h3 lanmu1=\"https://news.cctv.com/2026/12/01/{id}.shtml\">t</h3></li>";

        /// <summary>
        /// The article page's title and meta tags give the deal's title, source, author,
        /// space-separated keywords and summary, and the info1 line carries the publish time.
        /// </summary>
        private static string Article(string title, string body) =>
            $"<title>{title}</title><meta name=\"source\" content=\"央视网\"><meta name=\"author\" content=\"李编辑\">" +
            "<meta name=keywords content=\"养老 社区\"><meta name=description content=\"简介\">" +
            $"<div class=\"info1\">央视网 | 2026年12月01日 10:30</div>{body}";

        [Fact]
        public async Task Collect_writes_each_search_result_once_as_a_confirmed_pending_record()
        {
            using var run = Collect("养老");
            // The key is the whole search query with the keyword decoded, and page=1 comes from
            // StartPageIndex.
            SitePages.Add("search.cctv.com/search.php?qtext=养老&sort=relevance&type=web&vtime=&datepid=1&channel=&page=1",
                string.Concat(new[] { "ARTIa", "ARTIb", "ARTIa" }.Select(id => $"<!-- 20180523开始 -->{Block(id)}<!-- 20180523结束 -->")));
            SitePages.Add("news.cctv.com/2026/12/01/ARTIa.shtml", Article("甲新闻", ""));
            SitePages.Add("news.cctv.com/2026/12/01/ARTIb.shtml", Article("乙新闻", ""));

            await run.RunAsync();

            using var db = run.Db();
            var records = await db.Set<PreContents>().OrderBy(x => x.Code).ToListAsync();
            // ARTIa appears twice in the results but yields one record. Codes are CodePre followed
            // by the id.
            Assert.Equal(new[] { ("CCTVARTIa", "甲新闻"), ("CCTVARTIb", "乙新闻") }, records.Select(x => (x.Code, x.Title)));
            Assert.All(records, x => Assert.Equal((ChannelId, PreContentStatus.Confirmed, DealStatus.UnDeal), (x.ChannelId, x.Status, x.DealStatus)));
            var info = await db.Set<PreContentInfos>().SingleAsync(x => x.PreContentId == records[0].Id);
            // Content is the result block followed by the article page, which is how the deal job
            // later recovers the thumb.
            Assert.Equal(Block("ARTIa") + Article("甲新闻", ""), info.Content);
        }

        [Fact]
        public async Task Collect_without_keywords_fetches_nothing()
        {
            using var run = Collect();
            await run.RunAsync();
            // An empty request log means not even a search page was fetched.
            Assert.Empty(SitePages.Requests);
        }

        private static JobRun Deal() => new JobRun("PreContentYangShiWangDealJob", new { TenantId = JobRun.TenantId, ChannelId });

        /// <summary>
        /// The marker comments around the paragraph are what the deal job treats as the article
        /// body.
        /// </summary>
        private static string Body(string title) => Block("ARTIa") + Article(title, "<!--repaste.body.begin--><p>正文</p><!--repaste.body.end-->");

        [Fact]
        public async Task Deal_turns_records_with_a_body_into_tagged_articles_and_leaves_the_rest_undealt()
        {
            using var run = Deal();
            var siteId = Guid.NewGuid();
            var withBody = new PreContents { Id = Guid.NewGuid(), ChannelId = ChannelId, Code = "CCTVARTIa", Status = PreContentStatus.Confirmed, DealStatus = DealStatus.UnDeal };
            var withoutBody = new PreContents { Id = Guid.NewGuid(), ChannelId = ChannelId, Code = "CCTVARTIb", Status = PreContentStatus.Confirmed, DealStatus = DealStatus.UnDeal };
            run.Seed(new Channels { Id = ChannelId, SiteId = siteId }, withBody, withoutBody,
                new PreContentInfos { PreContentId = withBody.Id, Content = Body("甲新闻") },
                new PreContentInfos { PreContentId = withoutBody.Id, Content = Block("ARTIb") + Article("乙新闻", "") });

            await run.RunAsync();

            using var db = run.Db();
            var article = await db.Set<Articles>().SingleAsync();
            // Title, author and source come from the page. The code is kept from the record, and
            // SiteId comes from the seeded channel.
            Assert.Equal(("甲新闻", "李编辑", "央视网", "CCTVARTIa", siteId, ArticleStatus.Publish), (article.Title, article.Author, article.Source, article.Code, article.SiteId, article.Status));
            Assert.Equal("https://p1.img.cctvpic.com/ARTIa.jpg", article.Thumb);
            // The info1 timestamp text is parsed into PublishTime to the minute.
            Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0), article.PublishTime);
            // Only the HTML between the body markers is stored, without the markers.
            Assert.Equal("<p>正文</p>", (await db.Set<ArticleInfos>().SingleAsync(x => x.ArticleId == article.Id)).Content);
            // The keywords meta value is split on spaces into one tag row per word.
            Assert.Equal(new[] { "养老", "社区" }, (await db.Set<ArticleTags>().Where(x => x.ArticleId == article.Id).ToListAsync()).Select(x => x.TagName).Order());
            var records = await db.Set<PreContents>().OrderBy(x => x.Code).ToListAsync();
            // The record without a body stays UnDeal rather than being marked failed.
            Assert.Equal(new[] { DealStatus.DealSuccessful, DealStatus.UnDeal }, records.Select(x => x.DealStatus));
        }

        [Fact]
        public async Task Item_whose_tags_fail_keeps_no_article_and_stays_undealt()
        {
            using var run = Deal();
            var record = new PreContents { Id = Guid.NewGuid(), ChannelId = ChannelId, Code = "CCTVARTIa", Status = PreContentStatus.Confirmed, DealStatus = DealStatus.UnDeal };
            run.Seed(new Channels { Id = ChannelId, SiteId = Guid.NewGuid() }, record, new PreContentInfos { PreContentId = record.Id, Content = Body("甲新闻") });
            using (var db = run.Db())
            {
                // The trigger makes every insert into ArticleTags abort, so the item fails after
                // its article and article info would already be written.
                await db.Database.ExecuteSqlRawAsync("CREATE TRIGGER TagsDown BEFORE INSERT ON ArticleTags BEGIN SELECT RAISE(ABORT, 'tags down'); END");
            }

            await run.RunAsync();

            using var check = run.Db();
            // No article or info row remains, so the article, info and tag writes for an item are
            // committed together or not at all.
            Assert.Empty(await check.Set<Articles>().ToListAsync());
            Assert.Empty(await check.Set<ArticleInfos>().ToListAsync());
            Assert.Equal(DealStatus.UnDeal, (await check.Set<PreContents>().SingleAsync()).DealStatus);
        }
    }
}
