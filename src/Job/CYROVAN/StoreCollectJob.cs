/*
 * Scrapes elder-care institution listings from a web directory and creates a store record for each
 * one not yet collected. Quartz calls Execute, which reads JSON arguments from the job data and
 * switches to the given tenant. Execute then loads the channel's categories and all regions into
 * fields, walks the listing pages, and hands each institution id to StoresSpider on a bounded set
 * of tasks. StoresSpider fetches the detail page, pulls out values with the regex patterns held as
 * fields, maps region names and category titles to ids, and inserts the store through the admin
 * app service in its own unit of work. The fields args, categories and regions are written by
 * Execute before any StoresSpider task starts, and are only read after that.
 * DisallowConcurrentExecution keeps Quartz from starting a second run of this job while one is in
 * progress.
 */
using Microsoft.Extensions.Logging;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common.ComponentModel;
using QuaviNia.XTime.Common.Helper.Net;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Store.Enum.Store;
using QuaviNia.XTime.Store.Store;
using QuaviNia.XTime.Store.Store.Admin.Dtos;
using QuaviNia.XTime.Store.Store.Manager;
using QuaviNia.XTime.Store.Tasks.CYROVAN.Dtos;

namespace QuaviNia.XTime.Store.Tasks.Job.CYROVAN
{
    /// <summary>
    /// 幸福老年机构采集
    /// </summary>
    [Remark(Description = "幸福老年机构采集")]
    [DisallowConcurrentExecution]
    public class StoreCollectJob : IJob
    {
        /// <summary>
        /// Injected services: _storesAdminAppService does the insert, the repositories serve the
        /// duplicate check and the lookup lists, and _unitOfWorkManager opens the scopes that
        /// Execute and StoresSpider work in.
        /// </summary>
        private readonly ILogger<StoreCollectJob> _logger;
        private readonly ICurrentTenant _currentTenant;
        private readonly UnitOfWorkManager _unitOfWorkManager;
        private readonly IRegionsRepository _regionsRepository;
        private readonly StoresManager _storesManager;
        private readonly IStoresRepository _storesRepository;
        private readonly Site.ICategoriesRepository _categoriesRepository;
        private readonly IStoreCategoriesRepository _storeCategoriesRepository;
        private readonly StoreCategoriesManager _storeCategoriesManager;
        private readonly ITenantStore _tenantStore;
        private IStoresAdminAppService _storesAdminAppService;

        private readonly HtmlHelper _htmlHelper = new HtmlHelper();
        private readonly RegexHelper _regexHelper = new RegexHelper();
        /// <summary>
        /// Filled in Execute from the tenant store for args.TenantId.
        /// </summary>
        private TenantConfiguration _tenant = new TenantConfiguration();
        /// <summary>
        /// Read by every StoresSpider task, where ChannelId and CodePre shape each record; Execute
        /// uses TenantId, the page range and TaskCount.
        /// </summary>
        private StoreCollectJobArgs args = new StoreCollectJobArgs();
        /// <summary>
        /// Loaded once per run in Execute and then only read, by concurrent StoresSpider calls, for
        /// title and region lookups.
        /// </summary>
        private List<QuaviNia.XTime.Site.Site.Categories> categories = new List<QuaviNia.XTime.Site.Site.Categories>();
        private List<Regions> regions = new List<Regions>();
        private List<string> codes = new List<string>();

        /// <summary>
        /// Captures the numeric id from each detail link on a listing page, but only where the
        /// anchor is directly followed by an img element, so other links to the same pages are not
        /// picked up.
        /// </summary>
        private readonly string pageStoreRegex = "\"/yanglao/u_(?<text>[\\d]*).html\"[\\s]*target=\"_blank\"[\\s]*title=\".*?\">[\\s]*<img";
        private readonly string titleRegex = "title[\\s]*:[\\s]*\"<b>(?<text>.*?)</b>";
        private readonly string teSeRegex = "<per[\\s]*class='utrait_[\\d]+'><i[\\s]*class='fa fa-check'></i>[\\s]*(?<text>.*?)</per>";
        private readonly string shouFeiRegex = "<p[\\s]*class=\"level\">收费：&nbsp;&nbsp;<strong>(?<text>.*?)[\\s]*</strong>";
        private readonly string chuangWeiRegex = "<p>床位：&nbsp;&nbsp;(?<text>.*?)[\\s]*张</p>";
        private readonly string leiXingRegex = "<p>类型：&nbsp;&nbsp;(?<text>.*?)[\\s]*</p>";
        /// <summary>
        /// Matches the region line's two links and captures their texts as text1 and text2;
        /// StoresSpider treats text1 as the province name and text2 as the city or district name.
        /// </summary>
        private readonly string diQuRegex = "<p>地区：&nbsp;&nbsp;<a href='/yanglao/list-([\\d]+)-0-0-0-0-0.html'>(?<text1>.*?)</a> / <a href='/yanglao/list-0-([\\d]+)-0-0-0-0.html'>(?<text2>.*?)</a></p>";
        private readonly string shouZhuRegex = "<i[\\s]*class='fa fa-star-half-o'></i>[\\s]*(?<text>.*?)&nbsp;";
        private readonly string diZhiRegex = "<p>地址：&nbsp;&nbsp;(?<text>.*?)[\\s]*</p>";
        /// <summary>
        /// Each description pattern captures lazily from its heading up to the first closing div,
        /// leaving out surrounding whitespace and trailing &amp;nbsp; entities; descriptionRegex4
        /// also drops trailing &lt;br /&gt; tags.
        /// </summary>
        private readonly string descriptionRegex = "<h3>机构介绍：</h3>[\\s]*(?<text>[\\w\\W]*?)[\\s]*(&nbsp;)*?[\\s]*</div>";
        private readonly string descriptionRegex1 = "<h3>服务项目：</h3>[\\s]*(?<text>[\\w\\W]*?)[\\s]*(&nbsp;)*?[\\s]*</div>";
        private readonly string descriptionRegex2 = "<h3>收费标准：</h3>[\\s]*(?<text>[\\w\\W]*?)[\\s]*(&nbsp;)*?[\\s]*</div>";
        private readonly string descriptionRegex3 = "<h3>入住须知：</h3>[\\s]*(?<text>[\\w\\W]*?)[\\s]*(&nbsp;)*?[\\s]*</div>";
        private readonly string descriptionRegex4 = "<h3>联系我们：</h3>[\\s]*(?<text>[\\w\\W]*?)(<br />)*?[\\s]*(&nbsp;<br />)*[\\s]*</div>";
        private readonly string synopsisRegex = "content=\"(?<text>.*?)\"[\\s]*name=\"description\"";
        /// <summary>
        /// lngRegex and latRegex accept only digits and dots right after the equals sign, so a
        /// value with a minus sign gives no match.
        /// </summary>
        private readonly string lngRegex = "Ulng=(?<text>[\\d.]+);";
        private readonly string latRegex = "Ulat=(?<text>[\\d.]+);";

        /// <summary>
        /// Dependencies come from the container; the helpers and patterns need no setup.
        /// </summary>
        public StoreCollectJob(ILogger<StoreCollectJob> logger,
                                   ICurrentTenant currentTenant,
                                   UnitOfWorkManager unitOfWorkManager,

            IRegionsRepository regionsRepository,

                                   StoresManager storesManager,
                                   IStoresRepository storesRepository,
                                   Site.ICategoriesRepository categoriesRepository,
                                   IStoreCategoriesRepository storeCategoriesRepository,
                                   StoreCategoriesManager storeCategoriesManager,
                                   ITenantStore tenantStore,
IStoresAdminAppService storesAdminAppService)
        {
            _logger = logger;
            _currentTenant = currentTenant;
            _unitOfWorkManager = unitOfWorkManager;

            _regionsRepository = regionsRepository;

            _storesManager = storesManager;
            _storesRepository = storesRepository;
            _categoriesRepository = categoriesRepository;
            _storeCategoriesRepository = storeCategoriesRepository;
            _storeCategoriesManager = storeCategoriesManager;
            _tenantStore = tenantStore;
            _storesAdminAppService = storesAdminAppService;
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                _logger.LogInformation("-----幸福老年机构采集开始！");

                // A missing or empty JobParam leaves args at its default instance, which then fails
                // the ChannelId check.
                var jobParam = context.JobDetail.JobDataMap["JobParam"]?.ToString();
                if (!string.IsNullOrEmpty(jobParam))
                {
                    args = JsonHelper.Deserialize<StoreCollectJobArgs>(jobParam);
                }
                // Guards against the deserializer returning null instead of an instance.
                if (args == null)
                {
                    _logger.LogInformation("幸福老年机构采集入参异常");
                    return;
                }
                if (args.ChannelId == Guid.Empty)
                {
                    _logger.LogInformation("幸福老年机构采集,ChannelId为空");
                    return;
                }

                _logger.LogInformation($"幸福老年机构开始，TenantId:{args.TenantId}");
                // Switching the tenant before any repository call makes the category, region and
                // store queries and the inserts run for args.TenantId. The returned scope is not
                // disposed, so the change holds for the rest of the run. A null TenantId makes
                // .Value throw, which the outer catch logs.
                _currentTenant.Change(args.TenantId);
                _tenant = await _tenantStore.FindAsync(args.TenantId.Value);

                var taskList = new List<Task>();

                // Only the target channel's categories are loaded, so StoresSpider can match
                // titles against this list without further queries.
                categories = await _categoriesRepository.GetListAsync(x => x.ChannelId == args.ChannelId);

                regions = await _regionsRepository.GetListAsync();

                // Pages run from EndPageIndex down to StartPageIndex, and if Start is greater than
                // End no page is fetched. Example: Start 1 and End 3 fetch pages 3, 2, 1 in that
                // order.
                var totalPage = args.EndPageIndex;
                for (int i = totalPage; i >= args.StartPageIndex; i--)
                {
                    string pageUrl = $"https://www.xingfulaonian.com/yanglao/list-0-0-0-0-0-0.html?page={i}";
                    var html = CYROVANCommonFunctions.GetRequest(pageUrl);
                    // An empty fetch or a page with no ids skips to the next page rather than
                    // ending the run.
                    if (string.IsNullOrEmpty(html))
                        continue;
                    var pageStores = _regexHelper.GetMachesList(html, pageStoreRegex, "text");
                    if (pageStores == null || !pageStores.Any())
                        continue;
                    // Reversing the ids, together with the descending page loop, puts the
                    // collection in reverse listing order, starting from the last item of the last
                    // page.
                    pageStores.Reverse();

                    // This scope is disposed at the end of each page iteration; each StoresSpider
                    // call opens its own.
                    using var unitOfWork = _unitOfWorkManager.Begin(new AbpUnitOfWorkOptions(), true);
                    foreach (var storeId in pageStores)
                    {
                        // Task.Run with an async lambda returns a task that ends when StoresSpider
                        // ends, so the list tracks real completion and not just the start.
                        taskList.Add(Task.Run(() => StoresSpider(storeId)));
                        // Throttle: once TaskCount tasks are held, block until any ends, then keep
                        // only the tasks that have not run to completion. Example: with TaskCount
                        // 4, the fourth add waits, and if one task has finished the list drops to
                        // three before the next id. A TaskCount of 0 or less waits after every
                        // add. Faulted or canceled tasks are not removed.
                        if (taskList.Count >= args.TaskCount)
                        {
                            Task.WaitAny(taskList.ToArray());
                            taskList = taskList.Where(t => t.Status != TaskStatus.RanToCompletion).ToList();
                        }
                    }
                }

                // Tasks still pending after the last page are waited for here, so the end message
                // is logged only after every started collection has returned.
                Task.WaitAll(taskList.ToArray());

                _logger.LogInformation("-----幸福老年机构采集结束！");
            }
            catch (Exception e)
            {
                // Any exception from setup or paging is logged and swallowed, so Execute still
                // completes normally for Quartz.
                _logger.LogError(e, "-----幸福老年机构采集错误！");
            }

            await Task.CompletedTask;
        }

        /// <summary>
        /// 采集单个机构
        /// </summary>
        /// <param name="storeId"></param>
        /// <returns></returns>
        public async Task StoresSpider(string storeId)
        {
            try
            {
                // The unit of work is committed only by CompleteAsync after the insert; any early
                // return or exception disposes it uncommitted.
                using var unitOfWork = _unitOfWorkManager.Begin(new AbpUnitOfWorkOptions(), true);

                // The stored code is CodePre followed by the site id. A store already holding that
                // code counts as collected, so reruns over the same pages skip earlier entries.
                var code = args.CodePre + storeId;

                var store = await _storesRepository.FirstOrDefaultAsync(x => x.Code == code);

                if (store != null)
                {
                    _logger.LogInformation("-----已采集" + code);
                    return;
                }

                string detailUrl = $"https://www.xingfulaonian.com/yanglao/u_{storeId}.html";

                _logger.LogInformation("-----开始采集" + detailUrl);

                var detailHtml = CYROVANCommonFunctions.GetRequest(detailUrl);
                if (string.IsNullOrEmpty(detailHtml))
                {
                    _logger.LogInformation("html为空：" + detailUrl);
                    return;
                }

                // title is the only value checked before inserting; the other extracted values are
                // passed on as they come back.
                var title = _regexHelper.GetMaches(detailHtml, titleRegex, "text");
                if (string.IsNullOrEmpty(title))
                {
                    _logger.LogInformation("title为空：" + detailUrl);
                    return;
                }
                var description = _regexHelper.GetMaches(detailHtml, descriptionRegex, "text");
                var description1 = _regexHelper.GetMaches(detailHtml, descriptionRegex1, "text");
                var description2 = _regexHelper.GetMaches(detailHtml, descriptionRegex2, "text");
                var description3 = _regexHelper.GetMaches(detailHtml, descriptionRegex3, "text");
                var description4 = _regexHelper.GetMaches(detailHtml, descriptionRegex4, "text");
                var synopsis = _regexHelper.GetMaches(detailHtml, synopsisRegex, "text");
                var lng = _regexHelper.GetMaches(detailHtml, lngRegex, "text");
                var lat = _regexHelper.GetMaches(detailHtml, latRegex, "text");
                var teSe = _regexHelper.GetMachesList(detailHtml, teSeRegex, "text");
                var shouFei = _regexHelper.GetMaches(detailHtml, shouFeiRegex, "text");
                var chuangWei = _regexHelper.GetMaches(detailHtml, chuangWeiRegex, "text");
                var leiXing = _regexHelper.GetMaches(detailHtml, leiXingRegex, "text");
                // The code reads each match as a list of its captures in the order given, so
                // diQu[0][0] is text1 and diQu[0][1] is text2 of the first match.
                var diQu = _regexHelper.GetMachesList(detailHtml, diQuRegex, new List<string> { "text1", "text2" }, false);
                var shouZhu = _regexHelper.GetMachesList(detailHtml, shouZhuRegex, "text");
                var diZhi = _regexHelper.GetMaches(detailHtml, diZhiRegex, "text");


                // Region ids stay 0 when the region text is missing or no region matches.
                var provinceId = 0;
                var province = string.Empty;
                var cityId = 0;
                var city = string.Empty;
                var countyId = 0;
                var county = string.Empty;
                if (diQu.Count > 0)
                {
                    var diQuList = diQu[0];
                    var zhiXiaShi = new List<string> { "北京", "天津", "天津", "上海", "重庆" };
                    // Names in zhiXiaShi take the first branch. There the province is the name
                    // plus 市 at level 1, the city is its child with that same name, and text2 must
                    // exactly equal a county under that city. Example: ("上海", X) resolves province
                    // and city both to 上海市 and county to that city's child named X.
                    var currentProvince = zhiXiaShi.FirstOrDefault(x => x == diQuList[0]);
                    if (currentProvince != null)
                    {
                        var currentCity = diQuList[1];
                        var provinceRegion = regions.FirstOrDefault(x => x.Name == (currentProvince + "市") && x.Level == 1);
                        if (provinceRegion != null)
                        {
                            province = provinceRegion.Name;
                            provinceId = provinceRegion.Id;
                            var cityRegion = regions.FirstOrDefault(x => x.ParentId == provinceRegion.Id && x.Name == (currentProvince + "市"));
                            if (cityRegion != null)
                            {
                                city = cityRegion.Name;
                                cityId = cityRegion.Id;
                                var countyRegion = regions.FirstOrDefault(x => x.ParentId == cityRegion.Id && x.Name == currentCity);
                                if (countyRegion != null)
                                {
                                    county = countyRegion.Name;
                                    countyId = countyRegion.Id;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other provinces match by substring at level 1, and the city by substring
                        // among that province's children. The county is not looked up, so CountyId
                        // stays 0. When several names contain the text, FirstOrDefault takes the
                        // first in list order.
                        var provinceRegion = regions.FirstOrDefault(x => x.Name.Contains(diQuList[0]) && x.Level == 1);
                        if (provinceRegion != null)
                        {
                            province = provinceRegion.Name;
                            provinceId = provinceRegion.Id;
                            var cityRegion = regions.FirstOrDefault(x => x.ParentId == provinceRegion.Id && x.Name.Contains(diQuList[1]));
                            if (cityRegion != null)
                            {
                                city = cityRegion.Name;
                                cityId = cityRegion.Id;
                            }
                        }

                    }
                }



                // Category ids come from three matches against the channel's list: exact equality
                // with leiXing, and membership in the teSe and shouZhu lists. A category that
                // matches more than one source is added once per match.
                var leiXingCategory = categories.Where(x => x.Title == leiXing).Select(x => x.Id).ToList();
                var teSeCategory = categories.Where(x => teSe.Contains(x.Title)).Select(x => x.Id).ToList();
                var shouZhuCategory = categories.Where(x => shouZhu.Contains(x.Title)).Select(x => x.Id).ToList();
                var category = new List<Guid>();
                category.AddRange(leiXingCategory);
                category.AddRange(teSeCategory);
                category.AddRange(shouZhuCategory);

                decimal minPrice = default;
                // TryParse leaves minPrice at 0 when shouFei is not a plain number, for example a
                // range or text with a unit; it parses with the current culture.
                if (!string.IsNullOrEmpty(shouFei))
                {
                    decimal.TryParse(shouFei, out minPrice);
                }

                var carryingCapacity = 0;
                // Likewise, an unparsable chuangWei leaves the capacity at 0.
                if (!string.IsNullOrEmpty(chuangWei))
                {
                    int.TryParse(chuangWei, out carryingCapacity);
                }

                // Name, Epithet, the principal names and SEOTitle all reuse the title, and
                // synopsis fills Synopsis and both SEO text fields. Latitude and Longitude take
                // the captured strings as they are. VirtualViewCount is random from 10 to 4999,
                // since Next excludes its upper bound.
                var storeInsertDto = new StoresCreateDto()
                {
                    Address = diZhi,
                    Advantage = string.Empty,
                    BusinessHours = new StoreBusinessHoursDto { HoursConfig = new List<StoreBusinessHoursConfigDto>() },
                    Categories = category,
                    ChannelId = args.ChannelId,
                    CityId = cityId,
                    CountyId = countyId,
                    ProvinceId = provinceId,
                    Code = code,
                    Description = description,
                    Description1 = description1,
                    Description2 = description2,
                    Description3 = description3,
                    Description4 = description4,
                    Description5 = string.Empty,
                    Description6 = string.Empty,
                    Description7 = string.Empty,
                    Description8 = string.Empty,
                    Description9 = string.Empty,
                    Description10 = string.Empty,
                    Email = new List<StoreEmailConfigDto>(),
                    Epithet = title,
                    EstablishmentTime = DateOnly.MinValue,
                    Image = string.Empty,
                    IsHot = false,
                    IsTop = false,
                    Latitude = lat,
                    Longitude = lng,
                    Logo = string.Empty,
                    Name = title,
                    Phone = new List<StorePhoneConfigDto> { new StorePhoneConfigDto { Name = "预约电话", Phone = "13000000000", Title = "预约电话" } },
                    PrincipalCertName = title,
                    PrincipalCertStatus = PrincipalCertStatus.Doing,
                    PrincipalName = title,
                    PrincipalPhone = string.Empty,
                    PrincipalType = PrincipalType.Merchant,
                    Score = 0m,
                    SEODescription = synopsis,
                    SEOKeywords = synopsis,
                    SEOTitle = title,
                    Sort = 0,
                    Status = StoreStatus.Open,
                    Synopsis = synopsis,
                    Thumb = string.Empty,
                    VirtualFavoriteCount = 0,
                    VirtualShareCount = 0,
                    VirtualViewCount = new Random().Next(10, 5000),
                    MaxPrice = 0m,
                    MinPrice = minPrice,
                    CarryingCapacity = carryingCapacity,
                };

                // The returned DTO is not used; CompleteAsync then commits the insert made in this
                // method's unit of work.
                var storeDto = await _storesAdminAppService.InsertAsync(storeInsertDto);
                await unitOfWork.CompleteAsync();
            }
            catch (Exception e)
            {
                // A failure for one institution is logged and swallowed, so its task still
                // completes and the other ids carry on.
                _logger.LogError(e, "-----近期赛事采集异常！");
            }
        }
    }
}
