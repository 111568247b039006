using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Threading.Tasks;
using System.Windows;
using Evvinor.Gemini.Utility.Basic;
using Evvinor.Gemini.Utility.Extender;
using Evvinor.Globalization.Gemini.Basic;
using Evvinor.Model.Gemini.Basic;
using Evvinor.Model.Gemini.TransferObject;
using System.Windows.Forms;
using System.Windows.Interop;
using Delimon.Win32.IO;

namespace Evvinor.Gemini.Flyout
{
    /// <summary>
    /// Formulário para manutenção de pasta mapeada
    /// </summary>
    public partial class FolderForm : MahApps.Metro.Controls.Flyout
    {
        /// <summary>
        /// Janela principal
        /// </summary>
        private ManagerWindow _managerWindow;

        /// <summary>
        /// Entidade de pasta
        /// </summary>
        internal WorkstationFolderEntity Entity { get; private set; }

        /// <summary>
        /// Resultado da criação
        /// </summary>
        internal object Result { get; private set; }

        /// <summary>
        /// Construtor principal
        /// </summary>
        /// <param name="managerWindow">Janela principal</param>
        /// <param name="folderEntity">Entidade de pasta</param>
        public FolderForm(ManagerWindow managerWindow, WorkstationFolderEntity folderEntity)
        {
            InitializeComponent();
            _managerWindow = managerWindow;

            if(folderEntity != null)
            {
                // Editing works on a clone and locks the path, because a mapped folder's path
                // cannot be changed here.
                Entity = folderEntity.Clone<WorkstationFolderEntity>();
                _tbxPath.Text = Entity.Path;
                _tbxPath.IsEnabled = false;
                _btnSearch.IsEnabled = false;
                _tbxDescription.Text = Entity.Description;
                _tswEnabled.IsChecked = Entity.Enabled;
            }
        }

        /// <summary>
        /// Executar as ações da janela principal com o feedback correto
        /// </summary>
        /// <param name="action">Ação</param>
        private void ExecuteAction(Action action)
        {
            _managerWindow.ExecuteAction(action, TranslationManager.Message.Get("WorkstationFolderForm_Message005"));
        }

        /// <summary>
        /// Obter a requisição de mapeamento
        /// </summary>
        /// <param name="description">Descrição da pasta a ser mapeada</param>
        /// <returns></returns>
        private async Task<WorkstationFolderMapRequest> GetMapRequest(string description)
        {
            try
            {
                var mapRequest = new WorkstationFolderMapRequest
                {
                    WorkstationID = _managerWindow.WorkstationID,
                    Path = _tbxPath.Text,
                    Description = description,
                    Enabled = _tswEnabled.IsChecked.Value
                };

                // Traverse may throw; the exception message is shown to the user and null is
                // returned, which keeps the flyout open.
                mapRequest.Traverse();

                return mapRequest;
            }
            catch(Exception ex)
            {
                await _managerWindow.ShowMessageAsync(TranslationManager.Generic.Get("Error"), ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Evento disparado quando o botão de salvar for acionado
        /// </summary>
        /// <param name="sender">Objeto de origem da execução do método</param>
        /// <param name="e">Parâmetro de evento da engine de interfaces do .NET Framework</param>
        private async void Save(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrWhiteSpace(_tbxPath.Text))
            {
                await _managerWindow.ShowMessageAsync(TranslationManager.Generic.Get("Error"), TranslationManager.Message.Get("WorkstationFolderForm_Message002"));
                return;
            }

            if(!Directory.Exists(_tbxPath.Text))
            {
                await _managerWindow.ShowMessageAsync(TranslationManager.Generic.Get("Error"), TranslationManager.Message.Get("WorkstationFolderForm_Message003"));
                return;
            }

            var description = _tbxDescription.Text.Trim();
            // Blank descriptions are stored as null so that an empty box compares equal to an
            // unset description.
            description = string.IsNullOrWhiteSpace(description) ? null : description;

            if(Entity == null)
            {
                var request = await GetMapRequest(description);
                if(request != null)
                {
                    // The mapping runs through the main window's action wrapper, which supplies
                    // its progress message; the flyout closes without waiting for the result.
                    ExecuteAction(() => _managerWindow.MapFolder(request));
                    IsOpen = false;
                }
            }
            else
            {
                // Capture this before Entity.Enabled is overwritten below, since the comparison
                // needs the old value.
                var enabledChanged = Entity.Enabled != _tswEnabled.IsChecked.Value;
                // Nothing is sent and the flyout stays open when neither the description nor the
                // enabled state changed.
                if(Entity.Description != description || enabledChanged)
                {
                    Entity.Description = description;
                    Entity.Enabled = _tswEnabled.IsChecked.Value;

                    var request = new WorkstationFolderEditRequest { Folder = Entity };
                    if(enabledChanged)
                    {
                        // Only a change of the enabled state asks whether to propagate; the
                        // default focus is "No", so pressing Enter does not propagate.
                        var answer = await _managerWindow.ShowMessageAsync(TranslationManager.Generic.Get("Warning"), TranslationManager.Message.Get("WorkstationFolderForm_Message004"),
                                                                            MessageDialogStyle.AffirmativeAndNegative, new MetroDialogSettings
                                                                            {
                                                                                DefaultButtonFocus = MessageDialogResult.Negative,
                                                                                AffirmativeButtonText = TranslationManager.Generic.Get("Yes"),
                                                                                NegativeButtonText = TranslationManager.Generic.Get("No")
                                                                            });
                        // Propagate stays at its default when only the description changed.
                        request.Propagate = answer == MessageDialogResult.Affirmative;
                    }

                    ExecuteAction(() => _managerWindow.UpdateFolder(request));
                    IsOpen = false;
                }
            }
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

        /// <summary>
        /// Evento disparado quando o botão de abrir explorador de diretórios for acionado
        /// </summary>
        /// <param name="sender">Objeto de origem da execução do método</param>
        /// <param name="e">Parâmetro de evento da engine de interfaces do .NET Framework</param>
        private void BrowseDirectory(object sender, RoutedEventArgs e)
        {
            try
            {
                using(var dialog = new FolderBrowserDialog())
                {
                    // The WPF window handle is wrapped so that the WinForms dialog is modal to
                    // this window.
                    if(dialog.ShowDialog(new WindowWrapper(((HwndSource)PresentationSource.FromVisual(this)).Handle)) == DialogResult.OK)
                    {
                        _tbxPath.Text = dialog.SelectedPath;
                    }
                }
            }
            catch(Exception ex)
            {
                // Not awaited, since this handler is synchronous.
                _managerWindow.ShowMessageAsync(TranslationManager.Generic.Get("Error"), ex.Message);
            }
        }
    }
}
