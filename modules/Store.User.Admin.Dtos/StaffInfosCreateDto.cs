/*
 * Carries the fields for a new staff member, which StaffInfosAdminAppService copies one to one
 * onto a StaffInfos entity. It has no tenant or Id field.
 */
namespace QuaviNia.XTime.Store.User.Admin.Dtos
{
    /// <summary>
    /// 新增机构员工
    /// </summary>
    public class StaffInfosCreateDto
    {
        public Guid StoreId { get; set; }
        public Guid? UserId { get; set; }
        public Guid PersonageId { get; set; }
        public string Name { get; set; }
        public string Avatar { get; set; }
        public string Position { get; set; }
        public string Synopsis { get; set; }
        public string Desctription { get; set; }
        public bool IsShow { get; set; }
        public int Sort { get; set; }
    }
}
