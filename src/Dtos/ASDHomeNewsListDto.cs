/*
 * Models a news response whose data carries one content string; msg is an int here.
 */
namespace QuaviNia.XTime.Store.Tasks.Dtos
{
    public class ASDHomeNewsListDto
    {
        public int status { get; set; }


        public int msg { get; set; }


        public ASDHomeNewsListDtoData data { get; set; }
    }

    public class ASDHomeNewsListDtoData { public string content { get; set; } }
}
