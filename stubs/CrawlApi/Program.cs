// 爬蟲API的替身 (stand-in for the crawl server that dralemex posts to).
// The real server crawls the page at "url"; that page can't be reached from here,
// so this one answers POST /api/crawl with the books of books.json, read on each request.
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var app = WebApplication.CreateBuilder(args).Build();
var booksPath = Path.Combine(app.Environment.ContentRootPath, "books.json");

app.MapPost("/api/crawl", (CrawlRequest request) =>
{
    if (string.IsNullOrEmpty(request.url))
        return Results.Json(new { status = "error", message = "請求缺少 url。" });

    var books = JsonSerializer.Deserialize<JsonElement>(File.ReadAllText(booksPath));
    return Results.Json(new
    {
        status = "success",
        message = $"已從 {request.url} 取得 {books.GetArrayLength()} 本書。",
        data = books
    });
});

app.Run("http://127.0.0.1:8001");

record CrawlRequest(string url);
