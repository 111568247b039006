using System;
using System.IO;
using System.Reflection;
using Evvinor.Model.Gemini.TransferObject;

namespace Evvinor.Gemini.Utility.Basic
{
    /// <summary>
    /// Classe de informações da estação de trabalho
    /// </summary>
    public static class WorkstationInfo
    {
        /// <summary>
        /// Versão da aplicação corrente
        /// </summary>
        public static string Version = typeof(WorkstationInfo).Assembly.GetName().Version.ToString();

        /// <summary>
        /// Obter o identificador único desta aplicação
        /// </summary>
        private static string GetIdentifier()
        {
            // The identifier persists per user in the user file area; once written, the same value
            // is returned on every later call.
            var keyFile = UserFileHelper.Instance.GetPath("Key");
            if(File.Exists(keyFile))
            {
                // The file content is returned as is, without trimming or validation, so a
                // hand-edited file changes the identity.
                return File.ReadAllText(keyFile);
            }

            var key = Guid.NewGuid().ToString().ToLower();

            // The identifier subfolder may not exist yet, and WriteAllText does not create
            // directories.
            Directory.CreateDirectory(Path.GetDirectoryName(keyFile));
            File.WriteAllText(keyFile, key);

            return key;
        }

        /// <summary>
        /// Obter a identificação desta estação de trabalho
        /// </summary>
        /// <returns></returns>
        public static WorkstationIdentification GetIdentification()
        {
            return new WorkstationIdentification
            {
                Identifier = GetIdentifier(),
                LocalUserName = System.Environment.UserName.ToLower(),
                Version = Version
            };
        }
    }
}
