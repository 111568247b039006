/*
 * Substituto (stand-in) das entradas da API do Windows que os programas importam:
 *   kernel32 SetConsoleCtrlHandler, SetDllDirectoryW, GetConsoleWindow; user32 ShowWindow.
 * A build o compila com gcc em libwin32stub.so e numa cópia chamada User32.dll ao lado do exe.
 * O Mono resolve toda importação de kernel32 no próprio processo, por isso estas só são achadas
 * com a biblioteca pré-carregada: LD_PRELOAD=<pasta do exe>/libwin32stub.so mono <programa>.exe.
 *
 * SetConsoleCtrlHandler faz o que o Windows faz com Ctrl+C: SIGINT (Ctrl+C), SIGHUP (fechar) e
 * SIGTERM (desligar) chamam as rotinas registradas, da última para a primeira, numa thread
 * própria; se nenhuma devolver TRUE, o sinal segue com a ação padrão (o processo termina).
 */
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <unistd.h>

#define CTRL_C_EVENT 0
#define CTRL_CLOSE_EVENT 2
#define CTRL_SHUTDOWN_EVENT 6

typedef int (*HandlerRoutine)(unsigned int ctrlType);

static HandlerRoutine rotinas[32];
static int totalRotinas;
static int canal[2] = { -1, -1 };
static pthread_mutex_t trava = PTHREAD_MUTEX_INITIALIZER;

static void ao_receber_sinal(int sinal)
{
    unsigned char s = (unsigned char)sinal;
    if (write(canal[1], &s, 1) < 0) { /* nada a fazer dentro do tratador */ }
}

static void *despachar(void *argumento)
{
    unsigned char sinal;
    (void)argumento;
    while (read(canal[0], &sinal, 1) == 1) {
        unsigned int tipo = sinal == SIGINT ? CTRL_C_EVENT : sinal == SIGHUP ? CTRL_CLOSE_EVENT : CTRL_SHUTDOWN_EVENT;
        HandlerRoutine copia[32];
        pthread_mutex_lock(&trava);
        int total = totalRotinas;
        for (int i = 0; i < total; i++) { copia[i] = rotinas[i]; }
        pthread_mutex_unlock(&trava);

        int tratado = 0;
        for (int i = total - 1; i >= 0 && !tratado; i--) { tratado = copia[i](tipo); }
        if (!tratado) {
            signal(sinal, SIG_DFL);
            raise(sinal);
        }
    }
    return NULL;
}

int SetConsoleCtrlHandler(HandlerRoutine rotina, int adicionar)
{
    if (!rotina) { return 1; }
    pthread_mutex_lock(&trava);
    int resultado = 0;
    if (adicionar && totalRotinas < 32) {
        if (canal[0] < 0 && pipe(canal) == 0) {
            pthread_t thread;
            pthread_create(&thread, NULL, despachar, NULL);
            pthread_detach(thread);
            struct sigaction acao = { 0 };
            acao.sa_handler = ao_receber_sinal;
            sigaction(SIGINT, &acao, NULL);
            sigaction(SIGHUP, &acao, NULL);
            sigaction(SIGTERM, &acao, NULL);
        }
        rotinas[totalRotinas++] = rotina;
        resultado = 1;
    } else if (!adicionar) {
        for (int i = 0; i < totalRotinas; i++) {
            if (rotinas[i] == rotina) {
                rotinas[i] = rotinas[--totalRotinas];
                resultado = 1;
                break;
            }
        }
    }
    pthread_mutex_unlock(&trava);
    return resultado;
}

/* Aceita a pasta só se ela existir, como o Windows; NULL restaura a busca padrão. */
int SetDllDirectoryW(const uint16_t *pasta)
{
    char caminho[4096];
    size_t n = 0;
    struct stat info;
    if (!pasta) { return 1; }
    for (; *pasta && n + 4 < sizeof caminho; pasta++) {
        uint16_t c = *pasta;
        if (c < 0x80) { caminho[n++] = (char)c; }
        else if (c < 0x800) { caminho[n++] = (char)(0xC0 | c >> 6); caminho[n++] = (char)(0x80 | (c & 0x3F)); }
        else { caminho[n++] = (char)(0xE0 | c >> 12); caminho[n++] = (char)(0x80 | (c >> 6 & 0x3F)); caminho[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    caminho[n] = 0;
    return stat(caminho, &info) == 0 && S_ISDIR(info.st_mode);
}

/* Sem console do Windows aqui: não há janela a devolver (NULL), como num processo sem console. */
void *GetConsoleWindow(void)
{
    return NULL;
}

/* Sem janela não há o que mostrar ou esconder; devolve FALSE ("não estava visível"). */
int ShowWindow(void *janela, int comando)
{
    (void)janela;
    (void)comando;
    return 0;
}
