using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using Evvinor.Globalization.Gemini.Basic;
using Evvinor.Model.Gemini.Basic;
using Evvinor.Model.Gemini.TransferObject;
using Evvinor.Utility.Web.Basic.Api;

namespace Evvinor.Gemini.Flyout
{
    /// <summary>
    /// Formulário sobreposto para manutenção de estação de trabalho
    /// </summary>
    public partial class WorkstationForm : MahApps.Metro.Controls.Flyout
    {
        /// <summary>
        /// Janela principal
        /// </summary>
        private readonly ManagerWindow _managerWindow;

        /// <summary>
        /// Entidade da estação de trabalho
        /// </summary>
        private WorkstationEntity _workstation;

        /// <summary>
        /// Construtor principal
        /// </summary>
        /// <param name="managerWindow">Janela principal</param>
        public WorkstationForm(ManagerWindow managerWindow)
        {
            InitializeComponent();
            _managerWindow = managerWindow;

            BindInterface();
        }

        /// <summary>
        /// Vincular os dados da estação atual aos componentes visuais
        /// </summary>
        private async void BindInterface()
        {
            // With no registered workstation, _workstation stays null, which makes Save create
            // instead of update and makes Cancel ask before closing.
            if(!_managerWindow.IsWorkstationDefined())
            {
                return;
            }

            // The workstation is looked up by the per-user identifier from the identifier file.
            var response = await _managerWindow._apiClient.Get<WorkstationEntity>("Api/Gemini/Workstation/" + _managerWindow.Identification.Identifier);
            if(response.Success)
            {
                _workstation = response.Value;

                _tbxName.Text = _workstation.Name;
                // The group can only be set when the workstation is created.
                _tbxGroup.IsEnabled = false;
            }
            else
            {
                // The flyout closes if the lookup fails.
                IsOpen = false;
            }
        }

        /// <summary>
        /// Evento disparado quando o botão de salvar for acionado
        /// </summary>
        /// <param name="sender">Objeto de origem da execução do método</param>
        /// <param name="e">Parâmetro de evento da engine de interfaces do .NET Framework</param>
        private async void Save(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrWhiteSpace(_tbxName.Text))
            {
                await _managerWindow.ShowMessageAsync(TranslationManager.Generic.Get("Error"), TranslationManager.Message.Get("WorkstationForm_Message001"));
                return;
            }

            ApiRequestResponse<WorkstationEntity> response = null;
            // A null _workstation means no registration yet, so a create request is built from the
            // local identification.
            if(_workstation == null)
            {
                var request = new CreateWorkstationRequest { Name = _tbxName.Text,
                                                             Identifier = _managerWindow.Identification.Identifier,
                                                             LocalUserName = _managerWindow.Identification.LocalUserName,
                                                             GroupName = _tbxGroup.Text
                };

                response = await _managerWindow._apiClient.Post<CreateWorkstationRequest, WorkstationEntity>("Api/Gemini/Workstation", request);
            }
            else
            {
                // Edit a clone so that the cached entity stays unchanged if the PUT fails.
                var workstationToEdit = _workstation.Clone<WorkstationEntity>();
                workstationToEdit.Name = _tbxName.Text;

                response = await _managerWindow._apiClient.Put<WorkstationEntity, WorkstationEntity>("Api/Gemini/Workstation", workstationToEdit);
            }

            // On failure the flyout stays open, so the user can retry.
            if(response.Success)
            {
                _workstation = response.Value;
                IsOpen = false;
            }
        }

        /// <summary>
        /// Evento disparado quando o botão de cancelar for acionado
        /// </summary>
        /// <param name="sender">Objeto de origem da execução do método</param>
        /// <param name="e">Parâmetro de evento da engine de interfaces do .NET Framework</param>
        private async void Cancel(object sender, RoutedEventArgs e)
        {
            // Without a registered workstation the user may not just dismiss the form; "Exit"
            // closes the whole main window, and "Yes" keeps the form open.
            if(_workstation == null)
            {
                var answer = await _managerWindow.ShowMessageAsync(TranslationManager.Generic.Get("Warning"),
                                                                   TranslationManager.Message.Get("WorkstationForm_Message002"), MessageDialogStyle.AffirmativeAndNegative,
                                                                   new MetroDialogSettings { DefaultButtonFocus = MessageDialogResult.Affirmative,
                                                                                             AffirmativeButtonText = TranslationManager.Generic.Get("Yes"),
                                                                                             NegativeButtonText = TranslationManager.Generic.Get("Exit")
                                                                   });

                if(answer == MessageDialogResult.Negative)
                {
                    _managerWindow.Close();
                }
            }
            else
            {
                IsOpen = false;
            }
        }
    }
}
