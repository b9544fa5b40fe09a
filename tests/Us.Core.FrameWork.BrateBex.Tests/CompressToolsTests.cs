/*
 * Runs UsCompressTools against real files, each test in its own folder from TestRequest.TempDir.
 * The tests cover a password-protected zip and unzip of a folder, an archive whose entry names
 * climb out of the target, the result codes for missing inputs, and the size, copy and delete
 * helpers. Each test builds its own input, so the tests share no files and can run in any order.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Us.Core.FrameWork.BrateBex;
using Xunit;

namespace Us.Core.FrameWork.BrateBex.Tests
{
    public class CompressToolsTests
    {
        [Fact]
        public void CompressDir_then_UnZip_with_password_restores_top_level_files()
        {
            var root = TestRequest.TempDir();
            var src = Directory.CreateDirectory(Path.Combine(root, "src")).FullName;
            File.WriteAllText(Path.Combine(src, "a.txt"), "alpha");
            // The nested file lets the check below show that sub/b.txt is not flattened into the
            // top of the output. Whether it is restored under out/sub is not asserted.
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "beta");
            var zip = Path.Combine(root, "a.zip");

            // 0 is the success code for both CompressDir and UnZip, in contrast with the -1 and -2
            // that the missing-input test expects.
            Assert.Equal(0, UsCompressTools.CompressDir(src, zip, 5, "pw"));
            Assert.Equal(0, UsCompressTools.UnZip(zip, Path.Combine(root, "out"), "pw"));

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(root, "out", "a.txt")));
            Assert.False(File.Exists(Path.Combine(root, "out", "b.txt")));
            // A wrong password is expected to throw rather than return a code. ThrowsAny accepts
            // any exception type, so the exact type is left open.
            Assert.ThrowsAny<Exception>(() => UsCompressTools.UnZip(zip, Path.Combine(root, "out2"), "wrong"));
        }

        [Fact]
        public void UnZip_skips_entries_that_resolve_outside_the_target()
        {
            var root = TestRequest.TempDir();
            var zip = Path.Combine(root, "evil.zip");
            using (var zs = new ZipOutputStream(File.Create(zip)))
            {
                // Written as named, "../evil.txt" would land in root, one level above target.
                // "ok/good.txt" is an ordinary nested entry that must still be extracted.
                foreach (var name in new[] { "../evil.txt", "ok/good.txt" })
                {
                    zs.PutNextEntry(new ZipEntry(name));
                    zs.Write(new byte[] { 65 }, 0, 1);
                }
            }

            // The escaping entry is skipped without failing the whole call, so UnZip still returns
            // 0.
            Assert.Equal(0, UsCompressTools.UnZip(zip, Path.Combine(root, "target")));

            Assert.True(File.Exists(Path.Combine(root, "target", "ok", "good.txt")));
            // Both the escaped location and the target folder itself are checked, so the entry is
            // neither written outside nor quietly renamed into the target.
            Assert.False(File.Exists(Path.Combine(root, "evil.txt")));
            Assert.False(File.Exists(Path.Combine(root, "target", "evil.txt")));
        }

        [Fact]
        public void Missing_inputs_give_their_codes()
        {
            var root = TestRequest.TempDir();
            Assert.Equal(-1, UsCompressTools.CompressDir(Path.Combine(root, "none"), Path.Combine(root, "a.zip")));
            // A missing archive gives -2, yet the next assertion expects the target folder "t" to
            // exist afterwards.
            Assert.Equal(-2, UsCompressTools.UnZip(Path.Combine(root, "none.zip"), Path.Combine(root, "t")));
            Assert.True(Directory.Exists(Path.Combine(root, "t")));
            // For a missing file, the size is 0, and copy and delete both report 0, the same code
            // as success.
            Assert.Equal(0f, UsCompressTools.CompressFileSize(Path.Combine(root, "none.bin")));
            Assert.Equal(0, UsCompressTools.CompressFileCopy(Path.Combine(root, "none.bin"), Path.Combine(root, "c.bin")));
            Assert.Equal(0, UsCompressTools.CompressFileDelete(Path.Combine(root, "none.bin")));
        }

        [Fact]
        public void File_size_copy_delete_and_folder_delete()
        {
            var root = TestRequest.TempDir();
            var file = Path.Combine(root, "a.bin");
            // The expected size of 1.5 for 1536 bytes (1536 / 1024 = 1.5) shows that
            // CompressFileSize reports units of 1024 bytes.
            File.WriteAllBytes(file, new byte[1536]);

            Assert.Equal(1.5f, UsCompressTools.CompressFileSize(file));
            Assert.Equal(0, UsCompressTools.CompressFileCopy(file, Path.Combine(root, "b.bin")));
            Assert.Equal(1536, new FileInfo(Path.Combine(root, "b.bin")).Length);
            Assert.Equal(0, UsCompressTools.CompressFileDelete(file));
            Assert.False(File.Exists(file));
            // At this point b.bin is still in root, so CompressDeleteDir is expected to remove a
            // non-empty folder together with the folder itself.
            Assert.Equal(0, UsCompressTools.CompressDeleteDir(root));
            Assert.False(Directory.Exists(root));
        }
    }
}
