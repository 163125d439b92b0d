/*
 * Checks that a sample success answer from the crawl API, with status, message, an extra
 * user_agent_used key and a two-book data array, deserializes into CrawlResponse with every book
 * field intact.
 */
using System.Text.Json;
using DataDisplayApp;
using Xunit;

namespace dralemex.Tests
{
    public class CrawlResponseTests
    {
        // 收取資訊: the crawl API's answer parses as btnFetchData_Click parses it
        [Fact]
        public void Deserialize_SuccessAnswer_GivesStatusAndBooks()
        {
            var json = "{\"status\": \"success\", \"message\": \"找到 2 本書\", \"user_agent_used\": \"Mozilla/5.0\", "
                + "\"data\": [{\"title\": \"書一\", \"link\": \"https://example.com/1\", \"author\": \"作者甲\", \"price\": \"NT$ 300\"}, "
                + "{\"title\": \"書二\", \"link\": \"https://example.com/2\", \"author\": \"作者乙\", \"price\": \"NT$ 450\"}]}";

            // Default serializer options compare names case-sensitively, so this works only
            // because the members read below match the lowercase JSON keys exactly.
            var crawlResponse = JsonSerializer.Deserialize<CrawlResponse>(json);

            Assert.Equal("success", crawlResponse.status);
            Assert.Equal("找到 2 本書", crawlResponse.message);
            Assert.Equal(2, crawlResponse.data.Count);
            // Index 0 holds 書一 because data keeps the order of the JSON array.
            Assert.Equal("書一", crawlResponse.data[0].title);
            Assert.Equal("https://example.com/1", crawlResponse.data[0].link);
            Assert.Equal("作者甲", crawlResponse.data[0].author);
            Assert.Equal("NT$ 300", crawlResponse.data[0].price);
            Assert.Equal("書二", crawlResponse.data[1].title);
            Assert.Equal("https://example.com/2", crawlResponse.data[1].link);
            Assert.Equal("作者乙", crawlResponse.data[1].author);
            Assert.Equal("NT$ 450", crawlResponse.data[1].price);
        }
    }
}
