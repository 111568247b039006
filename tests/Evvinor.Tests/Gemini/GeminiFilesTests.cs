using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evvinor.Gemini.Utility.Basic;
using Evvinor.Gemini.Utility.Extender;
using Evvinor.Model.Enum;
using Evvinor.Model.Gemini.Basic;
using Evvinor.Model.Gemini.TransferObject;
using Evvinor.Utility.Web.Basic.Api;
using Xunit;

namespace Evvinor.Tests.Gemini
{
    public sealed class GeminiFilesTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "gemini-" + Guid.NewGuid().ToString("N"));

        public GeminiFilesTests() => Directory.CreateDirectory(_root);

        public void Dispose() => Directory.Delete(_root, true);

        [Fact]
        public void Traverse_MontaArvoreDeSubpastas()
        {
            Directory.CreateDirectory(Path.Combine(_root, "a", "b"));
            Directory.CreateDirectory(Path.Combine(_root, "c"));
            var folder = new WorkstationFolder { Path = _root };

            Assert.True(folder.Traverse());
            var a = folder.Childen.Single(f => f.Path.EndsWith("a"));
            Assert.Equal(Path.Combine(_root, "a", "b"), a.Childen.Single().Path);
            Assert.Null(folder.Childen.Single(f => f.Path.EndsWith("c")).Childen);
            Assert.False(new WorkstationFolder { Path = Path.Combine(_root, "x") }.Traverse());
        }

        [Fact]
        public void FileHelper_SalvaLeEExclui()
        {
            var path = Path.Combine(_root, "AuthToken", "token.txt");

            FileHelper.Save(path, new byte[] { 1, 2 });
            FileHelper.Save(path, new byte[0]);
            Assert.Equal(new byte[] { 1, 2 }, FileHelper.Get(path));

            FileHelper.Delete(path);
            FileHelper.Delete(path);
            Assert.Null(FileHelper.Get(path));
        }

        [Fact]
        public async Task SyncFile_SoConsultaOServidorParaArquivosPermitidos()
        {
            // The API client stops at its first callback, so a call counts the files that passed
            // the filter and no request leaves the test.
            var requests = 0;
            var client = new ApiClient(silent => { requests++; throw new InvalidOperationException(); }, null, null, null);
            var messages = new List<string>();
            var folder = new WorkstationFolderEntity { ID = 1, Path = _root };
            var manager = new FileTransferManager();
            manager.Configure(1, null, client, new ConcurrentDictionary<WorkstationFolderEntity, Dictionary<string, WorkstationFolderFileEntity>>(), new List<FileAndExtensionsPermission>
            {
                new FileAndExtensionsPermission { Extensions = "pdf,doc", Permission = PermissionType.Allow },
                new FileAndExtensionsPermission { Files = "b.doc", Permission = PermissionType.Deny },
            });
            // A later list without allowed extensions keeps the earlier ones.
            manager.ConfigureFilesAndExtensions(new List<FileAndExtensionsPermission> { new FileAndExtensionsPermission { Extensions = "tmp", Permission = PermissionType.Deny } });

            async Task<int> Sync(string name)
            {
                var path = Path.Combine(_root, name);
                File.WriteAllText(path, "x");
                var before = requests;
                Assert.False(await manager.SyncFile(folder, "bucket/f", new Delimon.Win32.IO.FileInfo(path), (message, details) => messages.Add(message)));
                return requests - before;
            }

            Assert.Equal(1, await Sync("A.PDF"));
            Assert.Equal(0, await Sync("b.doc"));
            Assert.Equal(0, await Sync("c.txt"));
            Assert.Equal(1, await Sync("d.doc"));
            Assert.Equal(2, messages.Count);
            Assert.Contains(Path.Combine(_root, "A.PDF"), messages[0]);
        }
    }
}
