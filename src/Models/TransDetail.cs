/*
 * A transaction document: a header with document number, date, customer and narration, plus body
 * lines of product, quantity, rate and gross. Both levels carry extra name/value fields and a
 * nullable iTransId.
 */
using System.Collections.Generic;
using System.Web;

namespace CaltaRio.Models
{
    public class TransHeaderField
    {
        public int? iTransId { get; set; }
        public string sDocNo {get; set;}
        public string sDate {get; set;}
        public int iCustomer {get; set;}
        public string sNarration {get; set;}
        public int iUser {get; set;}
        public int iTag { get; set; }
        public List<TransCommonField> HeaderCommon {get; set;}
        public List<TransBodyField> Body { get; set; }
    }
    public class TransBodyField
    {
        public int? iTransId { get; set; }
        public int iProduct {get; set;}
        public float fQty {get; set;}
        public float fRate {get; set;}
        public float fGross { get; set; }
        public List<TransCommonField> BodyCommon { get; set; }
    }
    /// <summary>
    /// A free-form name/value pair, so headers and lines can carry extra fields without new
    /// properties.
    /// </summary>
    public class TransCommonField
    {
        public string sFieldName { get; set; }
        public string sFieldValue { get; set; }
    }
}
