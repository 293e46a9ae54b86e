using System;
using System.IO;
using Com.Zenvelin.Tools;
using Microsoft.Win32;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>
    /// The Registry.reg that the log upload attaches must import back with the same values and kinds.
    /// </summary>
    [Collection("Messaging")]
    public class RegistryExportTests
    {
        [Fact]
        public void ExportReg_WritesQuotedTextAndQWordsInRegFormat()
        {
            string name = "Software\\MessagingTests" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(TestEnv.DataFolder, name.Replace('\\', '_') + ".reg");
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(name))
                {
                    key.SetValue("Title", "Screen \"A\"");
                    key.SetValue("Size", 5L, RegistryValueKind.QWord);
                    Assert.Equal(0, RegistryKeyTool.ExportReg(file, key));
                }
                string text = File.ReadAllText(file);
                Assert.Contains("\"Title\"=\"Screen \\\"A\\\"\"", text);
                Assert.Contains("\"Size\"=hex(b):05,00,00,00,00,00,00,00", text);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(name, false);
            }
        }
    }
}
