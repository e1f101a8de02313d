/*
 * Tests several small helpers: file-name cleaning, killing processes by id or by name, the
 * version-to-code dictionary in both directions, and the startup and icon image paths chosen per
 * app. The process tests start real processes and need a Unix-like system with sleep, /bin/sleep
 * and chmod.
 */
using System;
using System.Diagnostics;
using System.IO;
using ToolsHelper.AppLoadImg;
using ToolsHelper.KeygenKey;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
using Xunit;

namespace ToolsHelper.Tests
{
    public class ToolTests
    {
        public ToolTests()
        {
            TestHome.Use();
        }

        [Theory]
        [InlineData("a\\b?c/d*e|f<g>h:i\"j", "abcdefghij")]
        [InlineData("my\tphoto\u0001s\n", "myphotos")]
        [InlineData("Auxiliary auxiliary aux AUX Aux auX", "Auxiliary auxiliary    ")]
        [InlineData(null, "")]
        public void CorrectFileName(string name, string expected)
        {
            // The rows show that reserved and control characters are dropped. The word aux is
            // removed in any case only where it stands alone, leaving its spaces, and null becomes
            // an empty string.
            Assert.Equal(expected, DirectoryNameValidater.CorrectFileName(name));
        }

        [Fact]
        public void KillProc_ById()
        {
            using (Process p = Process.Start("sleep", "60"))
            {
                WinProcessHelper.KillProc(p.Id);
                // WaitForExit returns true only if the process ended within five seconds.
                Assert.True(p.WaitForExit(5000));
            }
        }

        [Fact]
        public void KillProc_ByName_IgnoresCase()
        {
            // a copy of sleep under a name no other process has, so only the ones started here die
            string name = "thslp" + new Random().Next(10000, 99999);
            string exe = Path.Combine(TestHome.Root, name);
            File.Copy("/bin/sleep", exe);
            // The copy needs its execute bit set before it can be started.
            Process.Start("chmod", "+x " + exe).WaitForExit();
            using (Process a = Process.Start(exe, "60"))
            using (Process b = Process.Start(exe, "60"))
            {
                // The name is upper-cased and both copies must exit, so matching ignores case and
                // reaches every process with that name.
                WinProcessHelper.KillProc(name.ToUpper());
                Assert.True(a.WaitForExit(5000));
                Assert.True(b.WaitForExit(5000));
            }
        }

        [Theory]
        [InlineData("10.5.0.142", "01")]
        [InlineData("12.0.0.1", null)]
        public void iTunesVersion_ToKeyCodeAndBack(string version, string code)
        {
            iTunesVersionDictionary dic = iTunesVersionDictionary.getInstence();
            Assert.Equal(code, dic.GetiTunesVerSerialByKey(version));
            // A version with no code yields null, and then "99" is looked up as a code that is
            // expected to have no version.
            Assert.Equal(code == null ? null : version, dic.GetiTunesVerByValue(code ?? "99"));
        }

        [Theory]
        [InlineData("AnyTrans", "AnyTrans.png", "AnyTrans.png")]
        [InlineData("AnyTrans_GOTD", "AnyTrans.png", "AnyTrans.png")]
        [InlineData("PhoneBrowse", "PhoneBrowse.png", "PhoneBrowse.png")]
        [InlineData("PhoneTrans", "PhoneTrans.png", "PhoneTrans.png")]
        [InlineData("PodTrans", "PodTrans.png", "PodTrans.png")]
        [InlineData("PhotoTrans", "PodTrans_pro.png", "PodTrans_pro.png")]
        public void StartImg_PathsForEachApp(string app, string startFile, string iconFile)
        {
            SoftwareInfo.ProgramAppName = app;
            StartImg img = StartImg.getInstence();

            // Startup images are relative paths while icons use a WPF pack URI; the suffixed row
            // shares the base app's images.
            Assert.Equal("Resource/loading/StartImg/" + startFile, img.GetLoadImg(LoadImg.StartImg));
            Assert.Equal("pack://application:,,,/Resource/loading/IconImg/" + iconFile, img.GetLoadImg(LoadImg.IconImg));
            Assert.Equal("pack://application:,,,/Resource/FrameImg/WinIcon/" + iconFile, img.GetLoadImg(LoadImg.WinIcon));
            // The app name is static, so the default is put back for the tests that follow.
            SoftwareInfo.ProgramAppName = "PhotoTrans";
        }
    }
}
