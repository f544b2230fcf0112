/*
 * Scrapes yanglao5.com listing pages for care-home detail pages and saves each page not seen
 * before as a pre-content record. When it can, the record is linked to a matching store. Quartz
 * calls Execute, which reads JSON args from the "JobParam" entry, switches to the args' tenant and
 * walks the listing pages, starting one StoresSpider task per entry and keeping at most TaskCount
 * of them running. StoresSpider runs in its own new unit of work. It skips codes already saved for
 * the source site, fetches the detail page, looks for a matching store and inserts the record
 * through the pre-contents app service. The args field is set once in Execute before any task
 * starts, and every concurrent StoresSpider call reads it.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common.Helper.Net;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Spider.Spider.Admin.Dtos;
using QuaviNia.XTime.Spider.Spider;
using QuaviNia.XTime.Store.Site;
using QuaviNia.XTime.Store.Store.Manager;
using QuaviNia.XTime.Store.Store;
using QuaviNia.XTime.Store.Store.Admin.Dtos;
using QuaviNia.XTime.Store.Enum.Store;
using QuaviNia.XTime.Common.ComponentModel;
using QuaviNia.XTime.Spider.Enum;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Store.Tasks.CYROVAN.Dtos;

namespace QuaviNia.XTime.Store.Tasks.Job.CYROVAN
{
    /// <summary>
    /// Because of DisallowConcurrentExecution, Quartz will not run two executions of the same job
    /// detail at once. That matters because args and _tenant are per-instance fields shared by the
    /// spider tasks.
    /// </summary>
    [Remark(Description = "养老网yanglao5.com内容采集")]
    [DisallowConcurrentExecution]
    public class PreContentYL5CollectJob : IJob
    {
        #region 属性

        /// <summary>
        /// Log entries from this job are written under the StoreCollectJob logger category.
        /// </summary>
        private readonly ILogger<StoreCollectJob> _logger;
        private readonly ICurrentTenant _currentTenant;
        private readonly UnitOfWorkManager _unitOfWorkManager;
        private readonly IRegionsRepository _regionsRepository;
        private readonly StoresManager _storesManager;
        private readonly IStoresRepository _storesRepository;
        private readonly ICategoriesRepository _categoriesRepository;
        private readonly IStoreCategoriesRepository _storeCategoriesRepository;
        private readonly StoreCategoriesManager _storeCategoriesManager;
        private readonly ITenantStore _tenantStore;
        private IStoresAdminAppService _storesAdminAppService;
        private IPreContentsAdminAppService _preContentsAdminAppService;

        private readonly IPreContentsRepository _preContentsRepository;


        private readonly HtmlHelper _htmlHelper = new HtmlHelper();

        private readonly RegexHelper _regexHelper = new RegexHelper();
        private TenantConfiguration _tenant = new TenantConfiguration();
        /// <summary>
        /// Holds the default args until Execute replaces it with the deserialized JobParam;
        /// StoresSpider reads CodePre, SourceSiteId and ChannelId from it.
        /// </summary>
        PreContentYL5CollectJobArgs args = new PreContentYL5CollectJobArgs();
        private List<Categories> categories = new List<Categories>();
        private List<Regions> regions = new List<Regions>();
        private List<string> codes = new List<string>();
        /// <summary>
        /// Captures the detail path without its leading slash or ".html", for example "jg/4521"
        /// from href="/jg/4521.html".
        /// </summary>
        private readonly string pageStoreRegex = "class=\"info-title\">[\\s]*<a[\\s]*href=\"/(?<text>[a-z]*/[\\d]+).html\"";


        /// <summary>
        /// Takes the digits after a slash in the captured path, so "jg/4521" gives "4521".
        /// </summary>
        private readonly string storeIdRegex = "/(?<text>[\\d]+)";
        /// <summary>
        /// Captures the heading text of the insit-title h1 up to the first &lt;img tag that follows
        /// it; if no such tag follows, there is no match and the page is skipped.
        /// </summary>
        private readonly string titleRegex = "<h1[\\s]*class=\"insit-title\">(?<text>.*?)<img";
        /// <summary>
        /// Captures the address text that follows the "地址：" label, up to the closing span.
        /// </summary>
        private readonly string diZhiRegex = "class=\"address-txt\">地址：(?<text>.*?)</span>";
        #endregion

        public PreContentYL5CollectJob(ILogger<StoreCollectJob> logger,
            ICurrentTenant currentTenant,
            UnitOfWorkManager unitOfWorkManager,
            IRegionsRepository regionsRepository,
            StoresManager storesManager,
            IStoresRepository storesRepository,
            ICategoriesRepository categoriesRepository,
            IStoreCategoriesRepository storeCategoriesRepository,
            StoreCategoriesManager storeCategoriesManager,
            ITenantStore tenantStore,
            IStoresAdminAppService storesAdminAppService,
            IPreContentsAdminAppService preContentsAdminAppService,
            IPreContentsRepository preContentsRepository)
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
            _preContentsRepository = preContentsRepository;
            _preContentsAdminAppService = preContentsAdminAppService;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                _logger.LogInformation("-----养老网yanglao5.com内容采集开始！");
                // A missing or empty JobParam keeps the default args, whose empty ChannelId ends
                // the run below.
                string jobParam = context.JobDetail.JobDataMap["JobParam"]?.ToString();
                if (!string.IsNullOrEmpty(jobParam))
                {
                    // Deserialization can yield null; the check below ends the run quietly in that
                    // case.
                    args = JsonHelper.Deserialize<PreContentYL5CollectJobArgs>(jobParam);
                }
                if (args == null)
                {
                    _logger.LogInformation("养老网yanglao5.com内容采集入参异常");
                    return;
                }
                if (args.ChannelId == Guid.Empty)
                {
                    _logger.LogInformation("养老网yanglao5.com内容采集,ChannelId为空");
                    return;
                }
                _logger.LogInformation($"养老网yanglao5.com机构开始，TenantId:{args.TenantId}");
                // The returned scope is not disposed, so the tenant stays switched for the rest of
                // this call. Tasks started with Task.Run inherit it, so their repository queries
                // run under this tenant.
                _currentTenant.Change(args.TenantId);
                // If TenantId is null, .Value throws; the outer catch logs the error and the run
                // stops.
                _tenant = await _tenantStore.FindAsync(args.TenantId!.Value);
                var taskList = new List<Task>();
                #region 采集机构详情
                // With StartPageIndex 1 and EndPageIndex 3, the pages are fetched in the order p3,
                // p2, p1. If Start is greater than End, nothing is fetched.
                for (int i = args.EndPageIndex; i >= args.StartPageIndex; i--)
                {
                    var pageUrl = $"https://www.yanglao5.com/jg/all/p{i}";
                    var html = CYROVANCommonFunctions.GetRequest(pageUrl);
                    if (string.IsNullOrEmpty(html))
                        continue;
                    List<string> pageStores = _regexHelper.GetMachesList(html, pageStoreRegex, "text");
                    if (pageStores == null || !pageStores.Any())
                    {
                        continue;
                    }
                    // Listing pages are walked from the last page down, and each page's entries
                    // are reversed, so the oldest homes are fetched first.
                    pageStores.Reverse();////爬取时间间隔越来越短，防止爬到的记录都是已经存在的
                    // This outer unit of work only wraps the scheduling loop. Each spider task
                    // opens its own requiresNew unit, so each insert commits on its own.
                    using (_unitOfWorkManager.Begin())
                    {
                        foreach (var storeUrlPart in pageStores)
                        {
                            // Each loop iteration captures its own storeUrlPart, so every task
                            // gets a different path.
                            taskList.Add(Task.Run(() => StoresSpider( storeUrlPart)));
                            // Throttle: with TaskCount 5, adding the fifth task blocks until one
                            // finishes, and only tasks that ran to completion are dropped from the
                            // list. A TaskCount of 1 or less makes the loop wait after every task
                            // it adds.
                            if (taskList.Count >= args.TaskCount)
                            {
                                Task.WaitAny(taskList.ToArray());
                                taskList = taskList.Where(t => t.Status != TaskStatus.RanToCompletion).ToList();
                            }
                        }
                    }
                }
                #endregion
                // Waits for the tasks still running after the last page, so the end message is
                // logged only after every spider has returned.
                Task.WaitAll(taskList.ToArray());
                _logger.LogInformation($"-----养老网yanglao5.com内容采集结束！");
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"-----养老网yanglao5.com内容采集错误！");
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Fetches and stores one detail page. Exceptions are caught and logged here, so one
        /// failing page does not stop the others.
        /// </summary>
        public async Task StoresSpider(string storeUrlPart) 
        {
            try
            {
                // requiresNew gives this task its own transaction, apart from the outer scheduling
                // unit and from the other concurrent tasks.
                using (var uow = _unitOfWorkManager.Begin(requiresNew: true))
                {
                    var storeId = _regexHelper.GetMaches(storeUrlPart, storeIdRegex, "text");
                    if (string.IsNullOrEmpty(storeId))
                    {
                        return;
                    }
                    // With CodePre "yl5_" and id "4521", the code is "yl5_4521"; that code,
                    // together with SourceSiteId, decides whether the page was already collected.
                    var code = args.CodePre + storeId;
                    var preContent = await _preContentsRepository.FirstOrDefaultAsync(x => x.Code == code && x.SourceSiteId == args.SourceSiteId);
                    if (preContent != null)
                    {
                        _logger.LogInformation("-----已采集"+code);
                        return;
                    }
                    var detailUrl = "https://www.yanglao5.com/" + storeUrlPart+".html";
                    _logger.LogInformation("-----开始采集" + detailUrl);
                    var detailHtml=CYROVANCommonFunctions.GetRequest(detailUrl);
                    if (string.IsNullOrEmpty(detailHtml))
                    {
                        _logger.LogInformation("html为空：" + detailUrl);
                        return;
                    }                     
                    var title = _regexHelper.GetMaches(detailHtml, titleRegex, "text");
                    if (string.IsNullOrEmpty(title))
                    {
                        _logger.LogInformation("title为空：" + detailUrl);
                        return;
                    }
                    // The address may be empty; in that case only the name match below is tried.
                    var diZhi = _regexHelper.GetMaches(detailHtml, diZhiRegex, "text");
                    // Matching tries three things in order: a case-insensitive name match, then an
                    // exact AddressDetail match, then the Address field. For the last one, the
                    // address is cut after "省" when that character is present. For example,
                    // "浙江省杭州市…" becomes "杭州市…".
                    var store = await _storesRepository.FirstOrDefaultAsync(x => x.Name.ToLower() == title.Trim().ToLower());
                    if (store == null && !string.IsNullOrEmpty(diZhi))
                    {
                        store = await _storesRepository.FirstOrDefaultAsync(x => x.AddressDetail == diZhi);
                        if (store == null)
                        {
                            if (diZhi.IndexOf("省") > -1)
                            {
                                diZhi= diZhi.Substring(diZhi.IndexOf("省") + 1);
                            }
                            store = await _storesRepository.FirstOrDefaultAsync(x => x.Address == diZhi);
                        }
                    }
                    // A matched store whose status is not Finish gets no record. Pages with no
                    // matching store, or with a Finish store, go on to be saved.
                    if (store != null&&store.Status!= StoreStatus.Finish)
                    {
                        return;
                    }
                    // With no match, the record has status 新增 and no corresponding id; with a
                    // match, it has status 更新 and carries the store's id and name. The whole page
                    // HTML is kept as Content, with DealStatus 未处理.
                    PreContentsCreateRequestDto requestDto = new PreContentsCreateRequestDto()
                    {
                        ChannelId = args.ChannelId,
                        Code = code,
                        Content = detailHtml,
                        CorrespondingID = store == null ? null : store.Id,
                        CorrespondingTitle = store == null ? string.Empty : store.Name,
                        DealStatus = DealStatus.未处理,
                        SourceSiteId = args.SourceSiteId,
                        Status = store == null ? PreContentStatus.新增 : PreContentStatus.更新,
                        Title = title,
                        Url = detailUrl
                    };
                    var preContentDto = await _preContentsAdminAppService.InsertAsync(requestDto);
                    // Only this path commits. The early returns above dispose the unit without
                    // completing it, so nothing is saved for those pages.
                    await uow.CompleteAsync();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"-----近期赛事采集异常！");
            }
        }
    }
}
