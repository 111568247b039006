/*
 * Exercises the workstation file layer against a fresh temporary folder: folder traversal, the
 * per-workstation security marker, the byte file helper, the extension and file-name filter
 * applied before uploads, and downloads and resumed multipart uploads. StartServer starts one
 * local HTTP listener that acts as both the S3 endpoint and the application API, so a configured
 * FileTransferManager only talks to loopback. Dispose closes every listener that was opened and
 * removes the temporary folder. The class shares the ApiConfig collection because the API base
 * address and the S3 endpoint variable are process-wide.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Evvinor.Gemini.Utility.Basic;
using Evvinor.Gemini.Utility.Extender;
using Evvinor.Gemini.Utility.Model;
using Evvinor.Model.Enum;
using Evvinor.Model.Gemini.Basic;
using Evvinor.Model.Gemini.TransferObject;
using Evvinor.Utility.Security.Utility;
using Evvinor.Utility.Web.Basic.Api;
using Xunit;

namespace Evvinor.Tests.Gemini
{
    /// <summary>
    /// Joining the ApiConfig collection keeps xUnit from running these tests in parallel with
    /// others that also reconfigure the global API address.
    /// </summary>
    [Collection(nameof(ApiConfig))]
    public sealed class GeminiFilesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own unique directory
        /// and never sees another test's files.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "gemini-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Listeners opened by StartServer are kept here so Dispose can close them, which also ends
        /// their serving loops.
        /// </summary>
        private readonly List<HttpListener> _servers = new List<HttpListener>();

        public GeminiFilesTests() => Directory.CreateDirectory(_root);

        public void Dispose()
        {
            // Closing a listener makes its pending GetContextAsync throw, and the serving loop
            // catches that and returns.
            _servers.ForEach(server => server.Close());
            // The recursive delete removes everything the tests wrote under the root.
            Directory.Delete(_root, true);
        }

        [Fact]
        public void Traverse_MontaArvoreDeSubpastas()
        {
            Directory.CreateDirectory(Path.Combine(_root, "a", "b"));
            Directory.CreateDirectory(Path.Combine(_root, "c"));
            var folder = new WorkstationFolder { Path = _root };

            // Traverse returns true for an existing path and fills Childen recursively, so "a"
            // gets its single child "a/b".
            Assert.True(folder.Traverse());
            var a = folder.Childen.Single(f => f.Path.EndsWith("a"));
            Assert.Equal(Path.Combine(_root, "a", "b"), a.Childen.Single().Path);
            // A folder with no subfolders keeps Childen null rather than getting an empty list.
            Assert.Null(folder.Childen.Single(f => f.Path.EndsWith("c")).Childen);
            // A path that does not exist makes Traverse return false.
            Assert.False(new WorkstationFolder { Path = Path.Combine(_root, "x") }.Traverse());
        }

        [Fact]
        public void IsSecurityFile_SoAceitaOArquivoDaPropriaEstacao()
        {
            // Another workstation's marker with an identifier of the same length is an ordinary file.
            var folder = new WorkstationFolderEntity { Path = _root, PublicIdentifier = "abc" };

            // The file name produced by GetFilePath for this folder is recognized as the folder's
            // own marker.
            Assert.True(WorkstationSecurity.IsSecurityFile(folder, Path.GetFileName(WorkstationSecurity.GetFilePath(folder))));
            Assert.False(WorkstationSecurity.IsSecurityFile(folder, "_xyz_Gemini.txt"));
        }

        [Fact]
        public void FileHelper_SalvaLeEExclui()
        {
            var path = Path.Combine(_root, "AuthToken", "token.txt");

            // Save creates the missing AuthToken directory before it writes the bytes.
            FileHelper.Save(path, new byte[] { 1, 2 });
            // Saving an empty array leaves the earlier content in place, as the next assertion
            // shows.
            FileHelper.Save(path, new byte[0]);
            Assert.Equal(new byte[] { 1, 2 }, FileHelper.Get(path));

            FileHelper.Delete(path);
            // Deleting a file that is already gone does not throw.
            FileHelper.Delete(path);
            // Get returns null, not an empty array, for a missing file.
            Assert.Null(FileHelper.Get(path));
        }

        [Fact]
        public async Task SyncFile_SoConsultaOServidorParaArquivosPermitidos()
        {
            // The API client stops at its first callback, so a call counts the files that passed
            // the filter and no request leaves the test.
            var requests = 0;
            // The first callback throws on every call, so each SyncFile that gets as far as the
            // server adds one to the count and then fails.
            var client = new ApiClient(silent => { requests++; throw new InvalidOperationException(); }, null, null, null);
            var messages = new List<string>();
            var folder = new WorkstationFolderEntity { ID = 1, Path = _root };
            var manager = new FileTransferManager();
            // The rules allow pdf and doc but deny the single name b.doc.
            manager.Configure(1, null, client, new ConcurrentDictionary<WorkstationFolderEntity, Dictionary<string, WorkstationFolderFileEntity>>(), new List<FileAndExtensionsPermission>
            {
                new FileAndExtensionsPermission { Extensions = "pdf,doc", Permission = PermissionType.Allow },
                new FileAndExtensionsPermission { Files = "b.doc", Permission = PermissionType.Deny },
            });
            // A later list without allowed extensions keeps the earlier ones.
            manager.ConfigureFilesAndExtensions(new List<FileAndExtensionsPermission> { new FileAndExtensionsPermission { Extensions = "tmp", Permission = PermissionType.Deny } });

            // Writes a small file under the root, syncs it and returns how many server calls it
            // caused; SyncFile always returns false here because the callback throws.
            async Task<int> Sync(string name)
            {
                var path = Path.Combine(_root, name);
                File.WriteAllText(path, "x");
                var before = requests;
                Assert.False(await manager.SyncFile(folder, "bucket/f", new Delimon.Win32.IO.FileInfo(path), (message, details) => messages.Add(message)));
                return requests - before;
            }

            // Extension matching ignores case, so A.PDF passes the pdf rule and reaches the
            // server.
            Assert.Equal(1, await Sync("A.PDF"));
            // The deny rule on the file name wins over the doc allow.
            Assert.Equal(0, await Sync("b.doc"));
            // txt is not among the allowed extensions, so no call is made.
            Assert.Equal(0, await Sync("c.txt"));
            Assert.Equal(1, await Sync("d.doc"));
            // Only the two files that reached the server report a message, and the first message
            // includes the full local path.
            Assert.Equal(2, messages.Count);
            Assert.Contains(Path.Combine(_root, "A.PDF"), messages[0]);
        }

        /// <summary>
        /// S3 e API locais (o SDK lê o endereço de AWS_ENDPOINT_URL_S3): anota o método e o caminho
        /// como chegaram (sem decodificar) e o corpo de cada PUT de parte.
        /// </summary>
        private FileTransferManager StartServer(List<string> requests, List<byte[]> parts, byte[] objectContent)
        {
            // Reuses the free-port helper from ApiClientTests.
            var listener = Libs.ApiClientTests.StartListener(out var port);
            var address = $"http://127.0.0.1:{port}/";
            _servers.Add(listener);
            // Because this variable is process-wide, the class has to stay in the ApiConfig
            // collection.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", address.TrimEnd('/'));
            ApiConfig.Configure(new Uri(address));
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // When Dispose closes the listener, this throws and the loop ends.
                    try { context = await listener.GetContextAsync(); } catch { return; }
                    var body = new MemoryStream();
                    // The whole body is read before answering so that part uploads can be decoded
                    // below.
                    context.Request.InputStream.CopyTo(body);
                    // The query string is dropped, so assertions match only the method and path.
                    var path = context.Request.RawUrl.Split('?')[0];
                    lock (requests) { requests.Add($"{context.Request.HttpMethod} {path}"); }
                    var response = context.Response;
                    // The file-version endpoint answers with an upload that already holds part 1
                    // of 10485760 bytes, which drives the resume test; other API paths get a
                    // minimal entity and S3 paths get an empty body.
                    var answer = path == "/Api/Gemini/WorkstationFolderFileVersion"
                        ? "{\"WorkstationFolderFileVersionID\":3,\"Key\":\"k\",\"AwsUploadID\":\"u\",\"PreUploadedParts\":[{\"PartNumber\":1,\"ETag\":\"e1\",\"Size\":10485760}]}"
                        : path.StartsWith("/Api/") ? "{\"ID\":7,\"Name\":\"grande.bin\",\"Enabled\":true}" : "";
                    // A GET serves the stored object; every other method gets the JSON or empty
                    // answer.
                    var bytes = context.Request.HttpMethod == "GET" ? objectContent : Encoding.UTF8.GetBytes(answer);
                    // The ETag hashes the stored object by default, or the decoded part data when
                    // a part upload arrives.
                    var content = objectContent;
                    if (context.Request.HttpMethod == "PUT" && !path.StartsWith("/Api/"))
                    {
                        // A part comes aws-chunked: "<hex size>;chunk-signature=…\r\n<data>\r\n" up to a chunk of size 0.
                        var raw = body.ToArray();
                        var data = new MemoryStream();
                        // Each pass reads the hex size up to the next CR, copies size bytes
                        // starting after the CRLF, and then jumps over the data and its trailing
                        // CRLF with end + 4 + size; a size of 0 stops the loop. For example, a
                        // header "3e8;chunk-signature=…" gives size 1000.
                        for (int at = 0, end, size; (size = Convert.ToInt32(Encoding.ASCII.GetString(raw, at, (end = Array.IndexOf(raw, (byte)'\r', at)) - at).Split(';')[0], 16)) > 0; at = end + 4 + size)
                        {
                            data.Write(raw, end + 2, size);
                        }
                        parts.Add(content = data.ToArray());
                    }
                    // The SDK checks a sent part and a downloaded body against the ETag as their MD5.
                    response.Headers["ETag"] = $"\"{BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(content)).Replace("-", "")}\"";
                    response.Headers["Last-Modified"] = DateTime.UtcNow.ToString("R");
                    response.ContentType = path.StartsWith("/Api/") ? "application/json" : "application/octet-stream";
                    // A HEAD reports the object length without sending a body, so the SDK learns
                    // the download size.
                    response.ContentLength64 = context.Request.HttpMethod == "HEAD" ? objectContent.Length : bytes.Length;
                    if (context.Request.HttpMethod != "HEAD")
                    {
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    response.Close();
                }
            });
            var manager = new FileTransferManager();
            // The ApiClient's message callback throws, so any API error message fails the test;
            // its other callbacks are null.
            manager.Configure(1, new WorkstationConfig(new BasicCredentials { UserName = "chave", Password = "segredo" }, "mybucket", "us-east-1"),
                new ApiClient(null, null, (message, details, silent, wait) => throw new InvalidOperationException(message + details), null),
                new ConcurrentDictionary<WorkstationFolderEntity, Dictionary<string, WorkstationFolderFileEntity>>(), null);
            return manager;
        }

        [Fact]
        public async Task Downloadfile_BuscaOObjetoNaPastaDoBucket()
        {
            var requests = new List<string>();
            var manager = StartServer(requests, null, Encoding.UTF8.GetBytes("conteúdo"));
            var local = Path.Combine(_root, "a.txt");

            // Downloads object a.txt from bucket folder "pasta" into the root; the error callback
            // throws so that any failure surfaces with its details.
            Assert.True(await manager.Downloadfile("mybucket/pasta", "a.txt", 0, local, null, (message, details) => throw new InvalidOperationException(details)));
            // The SDK sends a HEAD for the metadata and then a GET, with the bucket folder as a
            // path prefix.
            Assert.Equal(new[] { "HEAD /mybucket/pasta/a.txt", "GET /mybucket/pasta/a.txt" }, requests);
            Assert.Equal("conteúdo", File.ReadAllText(local));
        }

        [Fact]
        public async Task SyncFile_RetomaAPartirDasPartesJaEnviadas()
        {
            // The server already holds part 1 (the first 10 MB, all 1s); the next part is the 2s after it.
            var requests = new List<string>();
            var parts = new List<byte[]>();
            var manager = StartServer(requests, parts, new byte[0]);
            var path = Path.Combine(_root, "grande.bin");
            // The file is 10 MB of 1s followed by 1000 bytes of 2s; with part 1 already recorded,
            // only the 1000-byte tail should be uploaded.
            File.WriteAllBytes(path, Enumerable.Repeat((byte)1, 10485760).Concat(Enumerable.Repeat((byte)2, 1000)).ToArray());
            var messages = new List<string>();

            var synced = await manager.SyncFile(new WorkstationFolderEntity { ID = 1, Path = _root }, "mybucket/pasta", new Delimon.Win32.IO.FileInfo(path), (message, details) => messages.Add(message + details));
            // Comparing the joined messages with an empty string puts any reported error into the
            // failure output.
            Assert.Equal("", string.Join("\n", messages));
            Assert.True(synced);
            // The part is sent to the key returned by the API, k, under the bucket path.
            Assert.Contains("PUT /mybucket/pasta/k", requests);
            // Exactly one part is uploaded and it holds only the 2s, which shows that part 1 was
            // skipped.
            Assert.Equal(Enumerable.Repeat((byte)2, 1000), parts.Single());
        }
    }
}
