/*
 * Searches a news site's search page for each configured keyword, page by page, and stores each
 * result not seen before as a confirmed, unprocessed pre-content record. Execute reads the JSON
 * job parameter into the args field and switches to that tenant. It then fetches each results
 * page, cuts it into news blocks and hands each block to NewsSpider on a pooled task. NewsSpider
 * derives a code from the block's link and checks it against the shared codes list and the stored
 * records. It then fetches the detail page and inserts the block together with the detail HTML.
 * The args and codes fields are shared by every task of a run, so args must be set before any task
 * starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Quartz;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common.ComponentModel;
using QuaviNia.XTime.Common.Helper.Net;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Spider.Enum;
using QuaviNia.XTime.Spider.Spider;
using QuaviNia.XTime.Spider.Spider.Admin.Dtos;
using QuaviNia.XTime.Store.Enum;
using QuaviNia.XTime.Store.Site;
using QuaviNia.XTime.Store.Store;
using QuaviNia.XTime.Store.Store.Manager;
using QuaviNia.XTime.Store.Tasks.News.Dtos;

namespace QuaviNia.XTime.Store.Tasks.Job.News
{
    /// <summary>
    /// 央视网	采集
    /// </summary>
    [Remark(Description = "央视网新闻内容采集")]
    [DisallowConcurrentExecution]
    public class PreContentYangShiWangCollectJob : IJob
    {
        private readonly ILogger<PreContentYangShiWangCollectJob> _logger;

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
        private IPreContentsRepository _preContentsRepository;

        private readonly HtmlHelper _htmlHelper = new HtmlHelper();
        private readonly RegexHelper _regexHelper = new RegexHelper();

        TenantConfiguration _tenant = new TenantConfiguration();
        /// <summary>
        /// Replaced by the deserialized job parameter in Execute; running NewsSpider tasks read
        /// CodePre, SourceSiteId and ChannelId from it.
        /// </summary>
        PreContentYangShiWangCollectJobArgs args = new PreContentYangShiWangCollectJobArgs();
        List<Categories> categories = new List<Categories>();
        List<Regions> regions = new List<Regions>();
        /// <summary>
        /// Codes already claimed by NewsSpider tasks of this instance; all reads and writes happen
        /// under a lock because several tasks touch it at once.
        /// </summary>
        List<string> codes = new List<string>();

        /// <summary>
        /// Captures each news block between a pair of HTML comment markers on a results page; the
        /// lazy match stops at the nearest closing marker, so neighbouring blocks stay separate.
        /// </summary>
        string pageNewsBlockRegex = "<!-- 20180523开始 -->[\\s]*(?<text>[\\w\\W]*?)[\\s]*<!-- 20180523结束 -->";
        /// <summary>
        /// Reads the detail page URL from the block's lanmu1 attribute.
        /// </summary>
        string pageNewsUrlRegex = "lanmu1=\"(?<text>.*?)\"";
        /// <summary>
        /// Takes the last path segment before .shtml that follows three numeric segments: for
        /// /1/2/3/abc.shtml the id is abc.
        /// </summary>
        string newsIdRegex = "/[0-9]+/[0-9]+/[0-9]+/(?<text>.*?).shtml";
        string titleRegex = "<title>[\\s]*(?<text>.*?)[\\s]*</title>";//标题
        public PreContentYangShiWangCollectJob(ILogger<PreContentYangShiWangCollectJob> logger,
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

        /// <summary>
        /// 央视网	采集
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                _logger.LogInformation("-----央视网新闻内容采集开始！");
                //入参
                var jobParam = context.JobDetail.JobDataMap["JobParam"]?.ToString();
                // An absent or empty JobParam keeps the default args object created at field
                // initialization.
                if (!string.IsNullOrEmpty(jobParam))
                {
                    args = JsonHelper.Deserialize<PreContentYangShiWangCollectJobArgs>(jobParam);
                }
                // A null deserialization result stops the run before any request is made.
                if (args == null)
                {
                    _logger.LogInformation("央视网新闻内容采集入参异常");
                    return;
                }
                if (args.ChannelId == Guid.Empty)
                {
                    _logger.LogInformation($"央视网新闻内容采集,ChannelId为空");
                    return;
                }
                _logger.LogInformation($"养老网yanglao5.com机构开始，TenantId:{args.TenantId}");
                // Every later repository call runs under this tenant; TenantId must have a value,
                // because .Value on a null TenantId throws and the outer catch only logs it.
                _currentTenant.Change(args.TenantId, null);//切换指定租户
                _tenant = await _tenantStore.FindAsync(args.TenantId.Value);//存储拿到当前租户数据

                // One list holds the running NewsSpider tasks across all keywords and pages, so
                // the TaskCount limit applies to the whole run rather than to each page.
                List<Task> taskList = new List<Task>();

                if (args.Keywords == null || !args.Keywords.Any())
                {
                    _logger.LogInformation($"央视网新闻内容采集,关键字为空");
                    return;
                }
                foreach (var keyword in args.Keywords)
                {
                    // Pages run from EndPageIndex down to StartPageIndex; if StartPageIndex is
                    // greater, no page is fetched for this keyword.
                    for (var i = args.EndPageIndex; i >= args.StartPageIndex; i--)
                    {
                        //1.获取当前页数据
                        var pageUrl = $"https://search.cctv.com/search.php?qtext={Uri.EscapeDataString(keyword)}&sort=relevance&type=web&vtime=&datepid=1&channel=&page={i}";
                        // The page is fetched synchronously; an empty response skips only this
                        // page, and the loop moves on to the next lower page.
                        var html = CYROVANCommonFunctions.GetRequest(pageUrl);
                        if (string.IsNullOrEmpty(html))
                        {
                            continue;
                        }
                        //2.当前页数据处理
                        var pageNews = _regexHelper.GetMachesList(html, pageNewsBlockRegex, "text");//当前页所有新闻块
                        if (pageNews == null || !pageNews.Any())
                        {
                            continue;
                        }
                        // Reversing starts a page's blocks from last to first, in the same
                        // descending direction as the page loop.
                        pageNews.Reverse();
                        using (_unitOfWorkManager.Begin(
                                requiresNew: true
                                ))
                        {
                            foreach (var newsBlockPart in pageNews)
                            {
                                // The lambda captures the foreach variable, which C# 5 and later
                                // make a fresh variable per iteration, so each task works on its
                                // own block.
                                taskList.Add(Task.Run(() => NewsSpider(newsBlockPart)));
                                // Throttle: with TaskCount 5, the fifth Add blocks until at least
                                // one task ends, then only tasks not yet RanToCompletion are kept;
                                // with TaskCount 0 or less it waits after every Add.
                                if (taskList.Count >= args.TaskCount)
                                {
                                    Task.WaitAny(taskList.ToArray());
                                    //待完成任务
                                    taskList = taskList.Where(t => !(t.Status == TaskStatus.RanToCompletion)).ToList();
                                }
                            }
                        }
                    }
                }
                // Blocks until every task still in the list has finished, so the end message is
                // logged only after the last block is stored or dropped.
                Task.WaitAll(taskList.ToArray());//等待全部任务完成
                _logger.LogInformation("-----央视网新闻内容采集结束！");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "-----央视网新闻内容采集错误！");
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// 央视网	采集内容
        /// </summary>
        public async Task NewsSpider(string newsBlockPart)
        {
            try
            {
                // Each block gets its own unit of work, so one record commits or fails apart from
                // the others; any return before CompleteAsync disposes it with nothing committed.
                using (var uow = _unitOfWorkManager.Begin(
                            requiresNew: true
                            ))
                {
                    //1.检查是否已经采集
                    var newsId = _regexHelper.GetMaches(newsBlockPart, newsIdRegex, "text");
                    // A block whose link does not match the id pattern is dropped without logging.
                    if (string.IsNullOrEmpty(newsId))
                    {
                        return;
                    }
                    // Example: CodePre "cctv_" and id "ARTI123" give the code "cctv_ARTI123". A code
                    // is taken by one task of the run only, so two blocks of the same article cannot
                    // both pass the lookup before either inserts.
                    var code = args.CodePre + newsId;
                    lock (codes)
                    {
                        if (codes.Contains(code))
                        {
                            _logger.LogInformation($"-----已采集{code}");
                            return;
                        }
                        // The code stays claimed even if this task later returns early or throws,
                        // so another block with the same id is skipped for as long as this
                        // instance lives.
                        codes.Add(code);
                    }
                    // This lookup covers codes stored by earlier runs; it matches both Code and
                    // SourceSiteId, so the same id under another source site is not treated as
                    // taken.
                    var preContent = await _preContentsRepository.FirstOrDefaultAsync(x => x.Code == code && x.SourceSiteId == args.SourceSiteId);
                    if (preContent != null)//已经采集
                    {
                        _logger.LogInformation($"-----已采集{code}");
                        return;
                    }
                    //2.采集
                    //2.1采集实体页
                    var detailUrl = _regexHelper.GetMaches(newsBlockPart, pageNewsUrlRegex, "text");
                    if (string.IsNullOrEmpty(detailUrl))
                    {
                        _logger.LogInformation($"-----{code}detailUrl为空");
                        return;
                    }

                    _logger.LogInformation($"-----开始采集{detailUrl}");
                    // The detail page is fetched synchronously on the task's own thread, which
                    // holds one TaskCount slot for the whole request.
                    var detailHtml = CYROVANCommonFunctions.GetRequest(detailUrl);
                    if (string.IsNullOrEmpty(detailHtml))
                    {
                        _logger.LogInformation($"html为空：{detailUrl}");
                        return;
                    }
                    // The pattern trims whitespace around the <title> text; a page without a title
                    // is dropped and nothing is stored for it.
                    var title = _regexHelper.GetMaches(detailHtml, titleRegex, "text");
                    if (string.IsNullOrEmpty(title))//标题为空直接返回
                    {
                        _logger.LogInformation($"title为空：{detailUrl}");
                        return;
                    }

                    //2.3创建采集数据
                    var requestDto = new PreContentsCreateRequestDto
                    {
                        ChannelId = args.ChannelId,
                        Code = code,
                        Content = newsBlockPart + detailHtml,
                        CorrespondingID = null,
                        CorrespondingTitle = string.Empty,
                        DealStatus = DealStatus.UnDeal,
                        SourceSiteId = args.SourceSiteId,
                        Status = PreContentStatus.Confirmed,
                        Title = title,
                        Url = detailUrl,
                    };
                    // The record is saved as Confirmed and UnDeal, the state the processing job
                    // selects; its content is the search block followed by the full detail HTML.
                    var preContentDto = await _preContentsAdminAppService.InsertAsync(requestDto);
                    // CompleteAsync commits the insert; without it the unit of work would be
                    // disposed uncommitted.
                    await uow.CompleteAsync();
                }
            }
            catch (Exception e)
            {
                // Any exception is logged here and ends only this block, so the task still counts
                // as RanToCompletion for the throttle and for WaitAll in Execute.
                _logger.LogError(e, "-----近期赛事采集异常！");
            }
        }
    }
}
