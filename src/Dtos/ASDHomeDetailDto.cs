/*
 * Describes one detail record as a flat set of settable properties with no logic of its own, plus
 * two small element types for its phone and image lists. Property names keep their snake_case
 * spelling, and each field has a fixed type, so a field that arrives with another shape or type
 * won't fit its property. Reference-typed members, the three lists included, start as null and
 * stay null unless something sets them.
 */
using System.Collections.Generic;

namespace QuaviNia.XTime.Store.Tasks.Dtos
{
    /// <summary>
    /// Top-level detail record; identifiers such as article_id, category_id, province_id and
    /// city_id are int, while cat_id, nature_id and course_id are held as strings.
    /// </summary>
    public class ASDHomeDetailDto
    {
        public int article_id { get; set; }


        public int category_id { get; set; }


        public string cat_id { get; set; }


        public string title { get; set; }


        public int check_type { get; set; }


        public string check_describe { get; set; }


        public string content { get; set; }


        public string author { get; set; }


        public string keywords { get; set; }


        public int is_open { get; set; }


        /// <summary>
        /// add_time and publish_time are long rather than int, so values beyond the int range fit.
        /// </summary>
        public long add_time { get; set; }


        public int open_type { get; set; }


        public string link { get; set; }


        public string description { get; set; }


        public int click { get; set; }


        public string advantage { get; set; }


        public string publishing { get; set; }


        public int is_del { get; set; }


        public int sort { get; set; }


        public int know { get; set; }


        public long publish_time { get; set; }


        public int province_id { get; set; }


        public int city_id { get; set; }


        public string thumb { get; set; }


        public int is_push { get; set; }


        public string nature_id { get; set; }


        public string course_id { get; set; }


        public string ku_url { get; set; }


        public string district { get; set; }


        public string username { get; set; }


        public string password { get; set; }


        public int adminrole { get; set; }


        public string avatar { get; set; }


        /// <summary>
        /// degree is a list of strings with no initializer, so readers must allow for null before
        /// iterating.
        /// </summary>
        public List<string> degree { get; set; }


        public string zhaosheng { get; set; }


        public int is_footer { get; set; }


        public string sort_footer { get; set; }


        public int right_footer { get; set; }


        /// <summary>
        /// real_click is a string although click is an int, so the two can't be compared without
        /// parsing.
        /// </summary>
        public string real_click { get; set; }


        public string detail { get; set; }


        public string mpassword { get; set; }


        public string startname { get; set; }


        public string wenhua { get; set; }


        public string licheng { get; set; }


        public string rongyu { get; set; }


        public string daiyu { get; set; }


        public string baoming { get; set; }


        public string all_jieshao { get; set; }


        public string fen_jieshao { get; set; }


        public string jiameng { get; set; }


        /// <summary>
        /// Each phone entry is an ASDHomeDetailDtoPhone; like the other lists it is null until
        /// assigned.
        /// </summary>
        public List<ASDHomeDetailDtoPhone> phone { get; set; }


        public string email { get; set; }


        public int audit { get; set; }


        public string web_url { get; set; }


        public string address { get; set; }


        public string webo { get; set; }


        public int update_audit { get; set; }


        /// <summary>
        /// end_time is the only nullable number here, so it can be absent, while add_time and
        /// publish_time default to 0 when unset.
        /// </summary>
        public long? end_time { get; set; }


        public string attribute_sign { get; set; }


        public string attribute_recruit { get; set; }


        public int baoming_button { get; set; }


        public int jiameng_button { get; set; }


        public int pid { get; set; }


        /// <summary>
        /// Images come as pairs of image and name strings.
        /// </summary>
        public List<ASDHomeDetailDtoGoodImages> goods_images { get; set; }


        public int is_enlist_close_one { get; set; }


        public int advert_top { get; set; }


        public int is_ranking { get; set; }


        public string en_name { get; set; }


        public int is_enlist_phone { get; set; }


        public string province_name { get; set; }


        public string city_name { get; set; }


        public string district_name { get; set; }


        public string naturename { get; set; }


        public List<string> coursename_arr { get; set; }


        public int is_enlist_close { get; set; }


        public string coursename { get; set; }


        public string new_url { get; set; }


        public string zhuanlan_new_url { get; set; }


        public string jigou_new_url { get; set; }


        public string ph_new_url { get; set; }


        public string liansuo { get; set; }


        public string pinpai { get; set; }


        public string xinrui { get; set; }


        public string redu { get; set; }


        public string laopai { get; set; }


        public string chizheng { get; set; }


        public string jiazhang { get; set; }


        public string yiyuan { get; set; }


        public string new_author { get; set; }


        public string title_new { get; set; }
    }

    /// <summary>
    /// One contact line whose attr_name, order and user_name are all strings, so order compares as
    /// text, e.g. "10" before "9".
    /// </summary>
    public class ASDHomeDetailDtoPhone
    {

        public string attr_name { get; set; }


        public string order { get; set; }


        public string user_name { get; set; }
    }

    public class ASDHomeDetailDtoGoodImages
    {
        public string image { get; set; }


        public string name { get; set; }
    }

}
