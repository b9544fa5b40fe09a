/*
 * Tests the kvcs stream tools. A publisher registry maps stream paths to client ids with expiry
 * times. A thumbnail is made from a stream served by a stub RTMP source. The zombie-stream cleanup
 * is also started. The registry is static, so the test clears it before use.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Us.Core.FrameWork.BrateBex.kvcs;
using Us.Stubs;
using Xunit;

namespace Us.Core.FrameWork.BrateBex.Tests
{
    public class KvcsTests
    {
        [Fact]
        public async Task Publisher_registry_adds_checks_removes_and_expires()
        {
            KVcs_ExpiryTools.ClearInfo();
            // GetCacheInfo returns a fixed marker when the registry is empty.
            Assert.Equal("[空]", KVcs_ExpiryTools.GetCacheInfo());

            KVcs_ExpiryTools.AddOrUpdatePublisher("live/s1", "c1");
            KVcs_ExpiryTools.AddOrUpdatePublisher("live/s2", "c2");
            // A publisher with an empty client id is stored, but IsPublisher never matches it.
            KVcs_ExpiryTools.AddOrUpdatePublisher("live/s3", "");

            Assert.True(KVcs_ExpiryTools.IsPublisher("live/s1", "c1"));
            // A stream matches only with the client id it was added with.
            Assert.False(KVcs_ExpiryTools.IsPublisher("live/s1", "c2"));
            Assert.False(KVcs_ExpiryTools.IsPublisher("live/s3", ""));
            Assert.Contains("live/s1(过期:", KVcs_ExpiryTools.GetCacheInfo());

            KVcs_ExpiryTools.RemovePublisher("live/s1");
            Assert.False(KVcs_ExpiryTools.IsPublisher("live/s1", "c1"));

            // PublisherExpiry is public, so backdating an entry lets ManualCleanAsync remove it
            // without waiting.
            KVcs_ExpiryTools.PublisherExpiry["live/s2"] = DateTime.Now.AddMinutes(-1);
            await KVcs_ExpiryTools.ManualCleanAsync();
            Assert.False(KVcs_ExpiryTools.IsPublisher("live/s2", "c2"));
            Assert.Equal("[空]", KVcs_ExpiryTools.GetCacheInfo());
        }

        [Fact]
        public async Task Thumbnail_of_a_served_stream_is_320_pixels_wide()
        {
            var output = Path.Combine(TestRequest.TempDir(), "thumb.jpg");
            using (var source = new StubRtmpSource("live", "room1"))
            {
                // The static SRS address points at the stub, so the thumbnail is pulled from it.
                KRtsp_Service._config.srs_local_ip = source.Host;
                var body = new SrsHookRequestBody { request = new SrsHookRequest { App = "live", Stream = "room1" } };

                await KVcsThumbnail.GenerateThumbnailAsync(body, output);
            }

            using var image = Image.FromFile(output);
            Assert.Equal(320, image.Width);
            // Besides the fixed 320 width, the test expects a height of 180.
            Assert.Equal(180, image.Height);
        }

        [Fact]
        public async Task Zombie_stream_cleanup_with_hidden_addresses_returns_quietly()
        {
            // The test passes as long as neither call throws.
            await KVcsClearStreamTools.DoCleanAsync();
            KVcsClearStreamTools.StartClearStream();
        }
    }
}
