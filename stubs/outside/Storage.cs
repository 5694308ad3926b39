// Stand-in for Google Cloud Storage: keeps the objects the program uploads (the resumable
// uploads of Google.Cloud.Storage.V1) in memory and serves them at the path-style signed URLs
// that GoogleCloudStorageService.GetAsync hands out (http://host/bucket/object?X-Goog-...).
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json;

public static class Storage
{
    private static readonly ConcurrentDictionary<string, (string Bucket, string Name, string ContentType, MemoryStream Data)> Uploads = new();
    private static readonly ConcurrentDictionary<string, (string ContentType, byte[] Data)> Objects = new();

    private static Stream Body(HttpRequest request) =>
        request.Headers.ContentEncoding.ToString().Contains("gzip") ? new GZipStream(request.Body, CompressionMode.Decompress) : request.Body;

    public static void MapStorage(this WebApplication app)
    {
        // Starts an upload: the object's name comes in the query or in the JSON metadata.
        app.MapPost("/upload/storage/v1/b/{bucket}/o", async (HttpContext http, string bucket) =>
        {
            var name = http.Request.Query["name"].ToString();
            var contentType = http.Request.Headers["X-Upload-Content-Type"].ToString();
            if (http.Request.ContentLength != 0)
            {
                using var metadata = await JsonDocument.ParseAsync(Body(http.Request));
                if (metadata.RootElement.TryGetProperty("name", out var n)) name = n.GetString()!;
                if (metadata.RootElement.TryGetProperty("contentType", out var c)) contentType = c.GetString()!;
            }
            var id = Guid.NewGuid().ToString("N");
            Uploads[id] = (bucket, name, contentType, new MemoryStream());
            http.Response.Headers.Location = $"{http.Request.Scheme}://{http.Request.Host}/upload/storage/v1/b/{bucket}/o?uploadType=resumable&upload_id={id}";
            return Results.Ok();
        });

        // Receives the bytes, in one piece or in chunks (Content-Range: bytes a-b/total or /*).
        app.MapPut("/upload/storage/v1/b/{bucket}/o", async (HttpContext http, string bucket) =>
        {
            if (!Uploads.TryGetValue(http.Request.Query["upload_id"].ToString(), out var upload)) return Results.NotFound();
            await Body(http.Request).CopyToAsync(upload.Data);
            var range = http.Request.Headers.ContentRange.ToString();
            var total = range.Contains('/') ? range[(range.IndexOf('/') + 1)..] : upload.Data.Length.ToString();
            if (total == "*" || long.Parse(total) > upload.Data.Length)
            {
                http.Response.Headers["Range"] = $"bytes=0-{upload.Data.Length - 1}";
                return Results.StatusCode(308);
            }
            Objects[$"{upload.Bucket}/{upload.Name}"] = (upload.ContentType, upload.Data.ToArray());
            Uploads.TryRemove(http.Request.Query["upload_id"].ToString(), out _);
            return Results.Json(new { kind = "storage#object", bucket = upload.Bucket, name = upload.Name, size = upload.Data.Length.ToString(), contentType = upload.ContentType });
        });

        app.MapGet("/{bucket}/{**name}", (string bucket, string name) =>
            Objects.TryGetValue($"{bucket}/{name}", out var item)
                ? Results.File(item.Data, string.IsNullOrEmpty(item.ContentType) ? "application/octet-stream" : item.ContentType)
                : Results.NotFound());
    }
}
