/*
 * Scrapes person profiles from a remote site's paged listing and stores each new one as a
 * personage, and as staff of a store when its linked store is found. Execute reads the JSON job
 * arguments into the shared args field, switches to the requested tenant and walks listing pages
 * 61 down to 1. It starts one StoreStaffsSpider task per person id found, keeping at most
 * TaskCount running at once. Each task fetches the detail page and pulls fields out with regular
 * expressions. It maps category, speciality and store text to existing records, copies the image
 * to the file server, then creates the records in its own unit of work.
 */
using Quartz;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Volo.Abp.Domain.Repositories;
using QuaviNia.XTime.Common.ComponentModel;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Store.Store;
using QuaviNia.XTime.Store.Tasks.Dtos;
using QuaviNia.XTime.Personage.Person;
using QuaviNia.XTime.Store.Site;
using QuaviNia.XTime.Personage.Person.Admin.Dtos;
using QuaviNia.XTime.Store.User.Admin.Dtos;
using QuaviNia.XTime.Store.User;
using QuaviNia.XTime.Site.File;
using QuaviNia.XTime.Site.File.Admin.Dtos;
using QuaviNia.XTime.Enum;

namespace QuaviNia.XTime.Store.Tasks.Job
{
    /// <summary>
    /// 机构员工采集
    /// </summary>
    [Remark(Description = "ASD-HOME机构员工采集")]
    [DisallowConcurrentExecution]
    public class StoreStaffCollectASDHomeJob : IJob
    {
        private readonly ILogger<StoreStaffCollectASDHomeJob> _logger;
        private readonly ICurrentTenant _currentTenant;
        private readonly UnitOfWorkManager _unitOfWorkManager;
        private readonly IStoresRepository _storesRepository;
        private readonly ICategoriesRepository _categoriesRepository;
        private readonly ISpecialitiesRepository _specialitiesRepository;
        private readonly IPersonagesRepository _personagesRepository;
        private readonly IPersonagesAdminAppService _personagesAdminAppService;
        private readonly IStaffInfosAdminAppService _staffInfosAdminAppService;
        private readonly ITenantStore _tenantStore;
        private readonly IFileServersAdminAppService _fileServersAdminAppService;

        /// <summary>
        /// Shared by every spider task of a run; each call passes its own html and pattern.
        /// </summary>
        private readonly RegexHelper _regexHelper = new RegexHelper();

        /// <summary>
        /// Loaded in Execute from the tenant store; its Name becomes the first folder of every
        /// uploaded image path.
        /// </summary>
        TenantConfiguration _tenant = new TenantConfiguration();

        /// <summary>
        /// Each pattern captures the wanted value into the group named "text", which every
        /// GetMaches and GetMachesList call reads. This one pulls the person id out of each
        /// rwdetail_ link on a listing page.
        /// </summary>
        private readonly string personageIdRegex = "list-dot-img\"><a.*?/rwdetail_(?<text>.*?).html\"";
        private readonly string detailTitleRegex = "<h1.*?>(?<text>.*?)<span>简介</span></h1>";
        private readonly string categoryRegex = "人物性质：</span>[\\s]*(?<text>.*?)[\\s]*</dd>";
        private readonly string storeIdRegex = "所属单位：</span><a href=\".*?/jgdetail_(?<text>.*?).html\"";
        private readonly string specialitiesRegex = "人物特长：</span>(?<text>.*?)[\\s]*</dd>";
        private readonly string synopsisRegex = "<dd><span[\\s]*class=\"space-num1\">专.*?长.*?</span>(?<text>.*?)</";
        private readonly string descriptionRegex = "class=\"article-wrap-active\">[\\s]*(?<text>.*?)[\\s]*</div>";
        private readonly string thumbRegex = "class=\"detail-business-logo\"><img src=\"(?<text>.*?)\"";
        /// <summary>
        /// Accepts digits, dots and the K and W suffixes, so counts like "1.2W" match and
        /// StoreStaffsSpider scales them.
        /// </summary>
        private readonly string viewCountRegex = "\"space-num about-view\">(?<text>[\\d.KW]+)次</li>";

        /// <summary>
        /// Replaced in Execute before any spider task starts, then only read by those tasks. The
        /// default instance is used only when no JobParam is given.
        /// </summary>
        StoreStaffCollectJobArgs args = new StoreStaffCollectJobArgs();

        public StoreStaffCollectASDHomeJob(
            ILogger<StoreStaffCollectASDHomeJob> logger,
            ICurrentTenant currentTenant,
            UnitOfWorkManager unitOfWorkManager,
            IStoresRepository storesRepository,
            ICategoriesRepository categoriesRepository,
            ISpecialitiesRepository specialitiesRepository,
            IPersonagesRepository personagesRepository,
            IPersonagesAdminAppService personagesAdminAppService,
            IStaffInfosAdminAppService staffInfosAdminAppService,
            ITenantStore tenantStore,
            IFileServersAdminAppService fileServersAdminAppService)
        {
            _logger = logger;
            _currentTenant = currentTenant;
            _unitOfWorkManager=unitOfWorkManager;
            _storesRepository=storesRepository;
            _categoriesRepository=categoriesRepository;
            _specialitiesRepository=specialitiesRepository;
            _personagesRepository = personagesRepository;
            _personagesAdminAppService = personagesAdminAppService;
            _staffInfosAdminAppService = staffInfosAdminAppService;
            _tenantStore = tenantStore;
            _fileServersAdminAppService = fileServersAdminAppService;
        }

        public async Task Execute(IJobExecutionContext context)
        {
            try
            {
                _logger.LogInformation($"-----机构员工采集开始！");

                // JobParam holds the job arguments as a JSON string; when it is missing or empty
                // the default args object is kept.
                var jobParam = context.JobDetail.JobDataMap["JobParam"]?.ToString();
                if (!string.IsNullOrEmpty(jobParam))
                {
                    args = JsonHelper.Deserialize<StoreStaffCollectJobArgs>(jobParam);
                }

                if (args == null)
                {
                    _logger.LogInformation($"近期机构采集入参异常");
                    return;
                }

                // Records are matched and created per personage channel, so a run cannot go on
                // without one.
                if (args.PersonageChannelId == Guid.Empty)
                {
                    _logger.LogInformation($"近期机构采集入参异常,ChannelId为空");
                    return;
                }

                _logger.LogInformation($"机构员工采集开始，TenantId:{args.TenantId}");

                _currentTenant.Change(args.TenantId);
                // The cast throws when TenantId is null; the outer catch logs it and the run ends.
                _tenant = await _tenantStore.FindAsync((Guid)args.TenantId);

                List<Task> taskList = new List<Task>();

                // The spider tasks open their own units of work with requiresNew, so their saves
                // commit apart from this one.
                using (var uow = _unitOfWorkManager.Begin(new AbpUnitOfWorkOptions(), requiresNew: true))
                {
                    //取目录列表
                    for (int i = 61; i > 0; i--)
                    {
                        _logger.LogInformation($"机构员工采集第:{i}页");
                        string pageUrl = @$"https://www.asd-home.cn/rw_quanguo_quanbu_{i}.html";

                        string pageHtml = ASDHomeCommonFunctions.AHGetRequest(pageUrl);
                        if (string.IsNullOrEmpty(pageHtml))
                        {
                            _logger.LogInformation($"---------------string.IsNullOrEmpty(pageHtml)");
                            // An empty page ends Execute at once, so no later pages are fetched
                            // and the final WaitAll is not reached.
                            return;
                        }

                        List<string> personageIds = _regexHelper.GetMachesList(pageHtml, personageIdRegex, "text");

                        if (!personageIds.Any())
                        {
                            _logger.LogInformation($"---------------!personageIds.Any()");
                            continue;
                        }
                        // Ids are handled in the reverse of their order on the page.
                        personageIds.Reverse();

                        foreach (var personageId in personageIds)
                        {
                            taskList.Add(Task.Run(() => StoreStaffsSpider(personageId)));
                            // Throttle: once the list holds TaskCount tasks, wait for any to
                            // finish, then keep only those not yet run to completion. With
                            // TaskCount 5, the sixth id waits until one of the first five ends. A
                            // TaskCount of 0 or less waits after every add.
                            if (taskList.Count >= args.TaskCount)
                            {
                                Task.WaitAny(taskList.ToArray());
                                taskList = taskList.Where(t => t.Status != TaskStatus.RanToCompletion).ToList();
                            }
                        }
                    }
                }

                // Waits for the tasks still running after the last page, so the end message is
                // logged only after all spiders finish.
                Task.WaitAll(taskList.ToArray());
                _logger.LogInformation($"-----机构员工采集结束！");
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"-----机构员工采集错误！");
            }

            await Task.CompletedTask;
        }
        /// <summary>
        /// Handles one person id in its own new unit of work. It returns early when the person
        /// already exists or when the detail page or title is empty. Any exception is logged and
        /// nothing is committed, because CompleteAsync is never reached.
        /// </summary>
        public async Task StoreStaffsSpider(string personageId)
        {
            try
            {
                _logger.LogInformation($"-----StoreStaffsSpider");
                using (var uow = _unitOfWorkManager.Begin(new AbpUnitOfWorkOptions(), requiresNew: true))
                {
                    //根据人物编码查询人物是否已存在
                    var personageCode = $"{args.PersonageCodePre}{personageId}";
                    var person = await _personagesRepository.FirstOrDefaultAsync(x => x.ChannelId == args.PersonageChannelId && x.Code == personageCode);

                    if (person != null)
                    {
                        _logger.LogInformation($"---------------person != null");
                        return;
                    }

                    string detailUrl = $"https://www.asd-home.cn/rwdetail_{personageId}.html";
                    string detailHtml = ASDHomeCommonFunctions.AHGetRequest(detailUrl);

                    if (string.IsNullOrEmpty(detailHtml))
                    {
                        _logger.LogInformation($"---------------string.IsNullOrEmpty(detailHtml)");
                        return;
                    }

                    string title = _regexHelper.GetMaches(detailHtml, detailTitleRegex, "text");
                    if (string.IsNullOrEmpty(title))
                    {
                        _logger.LogInformation($"---------------string.IsNullOrEmpty(title)");
                        return;
                    }

                    string categoryStr = _regexHelper.GetMaches(detailHtml, categoryRegex, "text");
                    //去掉所有的空格
                    categoryStr = categoryStr.Replace(" ", string.Empty);
                    _logger.LogInformation($"---------------categoryStr:{categoryStr}");
                    // Several categories come joined by '|'. Each part is looked up by title under
                    // the configured parent and channel, and parts with no matching category are
                    // dropped.
                    var categoryArr = categoryStr.Split('|');
                    var categoryIds = new List<Guid>();
                    foreach (var c in categoryArr)
                    {
                        var category = await _categoriesRepository.FirstOrDefaultAsync(x => x.ParentId == args.PersonageCategoryParentId && x.ChannelId == args.PersonageChannelId && x.Title == c);
                        if (category != null)
                        {
                            categoryIds.Add(category.Id);
                        }
                    }

                    string synopsis = _regexHelper.GetMaches(detailHtml, synopsisRegex, "text");
                    string description = _regexHelper.GetMaches(detailHtml, descriptionRegex, "text");
                    string imgUri = _regexHelper.GetMaches(detailHtml, thumbRegex, "text");
                    _logger.LogInformation($"---------------imgUri:{imgUri}");


                    //取图片发布日期
                    string changeDateRegex = "\"icon-date\">(?<text>.*?)</li>";
                    string changeDate = _regexHelper.GetMaches(detailHtml, changeDateRegex, "text");
                    // The publish date becomes a folder in the uploaded image's path. Today's date
                    // in yyyy/MM/dd form is used when the page shows none.
                    var publish = string.Empty;
                    if (string.IsNullOrEmpty(changeDate))
                    {
                        publish = DateTime.Now.ToString("yyyy/MM/dd");
                    }
                    else
                    {
                        // Turns a date written with the year, month and day characters into slash
                        // form, for example "Y年M月D日" becomes "Y/M/D".
                        publish = changeDate.Replace("年", "/").Replace("月", "/").Replace("日", "");
                    }

                    var imgStr = String.Empty;
                    // Any failure while copying the image is swallowed. imgStr stays empty and the
                    // personage is still created without a picture.
                    try
                    {
                        // A new Guid file name keeps uploads unique even when two people share a
                        // publish date.
                        string fileName = $"{_tenant.Name}/store/person/{publish}/" + Guid.NewGuid().ToString();
                        var uploadFileResponse = await _fileServersAdminAppService.DownloadRemoteFile(new DownloadRemoteFileRequest
                        {
                            ApplicationClientId = args.ApplicationClientId,
                            RemoteFileUrl = imgUri,
                            FileName = fileName
                        });

                        if (uploadFileResponse != null)
                        {
                            // The stored image address is the file server URL joined directly to
                            // the returned file name.
                            imgStr = uploadFileResponse.FileServerUrl + uploadFileResponse.FileName;
                        }
                    }
                    catch
                    {
                    }


                    string specialityStr = _regexHelper.GetMaches(detailHtml, specialitiesRegex, "text");
                    //去掉所有的空格
                    specialityStr = specialityStr.Replace(" ", string.Empty);
                    _logger.LogInformation($"---------------specialityStr:{specialityStr}");
                    // Same split and title lookup as categories, but matched by channel only, with
                    // no parent filter.
                    var specialityArr = specialityStr.Split('|');
                    var specialityIds = new List<Guid>();
                    foreach (var c in specialityArr)
                    {
                        var speciality = await _specialitiesRepository.FirstOrDefaultAsync(x => x.ChannelId == args.PersonageChannelId && x.Title == c);
                        if (speciality != null)
                        {
                            specialityIds.Add(speciality.Id);
                        }
                    }


                    //所属单位
                    var storeIdStr = _regexHelper.GetMaches(detailHtml, storeIdRegex, "text");
                    _logger.LogInformation($"---------------storeIdStr:{storeIdStr}");

                    Stores store = null;

                    if (storeIdStr != null)
                    {
                        // Stores are found by their own code prefix (CodePre) plus the linked id,
                        // within the personage channel.
                        store = await _storesRepository.FirstOrDefaultAsync(x => x.ChannelId == args.PersonageChannelId && x.Code == string.Format("{0}{1}", args.CodePre, storeIdStr));
                    }

                    string viewCountStr = _regexHelper.GetMaches(detailHtml, viewCountRegex, "text");

                    _logger.LogInformation($"---------------viewCountStr:{viewCountStr}");

                    decimal viewCount = 0;
                    int multiple = 1;
                    // Scaling multiplies, so "1.2W" gives 1.2 × 10000 = 12000. A value holding
                    // both K and W is scaled by 10,000,000.
                    if (viewCountStr.Contains("K"))
                    {
                        multiple *= 1000;
                        viewCountStr = viewCountStr.Replace("K", string.Empty);
                    }
                    if (viewCountStr.Contains("W"))
                    {
                        multiple *= 10000;
                        viewCountStr = viewCountStr.Replace("W", string.Empty);
                    }

                    // If parsing fails, viewCount is left at 0 and only the random amount is
                    // stored.
                    decimal.TryParse(viewCountStr, out viewCount);

                    _logger.LogInformation($"---------------viewCount:{viewCount}");


                    Random rd = new Random();
                    // Next(100, 1000) returns 100 to 999, so each stored count is raised by that
                    // amount. For example, 12000 becomes somewhere from 12100 to 12999.
                    int randomNumber = rd.Next(100, 1000);

                    viewCount = viewCount * multiple + randomNumber;
                    _logger.LogInformation($"-------------------viewCount * multiple + randomNumber:{viewCount}");

                    _logger.LogInformation($"+++++++++++++++++++staff add start+++++++++++++++++++++");

                    // Province, city and county come from the matched store; all three are 0 when
                    // no store was found.
                    var personage = await _personagesAdminAppService.CreateAsync(new PersonagesCreateDto
                    {
                        CategoryIds = categoryIds,
                        ChannelId = args.PersonageChannelId,
                        CityId = store == null ? 0 : store.CityId,
                        CountyId = store == null ? 0 : store.CountyId,
                        ProvinceId = store == null ? 0 : store.ProvinceId,
                        Code = personageCode,
                        Description = description,
                        Image = imgStr,
                        IsHot = false,
                        IsTop = false,
                        Phone = string.Empty,
                        SEODescription = string.Empty,
                        SEOKeywords = string.Empty,
                        SEOTitle = string.Empty,
                        Sort = 0,
                        SpecialityIds = specialityIds,
                        Status = Status.Enable,
                        Synopsis = synopsis,
                        Thumb = imgStr,
                        Title = title,
                        VirtualFavoriteCount = 0,
                        VirtualShareCount = 0,
                        VirtualViewCount = (int)viewCount
                    });

                    // A staff entry is added only when the linked store exists. It reuses the new
                    // personage's id and thumb, so the personage must be created first.
                    if (store != null)
                    {
                        await _staffInfosAdminAppService.InsertAsync(new StaffInfosCreateDto
                        {
                            Avatar = personage.Thumb,
                            Desctription = description,
                            IsShow = true,
                            Name = title,
                            PersonageId = personage.Id,
                            Position = string.Empty,
                            Sort = 0,
                            Synopsis = synopsis,
                            UserId = null,
                            StoreId = store.Id
                        });
                    }
                    // Commits the personage and staff records together; an exception earlier skips
                    // this commit.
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
