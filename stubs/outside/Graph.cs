// Stand-in for the Microsoft identity token endpoint (login.microsoftonline.com/common/oauth2/v2.0/token:
// the refresh_token grant) and for the Microsoft Graph mail calls the program makes (/v1.0/me, mail
// folders, messages with $filter, $select, $expand, $orderby, $top and $count, send). Mailboxes come
// from the JSON data file given at start (see mailboxes.json: each mailbox has an address, its
// first access and refresh tokens, and its messages by folder); they are kept in memory and
// changed by what the program sends. Every token issued stays valid until the server stops.
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

public static class Graph
{
    private class Mailbox
    {
        public string Address = "";
        public string DisplayName = "";
        public List<JsonObject> Messages = new();
    }

    private static readonly object Gate = new();
    private static readonly Dictionary<string, Mailbox> AccessTokens = new(), RefreshTokens = new();

    public static void MapIdentityAndGraph(this WebApplication app, string[] args)
    {
        var file = args.FirstOrDefault(arg => arg.EndsWith(".json", StringComparison.OrdinalIgnoreCase));
        if (file != null)
            Load(JsonNode.Parse(File.ReadAllText(file))!);

        app.MapPost("/common/oauth2/v2.0/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            Mailbox? mailbox = null;
            lock (Gate)
            {
                if (form["grant_type"] == "refresh_token") RefreshTokens.TryGetValue(form["refresh_token"].ToString(), out mailbox);
                if (mailbox == null)
                    return Results.Json(new { error = "invalid_grant", error_description = "The grant is unknown or of an unsupported type." }, statusCode: 400);
                var accessToken = NewToken("at");
                var refreshToken = NewToken("rt");
                AccessTokens[accessToken] = mailbox;
                RefreshTokens[refreshToken] = mailbox;
                return Results.Json(new
                {
                    token_type = "Bearer",
                    scope = "Mail.Read Mail.ReadWrite Mail.Send offline_access",
                    expires_in = 3599,
                    ext_expires_in = 3599,
                    access_token = accessToken,
                    refresh_token = refreshToken,
                    id_token = IdToken(mailbox)
                });
            }
        });

        var me = app.MapGroup("/v1.0/me");
        me.MapGet("", (HttpRequest request) => WithMailbox(request, mailbox =>
            Results.Json(new { id = mailbox.Address, displayName = mailbox.DisplayName, mail = mailbox.Address, userPrincipalName = mailbox.Address })));

        me.MapGet("/mailFolders/{folder}", (HttpRequest request, string folder) => WithMailbox(request, mailbox =>
            Results.Json(new { id = FolderId(folder), displayName = FolderId(folder), totalItemCount = mailbox.Messages.Count(m => (string?)m["parentFolderId"] == FolderId(folder)) })));

        me.MapGet("/mailFolders/{folder}/messages", (HttpRequest request, string folder) => WithMailbox(request, mailbox =>
            List(request, mailbox.Messages.Where(m => (string?)m["parentFolderId"] == FolderId(folder)))));

        me.MapGet("/messages", (HttpRequest request) => WithMailbox(request, mailbox => List(request, mailbox.Messages)));

        me.MapPost("/messages/{id}/send", (HttpRequest request, string id) => WithMailbox(request, mailbox =>
        {
            var draft = mailbox.Messages.FirstOrDefault(m => (string?)m["id"] == id && (string?)m["parentFolderId"] == "drafts");
            if (draft == null)
                return Error(404, "ErrorItemNotFound", "The specified draft was not found in the store.");
            var now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            draft["parentFolderId"] = "sentitems";
            draft["isDraft"] = false;
            draft["sentDateTime"] = now;
            draft["receivedDateTime"] = now;
            return Results.StatusCode(202);
        }));
    }

    private static void Load(JsonNode data)
    {
        foreach (var node in data["mailboxes"]!.AsArray())
        {
            var mailbox = new Mailbox { Address = (string)node!["address"]!, DisplayName = (string?)node["displayName"] ?? "" };
            foreach (var (folder, messages) in node["folders"]!.AsObject())
            {
                foreach (var message in messages!.AsArray().Select(m => m!.DeepClone().AsObject()))
                {
                    message["parentFolderId"] = FolderId(folder);
                    message["isDraft"] ??= FolderId(folder) == "drafts";
                    message["isRead"] ??= FolderId(folder) != "inbox";
                    message["sentDateTime"] ??= (string?)message["receivedDateTime"];
                    message["createdDateTime"] ??= (string?)message["receivedDateTime"];
                    message["from"] ??= new JsonObject { ["emailAddress"] = new JsonObject { ["name"] = mailbox.DisplayName, ["address"] = mailbox.Address } };
                    mailbox.Messages.Add(message);
                }
            }
            AccessTokens[(string)node["accessToken"]!] = mailbox;
            RefreshTokens[(string)node["refreshToken"]!] = mailbox;
        }
    }

    private static string FolderId(string folder) => folder.ToLowerInvariant();

    private static string NewToken(string kind) => $"{kind}-{Guid.NewGuid():N}";

    // An unsigned JWT naming the mailbox, as the id_token field of the reply.
    private static string IdToken(Mailbox mailbox)
    {
        static string Part(object value) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(value)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return $"{Part(new { alg = "none", typ = "JWT" })}.{Part(new { email = mailbox.Address, preferred_username = mailbox.Address, name = mailbox.DisplayName })}.";
    }

    private static IResult Error(int status, string code, string message) =>
        Results.Json(new { error = new { code, message } }, statusCode: status);

    private static IResult WithMailbox(HttpRequest request, Func<Mailbox, IResult> handle)
    {
        var header = request.Headers.Authorization.ToString();
        lock (Gate)
        {
            if (!header.StartsWith("Bearer ") || !AccessTokens.TryGetValue(header["Bearer ".Length..], out var mailbox))
                return Error(401, "InvalidAuthenticationToken", "Access token is empty or not valid.");
            return handle(mailbox);
        }
    }

    private static IResult List(HttpRequest request, IEnumerable<JsonObject> messages)
    {
        var query = request.Query;
        if (query.TryGetValue("$filter", out var filter))
            messages = messages.Where(Filter(filter.ToString()));
        if (query.TryGetValue("$orderby", out var orderby))
        {
            foreach (var key in orderby.ToString().Split(',').Reverse())
            {
                var parts = key.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                messages = parts.Length > 1 && parts[1].Equals("desc", StringComparison.OrdinalIgnoreCase)
                    ? messages.OrderByDescending(m => Comparable(m[parts[0]]))
                    : messages.OrderBy(m => Comparable(m[parts[0]]));
            }
        }
        var list = messages.ToList();
        var page = query.TryGetValue("$top", out var top) ? list.Take(int.Parse(top!)).ToList() : list.Take(10).ToList();
        var result = new JsonObject();
        if (query["$count"] == "true")
            result["@odata.count"] = list.Count;
        result["value"] = new JsonArray(page.Select(m => (JsonNode)Shape(request, m)).ToArray());
        return Results.Text(result.ToJsonString(), "application/json");
    }

    // The message as the request asks for it: $select keeps the named fields (and id), $expand of
    // singleValueExtendedProperties($filter=id eq '...' or ...) adds the named properties it holds.
    private static JsonObject Shape(HttpRequest request, JsonObject message)
    {
        var select = request.Query["$select"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var shaped = new JsonObject();
        foreach (var (key, value) in message)
        {
            if (key == "singleValueExtendedProperties" || (select.Length > 0 && key != "id" && !select.Contains(key)))
                continue;
            shaped[key] = value?.DeepClone();
        }
        var expand = request.Query["$expand"].ToString();
        if (expand.StartsWith("singleValueExtendedProperties") && message["singleValueExtendedProperties"] is JsonArray properties)
        {
            var ids = Regex.Matches(expand, @"id eq '([^']*)'").Select(match => match.Groups[1].Value).ToList();
            var chosen = properties.Where(p => ids.Count == 0 || ids.Contains((string)p!["id"]!, StringComparer.OrdinalIgnoreCase)).Select(p => p!.DeepClone()).ToArray();
            if (chosen.Length > 0)
                shaped["singleValueExtendedProperties"] = new JsonArray(chosen);
        }
        return shaped;
    }

    // "a eq 'x' and b ge 2024-01-01T00:00:00Z and ...": each clause compares a top-level field with
    // a quoted string or a date.
    private static Func<JsonObject, bool> Filter(string filter)
    {
        var clauses = Regex.Split(filter, @"\s+and\s+", RegexOptions.IgnoreCase)
            .Select(clause => Regex.Match(clause.Trim(), @"^(\w+)\s+(eq|ne|gt|ge|lt|le)\s+(.+)$", RegexOptions.IgnoreCase))
            .Select(match => match.Success ? match : throw new BadHttpRequestException($"Invalid filter clause in '{filter}'"))
            .Select(match => (Field: match.Groups[1].Value, Op: match.Groups[2].Value.ToLowerInvariant(), Value: Literal(match.Groups[3].Value.Trim())))
            .ToList();
        return message => clauses.All(clause =>
        {
            var compared = Comparer<IComparable?>.Default.Compare(Comparable(message[clause.Field]), clause.Value);
            return clause.Op switch
            {
                "eq" => compared == 0,
                "ne" => compared != 0,
                "gt" => compared > 0,
                "ge" => compared >= 0,
                "lt" => compared < 0,
                _ => compared <= 0
            };
        });
    }

    private static IComparable? Literal(string text) =>
        text.StartsWith('\'') ? Comparable(JsonValue.Create(text[1..^1].Replace("''", "'")))
        : DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date) ? date
        : text;

    private static IComparable? Comparable(JsonNode? node) =>
        node is JsonValue value && value.TryGetValue<string>(out var text)
            ? Regex.IsMatch(text, @"^\d{4}-\d{2}-\d{2}T") && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date) ? date : text
            : node?.ToJsonString();
}
