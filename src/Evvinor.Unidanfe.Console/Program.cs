using Newtonsoft.Json;
using System;
using System.IO;
using Evvinor.Unidanfe.Configurations;
using Evvinor.Unidanfe.Enumerations;
using Evvinor.Utility.Basic;

namespace Evvinor.Unidanfe.Console
{
    /// <summary>
    /// Classe de execução da Unidanfe
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Ponto de entrada
        /// </summary>
        /// <param name="args">Parametros enviados para execução da Unidanfe por linha de comando</param>
        /// <returns>0 = Sucesso; Demais valores são erros de processamento</returns>
        [STAThread]
        private static int Main(string[] args)
        {
            // Declared outside the try so the finally block can delete the settings file on every
            // exit path, including failures before it is opened.
            FileInfo configFileInfo = null;

            try
            {
                // Registered before any other work so assemblies that fail to load by default are
                // resolved through the custom handler from the first call on.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolver.AssemblyResolve);

                // Monitor mode takes a queue name as its second argument instead of an action, so
                // it must be checked before the action is parsed.
                if (args != null && args.Length >= 2 && string.Equals(args[0], "--monitor", StringComparison.OrdinalIgnoreCase))
                {
                    return ConsoleMonitorService.Run(args[1]);
                }

                if (args == null || args.Length < 2)
                {
                    throw new ArgumentException("Informe o caminho do arquivo JSON de configuração e a ação a ser executada.");
                }

                // Parsing ignores case, so "dfe" and "DFE" select the same action; an unknown name
                // stops the run before any file is read.
                if (!Enum.TryParse(args[1], true, out AcoesDLL acao))
                {
                    throw new ArgumentException($"Ação '{args[1]}' inválida.");
                }

                var isDFe = acao == AcoesDLL.DFE;

                // From here on the settings file counts as temporary and is removed in the finally
                // block, even when reading or the action fails.
                configFileInfo = new FileInfo(args[0]);

                if (!configFileInfo.Exists)
                {
                    throw new FileNotFoundException($"Arquivo '{configFileInfo.FullName}' não encontrado");
                }

                var configJSON = File.ReadAllText(configFileInfo.FullName);

                var configuration = JsonConvert.DeserializeObject<UnidanfeConfiguration>(configJSON);
                ConsoleWriter.WriteLine("Configuration read...", configuration);
                ConsoleWriter.WriteLine(() => $"XML: {configuration.Arquivo}", configuration);
                ConsoleWriter.WriteLine(() => $"PDF: {configuration.NomePDF}", configuration);

                // Only the DFE action needs a document; other actions may run with an empty
                // Arquivo.
                if (isDFe && string.IsNullOrEmpty(configuration.Arquivo))
                {
                    ConsoleWriter.WriteLine("O parâmetro 'Arquivo' deve ser um caminho válido de um arquivo ou o conteúdo XML de um documento fiscal eletrônico.", configuration);
                    throw new ArgumentNullException("O parâmetro 'Arquivo' deve ser um caminho válido de um arquivo ou o conteúdo XML de um documento fiscal eletrônico.");
                }

                UnidanfeServicesConsole.Execute(acao, configuration);

                ConsoleWriter.WriteLine("Exit success", configuration);

                return 0;
            }
            catch (Exception ex)
            {
                // Only monitor mode logs the failure here, forcing logging on because no settings
                // file gives the log flag.
                if (args != null && args.Length >= 2 && string.Equals(args[0], "--monitor", StringComparison.OrdinalIgnoreCase))
                {
                    var monitorConfiguration = new UnidanfeConfiguration { GravaLogProcesso = true };
                    ConsoleWriter.WriteLine(() => $"MONITOR falhaPartida fila={args[1]}", monitorConfiguration);
                    ConsoleWriter.WriteLine(ex, monitorConfiguration);
                }

                // The exception's hash code serves as the exit code, so any failure returns a
                // value that changes from run to run; the low bit is set so that it stays nonzero
                // where the system keeps only the low 8 bits of the exit code (Linux).
                return ex.GetHashCode() | 1;
            }
            finally
            {
                // Deletion errors are swallowed so they never replace the exit code already
                // chosen.
                try
                {
                    //Apaga o arquivo temporario de configuração
                    if (configFileInfo != null && configFileInfo.Exists)
                    {
                        configFileInfo.Delete();
                    }
                }
                catch
                {
                    //Faz nada...
                }
            }
        }
    }
}
