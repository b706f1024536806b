/*
 * WeeklyOff declares no members. WeeklyOffDays holds a day string, a float fDay and iSINo.
 */
using System.Web;

namespace CaltaRio.Models
{
    public class WeeklyOff
    {
        
    }
    public class WeeklyOffDays
    {
        public string sDay { get; set; }
        public float fDay { get; set; }
        public int iSINo { get; set; }
    }
}
