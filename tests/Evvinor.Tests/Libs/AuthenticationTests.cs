/*
 * Tests AuthenticationOrchestrator and RegionEndpointHelper through one in-memory Services object
 * that acts as the dependency resolver, the token store, the application authenticator and the
 * per-execution storage. The constructor installs that object as DependencyManager.Resolver, and
 * the tests read its public fields to see what the orchestrator saved, cached or deleted.
 * ExecutionContext supplies a token that carries an AWS region, so the tests can check that the
 * helper prefers the user's region.
 */
using System;
using System.Collections.Generic;
using Amazon;
using Evvinor.Exceptions;
using Evvinor.Utility.AWS.Enumeration;
using Evvinor.Utility.AWS.Model.Basic;
using Evvinor.Utility.AWS.Model.Utility;
using Evvinor.Utility.Basic;
using Evvinor.Utility.Contract;
using Evvinor.Utility.Security.Basic;
using Evvinor.Utility.Security.Contract;
using Evvinor.Utility.Security.Utility;
using Xunit;

namespace Evvinor.Tests.Libs
{
    /// <summary>
    /// Placed in the DependencyManager collection because Resolver is static and shared with other
    /// tests.
    /// </summary>
    [Collection(nameof(DependencyManager))]
    public class AuthenticationTests
    {
        /// <summary>
        /// O orquestrador é único no processo e resolve seus serviços uma vez só: todos os testes usam os mesmos.
        /// </summary>
        private static readonly Services Current = new Services();

        public AuthenticationTests()
        {
            // This runs for every test instance, but the value is always the same static object,
            // so services the singleton has already resolved still match it.
            DependencyManager.Resolver = Current;
        }

        /// <summary>
        /// O resolvedor, o armazenamento e o autenticador que uma aplicação entrega ao DependencyManager.
        /// </summary>
        private sealed class Services : IDependencyResolver, IAuthenticationStore, IApplicationAutenticator, IExecutionStorage
        {
            /// <summary>
            /// The first test expects the token for tenant T1 and user 10 under the key
            /// AUTH_GEMINI_T1_10.
            /// </summary>
            public readonly Dictionary<string, AuthenticationToken> _store = new Dictionary<string, AuthenticationToken>();
            /// <summary>
            /// Per-execution values; clearing this dictionary simulates a new execution.
            /// </summary>
            public readonly Dictionary<object, object> _execution = new Dictionary<object, object>();
            /// <summary>
            /// Holds the last key passed to SaveAuthentication and becomes null after
            /// DeleteAuthentication.
            /// </summary>
            public AuthenticationKey _savedKey;
            public IExecutionContext _executionContext;

            /// <summary>
            /// Returns the execution context when IExecutionContext is requested and this object
            /// for every other service, so one instance covers every interface; a type it does not
            /// implement fails the cast.
            /// </summary>
            public TService GetService<TService>() => typeof(TService) == typeof(IExecutionContext) ? (TService)_executionContext : (TService)(object)this;
            public TService GetRequiredService<TService>() => GetService<TService>();
            public void Save(string key, AuthenticationToken token, TimeSpan timeout) => _store[key] = token;
            public void Renew(string key, TimeSpan timeout) { }
            public void Delete(string key) => _store.Remove(key);
            public AuthenticationToken GetToken(string userKey) => _store.TryGetValue(userKey, out var token) ? token : null;
            public TimeSpan AuthenticationTimeout => TimeSpan.FromHours(1);
            public string GetIdentityName() => "maria";
            public AuthenticationKey GetAuthenticationKey() => _savedKey;
            /// <summary>
            /// Any user name with the correct password gets tenant T1 and user 10; otherwise the
            /// result is null, which the orchestrator turns into the exception checked in the
            /// refusal test.
            /// </summary>
            public AuthenticationToken Authenticate(BasicCredentials credentials) =>
                credentials.Password == "segredo" ? new AuthenticationToken { UserID = 10, TenantIdentifier = "T1" } : null;
            public bool Unlock(BasicCredentials credentials) => credentials.UserName == "maria" && credentials.Password == "segredo";
            public void SaveAuthentication(AuthenticationKey key, string userName) => _savedKey = key;
            public void DeleteAuthentication() => _savedKey = null;
            public TObject Get<TObject>(object key) where TObject : class => _execution.TryGetValue(key, out var value) ? (TObject)value : null;
            /// <summary>
            /// Unlike Get, which returns null, GetAs throws KeyNotFoundException for a missing key.
            /// </summary>
            public TObject GetAs<TObject>(object key) => (TObject)_execution[key];
            public void Set(object key, object value) => _execution[key] = value;
            public void Remove(object key) => _execution.Remove(key);
        }

        [Fact]
        public void AuthenticationOrchestrator_AutenticaLeBloqueiaERemove()
        {
            var orchestrator = AuthenticationOrchestrator.Instance;
            var state = Current;

            // Authenticate sets the culture on the token, stores the token and saves its key.
            var token = orchestrator.Authenticate(new BasicCredentials { UserName = "maria", Password = "segredo" }, "GEMINI", "pt-BR");
            Assert.Equal("pt-BR", token.CultureName);
            Assert.Equal(state._savedKey.Identifier, token.Key);
            Assert.Same(token, state._store["AUTH_GEMINI_T1_10"]);

            // Nova execução: lido do armazenamento e guardado para a execução.
            state._execution.Clear();
            // With the execution cache empty, the token is found again in the store through the
            // saved key.
            Assert.Same(token, orchestrator.GetAuthenticationToken());

            // Um novo login troca o identificador: a chave antiga deixa de valer e é apagada.
            var oldKey = state._savedKey;
            var newer = orchestrator.Reauthenticate(new SecretKey { Password = "segredo" }, "GEMINI");
            Assert.NotEqual(token.Key, newer.Key);
            Assert.Equal("pt-BR", newer.CultureName);
            // Putting the old key back simulates a client that still holds it after
            // reauthenticating.
            state._savedKey = oldKey;
            state._execution.Clear();
            // The stale key no longer resolves, and the orchestrator clears the saved key.
            Assert.Null(orchestrator.GetAuthenticationToken());
            Assert.Null(state._savedKey);

            Assert.True(orchestrator.Unlock(new SecretKey { Password = "segredo" }));
            Assert.False(orchestrator.Unlock(new SecretKey { Password = "errada" }));

            orchestrator.Authenticate(new BasicCredentials { UserName = "maria", Password = "segredo" }, "GEMINI", null);
            // Lock empties the token store but keeps the saved key; only DeleteAuthentication
            // clears it.
            orchestrator.Lock();
            Assert.Empty(state._store);
            Assert.NotNull(state._savedKey);
            orchestrator.DeleteAuthentication();
            Assert.Null(state._savedKey);
        }

        [Fact]
        public void AuthenticationOrchestrator_RecusaProdutoVazioECredencialInvalida()
        {
            // A blank product identifier is rejected before any authentication happens.
            var blank = Assert.Throws<BasicException>(() => AuthenticationOrchestrator.Instance.Authenticate(new BasicCredentials { Password = "segredo" }, " ", null));
            Assert.Equal("O identificador do produto não foi informado.", blank.Message);
            // The authenticator returns null for a wrong password, and the orchestrator turns that
            // into this exception.
            var refused = Assert.Throws<BasicException>(() => AuthenticationOrchestrator.Instance.Authenticate(new BasicCredentials { Password = "x" }, "GEMINI", null));
            Assert.Equal("Não foi possível obter a autenticação do usuário.", refused.Message);
        }

        [Fact]
        public void RegionEndpointHelper_ConverteEPrefereARegiaoDoUsuario()
        {
            // From converts in both directions between the project's enum and the SDK endpoint.
            Assert.Same(RegionEndpoint.SAEast1, RegionEndpointHelper.From(AwsRegionEndpoint.SAEast1));
            Assert.Equal(AwsRegionEndpoint.EUNorth1, RegionEndpointHelper.From(RegionEndpoint.EUNorth1));
            // Zero, and any endpoint outside the mapping, throw ArgumentException.
            Assert.Throws<ArgumentException>(() => RegionEndpointHelper.From((AwsRegionEndpoint)0));
            Assert.Throws<ArgumentException>(() => RegionEndpointHelper.From(RegionEndpoint.APSoutheast2));

            var config = new AwsConfig { Region = RegionEndpoint.USEast1 };
            // With no execution context, Get falls back to the config region.
            Current._executionContext = null;
            Assert.Same(RegionEndpoint.USEast1, RegionEndpointHelper.Get(config));
            // When the context's token carries a region, that region is used instead of the
            // config's.
            Current._executionContext = new ExecutionContext(new AuthenticationToken { AwsRegion = AwsRegionEndpoint.EUWest2 });
            try
            {
                Assert.Same(RegionEndpoint.EUWest2, RegionEndpointHelper.Get(config));
            }
            finally
            {
                // Reset so that later tests using the shared Services see no context.
                Current._executionContext = null;
            }
        }

        /// <summary>
        /// A minimal context in which only the token matters; every other member returns a default.
        /// </summary>
        private sealed class ExecutionContext : IExecutionContext
        {
            public ExecutionContext(AuthenticationToken token) => AuthenticationToken = token;
            public AuthenticationToken AuthenticationToken { get; }
            public bool Api { get; set; }
            public string CultureName { get; set; }
            public bool ExceptionHandled { get; set; }
            public bool IsAuthenticationInvalidated { get; set; }
            public string ContextIdentifier => null;
            public string GetContract() => null;
            public string GetCultureName() => null;
            public bool IsAdministratorUserAuthenticated() => false;
            public bool IsAdministratorOrDeploymentUserAuthenticated() => false;
            public bool IsContractorUserAuthenticated() => false;
            public void SetAuthenticationToken(AuthenticationToken authenticationToken) { }
            public void Complete() { }
            public void Dispose() { }
        }
    }
}
