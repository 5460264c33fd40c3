// The library as a web app joins it: a Configuration with a content root, a Database over SQLite,
// then PostService and CommentService.
using System;
using System.IO;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting.Internal;
using PelvoNia.BloggerDotCore;
using PelvoNia.BloggerDotCore.Data;
using PelvoNia.BloggerDotCore.Service;

// Runs the library end to end in a fresh temporary folder: it builds the configuration and a
// SQLite database, publishes one post, and attaches a comment to the first post that Get returns.
// It then prints each entry from Get with its label name, its post details and the post's
// comments.
var root = Directory.CreateTempSubdirectory("blog").FullName;
var configuration = new Configuration(new HostingEnvironment { ContentRootPath = root });
configuration.Database = new Database(new DbContextOptionsBuilder<Database>()
    .UseSqlite("Data Source=" + Path.Combine(root, "blog.db")).Options);
// Creates the tables from the model before any service queries them; nothing here runs migrations.
configuration.Database.Database.EnsureCreated();

var posts = new PostService(configuration);
var comments = new CommentService(configuration);

posts.Publish("Travel", "Ann", "A week by the sea", "<p>Sun, sand and <b>salt</b>.</p>").Wait();
var postId = posts.Get().Result.First().Post.PostId;
comments.Add(postId, "Bob", "Lovely pictures!").Wait();

foreach (var label in posts.Get().Result)
{
    Console.WriteLine($"[{label.Name}] {label.Post.Title} by {label.Post.Author}, {label.Post.PostedDate:g}");
    foreach (var comment in comments.Get(label.Post.PostId).Result)
    {
        Console.WriteLine($"  {comment.Name}: {comment.Content}");
    }
}
