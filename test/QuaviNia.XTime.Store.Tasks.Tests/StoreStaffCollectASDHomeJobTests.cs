/*
 * Runs StoreStaffCollectASDHomeJob against stubbed asd-home.cn pages and checks the person, photo
 * and staff rows it writes. Start registers sixty empty listing pages, a sixty-first page linking
 * to detail 501, and that detail page. The view count text on the detail page and whether the
 * photo is served come from Start's arguments. Each test seeds what it needs, calls RunAsync and
 * reads the results through Db.
 */
using Microsoft.EntityFrameworkCore;
using QuaviNia.XTime.Personage.Person;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Store.Site;
using QuaviNia.XTime.Store.Store;
using QuaviNia.XTime.Store.User;
using Xunit;

namespace QuaviNia.XTime.Store.Tasks.Tests
{
    public class StoreStaffCollectASDHomeJobTests
    {
        private static readonly Guid ChannelId = Guid.NewGuid();
        private static readonly Guid ParentId = Guid.NewGuid();

        private static JobRun Start(string viewCount, bool photo)
        {
            var run = new JobRun("StoreStaffCollectASDHomeJob", new
            {
                TenantId = JobRun.TenantId, TaskCount = 2, CodePre = "ASD", PersonageCodePre = "ASDP",
                PersonageChannelId = ChannelId, PersonageCategoryParentId = ParentId
            });
            // The only person link sits on page 61, behind sixty empty pages, and both tests
            // expect the job to reach it.
            for (var i = 1; i <= 60; i++) SitePages.Add($"www.asd-home.cn/rw_quanguo_quanbu_{i}.html", "<html></html>");
            SitePages.Add("www.asd-home.cn/rw_quanguo_quanbu_61.html", "<div class=\"list-dot-img\"><a href=\"https://www.asd-home.cn/rwdetail_501.html\">");
            SitePages.Add("www.asd-home.cn/rwdetail_501.html", "<h1 class=\"t\">王护士<span>简介</span></h1>" +
                "<div class=\"detail-business-logo\"><img src=\"https://img.asd-home.cn/p501.jpg\"></div>" +
                "<dd><span>人物性质：</span> 护理员 | 康复师 </dd><dd><span>所属单位：</span><a href=\"https://www.asd-home.cn/jgdetail_900.html\">院</a></dd>" +
                "<dd><span>人物特长：</span>老年护理|心理疏导 </dd><dd><span class=\"space-num1\">专　长：</span>擅长护理</dd>" +
                $"<li class=\"icon-date\">2026年12月01日</li><li class=\"space-num about-view\">{viewCount}次</li><div class=\"article-wrap-active\"> 简历 </div>");
            // When photo is false the image address is not served, and the second test expects an
            // empty Thumb.
            if (photo) SitePages.Add("img.asd-home.cn/p501.jpg", "photo-501");
            return run;
        }

        [Fact]
        public async Task Collects_a_person_with_categories_specialities_photo_and_staff_row()
        {
            using var run = Start("350", true);
            var nurse = new Categories { Id = Guid.NewGuid(), ChannelId = ChannelId, ParentId = ParentId, Title = "护理员" };
            var speciality = new Specialities { Id = Guid.NewGuid(), ChannelId = ChannelId, Title = "心理疏导" };
            var store = new Stores { Id = Guid.NewGuid(), ChannelId = ChannelId, Code = "ASD900", Name = "院", CityId = 2 };
            // Only 护理员 carries ParentId and only 心理疏导 is seeded as a speciality. Of the two
            // natures and two specialities on the page, one id each is therefore expected. The
            // store code ASD900 matches the jgdetail_900 unit link.
            run.Seed(nurse, new Categories { ChannelId = ChannelId, Title = "康复师" }, speciality, store);

            await run.RunAsync();

            using var db = run.Db();
            var person = await db.Set<Personages>().SingleAsync();
            // CityId 2 is the seeded store's city, reached through that unit link.
            Assert.Equal(("ASDP501", "王护士", "擅长护理", "简历", 2), (person.Code, person.Title, person.Synopsis, person.Description, person.CityId));
            Assert.Equal(new[] { nurse.Id }, person.CategoryIds);
            Assert.Equal(new[] { speciality.Id }, person.SpecialityIds);
            // The date folders 2026/12/01 come from the icon-date text on the detail page.
            Assert.StartsWith("http://files.test/sample/store/person/2026/12/01/", person.Thumb);
            // Cutting the public prefix off Thumb gives the path, under run.FilePath, where the
            // downloaded bytes are expected.
            Assert.Equal("photo-501", File.ReadAllText(Path.Join(run.FilePath, person.Thumb["http://files.test/".Length..])));
            // The expected range runs from the page's count plus 100 to plus 999, so 350 gives 450
            // to 1349.
            Assert.InRange(person.VirtualViewCount, 450, 1349);
            var staff = await db.Set<StaffInfos>().SingleAsync();
            Assert.Equal((store.Id, person.Id, person.Thumb, "简历"), (staff.StoreId, staff.PersonageId, staff.Avatar, staff.Desctription));
        }

        [Fact]
        public async Task Expands_a_W_view_count_and_creates_a_person_without_photo_or_stored_store()
        {
            using var run = Start("1.2W", false);

            await run.RunAsync();

            using var db = run.Db();
            var person = await db.Set<Personages>().SingleAsync();
            // 1.2W is read as 12000, so the same offset gives 12100 to 12999.
            Assert.InRange(person.VirtualViewCount, 12100, 12999);
            Assert.Equal("", person.Thumb);
            // No store is seeded here, so no staff row is expected.
            Assert.Empty(await db.Set<StaffInfos>().ToListAsync());
        }
    }
}
