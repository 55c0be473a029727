// Stand-in for the YouTube Data API v3 server (www.googleapis.com): answers playlistItems requests from the
// playlist file the host points PlaylistFile at: { "PLAYLIST_ID": [ { "title", "description", "videoId" } ] }.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace YouTubeDataApi
{
    public static class YouTubeDataApiServer
    {
        /// <summary>Host setting: path of the playlist file (null: no playlists).</summary>
        public static string PlaylistFile { get; set; }

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>True when the URL is for the API's host; text is then the response body (a result or an error).</summary>
        public static bool TryAnswer(string url, out string text)
        {
            text = null;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.Host.Equals("www.googleapis.com", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            Dictionary<string, string> query = uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).GroupBy(p => Uri.UnescapeDataString(p[0]))
                .ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.First().Length > 1 ? g.First()[1] : string.Empty));
            int max;
            if (uri.AbsolutePath != "/youtube/v3/playlistItems")
            {
                text = Error(404, "Not Found", "notFound");
            }
            else if (!query.ContainsKey("key"))
            {
                // Any key value is accepted; the real API answers an invalid key with a 400 error.
                text = Error(403, "The request is missing a valid API key.", "forbidden");
            }
            else if (!query.ContainsKey("part"))
            {
                text = Error(400, "Required parameter: part", "required");
            }
            else if (!query.ContainsKey("playlistId"))
            {
                text = Error(400, "No filter selected. Expected one of: id, playlistId", "missingRequiredParameter");
            }
            else if (query.ContainsKey("maxResults") && (!int.TryParse(query["maxResults"], out max) || max < 0 || max > 50))
            {
                text = Error(400, "Invalid value for maxResults", "invalidParameter");
            }
            else
            {
                // The part value is not checked and pageToken is ignored. The answer always
                // carries snippet data and never a nextPageToken, whereas the real API returns
                // only the requested parts and pages longer lists.
                text = Playlist(query["playlistId"], query.ContainsKey("maxResults") ? int.Parse(query["maxResults"]) : 5);
            }
            return true;
        }

        static string Playlist(string playlistId, int maxResults)
        {
            JsonArray source = null;
            if (PlaylistFile != null && File.Exists(PlaylistFile))
            {
                source = JsonNode.Parse(File.ReadAllText(PlaylistFile))?[playlistId] as JsonArray;
            }
            // An unknown playlist, or no playlist file, yields an empty list here; the real API
            // answers an unknown playlistId with a 404 playlistNotFound error.
            var items = new JsonArray();
            int position = 0;
            foreach (JsonNode video in (source ?? new JsonArray()).Take(maxResults))
            {
                string videoId = (string)video["videoId"];
                items.Add(new JsonObject
                {
                    ["kind"] = "youtube#playlistItem",
                    ["snippet"] = new JsonObject
                    {
                        ["playlistId"] = playlistId,
                        ["position"] = position++,
                        ["title"] = (string)video["title"] ?? string.Empty,
                        ["description"] = (string)video["description"] ?? string.Empty,
                        ["thumbnails"] = new JsonObject
                        {
                            ["default"] = new JsonObject { ["url"] = "https://i.ytimg.com/vi/" + videoId + "/default.jpg", ["width"] = 120, ["height"] = 90 }
                        },
                        ["resourceId"] = new JsonObject { ["kind"] = "youtube#video", ["videoId"] = videoId }
                    }
                });
            }
            var answer = new JsonObject
            {
                ["kind"] = "youtube#playlistItemListResponse",
                ["pageInfo"] = new JsonObject { ["totalResults"] = source?.Count ?? 0, ["resultsPerPage"] = maxResults },
                ["items"] = items
            };
            return answer.ToJsonString(Options);
        }

        static string Error(int code, string message, string reason)
        {
            var error = new JsonObject
            {
                ["code"] = code,
                ["message"] = message,
                ["errors"] = new JsonArray(new JsonObject { ["message"] = message, ["domain"] = "global", ["reason"] = reason })
            };
            return new JsonObject { ["error"] = error }.ToJsonString(Options);
        }
    }
}
