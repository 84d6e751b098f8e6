/*
 * Web page whose load handler calls a postal address search API and writes the raw response, or
 * the exception message, directly into the HTTP response. SelectPost fixes the search term, page
 * and mode. euckr sends the query percent-encoded in EUC-KR. The class also holds a helper that
 * reads a stream from its start into a string, and one that builds an Azure storage account from a
 * formatted connection string.
 */
using System;
using System.Net;
using System.Web;
using System.IO;
using System.Xml;
using System.Text;
using System.Data;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

using Ude;

namespace Service
{
    public partial class test : System.Web.UI.Page
    {
        private static string storage_name = "<storage-account-name>";
        private static string storage_key = "<storage-account-key>";
        private static string storage_conn = "DefaultEndpointsProtocol=http;AccountName={0};AccountKey={1}";
        private static string ContainerName = "fileroot";

        protected void Page_Load(object sender, EventArgs e)
        {
            SelectPost();
        }

        /// <summary>
        /// Builds an empty table of string columns. Mode 2 gives five columns, including two search
        /// fields; any other mode gives four, with a second address column in their place.
        /// </summary>
        private DataTable TablePost(string tableName, int mode)
        {
            DataTable dt = new DataTable(tableName);

            if (mode == 2)
            {
                dt.Columns.Add("ZIPCODE",   typeof(string));
                dt.Columns.Add("ADDRESS",   typeof(string));
                dt.Columns.Add("CUR_PAGE",  typeof(string));
                dt.Columns.Add("DS_SEARCH1", typeof(string));
                dt.Columns.Add("DS_SEARCH2", typeof(string));
            }
            else
            {
                dt.Columns.Add("ZIPCODE",   typeof(string));    
                dt.Columns.Add("ADDRESS",   typeof(string));    
                dt.Columns.Add("ADDRESS2",  typeof(string));    
                dt.Columns.Add("CUR_PAGE",  typeof(string));
            }

            return dt;
        }

        /// <summary>
        /// Percent-encodes str byte by byte in code page 51949 (EUC-KR); for example "가" becomes
        /// bytes B0 A1, giving "%B0%A1". Hex digits are uppercase and not zero-padded, so a byte
        /// below 0x10 yields one digit. An empty input returns an empty string.
        /// </summary>
        public string euckr(string str)
        {
            string urlcode = "";
            Encoding euc = Encoding.GetEncoding(51949);
            byte[] bytes = euc.GetBytes(str);

            foreach (byte b in bytes)
            {
                urlcode += "%";
                urlcode += String.Format("{0:X}", b);
            }

            return urlcode;
        }

        /// <summary>
        /// Since search starts empty, the trim check always substitutes the default term before the
        /// request is built.
        /// </summary>
        private void SelectPost()
        {
            int curpage = 1;
            int mode = 1;
            string search = "";

            if (search.Trim() == "")
            {
                search = "반포대로";
            }

            string sRslt = "";
            WebClient wc = null;
            XmlDocument xmlDoc = null;
            XmlNode xmlNode = null;

            wc = new WebClient() { Encoding = System.Text.Encoding.UTF8 };
            xmlDoc = new XmlDocument();

            DataTable dt = TablePost("POST", mode);

            if (!string.IsNullOrEmpty(search))
            {
                try
                {
                    // The base address comes from the PostApiUrl app setting, falling back to the
                    // built-in endpoint. The query asks for 50 results per page, starting at
                    // curpage.
                    sRslt = wc.DownloadString(new Uri(
                    (System.Configuration.ConfigurationManager.AppSettings["PostApiUrl"] ?? "https://biz.epost.go.kr/KpostPortal/openapi") + "?regkey=<regkey>" + "&target=postNew" + "&query=" + euckr(search) + "&countPerPage=50&currentPage=" + curpage));

                    Response.Write(sRslt);
                }
                catch (Exception ex)
                {
                    Response.Write(ex.Message);
                }
                finally
                {
                    xmlDoc = null;
                    xmlNode = null;
                    wc.Dispose();             
                }
            }
        }

        /// <summary>
        /// Rewinds to position 0 before reading, so the stream must be seekable; disposing the
        /// reader also closes the stream.
        /// </summary>
        public static string StreamToString(Stream stream, Encoding encoding)
        {
            stream.Position = 0L;
            using (var reader = new StreamReader(stream, encoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Inserts name and key into storage_conn and parses the result. A malformed string reaches
        /// the caller as FormatException or ArgumentException.
        /// </summary>
        static CloudStorageAccount CreateStorageAccountFromConnectionString(string name, string key)
        {
            string connString;
            connString = string.Format(storage_conn, name, key);

            CloudStorageAccount storageAccount;

            // Parse the connection string and return a reference to the storage account.
            try
            {
                storageAccount = CloudStorageAccount.Parse(connString);
            }
            catch (FormatException)
            {
                throw;
            }
            catch (ArgumentException)
            {
                throw;
            }

            return storageAccount;
        }
    }
}
