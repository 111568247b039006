using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Evvinor.Utility.Web.Basic.Api
{
    /// <summary>
    /// Classe responsável pela comunicação entre o navegador e o servidor de serviços de WebApi.
    /// </summary>
    public sealed class ApiClient
    {
        private readonly Func<bool, Task<bool>> _beforeRequest;
        private readonly Func<bool, Task<bool>> _afterRequest;
        private readonly Func<string, string, bool, bool, Task<bool>> _showMessage;
        private readonly Func<Task<bool>> _processUnauthorizedRequest;

        /// <summary>
        /// Inicializa uma nova instancia do objeto
        /// </summary>
        /// <param name="beforeRequest">Ação a ser executada antes da requisição.</param>
        /// <param name="afterRequest">Ação a ser executada depois da requisição.</param>
        /// <param name="showMessage">Função para mostrar mensagem na tela.</param>
        /// <param name="processUnauthorizedRequest">Processa o retorno não autorizado da requisição.</param>
        public ApiClient(Func<bool, Task<bool>> beforeRequest, Func<bool, Task<bool>> afterRequest, Func<string, string, bool, bool, Task<bool>> showMessage, Func<Task<bool>> processUnauthorizedRequest)
        {
            _beforeRequest = beforeRequest;
            _afterRequest = afterRequest;
            _showMessage = showMessage;
            _processUnauthorizedRequest = processUnauthorizedRequest;
        }

        #region Métodos internos

        /// <summary>
        /// The handler is owned by the caller's using block; a new client per call shares only the
        /// static cookie container.
        /// </summary>
        private HttpClient GetClient(HttpClientHandler handler)
        {
            var client = new HttpClient(handler)
            {
                BaseAddress = ApiConfig.BaseAddress,
                Timeout = TimeSpan.FromDays(1)
            };
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return client;
        }

        private ApiRequestResponse<TResult> GetFailureResponse<TResult>()
        {
            // 500 marks failures caused by exceptions, where no real response exists.
            return new ApiRequestResponse<TResult>
            {
                Success = false,
                StatusCode = HttpStatusCode.InternalServerError
            };
        }

        private async Task<bool> TryInvoke(Func<bool, Task<bool>> action, bool silent = false)
        {
            // A missing callback counts as false; the result is never used by callers here.
            return action == null ? false : await action(silent);
        }

        private async Task<bool> ProcessError(string message, string details, Action errorAction, bool silent, bool waitErrorDialog)
        {
            // Runs the after-request callback before the message is shown, and the finally block
            // runs it again, so it executes twice on errors.
            await TryInvoke(_afterRequest, silent);
            errorAction?.Invoke();
            // Unlike the other callbacks this one is called without a null check and must be
            // given.
            await _showMessage(message, details, silent, waitErrorDialog);
            return true;
        }

        private async Task<bool> ProcessError(HttpResponseMessage response, Action errorAction, bool silent, bool waitErrorDialog)
        {
            var result = await response.Content.ReadAsStringAsync();
            // Only 500 bodies are read as ApiErrorResult JSON; other failures, and a 500 without a
            // message, use the reason phrase, and 401 needs no message.
            var error = response.StatusCode == HttpStatusCode.Unauthorized ? null : response.StatusCode == HttpStatusCode.InternalServerError ? JsonConvert.DeserializeObject<ApiErrorResult>(result) : new ApiErrorResult { Message = response.ReasonPhrase };
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // 401 shows no message and skips errorAction; only the unauthorized callback runs.
                if (_processUnauthorizedRequest != null)
                {
                    await _processUnauthorizedRequest();
                }
                return true;
            }
            await ProcessError(error?.Message ?? response.ReasonPhrase, response.RequestMessage?.RequestUri?.ToString(), errorAction, silent, waitErrorDialog);
            return true;
        }

        private async Task<bool> ProcessResponse(HttpResponseMessage response, Action errorAction, bool silent, bool processError, bool waitErrorDialog)
        {
            // With processError false a failure is returned silently and no callback runs.
            if (response.IsSuccessStatusCode == false && processError)
            {
                await ProcessError(response, errorAction, silent, waitErrorDialog);
            }

            return response.IsSuccessStatusCode;
        }

        private async Task<ApiRequestResponse<TValue>> ProcessResponse<TValue>(HttpResponseMessage response, Action errorAction, bool silent, bool processError, bool waitErrorDialog)
        {
            var result = new ApiRequestResponse<TValue>
            {
                Success = await ProcessResponse(response, errorAction, silent, processError, waitErrorDialog),
                StatusCode = response.StatusCode
            };
            // The body is read only on success; on failure Value keeps its default.
            if (result.Success)
            {
                result.Value = await response.Content.ReadAsAsync<TValue>();
            }
            return result;
        }

        private async Task<ApiRequestResponse<TResult>> Invoke<TResult>(Func<HttpClient, string, Task<HttpResponseMessage>> functionToExecute, string requestUri, Action errorAction, bool silent, bool processError, bool waitErrorDialog)
        {
            // Runs before the try, so an exception from the before-request callback skips the
            // after-request callback.
            await TryInvoke(_beforeRequest, silent);

            try
            {
                using (var handler = new HttpClientHandler())
                {
                    // Every request shares one cookie container, so cookies set by the API, such
                    // as a session, go out on later calls.
                    handler.CookieContainer = ApiConfig.CookieContainer;
                    using (var client = GetClient(handler))
                    {
                        var response = await functionToExecute(client, requestUri);
                        // The response is fully processed and read before the client and handler
                        // are disposed.
                        return await ProcessResponse<TResult>(response, errorAction, silent, processError, waitErrorDialog);
                    }
                }
            }
            catch (Exception ex)
            {
                // Network or deserialization exceptions become a failure response with status 500
                // instead of reaching the caller.
                if (processError)
                {
                    await ProcessError(ex.Message, ex.ToString(), errorAction, silent, waitErrorDialog);
                }
            }
            finally
            {
                // Always runs, on success, failure or exception, so each before-request call is
                // matched.
                await TryInvoke(_afterRequest, silent);
            }

            return GetFailureResponse<TResult>();
        }

        private async Task<bool> Invoke(Func<HttpClient, string, Task<HttpResponseMessage>> functionToExecute, string requestUri, Action errorAction, bool silent, bool processError, bool waitErrorDialog)
        {
            await TryInvoke(_beforeRequest, silent);
            try
            {
                using (var handler = new HttpClientHandler())
                {
                    handler.CookieContainer = ApiConfig.CookieContainer;
                    using (var client = GetClient(handler))
                    {
                        var response = await functionToExecute(client, requestUri);
                        return await ProcessResponse(response, errorAction, silent, processError, waitErrorDialog);
                    }
                }
            }
            catch (Exception ex)
            {
                if (processError)
                {
                    await ProcessError(ex.Message, ex.ToString(), errorAction, silent, waitErrorDialog);
                }
            }
            finally
            {
                await TryInvoke(_afterRequest, silent);
            }

            return false;
        }

        private async Task<ApiRequestResponse<TResult>> Invoke<TValue, TResult>(Func<HttpClient, string, TValue, Task<HttpResponseMessage>> functionToExecute, string requestUri, TValue value, Action errorAction, bool silent, bool processError, bool waitErrorDialog)
        {
            await TryInvoke(_beforeRequest, silent);

            try
            {
                using (var handler = new HttpClientHandler())
                {
                    handler.CookieContainer = ApiConfig.CookieContainer;
                    using (var client = GetClient(handler))
                    {
                        var response = await functionToExecute(client, requestUri, value);
                        return await ProcessResponse<TResult>(response, errorAction, silent, processError, waitErrorDialog);
                    }
                }
            }
            catch (Exception ex)
            {
                if (processError)
                {
                    await ProcessError(ex.Message, ex.ToString(), errorAction, silent, waitErrorDialog);
                }
            }
            finally
            {
                await TryInvoke(_afterRequest, silent);
            }

            return GetFailureResponse<TResult>();
        }

        private async Task<bool> Invoke<TValue>(Func<HttpClient, string, TValue, Task<HttpResponseMessage>> functionToExecute, string requestUri, TValue value, Action errorAction, bool silent, bool processError, bool waitErrorDialog)
        {
            await TryInvoke(_beforeRequest, silent);
            try
            {
                using (var handler = new HttpClientHandler())
                {
                    handler.CookieContainer = ApiConfig.CookieContainer;
                    using (var client = GetClient(handler))
                    {
                        var response = await functionToExecute(client, requestUri, value);
                        return await ProcessResponse(response, errorAction, silent, processError, waitErrorDialog);
                    }
                }
            }
            catch (Exception ex)
            {
                if (processError)
                {
                    await ProcessError(ex.Message, ex.ToString(), errorAction, silent, waitErrorDialog);
                }
            }
            finally
            {
                await TryInvoke(_afterRequest, silent);
            }

            return false;
        }

        #endregion

        #region API externa

        /// <summary>
        /// Realiza uma requisição HTTP Get.
        /// </summary>
        /// <param name="requestUri">URL da requisição.</param>
        /// <param name="errorAction">Ação a ser executada em caso de erro.</param>
        /// <param name="silent">Determina que seja silenciosa.</param>
        /// <param name="processError">Determina que seja processado o erro.</param>
        /// <param name="waitErrorDialog">Determina se deve aguardar até que a caixa de diálogo que exibe a mensagem de erro seja fechada.</param>
        /// <returns>Retorna verdadeiro caso a operação tenha sido realizada com sucesso.</returns>
        public async Task<bool> Get(string requestUri, Action errorAction = null, bool silent = false, bool processError = true, bool waitErrorDialog = false)
        {
            return await Invoke((_client, _requestUri) => _client.GetAsync(_requestUri), requestUri, errorAction, silent, processError, waitErrorDialog);
        }

        /// <summary>
        /// Realiza uma requisição HTTP Get.
        /// </summary>
        /// <typeparam name="TResult">Tipo do resultado de retorno.</typeparam>
        /// <param name="requestUri">URL da requisição.</param>
        /// <param name="errorAction">Ação a ser executada em caso de erro.</param>
        /// <param name="silent">Determina que seja silenciosa.</param>
        /// <param name="processError">Determina que seja processado o erro.</param>
        /// <param name="waitErrorDialog">Determina se deve aguardar até que a caixa de diálogo que exibe a mensagem de erro seja fechada.</param>
        /// <returns>Resultado da operação sendo que <see cref="ApiRequestResponse{TValue}.Success"/> é verdadeiro caso a operação tenha sido realizada com sucesso.</returns>
        public async Task<ApiRequestResponse<TResult>> Get<TResult>(string requestUri, Action errorAction = null, bool silent = false, bool processError = true, bool waitErrorDialog = false)
        {
            return await Invoke<TResult>((_client, _requestUri) => _client.GetAsync(_requestUri), requestUri, errorAction, silent, processError, waitErrorDialog);
        }

        /// <summary>
        /// Realiza uma requisição HTTP Post.
        /// </summary>
        /// <typeparam name="TValue">Tipo do objeto a ser enviado na requisição.</typeparam>
        /// <param name="requestUri">URL da requisição.</param>
        /// <param name="value">Objeto a ser enviado.</param>
        /// <param name="errorAction">Ação a ser executada em caso de erro.</param>
        /// <param name="silent">Determina que seja silenciosa.</param>
        /// <param name="processError">Determina que seja processado o erro.</param>
        /// <param name="waitErrorDialog">Determina se deve aguardar até que a caixa de diálogo que exibe a mensagem de erro seja fechada.</param>
        /// <param name="postOnBackground">Determina que seja enviada em segundo plano, de forma silenciosa.</param>
        /// <returns>Retorna verdadeiro caso a operação tenha sido realizada com sucesso.</returns>
        public async Task<bool> Post<TValue>(string requestUri, TValue value, Action errorAction = null, bool silent = false, bool processError = true, bool waitErrorDialog = false, bool postOnBackground = false)
        {
            return await Invoke((_client, _requestUri, _value) => _client.PostAsJsonAsync(_requestUri, _value), requestUri, value, errorAction, silent || postOnBackground, processError, waitErrorDialog);
        }

        /// <summary>
        /// Realiza uma requisição HTTP Post.
        /// </summary>
        /// <typeparam name="TValue">Tipo do objeto a ser enviado na requisição.</typeparam>
        /// <typeparam name="TResult">Tipo do resultado de retorno.</typeparam>
        /// <param name="requestUri">URL da requisição.</param>
        /// <param name="value">Objeto a ser enviado.</param>
        /// <param name="errorAction">Ação a ser executada em caso de erro.</param>
        /// <param name="silent">Determina que seja silenciosa.</param>
        /// <param name="processError">Determina que seja processado o erro.</param>
        /// <param name="waitErrorDialog">Determina se deve aguardar até que a caixa de diálogo que exibe a mensagem de erro seja fechada.</param>
        /// <param name="postOnBackground">Determina que seja enviada em segundo plano, de forma silenciosa.</param>
        /// <returns>Resultado da operação sendo que <see cref="ApiRequestResponse{TValue}.Success"/> é verdadeiro caso a operação tenha sido realizada com sucesso.</returns>
        public async Task<ApiRequestResponse<TResult>> Post<TValue, TResult>(string requestUri, TValue value, Action errorAction = null, bool silent = false, bool processError = true, bool waitErrorDialog = false, bool postOnBackground = false)
        {
            return await Invoke<TValue, TResult>((_client, _requestUri, _value) => _client.PostAsJsonAsync(_requestUri, _value), requestUri, value, errorAction, silent || postOnBackground, processError, waitErrorDialog);
        }

        /// <summary>
        /// Realiza uma requisição HTTP Put.
        /// </summary>
        /// <typeparam name="TValue">Tipo do objeto a ser enviado na requisição.</typeparam>
        /// <param name="requestUri">URL da requisição.</param>
        /// <param name="value">Objeto a ser enviado.</param>
        /// <param name="errorAction">Ação a ser executada em caso de erro.</param>
        /// <param name="silent">Determina que seja silenciosa.</param>
        /// <param name="processError">Determina que seja processado o erro.</param>
        /// <param name="waitErrorDialog">Determina se deve aguardar até que a caixa de diálogo que exibe a mensagem de erro seja fechada.</param>
        /// <returns>Retorna verdadeiro caso a operação tenha sido realizada com sucesso.</returns>
        public async Task<bool> Put<TValue>(string requestUri, TValue value, Action errorAction = null, bool silent = false, bool processError = true, bool waitErrorDialog = false)
        {
            return await Invoke((_client, _requestUri, _value) => _client.PutAsJsonAsync(_requestUri, _value), requestUri, value, errorAction, silent, processError, waitErrorDialog);
        }

        /// <summary>
        /// Realiza uma requisição HTTP Put.
        /// </summary>
        /// <typeparam name="TValue">Tipo do objeto a ser enviado na requisição.</typeparam>
        /// <typeparam name="TResult">Tipo do resultado de retorno.</typeparam>
        /// <param name="requestUri">URL da requisição.</param>
        /// <param name="value">Objeto a ser enviado.</param>
        /// <param name="errorAction">Ação a ser executada em caso de erro.</param>
        /// <param name="silent">Determina que seja silenciosa.</param>
        /// <param name="processError">Determina que seja processado o erro.</param>
        /// <param name="waitErrorDialog">Determina se deve aguardar até que a caixa de diálogo que exibe a mensagem de erro seja fechada.</param>
        /// <returns>Resultado da operação sendo que <see cref="ApiRequestResponse{TValue}.Success"/> é verdadeiro caso a operação tenha sido realizada com sucesso.</returns>
        public async Task<ApiRequestResponse<TResult>> Put<TValue, TResult>(string requestUri, TValue value, Action errorAction = null, bool silent = false, bool processError = true, bool waitErrorDialog = false)
        {
            return await Invoke<TValue, TResult>((_client, _requestUri, _value) => _client.PutAsJsonAsync(_requestUri, _value), requestUri, value, errorAction, silent, processError, waitErrorDialog);
        }

        /// <summary>
        /// Realiza uma requisição HTTP Delete.
        /// </summary>
        /// <param name="requestUri">URL da requisição.</param>
        /// <param name="value">Identificador do recurso a ser removido.</param>
        /// <param name="errorAction">Ação a ser executada em caso de erro.</param>
        /// <param name="silent">Determina que seja silenciosa.</param>
        /// <param name="processError">Determina que seja processado o erro.</param>
        /// <param name="waitErrorDialog">Determina se deve aguardar até que a caixa de diálogo que exibe a mensagem de erro seja fechada.</param>
        /// <returns>Retorna verdadeiro caso a operação tenha sido realizada com sucesso.</returns>
        public async Task<bool> Delete(string requestUri, long value, Action errorAction = null, bool silent = false, bool processError = true, bool waitErrorDialog = false)
        {
            // The id is appended with no separator, so requestUri must end with one, e.g. "items/"
            // and 5 give "items/5".
            return await Invoke((_client, _requestUri, _value) => _client.DeleteAsync($"{_requestUri}{_value}"), requestUri, value, errorAction, silent, processError, waitErrorDialog);
        }

        #endregion
    }
}
