/*
 * Response body pairing a status and message with result data held as a string.
 */
using System.Web;

namespace CaltaRio.Models
{
    public class APIResponse
    {
        public string Status { get; set; }
        public string MessageDescription { get; set; }
        public string ResultData { get; set; }
    }
}
