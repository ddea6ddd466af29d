using System;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Cylaza.Sysatro.CAS.Core
{
    public class GenFunction
    {
        /// <summary>
        /// Parses text exactly in the given format. The date is left as it was when the text doesn't parse.
        /// </summary>
        public void ConvertToDate(string text, ref DateTime date, string format)
        {
            DateTime parsed;
            if (DateTime.TryParseExact(text, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                date = parsed;
            }
        }

        public string GetClientIPAddress()
        {
            return HttpContext.Current.Request.UserHostAddress;
        }

        public string GetDateString(DateTime date, string format)
        {
            return date.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Appends a dated entry to App_Data/ErrorLog.txt.
        /// </summary>
        public void AddToLogFile(string message, Exception ex, string source, string detail)
        {
            string folder = HostingEnvironment.MapPath("~/App_Data");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, "ErrorLog.txt"), DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " " + message + Environment.NewLine + ex + Environment.NewLine + source + " " + detail + Environment.NewLine);
        }
    }
}
