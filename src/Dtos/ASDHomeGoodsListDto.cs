/*
 * Models a goods list response: a status number, a message string and a list of entries, each a
 * summary with its own article_id and institarticle_id.
 */
using System.Collections.Generic;

namespace QuaviNia.XTime.Store.Tasks.Dtos
{
    public class ASDHomeGoodsListDto
    {
        public int status { get; set; }


        public string msg { get; set; }


        public List<ASDHomeGoodsListDtoData> result { get; set; }
    }

    public class ASDHomeGoodsListDtoData
    {


        public int article_id { get; set; }


        public string title { get; set; }


        public string ins_title { get; set; }


        public string thumb { get; set; }


        public string new_url { get; set; }


        /// <summary>
        /// price and discount are strings, so any numeric use needs parsing first.
        /// </summary>
        public string price { get; set; }


        public string discount { get; set; }


        public int institarticle_id { get; set; }


        public string shoufei { get; set; }


        public string zhaosheng { get; set; }


        public string kecheng { get; set; }


        public string audit_why { get; set; }


        public string course_id { get; set; }
    }
}
