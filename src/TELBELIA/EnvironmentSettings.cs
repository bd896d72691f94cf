/*
 * Describes one server environment. IsTest, DatabasePort and MainDomain vary per instance, while
 * the host, user names and passwords are fixed getters returning the same values for every
 * instance. DatabaseHost and CloudFTPHost are both taken from IPAddress.
 */
namespace TELBELIA
{
    public class EnvironmentSettings
    {
        public bool IsTest { get; set; }
		
        public string DatabaseHost
        {
            get
            {
                return this.IPAddress;
            }
        }

        /// <summary>
        /// This is nullable; the three shared instances in Environment set it to 3306 or 3308.
        /// </summary>
        public uint? DatabasePort { get; set; }
        public string DatabaseUser
        {
            get
            {
                return "root";
            }
        }

        public string DatabasePassword
        {
            get
            {
                return "<DATABASE_PASSWORD>";
            }
        }

        public string IPAddress
        {
            get
            {
                return "203.0.113.10";
            }
        }

        public string MainDomain { get; set; }
        public string Url
        {
            get { return string.Format("https://{0}", this.MainDomain); }
        }


        public string CloudFTPHost
        {
            get
            {
                return this.IPAddress;
            }
        }

        public string CloudFTPUsername
        {
            get
            {
                return "doc_inbox";
            }
        }

        public string CloudFTPPassword
        {
            get
            {
                return "<FTP_PASSWORD>";
            }
        }
    }
}
