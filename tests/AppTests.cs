/*
 * Checks that GetAppSetting on both UpdateDB and DbOLe returns the configured value, or an empty
 * string for an unknown key, and that Word.loadit starts the file it is given.
 */
extern alias lib;
using System.Diagnostics;
using System.IO;
using System.Threading;
using lib::Edits;
using Xunit;

namespace Edits.Tests
{
    public class AppTests
    {
        [Fact]
        public void GetAppSettingReadsTheConfig()
        {
            Assert.Equal("hello", new UpdateDB().GetAppSetting("Greeting"));
            Assert.Equal("", new UpdateDB().GetAppSetting("Missing"));
            Assert.Equal("hello", new DbOLe().GetAppSetting("Greeting"));
            Assert.Equal("", new DbOLe().GetAppSetting("Missing"));
        }

        [Fact]
        public void LoaditOpensTheFile()
        {
            string mark = Path.GetTempFileName();
            string script = mark + ".sh";
            // The temp file is deleted so that its reappearance proves the script ran.
            File.Delete(mark);
            File.WriteAllText(script, "#!/bin/sh\ntouch " + mark + "\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            new Word().loadit(script);
            // loadit can return before the script runs, so the test polls up to 50 times at 100
            // ms, five seconds in all.
            for (int i = 0; i < 50 && !File.Exists(mark); i++) Thread.Sleep(100);
            Assert.True(File.Exists(mark));
            new Word().loadit("/no/such/file.doc");
        }
    }
}
