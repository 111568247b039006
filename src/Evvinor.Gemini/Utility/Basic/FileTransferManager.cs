using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Delimon.Win32.IO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Evvinor.Globalization.Gemini.Basic;
using Evvinor.Gemini.Utility.Model;
using Evvinor.Model.Enum;
using Evvinor.Model.Gemini.Basic;
using Evvinor.Model.Gemini.Enum;
using Evvinor.Model.Gemini.TransferObject;
using Evvinor.Utility.Web.Basic.Api;

namespace Evvinor.Gemini.Utility.Basic
{
    /// <summary>
    /// Classe auxiliar para gerenciamento de transferência de arquivos entre Cloud (S3) e Computador Local
    /// </summary>
    internal class FileTransferManager : IDisposable
    {
        #region Variáveis

        /// <summary>
        /// Part size in bytes: 10 * 2^20 = 10,485,760. A 25 MB file splits into 3 parts (10 + 10 +
        /// 5 MB); the part count is derived from this same value, so the two must stay in step.
        /// </summary>
        private readonly long _partSize = 10 * (long)Math.Pow(2, 20); //10 Mb
        private ApiClient _apiClient;
        private long _workstationID;
        /// <summary>
        /// Keyed by transfer type plus full path, so an upload and a download of the same path can
        /// be tracked side by side.
        /// </summary>
        private ConcurrentDictionary<string, FileTransferInfo> _transfers = new ConcurrentDictionary<string, FileTransferInfo>();
        private HashSet<string> _allowedExtensions;
        private HashSet<string> _deniedExtensions;
        private HashSet<string> _allowedFiles;
        private HashSet<string> _deniedFiles;
        private WorkstationConfig _workstationConfig;
        private ConcurrentQueue<CancellationTokenSource> _uploadCancellationTokens = new ConcurrentQueue<CancellationTokenSource>();
        private ConcurrentQueue<CancellationTokenSource> _downloadCancellationTokens = new ConcurrentQueue<CancellationTokenSource>();
        private ConcurrentDictionary<WorkstationFolderEntity, Dictionary<string, WorkstationFolderFileEntity>> _filesByFolder;

        #endregion Variáveis

        #region Métodos Privados

        /// <summary>
        /// Gere a chave única para transferência
        /// </summary>
        /// <param name="transferType">Tipo de transferência</param>
        /// <param name="fileName">Caminho do arquivo</param>
        /// <returns>Chave do transferência</returns>
        private string GetTransferKey(TransferType transferType, string fileName)
        {
            // Plain concatenation with no separator, e.g. "UploadC:\a.txt"; the type name and the
            // path together must stay unique.
            return $"{transferType}{fileName}";
        }

        /// <summary>
        /// Bucket do caminho do servidor ("bucket/pasta"): a parte antes da primeira barra
        /// </summary>
        /// <param name="serverPath">Caminho do Bucket e Pasta</param>
        /// <returns>Nome do bucket</returns>
        private static string GetBucketName(string serverPath) => serverPath.Split('/')[0];

        /// <summary>
        /// Chave do arquivo no bucket: a pasta do caminho do servidor na frente da chave, "pasta/chave"
        /// </summary>
        /// <param name="serverPath">Caminho do Bucket e Pasta</param>
        /// <param name="key">Chave do arquivo dentro da pasta</param>
        /// <returns>Chave do arquivo no bucket</returns>
        private static string GetObjectKey(string serverPath, string key) => $"{serverPath.Substring(GetBucketName(serverPath).Length + 1)}/{key}";

        /// <summary>
        /// Remove a transferência da lista
        /// </summary>
        /// <param name="transferType">Tipo da transferência</param>
        /// <param name="filePath">Caminho do arquivo</param>
        private void RemoveFromTransfers(TransferType transferType, string filePath)
            => Task.Delay(TimeSpan.FromSeconds(10)).ContinueWith((action) =>
            {
                // Removal waits 10 seconds after the transfer ends, so a final percentage stays
                // visible to readers of GetTransfers before the entry goes.
                var key = GetTransferKey(transferType, filePath);
                _transfers.TryRemove(key, out FileTransferInfo _);
            });

        /// <summary>
        /// Ve se deve enviar este arquivo ou não
        /// </summary>
        /// <param name="fileInfo">Informações do arquivo que será verificado</param>
        /// <returns></returns>
        private bool ShouldProcessFile(FileInfo fileInfo)
        {
            var extension = Path.GetExtension(fileInfo.Name);

            // Only hidden files whose names start with "~" are treated as temporary: "~$" lock
            // files whose real document still sits beside them, and ".tmp" files. Both are skipped
            // before any permission list is checked.
            if (fileInfo.Attributes.HasFlag(FileAttributes.Hidden) && fileInfo.Name.StartsWith("~"))
            {
                var isTempWordFile = fileInfo.Name.StartsWith("~$") && File.Exists(Path.Combine(fileInfo.DirectoryName, fileInfo.Name.Substring(2)));

                if (!isTempWordFile)
                {
                    isTempWordFile = extension.Equals(".tmp", StringComparison.OrdinalIgnoreCase);
                }

                if (isTempWordFile)
                {
                    return false;
                }
            }

            var result = true;

            // A null list means no rule of that kind. Allowed lists narrow the result and denied
            // lists exclude from it, and once a check fails the later ones are skipped. A file
            // must pass every configured list to be sent.
            if (_allowedExtensions != null)
            {
                result = _allowedExtensions.Contains(extension);
            }

            if (result && _deniedExtensions != null)
            {
                result = !_deniedExtensions.Contains(extension);
            }

            if (result && _allowedFiles != null)
            {
                result = _allowedFiles.Contains(fileInfo.Name);
            }

            if (result && _deniedFiles != null)
            {
                result = !_deniedFiles.Contains(fileInfo.Name);
            }

            return result;
        }

        /// <summary>
        /// Verifica se o arquivo foi alterado
        /// </summary>
        /// <param name="fileInfo">Caminho do arquivo que será verificado</param>
        /// <param name="lastWriteTimeUtc">Hora de quando foi escrito o arquivo</param>
        /// <param name="showSilentMessage">Método para mostrar mensagem</param>
        /// <returns></returns>
        private bool FileHasChanged(FileInfo fileInfo, DateTime lastWriteTimeUtc, Action<string, string> showSilentMessage)
        {
            // Refresh is needed because FileInfo caches its attributes; without it a change made
            // during the upload would go unseen.
            fileInfo.Refresh();       

            if (lastWriteTimeUtc == fileInfo.LastWriteTimeUtc)
            {
                return false;
            }

            var errorMsg = $"{string.Format(TranslationManager.Message.Get("FileTransferManager_Message002"), fileInfo.FullName)} {TranslationManager.Exception.Get("FileTransferManager_Exception001")}";

            showSilentMessage?.Invoke(errorMsg, null);

            return true;
        }

        /// <summary>
        /// Faz o upload de um arquivo para o AWS S3
        /// </summary>
        /// <param name="uploadDetails">Informações do upload</param>
        /// <param name="fileInfo">Informações do arquivo.</param>
        /// <param name="serverPath">Caminho do Bucket ou Pasta para recuperar/enviar o arquivo</param>
        /// <param name="numberOfParts">Numero de partes</param>
        /// <param name="showSilentMessage">Método para mostrar mensagem</param>
        /// <returns></returns>
        private async Task<List<PartETag>> SyncFile(
            UploadFileVersionResponse uploadDetails,
            FileInfo fileInfo,
            string serverPath,
            int numberOfParts,
            Action<string, string> showSilentMessage)
        {
            // Zero parts means an empty file, and null tells the caller nothing was uploaded.
            if (numberOfParts == 0)
            {
                return null;
            }

            var uploadedParts = uploadDetails.PartsCount();
            var filePosition = uploadDetails.FilePosition();

            var parts = new List<PartETag>(numberOfParts);

            if (uploadDetails.PreUploadedParts != null)
            {
                parts.AddRange(uploadDetails.PreUploadedParts);
            }

            // Every part was uploaded in an earlier attempt, so the caller can complete the upload
            // without reading the file.
            if (parts.Count == numberOfParts)
            {
                return parts;
            }

            try
            {
                // Starting percentage counts parts already uploaded, e.g. 2 of 5 parts gives 40.
                _transfers.TryAdd(GetTransferKey(TransferType.Upload, fileInfo.FullName), new FileTransferInfo(fileInfo.FullName, TransferType.Upload, (uploadedParts * 100) / numberOfParts));
                var cancellationTokenSource = new CancellationTokenSource();
                _uploadCancellationTokens.Enqueue(cancellationTokenSource);
                var lastWriteTimeUtc = fileInfo.LastWriteTimeUtc;

                using (var s3Client = new AmazonS3Client(_workstationConfig.AwsConfig.Credentials, _workstationConfig.AwsConfig.Region))
                {
                    // A fresh FileInfo opens the stream, so the caller's instance is left for the
                    // change checks. Every part request shares this one stream, which starts at the
                    // resume position; each part reads on from where the previous one stopped.
                    using (var stream = new FileInfo(fileInfo.FullName).OpenRead())
                    {
                        stream.Position = filePosition;
                        var partNumber = uploadedParts + 1;
                        // Resumes at the position the server reports and continues until the whole
                        // length is sent. The last part may be shorter than _partSize.
                        while (filePosition < fileInfo.Length)
                        {
                            // Checked before and after each part, so a file edited in mid-upload
                            // is dropped instead of being stored from mixed content.
                            if (FileHasChanged(fileInfo, lastWriteTimeUtc, showSilentMessage))
                            {
                                return null;
                            }

                            var uploadRequest = new UploadPartRequest
                            {
                                BucketName = GetBucketName(serverPath),
                                Key = GetObjectKey(serverPath, uploadDetails.Key),
                                UploadId = uploadDetails.AwsUploadID,
                                InputStream = stream,
                                PartSize = _partSize,
                                PartNumber = partNumber,
                                FilePosition = filePosition
                            };

                            // Part numbers follow on from the parts already uploaded, so resumed
                            // and new parts form one sequence.
                            var uploadResponse = await s3Client.UploadPartAsync(uploadRequest, cancellationTokenSource.Token);

                            if (FileHasChanged(fileInfo, lastWriteTimeUtc, showSilentMessage))
                            {
                                return null;
                            }

                            parts.Add(new PartETag
                            {
                                ETag = uploadResponse.ETag,
                                PartNumber = uploadResponse.PartNumber
                            });

                            filePosition += _partSize;
                            ProcessProgress(TransferType.Upload, fileInfo.FullName, ++uploadedParts * 100 / numberOfParts);
                            partNumber++;
                        }
                    }
                }
            }
            finally
            {
                // This dequeues whichever source is oldest, which is not necessarily the one this
                // call added.
                _uploadCancellationTokens.TryDequeue(out CancellationTokenSource _);
                RemoveFromTransfers(TransferType.Upload, fileInfo.FullName);
            }

            return parts;
        }

        /// <summary>
        /// Processa o progresso da transferência.
        /// </summary>
        /// <param name="transferType">Tipo de arquivo que está sendo processado</param>
        /// <param name="filePath">Caminho do arquivo para salvar no computador.</param>
        /// <param name="percentDone">Número inteiro em porcentagem da quantidade do arquivo feita</param>
        private void ProcessProgress(TransferType transferType, string filePath, int percentDone)
        {
            var key = GetTransferKey(transferType, filePath);
            _transfers.TryGetValue(key, out FileTransferInfo fileTransferInfo);

            if (fileTransferInfo != null)
            {
                fileTransferInfo.Percentage = percentDone;
            }
        }

        /// <summary>
        /// Envia uma solicitação para recuperar informações de upload
        /// </summary>
        /// <param name="fileEntity">Entidade do arquivo</param>
        /// <param name="fileInfo">Informações do arquivo</param>
        /// <param name="serverPath">Caminho do Bucket ou Pasta</param>
        /// <param name="fileExtension">Extensão do arquivo</param>
        /// <returns></returns>
        private async Task<ApiRequestResponse<UploadFileVersionResponse>> GetUploadDetails(
            WorkstationFolderFileEntity fileEntity,
            FileInfo fileInfo,
            string serverPath,
            string fileExtension)
                    => await _apiClient.Post<UploadFileVersionRequest, UploadFileVersionResponse>("Api/Gemini/WorkstationFolderFileVersion", new UploadFileVersionRequest
                    {
                        WorkstationFolderFileID = fileEntity.ID,
                        ServerPath = serverPath,
                        Size = fileInfo.Length,
                        Identifier = fileInfo.LastWriteTimeUtc.Ticks,
                        FileExtension = fileExtension
                    }, errorAction: null, true);

        /// <summary>
        /// Notifica para finalizar o upload
        /// </summary>
        /// <param name="fileEntity">Entidade do arquivo</param>
        /// <param name="fileInfo">Informações do arquivo</param>
        /// <param name="serverPath">Caminho do Bucket ou Pasta</param>
        /// <param name="fileExtension">Extensão do arquivo</param>
        /// <param name="uploadDetails">Informações do Upload</param>
        /// <param name="parts">Lista de partes</param>
        /// <returns></returns>
        private async Task<ApiRequestResponse<WorkstationFolderFileEntity>> NotifyUploadComplete(
            WorkstationFolderFileEntity fileEntity,
            FileInfo fileInfo,
            string serverPath,
            string fileExtension,
            UploadFileVersionResponse uploadDetails,
            List<PartETag> parts)
                    => await _apiClient.Put<FileVersionUploadedRequest, WorkstationFolderFileEntity>("Api/Gemini/WorkstationFolderFile/NotifyUpload", new FileVersionUploadedRequest
                    {
                        WorkstationID = _workstationID,
                        FileID = fileEntity.ID,
                        VersionID = uploadDetails.WorkstationFolderFileVersionID,
                        Parts = parts,
                        ServerPath = serverPath,
                        FileExtension = fileExtension,
                        LastWriteTimeUtc = fileInfo.LastWriteTimeUtc.Ticks
                    });

        /// <summary>
        /// Restaura arquivos que estão no Glacier
        /// </summary>
        /// <param name="client">Cliente do Amazon.S3</param>
        /// <param name="metadata">Metadados do Arquivo</param>
        /// <param name="request">Requisição de dados do Arquivo</param>
        /// <param name="localFilePath">Caminho do arquivo local</param>
        /// <param name="showUserMessage">Método para mostrar mensagem</param>
        /// <returns></returns>
        private static async Task RestoreFromGlacier(AmazonS3Client client, GetObjectMetadataResponse metadata, GetObjectMetadataRequest request, string localFilePath, Action<string, string> showUserMessage)
        {
            // A restored copy that stays available for at least 3 more hours is used as it is, so
            // no new restore is started.
            if (metadata.RestoreExpiration is DateTime restoreExpiration && restoreExpiration >= DateTime.Now.AddHours(3))
            {
                return;
            }

            // A new restore is requested only when none is running. It is expedited and kept for 2
            // days.
            if (!metadata.RestoreInProgress)
            {
                client.RestoreObject(new RestoreObjectRequest()
                {
                    BucketName = request.BucketName,
                    Key = request.Key,
                    Days = 2,
                    Tier = GlacierJobTier.Expedited
                });
            }

            var delay = TimeSpan.FromSeconds(15);
            var message = TranslationManager.Message.Get("FileTransferManager_Message003");

            // Polls every 15 seconds and repeats the user message each time, until S3 stops
            // reporting a restore in progress.
            do
            {
                showUserMessage?.Invoke(string.Format(message, localFilePath), null);

                await Task.Delay(delay);
                metadata = client.GetObjectMetadata(request);
            }
            while (metadata.RestoreInProgress);
        }
        #endregion Métodos Privados

        #region Métodos Internos

        /// <summary>
        /// Configura o Gerenciador de transferência de arquivos
        /// </summary>
        /// <param name="workstationID">ID da estação de trabalho</param>
        /// <param name="workstationConfig">Configuração do gemini</param>
        /// <param name="apiClient">Cliente da API</param>
        /// <param name="filesByFolder">Lista de Arquivos por pasta</param>
        /// <param name="filesAndextensionsPermission">Lista de de permissões por extensão e arquivo</param>
        internal void Configure(long workstationID, WorkstationConfig workstationConfig, ApiClient apiClient, ConcurrentDictionary<WorkstationFolderEntity, Dictionary<string, WorkstationFolderFileEntity>> filesByFolder, IList<FileAndExtensionsPermission> filesAndextensionsPermission)
        {
            _workstationID = workstationID;
            _workstationConfig = workstationConfig;
            _apiClient = apiClient;
            _filesByFolder = filesByFolder;

            ConfigureFilesAndExtensions(filesAndextensionsPermission);
        }

        /// <summary>
        /// Configura as extensões e arquivos vindos da API
        /// </summary>
        /// <param name="filesAndextensionsPermission">Lista de Arquivos e extensões</param>
        internal void ConfigureFilesAndExtensions(IList<FileAndExtensionsPermission> filesAndextensionsPermission)
        {
            // A null list leaves the current filters unchanged.
            if (filesAndextensionsPermission == null)
            {
                return;
            }

            var authorizedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var deniedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var authorizedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var deniedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var filesAndextensionsPermissionItem in filesAndextensionsPermission)
            {
                var thisTimeExtensions = authorizedExtensions;
                var thisTimeFiles = authorizedFiles;

                // Any permission other than NotHaveAccess counts as allowed.
                if (filesAndextensionsPermissionItem.Permission == PermissionType.NotHaveAccess)
                {
                    thisTimeExtensions = deniedExtensions;
                    thisTimeFiles = deniedFiles;
                }

                // Extensions come without a dot and separated by commas, e.g. "doc,pdf" becomes
                // ".doc" and ".pdf". Matching ignores case.
                if (filesAndextensionsPermissionItem.Extensions is string stringExtensions)
                {
                    foreach (var item in stringExtensions.Split(','))
                    {
                        thisTimeExtensions.Add($".{item}");
                    }
                }

                if (filesAndextensionsPermissionItem.Files is string stringFiles)
                {
                    foreach (var item in stringFiles.Split(','))
                    {
                        thisTimeFiles.Add(item);
                    }
                }
            }

            // A filter is replaced only when the new data fills it, so an empty group keeps the
            // previous set, or null.
            if (authorizedExtensions.Count > 0)
            {
                _allowedExtensions = authorizedExtensions;
            }

            if (deniedExtensions.Count > 0)
            {
                _deniedExtensions = deniedExtensions;
            }

            if (authorizedFiles.Count > 0)
            {
                _allowedFiles = authorizedFiles;
            }

            if (deniedFiles.Count > 0)
            {
                _deniedFiles = deniedFiles;
            }
        }

        /// <summary>
        /// Busca os itens da transferência
        /// </summary>
        /// <returns></returns>
        internal ICollection<FileTransferInfo> GetTransfers() => _transfers.Values;

        /// <summary>
        /// Faz o download de um arquivo do AWS S3
        /// </summary>
        /// <param name="serverPath">Enderço do arquivo dentro da AWD</param>
        /// <param name="fileName">Nome do arquivo a ser criado.</param>
        /// <param name="size">Tamanho do Arquivo</param>
        /// <param name="localFilePath">Caminho do arquivo local</param>
        /// <param name="showUserMessage">Método para mostrar mensagem</param>
        /// <param name="showErrorMessage">Método para mostrar messagem de erro</param>
        /// <returns></returns>
        internal async Task<bool> Downloadfile(
            string serverPath,
            string fileName,
            long size,
            string localFilePath,
            Action<string, string> showUserMessage,
            Action<string, string> showErrorMessage)
        {
            _transfers.TryAdd(GetTransferKey(TransferType.Download, localFilePath), new FileTransferInfo(localFilePath, TransferType.Download, 0));
            try
            {
                var cancellationTokenSource = new CancellationTokenSource();
                _downloadCancellationTokens.Enqueue(cancellationTokenSource);
                using (var client = new AmazonS3Client(_workstationConfig.AwsConfig.Credentials, _workstationConfig.AwsConfig.Region))
                {
                    using (var transferUtility = new TransferUtility(client))
                    {
                        var request = new GetObjectMetadataRequest
                        {
                            BucketName = GetBucketName(serverPath),
                            Key = GetObjectKey(serverPath, fileName)
                        };

                        var metadata = client.GetObjectMetadata(request);

                        // Archived objects have to be restored before they can be downloaded, and
                        // this call waits until the restore ends.
                        if (metadata.StorageClass == S3StorageClass.Glacier)
                        {
                            await RestoreFromGlacier(client, metadata, request, localFilePath, showUserMessage);
                        }

                        var downloadRequest = new TransferUtilityDownloadRequest
                        {
                            BucketName = request.BucketName,
                            Key = request.Key,
                            FilePath = localFilePath
                        };
                        downloadRequest.WriteObjectProgressEvent += Request_WriteObjectProgressEvent;
                        await transferUtility.DownloadAsync(downloadRequest, cancellationTokenSource.Token);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Any failure, cancellation included, is reported and then gives a false result.
                showErrorMessage?.Invoke(string.Format(TranslationManager.Message.Get("FileTransferManager_Message001"), localFilePath), e.ToString());
            }
            finally
            {
                _downloadCancellationTokens.TryDequeue(out CancellationTokenSource _);
                RemoveFromTransfers(TransferType.Download, localFilePath);
            }

            return false;
        }

        /// <summary>
        /// Delete os arquivos que não estão na pasta e faz a inativa-ção
        /// </summary>
        /// <param name="folder">Entidade da pasta</param>
        /// <param name="existingFiles">Lista de arquivos existentes na pasta</param>
        /// <returns></returns>
        internal async Task<bool> MissingFiles(WorkstationFolderEntity folder, HashSet<string> existingFiles)
        {
            if (!_filesByFolder.TryGetValue(folder, out Dictionary<string, WorkstationFolderFileEntity> filesByName))
            {
                return false;
            }

            // Only entries marked as existing locally whose names are no longer present in the
            // folder. They leave the local cache before the server is told.
            var missing = filesByName.Values.Where(ent => ent.ExistsLocally && !existingFiles.Contains(ent.Name)).ToList();
            if (missing.Count == 0)
            {
                return false;
            }

            var request = new MissingFileRequest
            {
                IDs = new List<long>(missing.Count)
            };

            foreach (var item in missing)
            {
                request.IDs.Add(item.ID);
                filesByName.Remove(item.Name);
            }

            await _apiClient.Put("Api/Gemini/WorkstationFolderFile/Missing", request, errorAction: null, false);
            return true;
        }

        /// <summary>
        /// Faz o uploado arquivo no AWS S3.
        /// </summary>
        /// <param name="folder">Entidade da Pasta</param>
        /// <param name="serverPath">Endereço do arquivo no computador do usuário.</param>
        /// <param name="fileInfo">Informação do arquivo</param>
        /// <param name="showSilentMessage">Método para mostrar mensagem</param>
        /// <returns></returns>
        internal async Task<bool> SyncFile(WorkstationFolderEntity folder, string serverPath, FileInfo fileInfo, Action<string, string> showSilentMessage)
        {
            try
            {
                // Rounds up, e.g. 25 MB / 10 MB = 2.5 gives 3 parts. A zero-length file yields 0
                // and is never uploaded.
                var numberOfParts = Convert.ToInt32(Math.Ceiling(Convert.ToDecimal(fileInfo.Length) / _partSize));
                if (numberOfParts == 0)
                {
                    return false;
                }

                WorkstationFolderFileEntity file = null;             

                if (!ShouldProcessFile(fileInfo))
                {
                    return false;
                }

                var fileName = fileInfo.Name;
                Dictionary<string, WorkstationFolderFileEntity> filesByName;

                if (_filesByFolder.TryGetValue(folder, out filesByName))
                {
                    if (!filesByName.TryGetValue(fileName, out file))
                    {
                        //Se não existir o nome regular, tenta converter em convertendo para UFT-8 ou na codificação de caractere do Windows do idioma selecionado
                        fileName = Encoding.UTF8.GetString(Encoding.Convert(Encoding.Default, Encoding.UTF8, Encoding.Default.GetBytes(fileName)));
                        filesByName.TryGetValue(fileName, out file);
                    }
                }
                else
                {
                    // The dictionary ignores case, which matches how Windows treats file names.
                    filesByName = new Dictionary<string, WorkstationFolderFileEntity>(StringComparer.OrdinalIgnoreCase);
                    _filesByFolder[folder] = filesByName;
                }

                if (file == null)
                {
                    // First time this name is seen: register it on the server. If that fails, file
                    // stays null and nothing is uploaded.
                    var apiResult = await _apiClient.Post<WorkstationFolderFileEntity, WorkstationFolderFileEntity>("Api/Gemini/WorkstationFolderFile", new WorkstationFolderFileEntity
                    {
                        WorkstationFolderID = folder.ID,
                        Name = fileName,
                        Enabled = true
                    }, errorAction: null, true);

                    if (apiResult.Success)
                    {
                        file = apiResult.Value;
                        filesByName[fileName] = file;
                    }
                }

                // Uploads only enabled entries whose last write time differs from the one the
                // server holds.
                if (file is WorkstationFolderFileEntity && file.Enabled && fileInfo.LastWriteTimeUtc.Ticks != file.LastWriteTimeUtc)
                {
                    var fileExtension = Path.GetExtension(file.Name);
                    var versionPostResponse = await GetUploadDetails(file, fileInfo, serverPath, fileExtension);

                    if (versionPostResponse.Success)
                    {
                        // The server already holds this version.
                        if (versionPostResponse.Value.Synchronized)
                        {
                            return false;
                        }

                        var parts = await SyncFile(versionPostResponse.Value, fileInfo, serverPath, numberOfParts, showSilentMessage);

                        if (parts is List<PartETag>)
                        {
                            var notifyResponse = await NotifyUploadComplete(file, fileInfo, serverPath, fileExtension, versionPostResponse.Value, parts);

                            if (notifyResponse.Success)
                            {
                                // A null value drops the entry from the cache, so the next pass
                                // looks it up on the server again.
                                if (notifyResponse.Value == null)
                                {
                                    filesByName.Remove(file.Name);
                                }
                                else
                                {
                                    filesByName[file.Name] = notifyResponse.Value;
                                }
                            }

                            return true;
                        }
                    }
                    else
                    {
                        // The entry is dropped when the version request fails, so the next pass
                        // starts again from a fresh lookup.
                        filesByName.Remove(fileName);
                    }
                }
            }
            catch (Exception e)
            {
                showSilentMessage?.Invoke(string.Format(TranslationManager.Message.Get("FileTransferManager_Message002"), fileInfo.FullName), e.ToString());
            }

            return false;
        }
        #endregion Métodos Internos

        #region Interface

        /// <summary>
        /// Libera o recurso
        /// </summary>
        public void Dispose()
        {
            _apiClient = null;

            _workstationConfig = null;

            // The collections are replaced rather than cleared, and every pending upload and
            // download is cancelled.
            _transfers = new ConcurrentDictionary<string, FileTransferInfo>();

            _filesByFolder = null;

            while (_uploadCancellationTokens.TryDequeue(out var item))
            {
                item.Cancel();
            }

            _uploadCancellationTokens = new ConcurrentQueue<CancellationTokenSource>();

            while (_downloadCancellationTokens.TryDequeue(out var item))
            {
                item.Cancel();
            }

            _downloadCancellationTokens = new ConcurrentQueue<CancellationTokenSource>();
        }
        #endregion

        #region Eventos

        /// <summary>
        /// Processa o evento de escrita de objeto
        /// </summary>
        /// <param name="sender">Objeto</param>
        /// <param name="e">Evento</param>
        private void Request_WriteObjectProgressEvent(object sender, WriteObjectProgressArgs e)
        {
            ProcessProgress(TransferType.Download, e.FilePath, e.PercentDone);
        }

        #endregion
    }
}
