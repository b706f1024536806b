using System.Web;

namespace CaltaRio.Models
{
    /// <summary>
    /// Credentials of a login, posted in the request body so that they stay out of the URL.
    /// </summary>
    public class Login
    {
        public string sLoginName { get; set; }
        public string sPassword { get; set; }
        public int iType { get; set; }
    }
}
