/*
 * Checks the Portuguese resource texts: that selected messages format into the expected sentences,
 * and that every listed key resolves in the Generic, Message and Exception tables.
 */
using System.Linq;
using Evvinor.Globalization.Gemini.Basic;
using Xunit;

namespace Evvinor.Tests.Gemini
{
    public class TranslationTests
    {
        [Fact]
        public void TextosFormatadosComoOGeminiFormata()
        {
            // The wait text joins two resource messages with a space and has a placeholder that
            // string.Format fills.
            var wait = $"{TranslationManager.Message.Get("LoginWindow_Message005")} {TranslationManager.Message.Get("LoginWindow_Message008")}";

            // Formatting with 10 puts the retry delay in seconds into the sentence.
            Assert.Equal("Não foi possível verificar a versão do sistema. Nova tentativa em 10 segundos.", string.Format(wait, 10));
            Assert.Equal("3 pasta(s) não passaram na verificação de segurança; a sincronização está suspensa.", string.Format(TranslationManager.Message.Get("ManagerWindow_Message023"), 3));
            Assert.Equal("Gemini", TranslationManager.Generic.Get("_productName"));
            Assert.Equal("Aguarde", Translate.Generic.Wait);
        }

        [Fact]
        public void TodasAsChavesLidasPeloGeminiExistem()
        {
            // These are space-separated keys; they are split below and each one is looked up.
            var generic = "Authentication Cancel ConfirmDelete Details Error Exit KeepMeConnected Login Minimize No OK Password Unlock User Wait Warning Yes _productName";
            var message = "FileTransferManager_Message001 FileTransferManager_Message002 FileTransferManager_Message003 LoginWindow_Message001 LoginWindow_Message002 "
                + "LoginWindow_Message003 LoginWindow_Message004 LoginWindow_Message005 LoginWindow_Message007 LoginWindow_Message008 WindowConfig_Message001 "
                + "WorkstationFolderForm_Message002 WorkstationFolderForm_Message003 WorkstationFolderForm_Message004 WorkstationFolderForm_Message005 "
                + "WorkstationForm_Message001 WorkstationForm_Message002 "
                + string.Join(" ", new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23 }.Select(n => $"ManagerWindow_Message{n:000}"));

            // Get returns null for a missing key, so an empty result means every key exists.
            Assert.Empty(generic.Split(' ').Where(key => TranslationManager.Generic.Get(key) == null));
            Assert.Empty(message.Split(' ').Where(key => TranslationManager.Message.Get(key) == null));
            Assert.NotNull(TranslationManager.Exception.Get("FileTransferManager_Exception001"));
        }
    }
}
