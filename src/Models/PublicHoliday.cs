/*
 * A holiday name and its date kept as a string, plus iUser.
 */
using System.Web;

namespace CaltaRio.Models
{
    public class PublicHoliday
    {
        public string sName { get; set; }
        public string sDate { get; set; }
        public int iUser { get; set; }
    }
}
