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
}
