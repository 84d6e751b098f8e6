// Tests of the jobs, against the site that start.sh runs on 127.0.0.1:8080
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Service.Tests
{
    /// <summary>
    /// Tests run against the running site: each call opens a fresh WCF channel to the ILaborService
    /// endpoint, and one test fetches an admin page over plain HTTP. They depend on data already
    /// held by the site, such as the employee E002 and its phone. The photo test chains its calls:
    /// the time that WorkLeave returns selects both the date passed to GetLaborState and the row
    /// checked in its reply.
    /// </summary>
    public class SiteTests
    {
        private const string Site = "http://127.0.0.1:8080";

        private static ILaborService Client()
        {
            // BasicHttpBinding accepts replies of only 65,536 bytes by default, so the limit is
            // raised to let replies that carry Base64 thumbnails through.
            BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue };
            return new ChannelFactory<ILaborService>(binding, Site + "/Service/LaborService.svc").CreateChannel();
        }

        [Fact]
        public void GetUser_FindsTheEmployeeOfAPhone()
        {
            // GetUser replies with a JSON array, and Single fails unless exactly one employee
            // matches the phone; a phone with no match must give the literal "[]".
            JArray found = JArray.Parse(Client().GetUser(new object[] { "+82-10-9876-5432", "S01" }));
            Assert.Equal("E002", (string)found.Single()["NO_EMP"]);
            Assert.Equal("[]", Client().GetUser(new object[] { "+82-10-0000-0000", "S01" }));
        }

        [Fact]
        public void WorkLeave_RegistersThePhoto_AndGetLaborStateShowsItsThumbnail()
        {
            MemoryStream photo = new MemoryStream();
            using (Bitmap bitmap = new Bitmap(240, 160))
            {
                bitmap.Save(photo, ImageFormat.Png);
            }
            object[] values = { "S01", "01098765432", "2", 37.5, 127.0, "서울특별시 서초구 반포대로 58", "E002" };

            string result = Client().WorkLeave(photo.ToArray(), values);
            Assert.StartsWith("SUCCESS|", result);
            // The text after "SUCCESS|" is the registration time in the format "yyyy-MM-dd
            // HH:mm:ss".
            DateTime time = DateTime.ParseExact(result.Split('|')[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            JObject state = JObject.Parse(Client().GetLaborState(new object[] { "S01", time.ToString("yyyy-MM-dd"), "2", "01098765432", "" }));
            // Last, rather than Single, still passes when several rows hold the same second.
            JToken timecard = state["Table"].Last(t => (DateTime)t["DT_TIMEREGION"] == time);
            using (Image thumbnail = Image.FromStream(new MemoryStream(Convert.FromBase64String((string)timecard["PIC_THUMBNAIL"]))))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, thumbnail.RawFormat.Guid);
                // The 240×160 PNG must come back as a JPEG thumbnail of half each side, 120×80.
                Assert.Equal(new Size(120, 80), thumbnail.Size);
            }

            // Bytes that are not an image must give a "FAILED|" reply instead of an exception.
            Assert.StartsWith("FAILED|", Client().WorkLeave(Encoding.ASCII.GetBytes("no image"), values));
        }

        [Fact]
        public void TestPage_ShowsTheAddressesOnBanpodaero()
        {
            // The page is decoded as UTF-8 so the Korean strings in the asserts can match.
            string page = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(Site + "/Admin/FileBrowser/test.aspx");
            Assert.Contains("반포대로 235", page);
            Assert.Contains("반포대로 58", page);
            Assert.DoesNotContain("테헤란로", page);
            Assert.Contains("id=\"form1\"", page);
        }
    }
}
