/*
 * Resolves assemblies the runtime could not find by looking for a matching .dll file in three
 * folders in turn: the domain's relative search path, the folder of the executing assembly, then
 * the current directory. Any failure is swallowed and yields null.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Evvinor.Utility.Basic
{
	public static class AssemblyResolver
	{
		/// <summary>
		/// Returns null when the file is missing or cannot be loaded; LoadFile requires an absolute
		/// path, hence FullName.
		/// </summary>
		private static Assembly AssemblyResolve(string path)
		{
			try
			{
				FileInfo file = new FileInfo(path);
				return (file.Exists) ? Assembly.LoadFile(file.FullName) : null;
			}
			catch {}
			return null;
		}

		private static String GetCodeBaseDirectory()
		{
			String codeBase = Assembly.GetExecutingAssembly().CodeBase;
			if (string.IsNullOrWhiteSpace(codeBase)) { return ""; }
			var builder = new UriBuilder(codeBase);
			codeBase = Uri.UnescapeDataString(builder.Path);
			codeBase = Path.GetDirectoryName(codeBase);
			return codeBase;
		}

		public static Assembly AssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				// Only the simple name before the first comma is used, e.g. "Foo.Bar,
				// Culture=neutral" probes for Foo.Bar.dll.
				var partes = args?.Name?.Split(',');
				if (partes.IsNullOrEmpty()) { return null; }

				string dllName = partes.FirstOrDefault();

				Assembly assemblyLoad = AssemblyResolve(Path.Combine(AppDomain.CurrentDomain.RelativeSearchPath ?? "", dllName + ".dll"));
				if (assemblyLoad != null) { return assemblyLoad; }

				assemblyLoad = AssemblyResolve(Path.Combine(GetCodeBaseDirectory(), dllName + ".dll"));
				if (assemblyLoad != null) { return assemblyLoad; }

				assemblyLoad = AssemblyResolve(Path.Combine(Directory.GetCurrentDirectory(), dllName + ".dll"));
				if (assemblyLoad != null) { return assemblyLoad; }
			}
            catch { }

            return null;
		}
	}
}
