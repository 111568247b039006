using MahApps.Metro.Controls;
using System.Windows;
using Evvinor.Gemini.Utility.Model;
using Evvinor.Model.Gemini.Basic;

namespace Evvinor.Gemini.Flyout
{
    /// <summary>
    /// Formulário para manutenção de fluxo de arquivo
    /// </summary>
    public partial class FileForm : MahApps.Metro.Controls.Flyout
    {
        /// <summary>
        /// Janela principal
        /// </summary>
        private ManagerWindow _managerWindow;

        /// <summary>
        /// Entidade de fluxo de arquivo
        /// </summary>
        internal WorkstationFolderFileEntity Entity { get; private set; }

        /// <summary>
        /// Resultado da criação
        /// </summary>
        internal WorkstationFolderFileEditResult Result { get; private set; }

        /// <summary>
        /// Construtor principal
        /// </summary>
        /// <param name="managerWindow">Janela principal</param>
        /// <param name="fileEntity">Entidade de fluxo de arquivo</param>
        public FileForm(ManagerWindow managerWindow, WorkstationFolderFileEntity fileEntity)
        {
            // Entity stays null when no entity is passed, and Save reads Entity unconditionally.
            InitializeComponent();
            _managerWindow = managerWindow;

            if(fileEntity != null)
            {
                // The form edits a clone, so the caller's entity changes only through the Result
                // returned by the server.
                Entity = fileEntity.Clone<WorkstationFolderFileEntity>();
                _tswEnabled.IsChecked = Entity.Enabled;
            }
        }

        /// <summary>
        /// Evento disparado quando o botão de salvar for acionado
        /// </summary>
        /// <param name="sender">Objeto de origem da execução do método</param>
        /// <param name="e">Parâmetro de evento da engine de interfaces do .NET Framework</param>
        private async void Save(object sender, RoutedEventArgs e)
        {
            // The request is sent only when the toggle actually changed; otherwise Result stays
            // null and the flyout simply closes.
            if(Entity.Enabled != _tswEnabled.IsChecked.Value)
            {
                Entity.Enabled = _tswEnabled.IsChecked.Value;

                var response = await _managerWindow._apiClient.Put<WorkstationFolderFileEntity, WorkstationFolderFileEntity>("Api/Gemini/WorkstationFolderFile", Entity);
                if(response.Success)
                {
                    // Result is set only on success; on failure the flyout still closes, with
                    // Result null.
                    Result = new WorkstationFolderFileEditResult { Entity = response.Value };
                }
            }

            // The flyout closes whether or not the request succeeded.
            IsOpen = false;
        }

        /// <summary>
        /// Evento disparado quando o botão de cancelar for acionado
        /// </summary>
        /// <param name="sender">Objeto de origem da execução do método</param>
        /// <param name="e">Parâmetro de evento da engine de interfaces do .NET Framework</param>
        private void Cancel(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
        }
    }
}
