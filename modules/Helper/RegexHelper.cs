/*
 * Regex extraction helpers that return group values as strings. None of them hold state, so one
 * instance can serve any number of calls.
 */
using System.Text.RegularExpressions;

namespace QuaviNia.XTime.Helper
{
    /// <summary>
    /// 正则匹配
    /// </summary>
    public class RegexHelper
    {
        /// <summary>
        /// 第一个匹配的分组，无匹配时为空字符串
        /// </summary>
        public string GetMaches(string input, string pattern, string group)
        {
            var match = Regex.Match(input, pattern);
            // A group name that is absent from the pattern also gives an empty string. Example:
            // input "a1b2", pattern (?<d>\d) and group "d" return "1".
            return match.Success ? match.Groups[group].Value : string.Empty;
        }

        /// <summary>
        /// 每个匹配的分组，按页面顺序
        /// </summary>
        public List<string> GetMachesList(string input, string pattern, string group)
        {
            // The same example returns ["1", "2"]; no match gives an empty list.
            return Regex.Matches(input, pattern).Select(x => x.Groups[group].Value).ToList();
        }

        /// <summary>
        /// 每个匹配一组，含所列分组
        /// </summary>
        public List<List<string>> GetMachesList(string input, string pattern, List<string> groups, bool ignoreCase)
        {
            var options = ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
            // Gives one inner list per match, with values in the order the group names were
            // listed; ignoreCase is the only option applied.
            return Regex.Matches(input, pattern, options).Select(x => groups.Select(g => x.Groups[g].Value).ToList()).ToList();
        }
    }
}
