/*
 * Turns stored, confirmed pre-content records of one channel that are still unprocessed into
 * published articles. Execute reads the JSON job parameter and switches to that tenant. It then
 * loads the channel's categories and its Confirmed, UnDeal records and passes the records to
 * ConfirmedNoCorrespondingDeal. That method handles each record in its own transactional unit of
 * work: it reads the record's info row and pulls title, metadata, body and thumbnail out of the
 * HTML with the regex fields. It then creates the article, its info row and its tags and marks the
 * record DealSuccessful. A record that is skipped or fails keeps its UnDeal status and is selected
 * again on the next run.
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
using QuaviNia.XTime.CMS.Article;
using QuaviNia.XTime.CMS.Article.Admin.Dtos;
using QuaviNia.XTime.CMS.Article.Manager;
using QuaviNia.XTime.CMS.Enum.Article;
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
    /// 央视网	内容处理
    /// </summary>
    [Remark(Description = "央视网新闻内容处理")]
    [DisallowConcurrentExecution]
    public class PreContentYangShiWangDealJob : IJob
    {
        private readonly ILogger<PreContentYangShiWangDealJobArgs> _logger;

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
        private readonly IPreContentInfosRepository _preContentInfosRepository;
        private readonly ArticlesManager _articlesManager;
        private readonly IArticlesRepository _articlesRepository;
        private readonly ArticleInfosManager _articleInfosManager;
        private readonly IArticleInfosRepository _articleInfosRepository;
        private readonly IArticleCategoriesAdminAppService _articleCategoriesAdminAppService;
        private readonly IArticleTagsAdminAppService _articleTagsAdminAppService;
        private readonly HtmlHelper _htmlHelper = new HtmlHelper();
        private readonly RegexHelper _regexHelper = new RegexHelper();

        TenantConfiguration _tenant = new TenantConfiguration();
        PreContentYangShiWangDealJobArgs args = new PreContentYangShiWangDealJobArgs();
        List<Categories> categories = new List<Categories>();
        List<Regions> regions = new List<Regions>();
        List<string> codes = new List<string>();

        /// <summary>
        /// The patterns read the stored HTML: meta tags give source, author, keywords and
        /// description, the info1 block gives the date text after a '|', an img with a nofind
        /// onerror handler gives the thumbnail, and one of three markers gives the body.
        /// </summary>
        string titleRegex = "<title>[\\s]*(?<text>.*?)[\\s]*</title>";//标题
        //来源
        string sourceRegex = "<meta[\\s]*name=\"source\"[\\s]*content=\"(?<text>.*?)\">";
        //新闻编辑
        string authorRegex = "<meta[\\s]*name=\"author\"[\\s]*content=\"(?<text>.*?)\">";
        //日期
        string publishDateRegex = "class=\"info1\">.*?[\\s]*?\\|[\\s]+?(?<text>.*?)</div>";
        //标签
        string tagsRegex = "<meta[\\s]*name=(\")*keywords(\")*[\\s]*content=\"(?<text>.*?)\">";
        //简介
        string synopsisRegex = "<meta[\\s]*name=(\")*description(\")*[\\s]*content=\"(?<text>.*?)\">";
        //缩略图
        string thumbUrlRegex = "<img[\\s]*onerror=\"nofind\\('[\\d]+','[\\d]+'\\);\"[\\s]*src=\"(?<text>.*?)\"";
        //正文
        string contentRegex = "<!--repaste.body.begin-->(?<text>[\\w\\W]*?)<!--repaste.body.end-->|id=\"content_area\">\\s*(?<text>[\\w\\W]*?)\\s*</div>|id=\"text_area\" style=\"display:none;\">\\s*(?<text>[\\w\\W]*?)\\s*</div>";
        //SEO关键字
        string seoKeywordsRegex = "name=keywords[\\s]*content=\"[\\s]*(?<text>.*?)[\\s]*\">";
        //SEO描述
        string seoDescriptionRegex = "name=description[\\s]*content=\"[\\s]*(?<text>.*?)[\\s]*\">";

        public PreContentYangShiWangDealJob(ILogger<PreContentYangShiWangDealJobArgs> logger,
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
            IPreContentsRepository preContentsRepository,
            IPreContentInfosRepository preContentInfosRepository,
            ArticlesManager articlesManager,
            IArticlesRepository articlesRepository,
            ArticleInfosManager articleInfosManager,
            IArticleInfosRepository articleInfosRepository,
            IArticleCategoriesAdminAppService articleCategoriesAdminAppService,
            IArticleTagsAdminAppService articleTagsAdminAppService)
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
            _preContentInfosRepository = preContentInfosRepository;
            _articlesManager = articlesManager;
            _articlesRepository = articlesRepository;
            _articleInfosManager = articleInfosManager;
            _articleInfosRepository = articleInfosRepository;
            _articleCategoriesAdminAppService = articleCategoriesAdminAppService;
            _articleTagsAdminAppService = articleTagsAdminAppService;
        }

        /// <summary>
        /// 央视网	内容处理
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                _logger.LogInformation("-----央视网新闻内容处理开始！");
                //入参
                var jobParam = context.JobDetail.JobDataMap["JobParam"]?.ToString();
                // Without a JobParam the default args object created at field initialization is
                // used.
                if (!string.IsNullOrEmpty(jobParam))
                {
                    args = JsonHelper.Deserialize<PreContentYangShiWangDealJobArgs>(jobParam);
                }
                if (args == null)
                {
                    _logger.LogInformation("央视网新闻内容处理入参异常");
                    return;
                }
                if (args.ChannelId == Guid.Empty)
                {
                    _logger.LogInformation($"央视网新闻内容处理,ChannelId为空");
                    return;
                }
                _logger.LogInformation($"养老网yanglao5.com机构开始，TenantId:{args.TenantId}");
                _currentTenant.Change(args.TenantId, null);//切换指定租户
                // TenantId must have a value; .Value on a null TenantId throws, and the outer
                // catch only logs it.
                _tenant = await _tenantStore.FindAsync(args.TenantId.Value);//存储拿到当前租户数据

                //2.采集新闻信息
                using (_unitOfWorkManager.Begin(
                                requiresNew: true
                                ))
                {
                    categories = await _categoriesRepository.GetListAsync(x => x.ChannelId == args.ChannelId);

                    // Only this channel's records that are Confirmed and still UnDeal are
                    // selected, so records marked DealSuccessful in an earlier run are not
                    // processed again.
                    var confirmedContent = await _preContentsRepository.GetListAsync(x => x.ChannelId == args.ChannelId && x.Status == PreContentStatus.Confirmed && x.DealStatus == DealStatus.UnDeal);
                    if (confirmedContent.Any())
                    {
                        // Each record commits in its own unit of work opened with requiresNew, so
                        // a record's result is saved or dropped apart from this outer unit of
                        // work.
                        await ConfirmedNoCorrespondingDeal(confirmedContent);
                    }
                }
                _logger.LogInformation("-----央视网新闻内容处理结束！");
            }
            catch (Exception e)
            {
                _logger.LogError(e, "-----央视网新闻内容处理错误！");
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// 央视网	
        /// 已确认 	没有关联地址、资讯	处理
        /// </summary>
        public async Task ConfirmedNoCorrespondingDeal(List<PreContents> contents)
        {
            // Records are handled one at a time in list order, and the per-record catch keeps one
            // failure from stopping the loop.
            foreach (var content in contents)
            {
                // Progress is written to the console, not to the injected logger.
                Console.WriteLine($"{content.Id}:{content.Title},开始处理");
                try
                {
                    using (var uow = _unitOfWorkManager.Begin(
                         requiresNew: true, isTransactional: true
                         ))
                    {
                        // The HTML is read from the record's info row, not from the record itself;
                        // a record without an info row is skipped.
                        var contentInfo = await _preContentInfosRepository.FirstOrDefaultAsync(x => x.PreContentId == content.Id);
                        if (contentInfo == null)
                        {
                            // continue leaves the using block, so the unit of work is disposed
                            // without CompleteAsync and nothing is saved; the record stays UnDeal
                            // and is selected again next run.
                            continue;
                        }

                        //2.1获取相应标签
                        var title = _regexHelper.GetMaches(contentInfo.Content, titleRegex, "text");
                        var source = _regexHelper.GetMaches(contentInfo.Content, sourceRegex, "text");
                        var author = _regexHelper.GetMaches(contentInfo.Content, authorRegex, "text");
                        var publishDate = _regexHelper.GetMaches(contentInfo.Content, publishDateRegex, "text");
                        var tags = _regexHelper.GetMaches(contentInfo.Content, tagsRegex, "text");
                        var synopsis = _regexHelper.GetMaches(contentInfo.Content, synopsisRegex, "text");
                        // The body pattern has three alternatives that share the group name text;
                        // at each position they are tried in order, so the earliest body marker in
                        // the page supplies the body.
                        var description = _regexHelper.GetMaches(contentInfo.Content, contentRegex, "text");
                        var thumb = _regexHelper.GetMaches(contentInfo.Content, thumbUrlRegex, "text");
                        var seoKeywords = _regexHelper.GetMaches(contentInfo.Content, seoKeywordsRegex, "text");
                        var seoDescription = _regexHelper.GetMaches(contentInfo.Content, seoDescriptionRegex, "text");
                        //2.2检查是否有必须字段
                        if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(description))//标题、内容必填
                        {
                            // Only title and body are required; source, author, tags, thumbnail
                            // and SEO fields are passed on as the patterns found them.
                            Console.WriteLine($"{content.Id},正则未取到数据");
                            continue;
                        }
                        // Next's upper bound is exclusive, so the three random numbers passed to
                        // the article below each fall between 1 and 4999.
                        var rand = new Random();
                        // Each 年 and 月 becomes '-' and 日 is removed, turning the Chinese date text
                        // into a dash-separated year-month-day that DateTime.TryParse can read
                        // under the current culture.
                        publishDate = publishDate.Replace("年", "-").Replace("月", "-").Replace("日", "");
                        DateTime publicDateTime = DateTime.MinValue;
                        // The result of TryParse is not checked; when parsing fails,
                        // publicDateTime is DateTime.MinValue and the article is created with that
                        // date.
                        DateTime.TryParse(publishDate, out publicDateTime);
                        //2.3创建文章
                        var article = await _articlesManager.CreateAsync(content.ChannelId
                          , title, title, author, source, string.Empty, thumb, thumb, title
                          , seoKeywords, seoDescription, synopsis, content.Code
                          , rand.Next(1, 5000), rand.Next(1, 5000), rand.Next(1, 5000), ArticleStatus.Publish
                          , false, false, publicDateTime);
                        // Saves immediately so article.Id and SiteId are set before the info and
                        // tag rows that depend on them are created. The item's unit of work is one
                        // transaction, so if a later step throws, the article is rolled back too.
                        article = await _articlesRepository.InsertAsync(article, true);
                        //2.4创建文章详情
                        var articleInfo = await _articleInfosManager.CreateAsync(article.Id, description);
                        // The info row holds the extracted body under the new article's Id, which
                        // is set because the article was saved with autoSave true.
                        articleInfo = await _articleInfosRepository.InsertAsync(articleInfo, true);

                        //2.5创建并绑定文章标签
                        if (!string.IsNullOrEmpty(tags))
                        {
                            // Tags come from the keywords meta text split on single spaces; when
                            // that text is empty, no tag request is made and the article has no
                            // tags.
                            var articleTagsResult = await _articleTagsAdminAppService.InsertAsync(new ArticleTagsCreateDto
                            {
                                ChannelId = content.ChannelId,
                                ArticleId = article.Id,
                                SiteId = article.SiteId,
                                TagNames = tags.Split(' ').ToList(),
                            });
                        }

                        //2.6预抓取数据转换成功
                        content.SetDealStatus(DealStatus.DealSuccessful);
                        // The status change is saved in the same transaction as the article rows,
                        // so the record turns DealSuccessful in the same commit as its article.
                        await _preContentsRepository.UpdateAsync(content, true);
                        // Only here is the transaction committed; any return or exception before
                        // this line leaves the record and its article unsaved.
                        await uow.CompleteAsync();
                        Console.WriteLine($"{content.Id}:{content.Title},处理完成");
                    }
                }
                catch (Exception ex)
                {
                    // The error is only written to the console; the unit of work was disposed
                    // uncommitted, so the record stays UnDeal and is tried again on the next run.
                    Console.WriteLine($"{content.Id}:{content.Title},处理出现错误：{ex.Message}");
                }
            }
        }
    }
}
