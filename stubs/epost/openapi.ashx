<%@ WebHandler Language="C#" Class="OpenApi" %>
// Stand-in for the postal open API (address search): answers from a small list of its own.
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Linq;

public class OpenApi : IHttpHandler
{
    // 우편번호, 도로명 주소, 지번 주소
    private static readonly string[][] Addresses =
    {
        new[] { "06591", "서울특별시 서초구 반포대로 235", "서울특별시 서초구 반포동 115-5" },
        new[] { "06579", "서울특별시 서초구 반포대로 201", "서울특별시 서초구 반포동 산60-1" },
        new[] { "06596", "서울특별시 서초구 반포대로 58", "서울특별시 서초구 서초동 1685-3" },
        new[] { "06164", "서울특별시 강남구 테헤란로 521", "서울특별시 강남구 삼성동 159" },
        new[] { "04524", "서울특별시 중구 세종대로 110", "서울특별시 중구 태평로1가 31" },
    };

    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        string raw = context.Request.RawUrl;
        string query = HttpUtility.ParseQueryString(raw.Substring(raw.IndexOf('?') + 1), Encoding.GetEncoding(51949))["query"] ?? "";
        string[][] found = Addresses.Where(a => a[1].Contains(query) || a[2].Contains(query)).ToArray();

        context.Response.ContentType = "text/xml";
        context.Response.ContentEncoding = Encoding.UTF8;
        context.Response.Write(new XElement("post",
            new XElement("totalCount", found.Length),
            found.Select(a => new XElement("item",
                new XElement("zipcode", a[0]), new XElement("address", a[1]), new XElement("address2", a[2])))));
    }
}
