/*
 * Writes an affiliate channel plist into the app data folder, runs AffiliateManage.AffiliateInit
 * on it, then checks the affiliate flag and the links handed out. ValidChannel builds a file that
 * passes every check, and the theory removes or swaps one entry at a time so that exactly one
 * check fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.Utilities.AESManager;
using Xunit;

namespace SyncPhotoUI.Tests
{
    /// <summary>The affiliate channel file calriVioConfig\Channel.data read at start (AffiliateManage).</summary>
    public class AffiliateTests
    {
        /// <summary>
        /// Each link appears both in its index-prefixed entry and inside Data, so changing only one
        /// copy makes the check fail.
        /// </summary>
        private const string Buy = "https://www.example.com/buy";
        private const string Support = "https://www.example.com/support";
        private readonly string _channelFile = Path.Combine(TestHome.Folder("calriVioConfig"), "Channel.data");

        /// <summary>A channel file whose Data is the encrypted join of its "index,,text" values in index order.</summary>
        private static Dictionary<string, string> ValidChannel()
        {
            return new Dictionary<string, string>
            {
                { "GenerateStr", "Windows" },
                { "ProductTypeStr", "PhotoTrans" },
                { "BuyURL", "1,," + Buy },
                { "SupportURL", "0,," + Support },
                { "Data", TestHome.Aes256(BaseAES.DefaultKey, Support + Buy) },
            };
        }

        private void Load(Dictionary<string, string> entries)
        {
            // Escaping keeps characters such as '&' in a link from breaking the XML.
            File.WriteAllText(_channelFile, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>"
                + string.Concat(entries.Select(e => "<key>" + e.Key + "</key><string>" + SecurityElement.Escape(e.Value) + "</string>"))
                + "</dict></plist>");
            AffiliateManage.AffiliateInit();
        }

        [Fact]
        public void VerifiedChannelFile_MakesAnAffiliateBuild_WithItsLinks()
        {
            Load(ValidChannel());

            Assert.True(AffiliateManage.IsAffiliate);
            Assert.Equal(Buy, AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.Buy));
            Assert.Equal(Support, AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.SupportU));
            // A kind with no entry in the file gives an empty string.
            Assert.Equal("", AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.GuideU));
        }

        /// <summary>Another platform or product, a changed link or no Data: not an affiliate build.</summary>
        [Theory]
        [InlineData("GenerateStr", "Mac")]
        [InlineData("ProductTypeStr", "PodTrans")]
        [InlineData("BuyURL", "1,,https://www.example.com/other")]
        [InlineData("Data", null)]
        public void ChannelFileFailingACheck_IsNotAnAffiliate(string key, string value)
        {
            var entries = ValidChannel();
            entries.Remove(key);
            if (value != null)
            {
                entries.Add(key, value);
            }
            // Set to true first, so the assert shows that AffiliateInit clears the flag and does
            // not just leave a false value from an earlier test.
            AffiliateManage.IsAffiliate = true;

            Load(entries);

            Assert.False(AffiliateManage.IsAffiliate);
        }
    }
}
