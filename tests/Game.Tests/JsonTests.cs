/*
 * Checks the UTNotifications JSON nodes: parsing objects, arrays and literals, the lookups of
 * missing keys and indexes, escaping both ways, and a YouTube playlist-items answer read through
 * the same node paths IntelUI uses. Text goes in through JSON.Parse and is read back through the
 * indexers, Value and AsArray, and ToString output is parsed again to show that it round-trips.
 */
using System;
using UTNotifications;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The UTNotifications JSON nodes IntelUI reads the YouTube Data API through.
    /// </summary>
    public class JsonTests
    {
        [Fact]
        public void ParsesObjectsArraysAndLiterals()
        {
            // Spaces, newlines and tabs between tokens are all allowed.
            JSONNode root = JSON.Parse(" { \"a\" : { \"b\" : [ 1 , -2.5e3 , { \"c\" : \"x\" } ] },\n\t\"t\": true, \"z\": null, \"e\": [], \"o\": {} } ");

            Assert.IsType<JSONClass>(root);
            Assert.Equal(5, root.Count);
            JSONArray b = root["a"]["b"].AsArray;
            Assert.Equal(3, b.Count);
            Assert.Equal("1", b[0].Value);
            // Numbers keep their source text as Value; -2.5e3 is not turned into -2500.
            Assert.Equal("-2.5e3", b[1].Value);
            Assert.Equal("x", b[2]["c"].Value);
            // An index past the end of an array gives null, unlike a missing key, which gives an
            // empty node.
            Assert.Null(b[3]);
            Assert.Equal("true", root["t"].Value);
            Assert.Equal("null", root["z"].Value);
            Assert.Equal(0, root["e"].AsArray.Count);
            // AsArray is null on an object, while an empty array gives a count of zero.
            Assert.Null(root["o"].AsArray);
            // An object's own Value is empty.
            Assert.Equal(string.Empty, root["a"].Value);
            Assert.Equal("42", JSON.Parse("42").Value);

            // A missing key reads empty however deep; asking it for an array creates one there.
            Assert.IsType<JSONLazyCreator>(root["missing"]);
            Assert.Equal(string.Empty, root["missing"]["deeper"]["still"].Value);
            // Reading down a missing chain adds no keys, so the count stays at five.
            Assert.Equal(5, root.Count);
            Assert.Equal(0, root["made"]["list"].AsArray.Count);
            Assert.IsType<JSONArray>(root["made"]["list"]);

            // What ToString writes parses back to the same values.
            JSONNode again = JSON.Parse(root.ToString());
            Assert.Equal("x", again["a"]["b"][2]["c"].Value);
            Assert.Equal("-2.5e3", again["a"]["b"][1].Value);

            foreach (string bad in new[] { "", "{", "[1,]", "{\"a\" 1}", "\"open", "tru", "{} x", "\"\\q\"", "\"\\u12\"" })
            {
                Assert.Throws<FormatException>(() => JSON.Parse(bad));
            }
        }

        [Fact]
        public void UnescapesAndEscapesStrings()
        {
            Assert.Equal("a\"b\\c\nd\r\te/\u00e9A\b\f", JSON.Parse("\"a\\\"b\\\\c\\nd\\r\\te\\/\\u00e9\\u0041\\b\\f\"").Value);
            Assert.Equal("{}[],: x", JSON.Parse("[\"{}[],: x\"]")[0].Value);

            Assert.Equal("a\\\"b\\\\c\\nd\\u0001", JSONNode.Escape("a\"b\\c\nd\u0001"));
            string text = "quote \" back \\ line \n tab \t cr \r ctl \u0001\u001f accent \u00e9 slash /";
            Assert.Equal(text, JSON.Parse("\"" + JSONNode.Escape(text) + "\"").Value);

            JSONClass node = new JSONClass();
            node["k\"ey"] = new JSONData(text);
            // Keys are escaped as well when ToString writes them, so a quote inside a key survives
            // the round trip.
            Assert.Equal(text, JSON.Parse(node.ToString())["k\"ey"].Value);
        }

        [Fact]
        public void ReadsYouTubePlaylistItemsAsIntelUIDoes()
        {
            string response = @"{
  ""kind"": ""youtube#playlistItemListResponse"",
  ""etag"": ""abc"",
  ""pageInfo"": { ""totalResults"": 2, ""resultsPerPage"": 4 },
  ""items"": [
    {
      ""kind"": ""youtube#playlistItem"",
      ""id"": ""item1"",
      ""snippet"": {
        ""publishedAt"": ""2019-05-01T12:00:00Z"",
        ""title"": ""Hacker Clue #1"",
        ""description"": ""Line one\nSee \""the lock\"" \u2014 now"",
        ""thumbnails"": { ""default"": { ""url"": ""https://i.ytimg.com/vi/vid1/default.jpg"", ""width"": 120, ""height"": 90 } },
        ""position"": 0,
        ""resourceId"": { ""kind"": ""youtube#video"", ""videoId"": ""vid1"" }
      }
    },
    {
      ""kind"": ""youtube#playlistItem"",
      ""snippet"": { ""title"": ""Second"", ""description"": """", ""resourceId"": { ""videoId"": ""vid2"" } }
    }
  ]
}";
            JSONNode data = JSON.Parse(response);

            Assert.Equal(2, data["items"].AsArray.Count);
            Assert.Equal("https://i.ytimg.com/vi/vid1/default.jpg", data["items"][0]["snippet"]["thumbnails"]["default"]["url"].Value);
            Assert.Equal("Hacker Clue #1", data["items"][0]["snippet"]["title"].Value);
            Assert.Equal("Line one\nSee \"the lock\" \u2014 now", data["items"][0]["snippet"]["description"].Value);
            Assert.Equal("vid1", data["items"][0]["snippet"]["resourceId"]["videoId"].Value);
            Assert.Equal("vid2", data["items"][1]["snippet"]["resourceId"]["videoId"].Value);
            // The second item has no thumbnails, and the missing branch reads as an empty string.
            Assert.Equal(string.Empty, data["items"][1]["snippet"]["thumbnails"]["default"]["url"].Value);
            // A number reads back as its text, "2".
            Assert.Equal("2", data["pageInfo"]["totalResults"].Value);

            // An empty playlist and an error answer both list nothing.
            Assert.Equal(0, JSON.Parse("{\"kind\": \"youtube#playlistItemListResponse\", \"items\": []}")["items"].AsArray.Count);
            // The error answer has no items key; AsArray on that missing key yields an empty
            // array, so the count is zero.
            Assert.Equal(0, JSON.Parse("{\"error\": {\"code\": 404, \"message\": \"playlistNotFound\", \"errors\": [{\"reason\": \"playlistNotFound\"}]}}")["items"].AsArray.Count);
        }
    }
}
