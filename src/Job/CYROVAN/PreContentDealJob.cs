/*
 * Runs as a Quartz job that turns confirmed, not yet dealt PreContents rows of one channel into
 * updates on the stores they link to. Execute reads JSON arguments from the job data, switches to
 * the argument tenant, loads that channel's categories and the pending rows, then passes the rows
 * to ConfirmContentDeal. For each row the stored HTML is scanned with the regex fields for image
 * URLs, two grouped item lists and one category title. Images go to the file server, and the
 * store's thumb, images, categories and info are updated before the row is marked Dealed. The
 * _tenant, args and categories fields are set only in Execute, so both overloads rely on it
 * running first.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Quartz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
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
using QuaviNia.XTime.Site.File;
using QuaviNia.XTime.Site.File.Admin.Dtos;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Spider.Enum;
using QuaviNia.XTime.Spider.Spider;
using QuaviNia.XTime.Spider.Spider.Manager;
using QuaviNia.XTime.Store.Article;
using QuaviNia.XTime.Store.Enum.Store;
using QuaviNia.XTime.Store.Site;
using QuaviNia.XTime.Store.Store;
using QuaviNia.XTime.Store.Store.Admin.Dtos;
using QuaviNia.XTime.Store.Store.Manager;
using QuaviNia.XTime.Store.Tasks.Dtos.CYROVAN;
using QuaviNia.XTime.Store.Tasks.CYROVAN.Dtos;

namespace QuaviNia.XTime.Store.Tasks.Job.CYROVAN;

/// <summary>
/// 养老网yanglao5.com内容处理
/// </summary>
/// <param name="logger"></param>
/// <param name="currentTenant"></param>
/// <param name="unitOfWorkManager"></param>
/// <param name="storesAdminAppService"></param>
/// <param name="preContentsAdminAppService"></param>
/// <param name="preContentsRepository"></param>
/// <param name="preContentInfosRepository"></param>
[RemarkAttribute(Description = "养老网yanglao5.com内容处理")]
[DisallowConcurrentExecution]
public class PreContentDealJob(
    ILogger<StoreCollectJob> logger,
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
    IFileServersAdminAppService fileServersAdminAppService,
    PreContentsManager preContentsManager,
    IStoreInfosRepository storeInfosRepository,
    ArticlesManager articlesManager,
    IArticlesRepository articlesRepository,
    IArticleInfosRepository articleInfosRepository,
    IStoreArticlesRepository storeArticlesRepository,
    ArticleInfosManager articleInfosManager) : IJob
{
    private readonly HtmlHelper _htmlHelper = new HtmlHelper();
    /// <summary>
    /// Every pattern below is applied through this helper with the named group text, which each
    /// pattern defines as its capture.
    /// </summary>
    private readonly RegexHelper _regexHelper = new RegexHelper();

    /// <summary>
    /// 租户
    /// </summary>
    private TenantConfiguration _tenant = new TenantConfiguration();

    /// <summary>
    /// 时间计划参数
    /// </summary>
    PreContentDealJobArgs args = new PreContentDealJobArgs();

    /// <summary>
    /// 频道下的分类
    /// </summary>
    private List<Categories> categories = new List<Categories>();

    /// <summary>
    /// Captures the value of each data-img attribute; the lazy .*? stops at the first closing
    /// quote, so each attribute yields one URL candidate.
    /// </summary>
    private readonly string imgRegex = "data-img=\"(?<text>.*?)\"";
    /// <summary>
    /// Finds a section heading closed by &lt;/h2&gt;, skips lazily to the next insit-sv div and
    /// captures from its first insit-sv-cell dl; the lazy [\w\W]*? keeps growing past inner
    /// &lt;/dl&gt; tags until one is followed only by whitespace and &lt;/div&gt;, so the capture
    /// holds all dl blocks of that section.
    /// </summary>
    private readonly string fuWuRegex =
        "服务内容</h2>[\\w\\W]*?<div class=\"insit-sv\">[\\s]*(?<text><dl[\\s]*class=\"insit-sv-cell\">[\\w\\W]*?</dl>)[\\s]*</div>";

    /// <summary>
    /// Same shape as fuWuRegex but anchored on a different heading, so it yields the dl blocks of a
    /// second section, which are split with the same category patterns.
    /// </summary>
    private readonly string peiTaoRegex =
        "配套设施</h2>[\\w\\W]*?<div class=\"insit-sv\">[\\s]*(?<text><dl[\\s]*class=\"insit-sv-cell\">[\\w\\W]*?</dl>)[\\s]*</div>";

    /// <summary>
    /// Splits a captured section into single insit-sv-cell dl blocks, one per group, each ending at
    /// its own first &lt;/dl&gt;.
    /// </summary>
    private readonly string fuWuCategoryRegex = "(?<text><dl[\\s]*class=\"insit-sv-cell\">[\\w\\W]*?</dl>)";
    /// <summary>
    /// Takes the group name from the sv-cell-hd dt, excluding the full-width colon that ends it; a
    /// dt without that colon gives no name and its group is dropped.
    /// </summary>
    private readonly string fuWuCategoryNameRegex = "<dt[\\s]*class=\"sv-cell-hd\">(?<text>.*?)：</dt>";
    /// <summary>
    /// Collects the text of every sv-name span in one dl block, giving the items of that group.
    /// </summary>
    private readonly string fuWuCategoryItemRegex = "class=\"sv-name\">(?<text>.*?)</span>";

    /// <summary>
    /// Captures the cell-name span text only when the next span, after optional whitespace, is the
    /// cell-label span with this label; the text is later matched against category titles.
    /// </summary>
    private readonly string xingZhiRegex =
        "class=\"cell-name\">(?<text>.*?)</span>[\\s]*<span[\\s]*class=\"cell-label\">机构性质</span>";

    /// <summary>
    /// 内容处理
    /// </summary>
    /// <param name="context"></param>
    /// <returns></returns>
    public async Task Execute(IJobExecutionContext context)
    {
        // Any exception from argument parsing, tenant lookup or the pending-row query ends the run
        // in the catch below after being logged.
        try
        {
            logger.LogInformation($"-----养老网yanglao5.com内容处理开始！");
            // A missing or empty JobParam keeps the default args, whose ChannelId is empty, so the
            // run stops below.
            string jobParam = context.JobDetail.JobDataMap["JobParam"]?.ToString();
            if (!string.IsNullOrEmpty(jobParam))
            {
                args = JsonHelper.Deserialize<PreContentDealJobArgs>(jobParam);
            }

            // Guards against the deserializer returning null, which would otherwise fail on
            // args.ChannelId below.
            if (args == null)
            {
                logger.LogInformation($"养老网yanglao5.com内容处理入参异常");
                return;
            }

            if (args.ChannelId == Guid.Empty)
            {
                logger.LogInformation($"养老网yanglao5.com内容处理,ChannelId为空");
                return;
            }

            logger.LogInformation($"养老网yanglao5.com机构开始，TenantId:{args.TenantId}");
            // Switching the ambient tenant first scopes the repository reads and writes below to
            // that tenant, and currentTenant.Id is what new store-category and store-article
            // records are stamped with. TenantId must be set: if it is null, TenantId.Value below
            // throws and the catch logs it.
            currentTenant.Change(args.TenantId);
            // _tenant.Name becomes the first folder of every uploaded image path.
            _tenant = await tenantStore.FindAsync(args.TenantId.Value);
            // The second argument asks for a new unit of work instead of joining an ambient one;
            // it wraps the reads below, while each row later gets its own new unit of work.
            using (unitOfWorkManager.Begin(new AbpUnitOfWorkOptions(), true))
            {
                // Kept in a field so the ConfirmContentDeal overloads can match extracted category
                // text against these titles without a query per row.
                categories = await categoriesRepository.GetListAsync(x => x.ChannelId == args.ChannelId);
                // Only rows of this channel that are Confirmed and still WaitDeal are taken; a
                // successful row is set to Dealed, so later runs skip it, while skipped or failed
                // rows stay WaitDeal and are tried again.
                List<PreContents> confirmedContent = await preContentsRepository.GetListAsync(x =>
                    x.ChannelId == args.ChannelId && x.Status == PreContentStatus.Confirmed &&
                    x.DealStatus == DealStatus.WaitDeal);
                if (confirmedContent.Any())
                {
                    await ConfirmContentDeal(confirmedContent);
                }
            }
            logger.LogInformation($"-----养老网yanglao5.com内容处理结束！");
        }
        catch (Exception e)
        {
            // Logged and swallowed, so the scheduler sees a normal finish and the next trigger
            // simply runs again.
            logger.LogError(e, $"-----养老网yanglao5.com内容处理错误！");
        }

        await Task.CompletedTask;
    }

    /// <summary>
    /// 对确认要处理的PreContent进行处理
    /// </summary>
    /// <returns></returns>
    public async Task ConfirmContentDeal(List<PreContents> contents)
    {
        // The try sits inside the loop, so one failing row is logged and the loop moves on to the
        // next.
        foreach (var content in contents)
        {
            Console.WriteLine($"{content.Id}:{content.Title},开始处理");
            try
            {
                // requiresNew gives every row a separate transaction: its store, category, article
                // and status writes are committed together by CompleteAsync at the end, and a row
                // that throws before that saves none of them.
                using (var uow = unitOfWorkManager.Begin(new AbpUnitOfWorkOptions(), true))
                {
                    // Rows with no link, no matching store or no info record are skipped without
                    // changing DealStatus, so they stay WaitDeal for the next run.
                    if (content.CorrespondingID == null)
                    {
                        continue;
                    }

                    var store = await storesRepository.FirstOrDefaultAsync(x => x.Id == content.CorrespondingID);
                    if (store == null)
                    {
                        continue;
                    }

                    var contentInfo = await preContentInfosRepository.FirstOrDefaultAsync(x =>
                        x.PreContentId == content.Id);
                    if (contentInfo == null)
                    {
                        continue;
                    }

                    // All later parsing works on this one HTML string; with no data-img attribute
                    // the whole image step below is skipped.
                    List<string> images = _regexHelper.GetMachesList(contentInfo.Content, imgRegex, "text");
                    string fuwuText =
                        _regexHelper.GetMaches(contentInfo.Content, fuWuRegex, "text");
                    Dictionary<string, List<string>> fuWus = new Dictionary<string, List<string>>();
                    // The service section becomes a map from group name to item list; for example
                    // a dl with dt "A：" and spans "x" and "y" gives the entry A -> [x, y]. Groups
                    // without a name or without items are left out, and an absent section leaves
                    // the map empty.
                    if (!string.IsNullOrEmpty(fuwuText))
                    {
                        List<string> fuwuCategories =
                            _regexHelper.GetMachesList(fuwuText, fuWuCategoryRegex, "text");
                        if (fuwuCategories.Any())
                        {
                            foreach (var category in fuwuCategories)
                            {
                                string categoryName =
                                    _regexHelper.GetMaches(category, fuWuCategoryNameRegex, "text");
                                List<string> categoryItems = _regexHelper.GetMachesList(category,
                                    fuWuCategoryItemRegex, "text");
                                if (!string.IsNullOrEmpty(categoryName) && categoryItems.Any())
                                {
                                    // Dictionary.Add throws on a repeated group name, which sends
                                    // this row to the outer catch and leaves it WaitDeal.
                                    fuWus.Add(categoryName, categoryItems);
                                }
                            }
                        }
                    }

                    string peiTaoText =
                        _regexHelper.GetMaches(contentInfo.Content, peiTaoRegex, "text");
                    // Built exactly like fuWus but from the second section; both maps are later
                    // serialized into the store info.
                    Dictionary<string, List<string>> peiTaos = new Dictionary<string, List<string>>();
                    if (!string.IsNullOrEmpty(peiTaoText))
                    {
                        List<string> peiTaoCategories =
                            _regexHelper.GetMachesList(peiTaoText, fuWuCategoryRegex, "text");
                        if (peiTaoCategories.Any())
                        {
                            foreach (var category in peiTaoCategories)
                            {
                                string categoryName =
                                    _regexHelper.GetMaches(category, fuWuCategoryNameRegex, "text");
                                List<string> categoryItems = _regexHelper.GetMachesList(category,
                                    fuWuCategoryItemRegex, "text");
                                if (!string.IsNullOrEmpty(categoryName) && categoryItems.Any())
                                {
                                    peiTaos.Add(categoryName, categoryItems);
                                }
                            }
                        }
                    }

                    string xingZhi =
                        _regexHelper.GetMaches(contentInfo.Content, xingZhiRegex, "text");
                    Guid? xingZhiId = null;
                    if (!string.IsNullOrEmpty(xingZhi))
                    {
                        // The title must equal a category title of the job's channel exactly; with
                        // no match, or with categories never filled by Execute, no link is made.
                        var xingZhiCategory = categories.FirstOrDefault(x => x.Title == xingZhi);
                        xingZhiId = xingZhiCategory?.Id;
                        if (xingZhiId != null)
                        {
                            // Looks for an existing store-category pair first so that repeated
                            // runs do not insert the same pair twice.
                            var exist = await storeCategoriesRepository.FirstOrDefaultAsync(x =>
                                x.StoreId == store.Id && x.CategoryId == xingZhiId);
                            if (exist == null)
                            {
                                await storeCategoriesRepository.InsertAsync(
                                    new StoreCategories(currentTenant.Id, store.Id, xingZhiId.Value));
                            }
                        }
                    }

                    // Both start empty; if nothing is found or uploaded, the empty values are
                    // still written below wherever the store had no value of its own.
                    string thumb = string.Empty;
                    string image = string.Empty;
                    //下载图片
                    if (images.Any())
                    {
                        //图片上传到文件服务器
                        string imageSaveDate = DateTime.Now.ToString("yyyy/MM/dd");
                        // With no stored image list every found image is downloaded; when the
                        // store already has images, only the first one is fetched, and only if its
                        // thumb is missing.
                        if (string.IsNullOrEmpty(store.Image))
                        {
                            //获取第一张图片，为缩略图
                            bool isFirst = true;
                            foreach (var img in images)
                            {
                                // Each file goes under the tenant name, a store/image folder,
                                // today's date as yyyy/MM/dd and a fresh Guid, so uploads within
                                // one folder get distinct names.
                                string fileName =
                                    $"{_tenant.Name}/store/image/{imageSaveDate}/{Guid.NewGuid().ToString()}";
                                // A failure on one image, including its article inserts, is
                                // swallowed and the loop goes on with the next; a URL appended to
                                // image before the failure stays in the list.
                                try
                                {
                                    UploadFileResponse uploadedImg =
                                        await fileServersAdminAppService.DownloadRemoteFile(
                                            new DownloadRemoteFileRequest
                                            {
                                                ApplicationClientId = args.ApplicationClientId,
                                                RemoteFileUrl = img,
                                                FileName = fileName
                                            });
                                    if (uploadedImg != null)
                                    {
                                        // The public address is the server URL followed directly
                                        // by the returned file name, with no separator added here.
                                        string imageUrl = uploadedImg.FileServerUrl + uploadedImg.FileName;
                                        // Successful uploads are joined with commas, and the first
                                        // success becomes the thumb, so if the first image fails
                                        // the second one becomes the thumb.
                                        image += imageUrl + ",";
                                        if (isFirst)
                                        {
                                            thumb = imageUrl;
                                            isFirst = false;
                                        }

                                        //添加环境展示
                                        QuaviNia.XTime.CMS.Article.Articles show = await articlesManager.CreateAsync(args.ShowChannelId, "环境展示",
                                            "环境展示", string.Empty, string.Empty, string.Empty, imageUrl,
                                            imageUrl, store.Name + "环境展示", store.Name + "环境展示",
                                            store.Name + "环境展示", store.Name + "环境展示",
                                            Guid.NewGuid().ToString(), 0, 0, 0, ArticleStatus.Publish,
                                            false, false, null, 0);
                                        // Each uploaded image is also published as an article in
                                        // args.ShowChannelId, using the image for both picture
                                        // fields and the store name in its text fields, then gets
                                        // an info record and a store-article link; the fully
                                        // qualified type names are needed because both imported
                                        // namespaces declare an Articles type.
                                        show = await articlesRepository.InsertAsync(show);
                                        var showInfo = await articleInfosManager.CreateAsync(show.Id, store.Name + "环境展示");
                                        showInfo = await articleInfosRepository.InsertAsync(showInfo);
                                        var storeArticle =
                                            new QuaviNia.XTime.Store.Article.Articles(currentTenant.Id, store.Id, show.Id, false, false, 0);
                                        storeArticle = await storeArticlesRepository.InsertAsync(storeArticle);
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // Drops the trailing comma, e.g. "u1,u2," becomes "u1,u2"; with no
                            // successful upload image stays empty.
                            if (image.Length > 0)
                            {
                                image = image.Substring(0, image.Length - 1);
                            }
                        }
                        else if (string.IsNullOrEmpty(store.Thumb))
                        {
                            // Here the store already has images, so only the first found URL is
                            // uploaded as a thumb; this call has no try of its own, so a download
                            // failure ends the whole row in the outer catch.
                            if (images.Any())
                            {
                                string firstImage = images.First();
                                string fileName =
                                    $"{_tenant.Name}/store/image/{imageSaveDate}/{Guid.NewGuid().ToString()}";

                                UploadFileResponse uploadedImg =
                                    await fileServersAdminAppService.DownloadRemoteFile(
                                        new DownloadRemoteFileRequest
                                        {
                                            ApplicationClientId = args.ApplicationClientId,
                                            RemoteFileUrl = firstImage,
                                            FileName = fileName
                                        });
                                if (uploadedImg != null)
                                {
                                    thumb = uploadedImg.FileServerUrl + uploadedImg.FileName;
                                }
                            }
                        }
                    }

                    // Existing store values take priority over new ones: for a store with Thumb
                    // "a" and no Image, images are uploaded and articles created, but the thumb
                    // stays "a" and only image takes the new list.
                    thumb = string.IsNullOrEmpty(store.Thumb) ? thumb : store.Thumb;
                    image = string.IsNullOrEmpty(store.Image) ? image : store.Image;
                    store.SetThumb(thumb);
                    // The logo is filled from the same thumb only when the store has none, so an
                    // existing logo is kept.
                    if (string.IsNullOrEmpty(store.Logo))
                    {
                        store.SetLogo(thumb);
                    }

                    store.SetImage(image);
                    // A processed row always enables its store, whether or not any image was
                    // found.
                    store.SetStatus(StoreStatus.Enable);
                    await storesRepository.UpdateAsync(store);
                    //更新StoreInfo
                    var info = await storeInfosRepository.FirstOrDefaultAsync(x => x.StoreId == store.Id);
                    // Without an info record the two maps are not saved, but the row is still
                    // marked Dealed.
                    if (info != null)
                    {
                        // The maps are stored as JSON, e.g. {"A":["x","y"]}; when a section is
                        // absent an empty map is serialized and replaces the earlier value.
                        info.SetDescription5(JsonHelper.SerializeObject(fuWus));
                        info.SetDescription6(JsonHelper.SerializeObject(peiTaos));
                        info = await storeInfosRepository.UpdateAsync(info);
                    }

                    //更新待处理数据
                    content.SetDealStatus(DealStatus.Dealed);
                    // Saving Dealed in the same unit of work as the store changes means the row
                    // counts as done only if all its writes commit.
                    await preContentsRepository.UpdateAsync(content);
                    await uow.CompleteAsync();
                    Console.WriteLine($"{content.Id}:{content.Title},处理完成");
                }
            }
            catch (Exception ex)
            {
                // Errors go only to the console; the row keeps WaitDeal because its unit of work
                // was not completed.
                Console.WriteLine($"{content.Id}:{content.Title},处理出现错误：{ex.Message}");
            }
        }
    }

    /// <summary>
    /// 对已确认要处理的机构进行处理
    /// </summary>
    /// <returns></returns>
    public async Task ConfirmContentDeal(List<PreContentDealDto> contents)
    {
        // Here the try wraps the whole loop, so the first exception stops all remaining items and
        // is logged once.
        try
        {
            // Each item brings its PreContent and info already loaded, so no info lookup is made;
            // a null PreContentInfo throws when its Content is read below.
            foreach (var content in contents)
            {
                Console.WriteLine($"{content.PreContent.Id}:{content.PreContent.Title},开始处理");
                // A new unit of work per item commits its store, category and status writes
                // together at CompleteAsync.
                using (var uow = unitOfWorkManager.Begin(new AbpUnitOfWorkOptions(), true))
                {
                    // Items without a link or an existing store are skipped and keep their current
                    // status.
                    if (content.PreContent.CorrespondingID == null)
                    {
                        continue;
                    }

                    var store = await storesRepository.FirstOrDefaultAsync(x =>
                        x.Id == content.PreContent.CorrespondingID);
                    if (store == null)
                    {
                        continue;
                    }

                    // Parsing mirrors the List<PreContents> overload, applying the same image,
                    // section and category patterns to the info HTML.
                    List<string> images = _regexHelper.GetMachesList(content.PreContentInfo.Content, imgRegex, "text");
                    string fuwuText =
                        _regexHelper.GetMaches(content.PreContentInfo.Content, fuWuRegex, "text");
                    Dictionary<string, List<string>> fuWus = new Dictionary<string, List<string>>();
                    if (!string.IsNullOrEmpty(fuwuText))
                    {
                        List<string> fuwuCategories =
                            _regexHelper.GetMachesList(fuwuText, fuWuCategoryRegex, "text");
                        if (fuwuCategories.Any())
                        {
                            foreach (var category in fuwuCategories)
                            {
                                string categoryName =
                                    _regexHelper.GetMaches(category, fuWuCategoryNameRegex, "text");
                                List<string> categoryItems = _regexHelper.GetMachesList(category,
                                    fuWuCategoryItemRegex, "text");
                                if (!string.IsNullOrEmpty(categoryName) && categoryItems.Any())
                                {
                                    fuWus.Add(categoryName, categoryItems);
                                }
                            }
                        }
                    }

                    string peiTaoText =
                        _regexHelper.GetMaches(content.PreContentInfo.Content, peiTaoRegex, "text");
                    Dictionary<string, List<string>> peiTaos = new Dictionary<string, List<string>>();
                    if (!string.IsNullOrEmpty(peiTaoText))
                    {
                        List<string> peiTaoCategories =
                            _regexHelper.GetMachesList(peiTaoText, fuWuCategoryRegex, "text");
                        if (peiTaoCategories.Any())
                        {
                            foreach (var category in peiTaoCategories)
                            {
                                string categoryName =
                                    _regexHelper.GetMaches(category, fuWuCategoryNameRegex, "text");
                                List<string> categoryItems = _regexHelper.GetMachesList(category,
                                    fuWuCategoryItemRegex, "text");
                                if (!string.IsNullOrEmpty(categoryName) && categoryItems.Any())
                                {
                                    peiTaos.Add(categoryName, categoryItems);
                                }
                            }
                        }
                    }

                    string xingZhi =
                        _regexHelper.GetMaches(content.PreContentInfo.Content, xingZhiRegex, "text");
                    Guid? xingZhiId = null;
                    if (!string.IsNullOrEmpty(xingZhi))
                    {
                        var xingZhiCategory = categories.FirstOrDefault(x => x.Title == xingZhi);
                        xingZhiId = xingZhiCategory?.Id;
                        if (xingZhiId != null)
                        {
                            var exist = await storeCategoriesRepository.FirstOrDefaultAsync(x =>
                                x.StoreId == store.Id && x.CategoryId == xingZhiId);
                            if (exist == null)
                            {
                                await storeCategoriesRepository.InsertAsync(
                                    new StoreCategories(currentTenant.Id, store.Id, xingZhiId.Value));
                            }
                        }
                    }

                    string thumb = string.Empty;
                    string image = string.Empty;
                    //下载图片
                    if (images.Any())
                    {
                        //图片上传到文件服务器
                        string imageSaveDate = DateTime.Now.ToString("yyyy/MM/dd");
                        // Images are downloaded as in the other overload, but no environment
                        // articles are created for them.
                        if (string.IsNullOrEmpty(store.Image))
                        {
                            //获取第一张图片，为缩略图
                            bool isFirst = true;
                            foreach (var img in images)
                            {
                                string fileName =
                                    $"{_tenant.Name}/store/image/{imageSaveDate}/{Guid.NewGuid().ToString()}";
                                try
                                {
                                    UploadFileResponse uploadedImg =
                                        await fileServersAdminAppService.DownloadRemoteFile(
                                            new DownloadRemoteFileRequest
                                            {
                                                ApplicationClientId = args.ApplicationClientId,
                                                RemoteFileUrl = img,
                                                FileName = fileName
                                            });
                                    if (uploadedImg != null)
                                    {
                                        string imageUrl = uploadedImg.FileServerUrl + uploadedImg.FileName;
                                        image += imageUrl + ",";
                                        if (isFirst)
                                        {
                                            thumb = imageUrl;
                                            isFirst = false;
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        else if (string.IsNullOrEmpty(store.Thumb))
                        {
                            if (images.Any())
                            {
                                string firstImage = images.First();
                                string fileName =
                                    $"{_tenant.Name}/store/image/{imageSaveDate}/{Guid.NewGuid().ToString()}";

                                UploadFileResponse uploadedImg =
                                    await fileServersAdminAppService.DownloadRemoteFile(
                                        new DownloadRemoteFileRequest
                                        {
                                            ApplicationClientId = args.ApplicationClientId,
                                            RemoteFileUrl = firstImage,
                                            FileName = fileName
                                        });
                                if (uploadedImg != null)
                                {
                                    thumb = uploadedImg.FileServerUrl + uploadedImg.FileName;
                                }
                            }
                        }

                        // Runs after both branches; the thumb-only branch never appends to image,
                        // so this only shortens the full-download list.
                        if (image.Length > 0)
                        {
                            image = image.Substring(0, image.Length - 1);
                        }
                    }

                    // Existing store values again take priority; this overload neither fills the
                    // logo nor changes the store status.
                    thumb = string.IsNullOrEmpty(store.Thumb) ? thumb : store.Thumb;
                    image = string.IsNullOrEmpty(store.Image) ? image : store.Image;
                    store.SetThumb(thumb);
                    store.SetImage(image);
                    await storesRepository.UpdateAsync(store);
                    //更新StoreInfo
                    var info = await storeInfosRepository.FirstOrDefaultAsync(x => x.StoreId == store.Id);
                    if (info != null)
                    {
                        info.SetDescription5(JsonHelper.SerializeObject(fuWus));
                        info.SetDescription6(JsonHelper.SerializeObject(peiTaos));
                        info = await storeInfosRepository.UpdateAsync(info);
                    }

                    //更新待处理数据
                    var preContent = content.PreContent;
                    // The manager gets the row's current title, code, URL, link and status
                    // unchanged, so only DealStatus moves to Dealed; the result is then saved
                    // through the repository.
                    preContent = await preContentsManager.UpdateAsync(preContent, preContent.Title, preContent.Code,
                        preContent.Url,
                        preContent.CorrespondingID, preContent.CorrespondingTitle, preContent.Status,
                        DealStatus.Dealed);
                    Console.WriteLine($"{content.PreContent.Id}:{content.PreContent.Title},处理完成");
                    preContent = await preContentsRepository.UpdateAsync(preContent);
                    // The completion message is printed before this save and commit, so it can
                    // appear for an item whose commit then fails.
                    await uow.CompleteAsync();
                }
            }
        }
        catch (Exception e)
        {
            // Logged once for the whole batch; items committed before the failure stay Dealed.
            logger.LogError(e, $"-----处理有对应关系的数据,处理异常！");
        }
    }
}
