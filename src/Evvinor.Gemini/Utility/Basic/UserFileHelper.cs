using System;
using System.IO;
using System.Reflection;

namespace Evvinor.Gemini.Utility.Basic
{
    /// <summary>
    /// Classe para auxiliar a leitura e gravação de arquivos de configuração para o usuário protegida contra alterações com base no identificador
    /// </summary>
    public class UserFileHelper
    {
        #region Variáveis

        /// <summary>
        /// Título do assembly assocaido:  <see cref="AssemblyTitleAttribute.Title"/>
        /// </summary>
        private readonly string _assemblyTitle;

        /// <summary>
        /// Caminho para a raíz do local onde os arquivos serão armazenados
        /// </summary>
        private readonly string _path;

        #endregion

        #region Construtor

        /// <summary>
        /// Construtor principal
        /// </summary>
        private UserFileHelper()
        {
            // The title becomes the per-user file name, and the company name below becomes the
            // storage folder, so renaming either attribute moves every stored file.
            _assemblyTitle = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title;

            var rootPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            _path = Path.Combine(rootPath, Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyCompanyAttribute>().Company);

            // Migration runs once per process, when the singleton is first built, before any path
            // is handed out.
            ProcessLegacyPath(rootPath);
        }

        /// <summary>
        /// Realizar o tratamento da migração do caminho antigo para o novo
        /// </summary>
        /// <param name="rootPath">Pasta raíz</param>
        private void ProcessLegacyPath(string rootPath)
        {
            var legacyPath = Path.Combine(rootPath, "Oldfield Works");
            if(!Directory.Exists(legacyPath))
            {
                return;
            }

            // If both folders exist, the new one wins and the legacy folder is deleted with all
            // its contents, not merged.
            if(Directory.Exists(_path))
            {
                Directory.Delete(legacyPath, true);
                return;
            }

            // Only reached when the new folder is absent, so the move never collides with an
            // existing target.
            Directory.Move(legacyPath, _path);
        }

        #endregion

        #region Propriedades

        /// <summary>
        /// Instância única da classe
        /// </summary>
        private static readonly Lazy<UserFileHelper> _instance = new Lazy<UserFileHelper>(() => new UserFileHelper());

        /// <summary>
        /// Instância única da classe
        /// </summary>
        public static UserFileHelper Instance
        {
            get { return _instance.Value; }
        }

        #endregion

        #region Métodos públicos

        /// <summary>
        /// Obtém o caminho de acesso de um arquivo no local segura do usuário baseado no identificador
        /// </summary>
        /// <param name="identifier">Identificador do arquivo</param>
        /// <returns></returns>
        public string GetPath(string identifier)
        {
            // Each identifier is a subfolder holding one file named after the assembly title, for
            // example "Key" gives <Documents>\<Company>\Key\<Title>.txt.
            return Path.Combine(_path, identifier + @"\" + _assemblyTitle + ".txt");
        }

        #endregion
    }
}
