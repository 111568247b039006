/*
 * Wraps the entry points of unidanfe_dfe.dll: init, set and get parameter, execute, last error and
 * kill. Each of them uses StdCall, and the string arguments are passed as BSTRs. Except
 * GetParameter, the calls go through static delegate fields that the static constructor points at
 * the P/Invoke methods, so code that can reach those fields can swap them. The static constructor
 * also sets the DLL search directory to the application folder, and Initialize turns native load
 * failures into an exception that names that folder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

// ReSharper disable ConvertToLambdaExpression
// ReSharper disable NotAccessedField.Local
// ReSharper disable InconsistentNaming
// ReSharper disable ArrangeAccessorOwnerBody
namespace Evvinor.Unidanfe
{
    /// <summary>
    /// Classe que contém as chamadas das funções da DLL
    /// </summary>
    class UnidanfeDLL
    {
        /// <summary>
        /// Assignable delegates behind Initialize, SetParameter, StartProcess, GetError and Kill;
        /// whatever is stored here at call time is what runs.
        /// </summary>
        internal static Action<string> InitializeAction;

        internal static Action<string, string> SetParameterAction;

        internal static Func<int> StartProcessAction;

        internal static Func<IntPtr> GetErrorAction;

        internal static Action KillAction;

        /// <summary>
        /// Returns a BSTR pointer that GetParameter converts to a managed string.
        /// </summary>
        [DllImport("unidanfe_dfe.dll", EntryPoint = "DFEGETPARAMETROB",
                   CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetParameterNative
        (
            [MarshalAs(UnmanagedType.BStr)] string name
        );

        [DllImport("unidanfe_dfe.dll", EntryPoint = "DFESETPARAMETROB",
                   CallingConvention = CallingConvention.StdCall)]
        private static extern void SetParameterNative
        (
            [MarshalAs(UnmanagedType.BStr)] string name,
            [MarshalAs(UnmanagedType.BStr)] string value
        );

        [DllImport("unidanfe_dfe.dll", EntryPoint = "DFEINITB",
                   CallingConvention = CallingConvention.StdCall)]
        private static extern void InitializeNative
        (
            [MarshalAs(UnmanagedType.BStr)] string acao
        );

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Returns a raw pointer; turning it into text is left to whoever calls GetError.
        /// </summary>
        [DllImport("unidanfe_dfe.dll", EntryPoint = "DFEGETERRO",
                   CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetErrorNative();

        [DllImport("unidanfe_dfe.dll", EntryPoint = "DFEKILL", CallingConvention = CallingConvention.StdCall)]
        private static extern void KillNative();

        [DllImport("unidanfe_dfe.dll", EntryPoint = "DFEEXECUTA", CallingConvention = CallingConvention.StdCall)]
        private static extern int StartProcessNative();

        /// <summary>
        /// Runs when the class is first used, so the delegates are assigned and the search
        /// directory is set before any native call made through this class.
        /// </summary>
        static UnidanfeDLL()
        {
            InitializeAction = InitializeNative;
            SetParameterAction = SetParameterNative;
            StartProcessAction = StartProcessNative;
            GetErrorAction = GetErrorNative;
            KillAction = KillNative;

            // Resolve DLLs nativas dependentes a partir da pasta do console.
            try { SetDllDirectory(AppDomain.CurrentDomain.BaseDirectory); }
            catch { /* melhor esforço: ignora falha de resolução */ }
        }

        /// <summary>
        /// Builds the message from the console folder and whether unidanfe_dfe.dll exists there,
        /// and keeps the original error as the inner exception.
        /// </summary>
        private static Exception CreateNativeLoadException(Exception innerException)
        {
            string consoleFolder = AppDomain.CurrentDomain.BaseDirectory;
            string nativePath = Path.Combine(consoleFolder, "unidanfe_dfe.dll");
            string nativeStatus = File.Exists(nativePath) ? "encontrada" : "nao encontrada";

            return new InvalidOperationException(
                "Falha ao carregar a DLL nativa do UniDANFe. " +
                "Pasta do console: " + consoleFolder + ". " +
                "DLL: " + nativePath + " (" + nativeStatus + "). " +
                "Feche os consoles antigos do UniDANFe e atualize a pasta Evvinor_EXE com todas as DLLs nativas da mesma versao.",
                innerException);
        }

        /// <summary>
        /// Obtem descrição do ultimo erro
        /// </summary>
        public static IntPtr GetError() => GetErrorAction();

        #region Torre
        public static string GetParameter(string name)
        {
            // The name is marshalled in as a BSTR, and the returned pointer is read back with
            // PtrToStringBSTR.
            return Marshal.PtrToStringBSTR(GetParameterNative(name));
        }

        /// <summary>
        /// Inicializa uma dll
        /// </summary>
        /// <param name="acao">acao a ser executada</param>
        public static void Initialize(string acao)
        {
            // Only missing library, missing entry point and bad image errors are wrapped; any
            // other exception from the native init passes through unchanged.
            try
            {
                InitializeAction(acao);
            }
            catch (DllNotFoundException ex)
            {
                throw CreateNativeLoadException(ex);
            }
            catch (EntryPointNotFoundException ex)
            {
                throw CreateNativeLoadException(ex);
            }
            catch (BadImageFormatException ex)
            {
                throw CreateNativeLoadException(ex);
            }
        }

        /// <summary>
        /// Finaliza estrutura da biblioteca
        /// </summary>
        public static void Kill() => KillAction();

        /// <summary>
        /// A null value is skipped, so the native side never receives that parameter. Any other
        /// value is sent as its ToString() text, which for numbers and dates follows the current
        /// culture.
        /// </summary>
        public static void SetParameter(string name, object value)
        {
            if (value == null)
            {
                return;
            }
            SetParameterAction(name, value.ToString());
        }

        /// <summary>
        /// Returns the native execute result unchanged.
        /// </summary>
        public static int StartProcess() => StartProcessAction();
        #endregion

        //TipoDFe 
        private enum TipoDFe
        {
            NFe,
            NFCe,
            CTe,
            MDFe,
            NFSe,
            SAT,
            CTeOS,
            CFe
        }
    }
}
