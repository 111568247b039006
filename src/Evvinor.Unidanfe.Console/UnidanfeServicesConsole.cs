/*
 * Runs one DLL action end to end. Execute fills defaults for the two main folders, creates any
 * configured folder that is missing, then InitDLL initializes the DLL and sends the folder
 * parameters and the action's own parameters. After that Execute starts processing and
 * ValidateResult turns any error text from the DLL into a UnidanfeException. Afterwards the input
 * document is deleted when it sits in the temporary folder, and the DLL is shut down unless the
 * caller keeps it loaded. The static LastStartProcessResult and the DLL session are the state
 * shared between calls.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Console.Actions;
using Evvinor.Unidanfe.Console.Actions.Contract;
using Evvinor.Unidanfe.Enumerations;
using Evvinor.Unidanfe.Exceptions;

namespace Evvinor.Unidanfe.Console
{
    /// <summary>
    /// Serviços da Unidanfe implementado na Interface específica para linha de comando
    /// </summary>
    internal class UnidanfeServicesConsole
    {
        /// <summary>
        /// The StartProcess code of the latest Execute. It is reset to null at the start of each
        /// run, so it stays null when a run fails before StartProcess returns.
        /// </summary>
        internal static int? LastStartProcessResult { get; private set; }

        /// <summary>
        /// Returns for blank paths and existing folders. Otherwise it creates the folder and, on
        /// failure, throws a plain Exception naming the folder and the configuration property.
        /// </summary>
        private static void EnsureDirectory(string directory, string propertyName)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                return;
            }

            if (Directory.Exists(directory))
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(directory);
            }
            catch (Exception ex)
            {
                var errorMessage = "";
                var innerException = ex;

                // The loop runs at least once, so the outer message is always included; an
                // exception with one inner exception yields two lines.
                do
                {
                    errorMessage += innerException.Message + Environment.NewLine;
                    innerException = innerException.InnerException;
                } while (innerException != null);

                throw new Exception("Não foi possível acessar ou criar o diretório '" + directory + "' informado na configuração '" + propertyName + "'." + Environment.NewLine + "Erro: " + errorMessage);
            }
        }

        private static void NormalizeDirectories(UnidanfeConfiguration configuration)
        {
            // Blank settings fall back to the application base directory, so PastaConfiguracao and
            // PastaOriginal are never blank afterwards.
            var pastaLoja = AppDomain.CurrentDomain.BaseDirectory;

            configuration.PastaConfiguracao = string.IsNullOrWhiteSpace(configuration.PastaConfiguracao) ? pastaLoja : configuration.PastaConfiguracao;
            configuration.PastaOriginal = string.IsNullOrWhiteSpace(configuration.PastaOriginal) ? pastaLoja : configuration.PastaOriginal;
        }

        /// <summary>
        /// Initializes the DLL for the action, sets the caller's flag through ref, sends both
        /// folder parameters and then the action-specific ones. A failure after initialization
        /// leaves the flag true, so Execute still shuts the DLL down.
        /// </summary>
        private static void InitDLL(AcoesDLL acaoDll, UnidanfeConfiguration configuration, ref bool dllInitialized)
        {
            var acao = acaoDll.ToInitDll();

            ConsoleWriter.WriteLine(() => $"DFEINITB inicio acao={acao}", configuration);
            UnidanfeDLL.Initialize(acao);
            dllInitialized = true;
            ConsoleWriter.WriteLine("DFEINITB retorno=sucesso", configuration);

            ConsoleWriter.WriteLine(() => $"acao: {acao}", configuration);
            ConsoleWriter.WriteLine(() => $"DLL Directory: {AppDomain.CurrentDomain.BaseDirectory}", configuration);
            ConsoleWriter.WriteLine(() => $"configuration.PastaConfiguracao: {configuration.PastaConfiguracao}", configuration);
            ConsoleWriter.WriteLine(() => $"configuration.PastaOriginal: {configuration.PastaOriginal}", configuration);

            // An action without a case here throws NotImplementedException only when invoked,
            // which happens after the DLL is already initialized.
            Func<IAction> gerenciaAction = () =>
            {
                switch (acaoDll)
                {
                    case AcoesDLL.DFE:
                        return new DFEAction();
                    case AcoesDLL.EMAIL_EXT:
                        return new EmailExtAction();
                    case AcoesDLL.INFO:
                        return new InfoAction();
                    case AcoesDLL.EMAILS:
                        return new EmailsAction();
                    case AcoesDLL.CONFIGURAR:
                        return new ConfigurarAction();
                    case AcoesDLL.LICENCAS:
                        return new LicencasAction();
                    case AcoesDLL.ENVIAEMAIL:
                        return new EnviaEmailAction();
                    case AcoesDLL.CONTAEMAIL:
                        return new ContaEmailAction();
                }

                throw new NotImplementedException($"A ação '{acaoDll}' não está implementada.");
            };

            // Both folder parameters are sent for every action before its own Initialize runs.
            UnidanfeDLL.SetParameter("PastaConfiguracao", configuration.PastaConfiguracao);
            ConsoleWriter.WriteLine(() => $"DFESETPARAMETROB PastaConfiguracao={configuration.PastaConfiguracao}", configuration);

            UnidanfeDLL.SetParameter("PastaOriginal", configuration.PastaOriginal);
            ConsoleWriter.WriteLine(() => $"DFESETPARAMETROB PastaOriginal={configuration.PastaOriginal}", configuration);

            //Inicializa configurações gerais da ação...
            gerenciaAction().Initialize(configuration);
        }

        /// <summary>
        /// Success is judged only by the ANSI error text from GetError. Blank text passes, and any
        /// other text is thrown as a UnidanfeException carrying it.
        /// </summary>
        private static void ValidateResult(UnidanfeConfiguration configuration)
        {
            ConsoleWriter.WriteLine("DFEGETERRO inicio", configuration);
            var erroRetorno = Marshal.PtrToStringAnsi(UnidanfeDLL.GetError());
            ConsoleWriter.WriteLine(() => $"DFEGETERRO retorno={erroRetorno}", configuration);

            if (!string.IsNullOrWhiteSpace(erroRetorno))
            {
                throw new UnidanfeException(erroRetorno);
            }
        }

        internal static void Execute(AcoesDLL acao, UnidanfeConfiguration configuration, bool keepDllLoaded = false)
        {
            var dllInitialized = false;
            LastStartProcessResult = null;

            try
            {
                NormalizeDirectories(configuration);

                var systemTemporaryDirectory = UnidanfeServices.EnsureSystemTemporaryDirectory();
                ConsoleWriter.WriteLine(() => $"System temporary directory: {systemTemporaryDirectory}", configuration);

                // The first two folders are non-blank by now and are always checked; PastaPDF and
                // PastaLocalQRCode are skipped when blank.
                EnsureDirectory(configuration.PastaConfiguracao, nameof(configuration.PastaConfiguracao));
                EnsureDirectory(configuration.PastaOriginal, nameof(configuration.PastaOriginal));
                EnsureDirectory(configuration.PastaPDF, nameof(configuration.PastaPDF));
                EnsureDirectory(configuration.PastaLocalQRCode, nameof(configuration.PastaLocalQRCode));

                ConsoleWriter.WriteLine(() => $"DLL configuration.PastaConfiguracao: {configuration.PastaConfiguracao}", configuration);

                ConsoleWriter.WriteLine("Start executing ...", configuration);
                // InitDLL sets the flag right after DFEINITB succeeds, so Kill also runs when a
                // later parameter or the action setup fails, and never on a library that was
                // never initialized.
                InitDLL(acao, configuration, ref dllInitialized);
                ConsoleWriter.WriteLine("DLL Initialized ...", configuration);

                ConsoleWriter.WriteLine("DFEEXECUTA inicio", configuration);
                var startProcessResult = UnidanfeDLL.StartProcess();
                // Stored before ValidateResult, so the code is kept even when the error check then
                // throws.
                LastStartProcessResult = startProcessResult;
                ConsoleWriter.WriteLine(() => $"DFEEXECUTA retorno={startProcessResult}", configuration);
                ValidateResult(configuration);
                ConsoleWriter.WriteLine("Finish executing ...", configuration);

                //Excluir o arquivo Arquivo, caso o mesmo tenha sido criado neste diretorio do arquivo temporario ou tiver a extençao .tmp (para o EXE .NET)
                var pastaXml = Path.Combine(string.IsNullOrWhiteSpace(configuration.PastaConfiguracao) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Evvinor_EXE") : configuration.PastaConfiguracao, "tmp", "evvinor.unidanfe");

                // The document file is deleted only when it sits directly in the temporary
                // "tmp/evvinor.unidanfe" folder under PastaConfiguracao; the folder names are
                // compared ignoring case.
                if (!string.IsNullOrWhiteSpace(configuration.Arquivo))
                {
                    // With PastaConfiguracao "C:\cfg", the file
                    // "C:\Cfg\tmp\evvinor.unidanfe\nota.xml" matches and is deleted, but a file in
                    // a subfolder of it does not match.
                    if (pastaXml.ToLower() == new FileInfo(configuration.Arquivo).DirectoryName.ToLower()
                        && File.Exists(configuration.Arquivo))
                    {
                        File.Delete(configuration.Arquivo);
                    }
                }
            }
            catch (Exception ex)
            {
                ConsoleWriter.WriteLine(ex, configuration);
                // The exception is logged, then rethrown with its original stack for the caller.
                throw;
            }
            finally
            {
                //Encerra a DLL da Unidanfe
                if (dllInitialized && !keepDllLoaded)
                {
                    // A shutdown failure is only logged, so it never replaces an exception already
                    // leaving the try block.
                    try
                    {
                        ConsoleWriter.WriteLine("DFEKILL inicio", configuration);
                        UnidanfeDLL.Kill();
                        ConsoleWriter.WriteLine("DFEKILL retorno=sucesso", configuration);
                    }
                    catch (Exception ex)
                    {
                        ConsoleWriter.WriteLine(ex, configuration);
                    }
                }
            }
        }

        internal static void Kill(bool logEnabled)
        {
            // Calls Kill without checking whether the DLL was initialized. The new configuration
            // only controls logging, and failures are logged instead of thrown.
            var configuration = new UnidanfeConfiguration { GravaLogProcesso = logEnabled };

            try
            {
                ConsoleWriter.WriteLine("DFEKILL inicio", configuration);
                UnidanfeDLL.Kill();
                ConsoleWriter.WriteLine("DFEKILL retorno=sucesso", configuration);
            }
            catch (Exception ex)
            {
                ConsoleWriter.WriteLine(ex, configuration);
            }
        }
    }
}
