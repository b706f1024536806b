/*
 * A leave request in two parts: a header with the employee, leave type, reason, date range and
 * contact details, and a Body list of per-date entries. Dates travel as strings rather than
 * DateTime, so their format is whatever the sender uses.
 */
using System.Collections.Generic;
using System.Web;

namespace CaltaRio.Models
{
    public class LeaveApplication
    {
        /*Header*/
        public int iTransId {get;set;}
        public int iEmployee {get;set;}
        public int iLeaveType { get; set; }
        public string sReason { get; set; }
        public string sFromDate { get; set; }
        public string sToDate { get; set; }
        /// <summary>
        /// This is a float, so fractional day counts fit.
        /// </summary>
        public float fNoOfDays { get; set; }
        public string sTelephone { get; set; }
        public string sMob { get; set; }
        public string sEmail { get; set; }
        public string sFileName { get; set; }
        public int iUser { get; set; }
        public string CreatedDate { get; set; }
        /*Detail*/
        public List<LeaveApplicationDetails> Body { get; set; }
    }
    public class LeaveApplicationDetails
    {
        public string sDate { get; set; }
        public int iHalfDay { get; set; }
        public string iType { get; set; }
    }
}
