// Stand-in for the outside web services that PelvoNia calls, for tests and tries on this machine only:
// the public-address lookup behind StatisticsService.Url (GET /json) and the two Graph API calls of
// PostService.PublishToFacebookPage (page token lookup, page feed post). It does their part for those
// calls and no more; GET /{pageId}/feed lists what was posted, so a test can read it back.
// Start: dotnet run --project stubs/WebServices --urls http://127.0.0.1:PORT --UserToken TOKEN
// UserToken is the one user token it takes as valid; page tokens are derived from it and the page id.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

var app = WebApplication.CreateBuilder(args).Build();
var userToken = app.Configuration["UserToken"] ?? throw new InvalidOperationException("start it with --UserToken TOKEN");
var postCount = 0;
var feed = new ConcurrentQueue<(string Id, string PageId, string Message, string Link)>();

string PageToken(string pageId) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(pageId + ":" + userToken)));
IResult Error(string message) => Results.Json(new { error = new { message, type = "OAuthException", code = 190 } }, statusCode: 400);

// The caller's own address; a loopback or private caller has no place to report, so it is marked reserved.
app.MapGet("/json", (HttpContext context) =>
{
    var ip = context.Connection.RemoteIpAddress;
    ip = ip.IsIPv4MappedToIPv6 ? ip.MapToIPv4() : ip;
    return Results.Json(new { ip = ip.ToString(), version = ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? "IPv4" : "IPv6", reserved = IPAddress.IsLoopback(ip) });
});

app.MapGet("/{pageId}", (string pageId, string fields, string access_token) =>
    access_token == userToken && fields == "access_token"
        ? Results.Json(new { access_token = PageToken(pageId), id = pageId })
        : Error("Invalid OAuth access token - Cannot parse access token"));

app.MapPost("/{pageId}/feed", (string pageId, string message, string link, string access_token) =>
    access_token == PageToken(pageId) && !string.IsNullOrEmpty(message)
        ? Results.Json(new { id = Post(pageId, message, link) })
        : Error("Invalid OAuth access token for page " + pageId));

app.MapGet("/{pageId}/feed", (string pageId, string access_token) =>
    access_token == userToken || access_token == PageToken(pageId)
        ? Results.Json(new { data = feed.Where(x => x.PageId == pageId).Reverse().Select(x => new { id = x.Id, message = x.Message, link = x.Link }) })
        : Error("Invalid OAuth access token for page " + pageId));

app.Run();

string Post(string pageId, string message, string link)
{
    var id = pageId + "_" + Interlocked.Increment(ref postCount);
    feed.Enqueue((id, pageId, message, link));
    return id;
}
