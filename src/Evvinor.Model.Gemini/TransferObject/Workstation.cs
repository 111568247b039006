using System;
using System.Collections.Generic;
using Evvinor.Model.Gemini.Basic;
using Evvinor.Utility.Security.Utility;

namespace Evvinor.Model.Gemini.TransferObject {

    /// <summary>
    /// Informações de uma estação de trabalho.
    /// </summary>
    public sealed class Workstation {

        /// <summary>
        /// Identicador único do banco de dados.
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Nome do bucket.
        /// </summary>
        public string Bucket { get; set; }

        /// <summary>
        /// Lista de estações,
        /// </summary>
        public IList<WorkstationEntity> Workstations { get; set; }

        /// <summary>
        /// Credenciais a serem utilizadas para operações na AWS.
        /// </summary>
        public BasicCredentials AWSCredentials { get; set; }

        /// <summary>
        /// Região da AWS.
        /// </summary>
        public string AWSRegion { get; set; }

        /// <summary>
        /// Intervalo de autenticação forçado.
        /// </summary>
        public TimeSpan AuthenticationTimeout { get; set; }

        /// <summary>
        /// Intervalo ao qual a estação deverá enviar um ping ao servidor.
        /// Intervalos maiores que o tempo de operação da estação não terão validade.
        /// Na soma intervalo mais timeout, as operações dependentes da estação serão suspensas em caso de falha de comunicação,
        /// até que o servidor volte a estar disponível novamente.
        /// </summary>
        public TimeSpan RequiredPingInterval { get; set; }

        /// <summary>
        /// Lista de frequências de backup da estação de trabalho.
        /// </summary>
        public IList<BackupFrequencyEntity> Frequencies { get; set; }

        /// <summary>
        /// Lista de arquivos e extensões permitidos ou bloqueados.
        /// </summary>
        public IList<FileAndExtensionsPermission> FilesAndExtensionsPermission { get; set; }

        /// <summary>
        /// Lista de pastas configuradas.
        /// </summary>
        public IList<WorkstationFolderEntity> Folders { get; set; }

        /// <summary>
        /// Arquivos de todas as pastas.
        /// </summary>
        public IList<WorkstationFolderFileEntity> Files { get; set; }

    }

}
