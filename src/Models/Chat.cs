using System.Collections.Generic;
using System.Web;

namespace CaltaRio.Models
{
    public class Chat
    {
        public int iFrom { get; set; }
        public int iTo { get; set; }
        public string sMessage { get; set; }
        public int iType { get; set; }
        public string sTime { get; set; }
    }
    public class Group
    {
        public int iGroupId { get; set; }
        public int iMaxId { get; set; }
    }
    /// <summary>
    /// Paging and search of a chat query, with the last message seen of each group.
    /// </summary>
    public class GroupDetails
    {
        public List<Group> Details { get; set; }
        public string sSearch { get; set; }
        public int iDisplayLength { get; set; }
        public int iDisplayStart { get; set; }
        public int iUser { get; set; }
    }
}
