/*
 * Tests general utilities: scheduler due times, reflection-based value binding and conversion
 * under a pt-BR culture, predicate building, short name and ticket generation, hashing to hex,
 * named mutexes, culture fallback and storage units. Tests that change the thread's cultures save
 * them first and restore them in finally, so later tests on the same thread see the original
 * cultures. Results that depend on the clock or on randomness are checked against bounds and
 * patterns rather than fixed values.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evvinor.Exceptions;
using Evvinor.Utility.Basic;
using Evvinor.Utility.Security.Basic;
using Evvinor.Utility.Security.Utility;
using Xunit;

namespace Evvinor.Tests.Libs
{
    public class UtilityTests
    {
        [Fact]
        public void Scheduler_CadaFrequenciaDaAProximaDataEOIntervalo()
        {
            // Captured before the schedulers compute anything. Next must fall after it and within
            // one period, plus one second of slack for the time the loop takes.
            var now = DateTime.Now;
            // Each case pairs a frequency with its longest possible wait and a rule on the fields
            // of the next run. The monthly case allows 31 days, the longest month.
            var cases = new (Scheduler scheduler, TimeSpan period, Func<DateTime, bool> rule)[]
            {
                (Scheduler.Minutely(), TimeSpan.FromMinutes(1), d => d.Second == 0),
                (Scheduler.Hourly(15), TimeSpan.FromHours(1), d => d.Minute == 15 && d.Second == 0),
                (Scheduler.Daily(3, 30), TimeSpan.FromDays(1), d => d.Hour == 3 && d.Minute == 30),
                (Scheduler.Weekly(DayOfWeek.Monday, 3, 30), TimeSpan.FromDays(7), d => d.DayOfWeek == DayOfWeek.Monday && d.Hour == 3 && d.Minute == 30),
                (Scheduler.Monthly(1, 3, 30), TimeSpan.FromDays(31), d => d.Day == 1 && d.Hour == 3 && d.Minute == 30),
            };
            foreach (var (scheduler, period, rule) in cases)
            {
                // Due is the wait until the next run and must be positive and no longer than one
                // period. A run due exactly now therefore counts as a full period ahead.
                var due = scheduler.Due();
                var next = scheduler.Next();
                Assert.True(due > TimeSpan.Zero && due <= period, $"{due}");
                Assert.True(next > now && next <= now + period + TimeSpan.FromSeconds(1), $"{next}");
                Assert.True(rule(next), $"{next}");
                // Sem vencer, a data não anda.
                Assert.Equal(next, scheduler.Next());
            }
        }

        /// <summary>
        /// One property per conversion path: int, nullable int, decimal, DateTime, enum and string.
        /// ReadOnly has no setter.
        /// </summary>
        public sealed class Target
        {
            public int Number { get; set; }
            public int? Optional { get; set; }
            public decimal Amount { get; set; }
            public DateTime When { get; set; }
            public DayOfWeek Day { get; set; }
            public string Text { get; set; }
            public string ReadOnly => "r";
        }

        [Fact]
        public void ValueBinder_ConverteOsValoresPeloTipoDaPropriedade()
        {
            // Both cultures are saved because pt-BR is applied to both, and each one must be
            // restored separately.
            var previous = CultureInfo.CurrentUICulture;
            var previousCulture = CultureInfo.CurrentCulture;
            // Como numa máquina em português: a cultura e a da interface iguais.
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                var target = new Target { Optional = 5, Number = 9, Text = "x" };
                ValueBinder.BindData(target, "Number", "42");
                ValueBinder.BindData(target, "Amount", "1,5");
                ValueBinder.BindData(target, "When", "31/12/2024");
                ValueBinder.BindData(target, "Day", "Friday");
                // A null bound to a nullable property clears it, replacing the earlier 5.
                ValueBinder.BindData(target, "Optional", (object)null);
                // Binding to an unknown property or to a getter-only property must not throw.
                ValueBinder.BindData(target, "Inexistente", 1);
                ValueBinder.BindData(target, "ReadOnly", "w");
                Assert.Equal(42, target.Number);
                Assert.Equal(1.5m, target.Amount);
                Assert.Equal(new DateTime(2024, 12, 31), target.When);
                Assert.Equal(DayOfWeek.Friday, target.Day);
                Assert.Null(target.Optional);
                // Um número do JSON numa propriedade de texto chega como seu texto.
                ValueBinder.BindData(target, "{\"Text\":5}", null);
                Assert.Equal("5", target.Text);

                // Vazio: grava o mínimo do tipo (ou nulo) e avisa que nada foi setado.
                Assert.False(ValueBinder.SetValue(target, typeof(Target).GetProperty("Number"), ""));
                Assert.Equal(int.MinValue, target.Number);
                Assert.False(ValueBinder.SetValue(target, typeof(Target).GetProperty("Text"), ""));
                Assert.Null(target.Text);
                // A single space is not treated as empty: it is stored, and SetValue reports true.
                Assert.True(ValueBinder.SetValue(target, typeof(Target).GetProperty("Text"), " "));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = previous;
                Thread.CurrentThread.CurrentCulture = previousCulture;
            }
        }

        [Fact]
        public void ConvertionHelper_RecusaValoresInvalidosComMensagemFormatada()
        {
            // Only the UI culture is switched, and the expected messages are the Portuguese
            // resource texts.
            var previous = CultureInfo.CurrentUICulture;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("pt-BR");
            try
            {
                // Data fora do padrão curto da cultura (dd/MM/yyyy).
                var format = Assert.Throws<BasicException>(() => ConvertionHelper.Convert("1/2/2024", typeof(DateTime?)));
                Assert.Equal("O valor '1/2/2024' não é válido para o tipo 'DateTime'", ExceptionHelper.GetMessage(format));
                // Números do JSON chegam como long.
                var overflow = Assert.Throws<BasicException>(() => ConvertionHelper.Convert(300L, typeof(byte)));
                Assert.Equal("O valor '300' não é válido para o tipo 'Byte'. Valor deve estar entre 0 e 255.", ExceptionHelper.GetMessage(overflow));
                // Texto passa pelo conversor do tipo, que embrulha o erro de formato ou de faixa.
                Assert.Equal("O valor 'abc' não é válido para o tipo 'Int32'", ExceptionHelper.GetMessage(Assert.Throws<BasicException>(() => ConvertionHelper.Convert("abc", typeof(int?)))));
                // Text input goes through the type's converter and yields the same range message
                // as the long input.
                Assert.Equal("O valor '300' não é válido para o tipo 'Byte'. Valor deve estar entre 0 e 255.", ExceptionHelper.GetMessage(Assert.Throws<BasicException>(() => ConvertionHelper.Convert("300", typeof(byte)))));
                // Assert.Throws matches the exact type, so this overload must throw a plain
                // Exception and not a BasicException.
                Assert.Throws<Exception>(() => ConvertionHelper.Convert(null, null, typeof(int)));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = previous;
            }
        }

        [Fact]
        public void PredicateBuilder_CriaPredicados()
        {
            var numbers = new[] { 1, 2, 3 }.AsQueryable();
            // Create with no condition builds a predicate that accepts every element, so all three
            // are counted.
            Assert.Equal(3, numbers.Count(PredicateBuilder.Create<int>()));
            Assert.Equal(new[] { 3 }, numbers.Where(PredicateBuilder.Create<int>(n => n > 2)));
        }

        [Fact]
        public void SequentialNameGenerator_NuncaComecaComDigito()
        {
            var generator = new SequentialNameGenerator();
            // 52 one-letter names plus 52×62 two-character names is 3276; one more reaches the
            // first three-character name, so both length boundaries are crossed.
            var names = Enumerable.Range(1, 53 + 62 * 52).Select(_ => generator.Next()).ToList();
            Assert.Equal("a", names[0]);
            // Lowercase letters come first, then uppercase, which puts "Z" at index 51.
            Assert.Equal("Z", names[51]);
            Assert.Equal("aa", names[52]);
            // The first character changes fastest: after "aa" comes "ba", not "ab".
            Assert.Equal("ba", names[53]);
            Assert.Equal(names.Count, names.Distinct().Count());
            Assert.DoesNotContain(names, n => char.IsDigit(n[0]));
        }

        [Fact]
        public void TicketGenerator_GeraComOsCaracteresValidos()
        {
            // Two Randoms with the same seed give equal tickets, so the output depends only on the
            // Random that is passed in.
            Assert.Equal(TicketGenerator.Generate(12, new Random(7)), TicketGenerator.Generate(12, new Random(7)));
            var ticket = TicketGenerator.Generate(40);
            Assert.Equal(40, ticket.Length);
            Assert.Matches("^[A-Z0-9]+$", ticket);
            // A length of zero yields an empty string rather than an error.
            Assert.Equal("", TicketGenerator.Generate(0));
        }

        [Fact]
        public void EncryptionHelper_DaOResumoEmHexadecimal()
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
            {
                // The expected value is the SHA-256 of the UTF-16 little-endian bytes of the
                // input, written as uppercase two-digit hex per byte.
                var expected = string.Concat(sha.ComputeHash(System.Text.Encoding.Unicode.GetBytes("abc")).Select(b => b.ToString("X2")));
                Assert.Equal(expected, EncryptionHelper.Encrypt("abc", AsymmetricEncryptionScheme.SHA256));
            }
            Assert.Equal(EncryptionHelper.Encrypt("abc", AsymmetricEncryptionScheme.MD5), EncryptionHelper.Encrypt("abc", AsymmetricEncryptionScheme.MD5));
            Assert.NotEqual(EncryptionHelper.Encrypt("abc", AsymmetricEncryptionScheme.SHA1), EncryptionHelper.Encrypt("abd", AsymmetricEncryptionScheme.SHA1));
            // SHA-512 gives 64 bytes, which is 128 hex characters.
            Assert.Equal(128, EncryptionHelper.Encrypt("abc", AsymmetricEncryptionScheme.SHA512).Length);
            // A value outside the enum's defined schemes throws NotImplementedException.
            Assert.Throws<NotImplementedException>(() => EncryptionHelper.Encrypt("abc", (AsymmetricEncryptionScheme)99));
        }

        [Fact]
        public void MutexHelper_SoAPrimeiraInstanciaEhUnica()
        {
            // A fresh name per run keeps a mutex left by another process or run from affecting the
            // result.
            var name = "Evvinor.Tests." + Guid.NewGuid().ToString("N");
            Assert.True(MutexHelper.IsSingleInstance(name));
            using (var mutex = MutexHelper.OpenOrCreateMutex(name))
            {
                // The check runs on another thread because a Mutex is reentrant for its owning
                // thread; on this thread the held mutex could be acquired again.
                Assert.False(Task.Run(() => MutexHelper.IsSingleInstance(name)).Result);
                // ReleaseMutex succeeds only on the owning thread, so this relies on
                // OpenOrCreateMutex returning the mutex already acquired by this thread.
                mutex.ReleaseMutex();
            }
        }

        [Fact]
        public void CultureHelper_DevolveACulturaOuOPadrao()
        {
            // Lookup ignores case ("EN-us" finds en-US), and unsupported or null input falls back
            // to the default.
            var helper = new CultureHelper(new[] { "pt-BR", "en-US" }, "pt-BR");
            Assert.Equal("en-US", helper.GetCultureOrDefault("EN-us").Name);
            Assert.Equal("pt-BR", helper.GetCultureOrDefault("es-ES").Name);
            Assert.Equal("pt-BR", helper.GetCultureOrDefault(null).Name);
            // When the default is not among the supported cultures, the result is null instead of
            // a culture.
            Assert.Null(new CultureHelper(new[] { "pt-BR" }, "en-US").GetCultureOrDefault(""));
        }

        [Fact]
        public void DigitalStorage_DaOsBytesDaUnidade()
        {
            // Megabyte and gigabyte are powers of 1024: 1024² and 1024³.
            Assert.Equal(1048576, DigitalStorage.GetBytesInUnit(UnitOfInformation.Megabyte));
            Assert.Equal(1073741824, DigitalStorage.GetBytesInUnit(UnitOfInformation.Gigabyte));
            Assert.Equal(1, DigitalStorage.GetBytesInUnit(UnitOfInformation.Kilobyte));
        }
    }
}
