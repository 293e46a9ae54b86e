using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Com.Zenvelin.DocumentViewer.Models;
using Xunit;

namespace DocumentViewer.Tests
{
    /// <summary>
    /// PdfDocument over the native PDFium (libpdfium.so under Mono), on small PDFs that the tests write.
    /// </summary>
    public class PdfDocumentTests : IDisposable
    {
        private readonly List<string> files = new List<string>();

        // Page 1: 144x72 filled red, a link to page 2 (upper left) and a URI link (lower right); page 2: 200x100, empty.
        private string SamplePdf()
        {
            const string content = "1 0 0 rg 0 0 144 72 re f";
            return WriteTemp(BuildPdf("",
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 144 72] /Contents 5 0 R /Annots [6 0 R 7 0 R] >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] >>",
                "<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream",
                "<< /Type /Annot /Subtype /Link /Rect [0 36 72 72] /Dest [4 0 R /Fit] >>",
                "<< /Type /Annot /Subtype /Link /Rect [72 0 144 36] /A << /S /URI /URI (https://localhost/doc) >> >>"));
        }

        [Fact]
        public void Load_ReportsPagesAndRendersToAskedSize()
        {
            using (var document = PdfDocument.Load(SamplePdf(), ""))
            {
                Assert.Equal(2, document.PageCount);
                Assert.Equal(new System.Windows.Size(144, 72), document.PageSizes[0]);
                Assert.Equal(new System.Windows.Size(200, 100), document.PageSizes[1]);
                // The thumbnail call: page size in points at 96 dpi.
                using (Bitmap image = document.Render(0, 96, 96, false))
                {
                    Assert.Equal(192, image.Width);
                    Assert.Equal(96, image.Height);
                    Assert.Equal(Color.FromArgb(255, 255, 0, 0).ToArgb(), image.GetPixel(100, 50).ToArgb());
                }
                using (Bitmap image = document.Render(1, 50, 25, 96, 96, PdfRenderFlags.None))
                {
                    Assert.Equal(new Size(50, 25), image.Size);
                    Assert.Equal(Color.White.ToArgb(), image.GetPixel(25, 12).ToArgb());
                }
            }
        }

        [Fact]
        public void StepLoad_CountsAllPages_AndAddPdfFileFillsThemIn()
        {
            var sample = SamplePdf();
            using (var document = PdfDocument.Load(sample, 5))
            {
                Assert.Equal(5, document.PageCount);
                Assert.True(document.IsPageExists(1));
                Assert.False(document.IsPageExists(2));
                var error = Assert.Throws<PdfException>(() => document.Render(3, 96, 96, false));
                Assert.Equal(PdfError.PageNotFound, error.Error);

                document.AddPdfFile(sample, 3);
                Assert.Equal(5, document.PageCount);
                Assert.False(document.IsPageExists(2));
                Assert.True(document.IsPageExists(4));
                Assert.Equal(new System.Windows.Size(144, 72), document.PageSizes[3]);
                using (Bitmap image = document.Render(3, 72, 72, false))
                {
                    Assert.Equal(Color.FromArgb(255, 255, 0, 0).ToArgb(), image.GetPixel(10, 10).ToArgb());
                }
            }
            // -1: as many pages as the file has (the thumbnail helper's call).
            using (var document = PdfDocument.Load(sample, -1))
            {
                Assert.Equal(2, document.PageCount);
            }
        }

        [Fact]
        public void GetPageLinks_GivesTargetPageOrUri_InTopLeftPageCoordinates()
        {
            using (var document = PdfDocument.Load(SamplePdf(), 4))
            {
                var links = document.GetPageLinks(0);
                Assert.Equal(2, links.Count);
                var goTo = links.Single(l => l.TargetPage.HasValue);
                Assert.Equal(1, goTo.TargetPage);
                Assert.Equal(new System.Windows.Rect(0, 0, 72, 36), goTo.Bounds);
                var uri = links.Single(l => l.Uri != null);
                Assert.Equal("https://localhost/doc", uri.Uri);
                Assert.True(uri.Bounds.Contains(new System.Windows.Point(100, 50)));

                // A file added later keeps its links pointing at its own place in the document.
                document.AddPdfFile(files[0], 2);
                Assert.Equal(3, document.GetPageLinks(2).Single(l => l.TargetPage.HasValue).TargetPage);
            }
        }

        [Fact]
        public void Password_WrongOrMissingRaisesPasswordProtected_RightOneOpens()
        {
            var path = WriteTemp(EncryptedPdf("secret"));
            Assert.Equal(PdfError.PasswordProtected, Assert.Throws<PdfException>(() => PdfDocument.Load(path, "")).Error);
            Assert.Equal(PdfError.PasswordProtected, Assert.Throws<PdfException>(() => PdfDocument.Load(path, "wrong")).Error);
            // The step-load overload takes the password too.
            using (var document = PdfDocument.Load(path, 3, "secret"))
            {
                Assert.True(document.IsPageExists(0));
                Assert.Equal(3, document.PageCount);
            }
        }

        [Fact]
        public void DamagedFile_RaisesDamaged()
        {
            var path = WriteTemp(Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj\n<< /Type /Catalog /Pages 2 0 R\n"));
            Assert.Equal(PdfError.Damaged, Assert.Throws<PdfException>(() => PdfDocument.Load(path, "")).Error);
        }

        public void Dispose()
        {
            foreach (var file in files)
            {
                File.Delete(file);
            }
        }

        private string WriteTemp(byte[] bytes)
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, bytes);
            files.Add(path);
            return path;
        }

        /// <summary>
        /// Objects numbered from 1 (object 1 is the catalog), with a correct cross-reference table.
        /// </summary>
        private static byte[] BuildPdf(string trailerExtra, params string[] objects)
        {
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R ").Append(trailerExtra)
               .Append(">>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// A one-page PDF under the standard security handler, revision 2 (RC4, 40-bit key), with a user
        /// password. It holds no strings or streams, so only /O and /U need computing.
        /// </summary>
        private static byte[] EncryptedPdf(string userPassword)
        {
            byte[] pad =
            {
                0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08,
                0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A
            };
            Func<string, byte[]> padded = p => Encoding.ASCII.GetBytes(p).Concat(pad).Take(32).ToArray();
            var id = Encoding.ASCII.GetBytes("0123456789abcdef");
            var permissions = BitConverter.GetBytes(-4);
            using (var md5 = MD5.Create())
            {
                var owner = Rc4(md5.ComputeHash(padded("owner")).Take(5).ToArray(), padded(userPassword));
                var key = md5.ComputeHash(padded(userPassword).Concat(owner).Concat(permissions).Concat(id).ToArray()).Take(5).ToArray();
                var user = Rc4(key, pad);
                return BuildPdf("/Encrypt 4 0 R /ID [<" + Hex(id) + "> <" + Hex(id) + ">] ",
                    "<< /Type /Catalog /Pages 2 0 R >>",
                    "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                    "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 100 100] >>",
                    "<< /Filter /Standard /V 1 /R 2 /O <" + Hex(owner) + "> /U <" + Hex(user) + "> /P -4 >>");
            }
        }

        private static byte[] Rc4(byte[] key, byte[] data)
        {
            var s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
            }
            var result = new byte[data.Length];
            for (int k = 0, i = 0, j = 0; k < data.Length; k++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
                result[k] = (byte)(data[k] ^ s[(s[i] + s[j]) & 255]);
            }
            return result;
        }

        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
