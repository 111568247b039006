using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Evvinor.WatchDogService;
using Xunit;

namespace Evvinor.Tests.WatchDog
{
    /// <summary>
    /// O WatchDog pelo LauncherService.Start(): os "aplicativos" e o atualizador são pequenos scripts sh que
    /// anotam o seu pid (e os argumentos); cada teste encerra pelo id todos os processos que iniciou.
    /// </summary>
    public class LauncherServiceTests : IDisposable
    {
        /// <summary>
        /// Pasta do serviço no AppDomain de cada teste (sem cópia de sombra): ali ficam a pasta updater e os .version.
        /// </summary>
        private static readonly string ServiceDir = AppDomain.CurrentDomain.BaseDirectory;

        private readonly string dir = Path.Combine(Path.GetTempPath(), "wd-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> files = new List<string>();
        private readonly List<AppDomain> domains = new List<AppDomain>();
        private HttpListener server;
        private int requests;

        public LauncherServiceTests()
        {
            Directory.CreateDirectory(dir);
            Script(Path.Combine(ServiceDir, "updater", "Evvinor.WatchDogUpdater.exe"), $"echo $$ >> '{dir}/updater.pids'; printf '[%s]' \"$(pwd)\" \"$@\" > '{dir}/updater.args'");
        }

        [Fact]
        public void AppQueTermina_EIniciadoDeNovo()
        {
            Start(false, ("app1", App("a", exits: true)));
            Assert.True(WaitFor(() => Pids("a").Length >= 2));
            // Started in its own folder, whatever the service's working folder is.
            Assert.Equal(dir, File.ReadAllLines(Path.Combine(dir, "a.pwd"))[0]);
        }

        [Fact]
        public void AllowClose_AppQueTerminaNaoEIniciadoDeNovo()
        {
            Start(false, ("app1", App("a", exits: true)), ("app1AllowClose", "true"));
            Assert.True(WaitFor(() => Pids("a").Length == 1));
            Thread.Sleep(2500);
            Assert.Single(Pids("a"));
        }

        [Fact]
        public void Configuracao_CurrentDirectoryFlagInvalidaEParadaNoPrimeiroVazio()
        {
            var name = "wd-" + Guid.NewGuid().ToString("N") + ".sh";
            Script(Path.Combine(ServiceDir, name), $"echo $$ >> '{dir}/a.pids'");
            Start(false, ("app1", "{CurrentDirectory}/" + name), ("app1AllowClose", "sim"), ("app2", " "), ("app3", App("c", exits: false)));
            Assert.True(WaitFor(() => Pids("a").Length >= 2));
            Assert.Empty(Pids("c"));
        }

        [Fact]
        public void VersaoNova_IniciaOAtualizador()
        {
            var name = Serve("2.0");
            File.WriteAllText(Path.Combine(ServiceDir, name + ".version"), "{\"Name\":\"" + name + "\",\"Version\":\"1.0\"}");
            var app = App("a", exits: false);
            Start(false, ("app1", app), ("app1UpdateUrl", Url(name)), ("app1UpdateSilent", "true"));
            var args = Path.Combine(dir, "updater.args");
            Assert.True(WaitFor(() => File.Exists(args) && File.ReadAllText(args).Length > 0));
            // A pasta de trabalho (o serviço) e os argumentos que o atualizador lê aos pares.
            var expected = $"[{ServiceDir}][appname][{name}][apptorestart][{app}][updateurl][{Url("Setup.exe")}?v=2.0][version][2.0][silent][true]";
            Assert.Equal(expected, File.ReadAllText(args));
        }

        [Fact]
        public void VersaoIgual_NaoAtualizaSalvoForceUpdateUmaVez()
        {
            var name = Serve("2.0");
            File.WriteAllText(Path.Combine(ServiceDir, name + ".version"), "{\"Name\":\"" + name + "\",\"Version\":\"2.0\"}");
            Start(false, ("app1", App("a", exits: false)), ("app1UpdateUrl", Url(name)));
            Assert.True(WaitFor(() => requests >= 1));
            Thread.Sleep(1500);
            Assert.Empty(Pids("updater"));

            Start(true, ("app1", App("b", exits: false)), ("app1UpdateUrl", Url(name)));
            Assert.True(WaitFor(() => Pids("updater").Length == 1));
        }

        /// <summary>
        /// Inicia um LauncherService num AppDomain próprio, cujo arquivo de configuração tem as chaves informadas
        /// (no Mono, ConfigurationManager.RefreshSection não relê o appSettings já lido).
        /// </summary>
        private void Start(bool forceUpdate, params (string Key, string Value)[] settings)
        {
            var config = Path.Combine(dir, domains.Count + ".config");
            new XElement("configuration", new XElement("appSettings",
                settings.Select(s => new XElement("add", new XAttribute("key", s.Key), new XAttribute("value", s.Value))))).Save(config);
            var domain = AppDomain.CreateDomain("WatchDog", null, new AppDomainSetup { ApplicationBase = ServiceDir, ConfigurationFile = config });
            domains.Add(domain);
            ((Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName)).Start(forceUpdate);
        }

        /// <summary>
        /// Roda no AppDomain do serviço: o que o Program.Main faz, sem o mutex nem a janela.
        /// </summary>
        public class Runner : MarshalByRefObject
        {
            public void Start(bool forceUpdate)
            {
                Evvinor.WatchDog.Configuration.ForceUpdate = forceUpdate;
                new LauncherService().Start();
            }
        }

        /// <summary>
        /// Um aplicativo: anota o pid em &lt;name&gt;.pids e a pasta de trabalho em &lt;name&gt;.pwd, e termina logo ou fica rodando.
        /// </summary>
        private string App(string name, bool exits)
        {
            var path = Path.Combine(dir, name + ".sh");
            Script(path, $"echo $$ >> '{dir}/{name}.pids'; pwd >> '{dir}/{name}.pwd'" + (exits ? "" : "; exec sleep 60"));
            return path;
        }

        private void Script(string path, string body)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            files.Add(path);
            using (var chmod = Process.Start("chmod", $"+x \"{path}\""))
                chmod.WaitForExit();
        }

        private int[] Pids(string name)
        {
            var file = Path.Combine(dir, name + ".pids");
            return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Length > 0).Select(int.Parse).ToArray() : new int[0];
        }

        /// <summary>
        /// Serve em 127.0.0.1, numa porta livre, o UpdateDetail atual de um aplicativo de nome único.
        /// </summary>
        private string Serve(string version)
        {
            var name = "wd-" + Guid.NewGuid().ToString("N");
            server = Libs.ApiClientTests.StartListener(out var port);
            var json = "{\"Name\":\"" + name + "\",\"Version\":\"" + version + "\",\"UpdateUrl\":\"" + $"http://127.0.0.1:{port}/Setup.exe?v={version}" + "\",\"Silent\":true}";
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = server.GetContext();
                        var body = Encoding.UTF8.GetBytes(json);
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                        Interlocked.Increment(ref requests);
                    }
                }
                catch
                {
                }
            }) { IsBackground = true }.Start();
            files.Add(Path.Combine(ServiceDir, name + ".version"));
            return name;
        }

        private string Url(string path) => server.Prefixes.Single() + path;

        private static bool WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }

        public void Dispose()
        {
            foreach (var domain in domains)
                AppDomain.Unload(domain);
            server?.Close();
            foreach (var pids in Directory.GetFiles(dir, "*.pids"))
            {
                foreach (var pid in File.ReadAllLines(pids).Where(l => l.Length > 0).Select(int.Parse))
                {
                    try
                    {
                        using (var process = Process.GetProcessById(pid))
                            process.Kill();
                    }
                    catch
                    {
                    }
                }
            }
            foreach (var file in files)
                File.Delete(file);
            Directory.Delete(Path.Combine(ServiceDir, "updater"));
            Directory.Delete(dir, true);
        }
    }
}
