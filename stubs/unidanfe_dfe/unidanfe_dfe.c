/*
 * Substituto (stand-in) do renderizador nativo de DANFE "unidanfe_dfe.dll", que o console
 * Evvinor.Unidanfe.Console (001) carrega por P/Invoke: DFEINITB, DFESETPARAMETROB,
 * DFEGETPARAMETROB, DFEEXECUTA, DFEGETERRO e DFEKILL. A build o compila com gcc num objeto
 * compartilhado com exatamente esse nome, ao lado do exe.
 *
 * Guarda os parâmetros recebidos desde DFEINITB até DFEKILL. Em DFEEXECUTA, conforme a ação:
 *   DFE        lê o documento de "Arquivo" (caminho ou o próprio XML) e grava em PastaPDF/NomePDF
 *              um PDF pequeno com a chave de acesso e o número de cópias;
 *   EMAIL_EXT  grava a mensagem que enviaria num .txt em <PastaConfiguracao>/emails_ext;
 *   CONTAEMAIL guarda a conta SMTP em <PastaConfiguracao>/contasemail.xml, que
 *              DFEGETPARAMETROB("contasemail") devolve como <contasEmail><contaEmail .../>...;
 *   CONFIGURAR, EMAILS, LICENCAS, ENVIAEMAIL abrem janelas do Windows ou enviam pelo serviço real:
 *              aqui só escrevem uma linha dizendo o que seria aberto ou enviado.
 * Não decide nada sobre licenças.
 *
 * Sob o Mono uma string [MarshalAs(BStr)] chega como ponteiro para texto UTF-16 precedido do seu
 * tamanho em bytes (inteiro de 32 bits); o BSTR devolvido segue a mesma forma.
 */
#include <ctype.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define MAX_PARAMETROS 256

static char *nomes[MAX_PARAMETROS];
static char *valores[MAX_PARAMETROS];
static int totalParametros;
static char acaoAtual[64];
static char erro[4096];
static uint32_t *ultimoRetorno;

static char *utf16_para_utf8(const uint16_t *texto)
{
    size_t tamanho = texto ? ((const uint32_t *)texto)[-1] / 2 : 0;
    char *saida = malloc(tamanho * 3 + 1), *p = saida;
    for (size_t i = 0; i < tamanho; i++) {
        uint32_t c = texto[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < tamanho) {
            c = 0x10000 + ((c - 0xD800) << 10) + (texto[++i] - 0xDC00);
        }
        if (c < 0x80) { *p++ = c; }
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return saida;
}

/* Devolve um BSTR (UTF-16 com o tamanho em bytes antes do texto); vale até a próxima chamada. */
static uint16_t *utf8_para_bstr(const char *texto)
{
    const unsigned char *s = (const unsigned char *)texto;
    size_t n = strlen(texto), k = 0;
    free(ultimoRetorno);
    ultimoRetorno = malloc(4 + (n + 1) * 4);
    uint16_t *saida = (uint16_t *)(ultimoRetorno + 1);
    for (size_t i = 0; i < n;) {
        uint32_t c = s[i];
        int extras = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= extras ? 0x3F >> extras : 0x7F;
        for (i++; extras-- > 0 && i < n; i++) { c = c << 6 | (s[i] & 0x3F); }
        if (c >= 0x10000) { c -= 0x10000; saida[k++] = 0xD800 + (c >> 10); c = 0xDC00 + (c & 0x3FF); }
        saida[k++] = c;
    }
    saida[k] = 0;
    ultimoRetorno[0] = k * 2;
    return saida;
}

static void limpar(void)
{
    for (int i = 0; i < totalParametros; i++) { free(nomes[i]); free(valores[i]); }
    totalParametros = 0;
    acaoAtual[0] = 0;
    erro[0] = 0;
}

/* Valor do parâmetro (nomes sem distinção de maiúsculas) ou "" quando não foi informado. */
static const char *parametro(const char *nome)
{
    for (int i = 0; i < totalParametros; i++) {
        if (strcasecmp(nomes[i], nome) == 0) { return valores[i]; }
    }
    return "";
}

static void caminho(char *destino, size_t tamanho, const char *pasta, const char *nome)
{
    size_t n = strlen(pasta);
    snprintf(destino, tamanho, "%s%s%s", pasta, (n && pasta[n - 1] != '/') ? "/" : "", nome);
}

static const char *nome_arquivo(const char *caminhoArquivo)
{
    const char *barra = strrchr(caminhoArquivo, '/');
    return barra ? barra + 1 : caminhoArquivo;
}

static char *ler_arquivo(const char *caminhoArquivo)
{
    FILE *f = fopen(caminhoArquivo, "rb");
    if (!f) { return NULL; }
    fseek(f, 0, SEEK_END);
    long tamanho = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *conteudo = malloc(tamanho + 1);
    conteudo[fread(conteudo, 1, tamanho, f)] = 0;
    fclose(f);
    return conteudo;
}

/* Escreve o texto com &, <, > e " como entidades XML. */
static void escrever_xml(FILE *f, const char *elemento, const char *texto)
{
    fprintf(f, "<%s>", elemento);
    for (; *texto; texto++) {
        switch (*texto) {
            case '&': fputs("&amp;", f); break;
            case '<': fputs("&lt;", f); break;
            case '>': fputs("&gt;", f); break;
            case '"': fputs("&quot;", f); break;
            default: fputc(*texto, f);
        }
    }
    fprintf(f, "</%s>", elemento);
}

static int falhar(const char *formato, const char *a, const char *b)
{
    snprintf(erro, sizeof erro, formato, a, b);
    return -1;
}

static int gravar_pdf(const char *arquivoPdf, const char *chave, int copias)
{
    char conteudo[1024], pdf[4096];
    long deslocamentos[6];
    int n = 0;
    snprintf(conteudo, sizeof conteudo,
             "BT /F1 16 Tf 50 780 Td (DANFE - documento auxiliar do DF-e) Tj /F1 11 Tf 0 -30 Td "
             "(Chave de acesso: %s) Tj 0 -18 Td (Copias: %d) Tj ET\n", chave, copias);
    const char *objetos[5] = {
        "<< /Type /Catalog /Pages 2 0 R >>",
        "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
        "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
        "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
        NULL
    };
    n += snprintf(pdf + n, sizeof pdf - n, "%%PDF-1.4\n");
    for (int i = 0; i < 5; i++) {
        deslocamentos[i + 1] = n;
        if (objetos[i]) {
            n += snprintf(pdf + n, sizeof pdf - n, "%d 0 obj\n%s\nendobj\n", i + 1, objetos[i]);
        } else {
            n += snprintf(pdf + n, sizeof pdf - n, "%d 0 obj\n<< /Length %zu >>\nstream\n%sendstream\nendobj\n",
                          i + 1, strlen(conteudo), conteudo);
        }
    }
    long xref = n;
    n += snprintf(pdf + n, sizeof pdf - n, "xref\n0 6\n0000000000 65535 f \n");
    for (int i = 1; i <= 5; i++) { n += snprintf(pdf + n, sizeof pdf - n, "%010ld 00000 n \n", deslocamentos[i]); }
    n += snprintf(pdf + n, sizeof pdf - n, "trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n%ld\n%%%%EOF\n", xref);

    FILE *f = fopen(arquivoPdf, "wb");
    if (!f || fwrite(pdf, 1, n, f) != (size_t)n) {
        if (f) { fclose(f); }
        return falhar("Não foi possível gravar o PDF '%s': %s", arquivoPdf, strerror(errno));
    }
    fclose(f);
    return 0;
}

static int executar_dfe(void)
{
    const char *arquivo = parametro("Arquivo");
    const char *inicio = arquivo;
    while (isspace((unsigned char)*inicio)) { inicio++; }
    int xmlInformado = *inicio == '<';
    char *xml = xmlInformado ? strdup(arquivo) : ler_arquivo(arquivo);
    if (!xml) {
        return falhar("Não foi possível ler o arquivo '%s': %s", arquivo, *arquivo ? strerror(errno) : "não informado");
    }

    /* A chave de acesso de um DF-e são 44 dígitos seguidos (no Id do infNFe/infCTe ou em chNFe). */
    char chave[45] = "";
    for (const char *p = xml; *p && !chave[0]; p++) {
        size_t n = strspn(p, "0123456789");
        if (n == 44) { memcpy(chave, p, 44); chave[44] = 0; }
        p += n ? n - 1 : 0;
    }
    free(xml);
    if (!chave[0]) {
        return falhar("O documento '%s' não contém a chave de acesso de um DF-e.%s", xmlInformado ? "(XML informado)" : arquivo, "");
    }

    char pasta[2048], nome[1024], arquivoPdf[4096];
    snprintf(pasta, sizeof pasta, "%s", *parametro("PastaPDF") ? parametro("PastaPDF")
             : xmlInformado ? parametro("PastaConfiguracao") : ".");
    if (!*parametro("PastaPDF") && !xmlInformado && strrchr(arquivo, '/')) {
        snprintf(pasta, sizeof pasta, "%.*s", (int)(strrchr(arquivo, '/') - arquivo), arquivo);
    }
    if (*parametro("NomePDF")) {
        snprintf(nome, sizeof nome, "%s", parametro("NomePDF"));
    } else {
        snprintf(nome, sizeof nome, "%s", xmlInformado ? chave : nome_arquivo(arquivo));
        char *ponto = strrchr(nome, '.');
        if (ponto && !xmlInformado) { *ponto = 0; }
    }
    size_t n = strlen(nome);
    if (n < 4 || strcasecmp(nome + n - 4, ".pdf") != 0) { strncat(nome, ".pdf", sizeof nome - n - 1); }
    caminho(arquivoPdf, sizeof arquivoPdf, pasta, nome);

    int copias = atoi(parametro("Copias"));
    return gravar_pdf(arquivoPdf, chave, copias > 0 ? copias : 1);
}

static int executar_email_ext(void)
{
    char pasta[2048], arquivoEmail[4096], nome[128];
    caminho(pasta, sizeof pasta, parametro("PastaConfiguracao"), "emails_ext");
    mkdir(pasta, 0777);
    static int sequencia;
    snprintf(nome, sizeof nome, "email_%ld_%d_%d.txt", (long)time(NULL), (int)getpid(), ++sequencia);
    caminho(arquivoEmail, sizeof arquivoEmail, pasta, nome);

    FILE *f = fopen(arquivoEmail, "w");
    if (!f) { return falhar("Não foi possível gravar o e-mail em '%s': %s", arquivoEmail, strerror(errno)); }
    fprintf(f, "Remetente: %s <%s>\n", parametro("NomeRemetente"), parametro("EmailRemetente"));
    fprintf(f, "Para: %s\nCC: %s\nCCO: %s\nResponder para: %s\n", parametro("Destinatarios"), parametro("CC"),
            parametro("BCC"), parametro("ReplyTo"));
    fprintf(f, "Assunto: %s\nData: %s\nAnexos:", parametro("Assunto"), parametro("Data"));
    for (int i = 1; i <= 9; i++) {
        char chave[16];
        snprintf(chave, sizeof chave, "Anexo%d", i);
        if (*parametro(chave)) { fprintf(f, " %s", nome_arquivo(parametro(chave))); }
    }
    fprintf(f, "\n\n%s\n", parametro("Texto"));
    fclose(f);
    return 0;
}

/* Cada linha do arquivo guarda os elementos de uma conta; a mesma conta (e-mail) é substituída. */
static int executar_conta_email(void)
{
    const char *email = parametro("EmailRemetente");
    if (!*email) {
        printf("UniDANFe (substituto): abriria a janela de contas de e-mail (pasta %s).\n", parametro("PastaConfiguracao"));
        fflush(stdout);
        return 0;
    }
    char arquivo[4096], linha[4096], marca[1200];
    caminho(arquivo, sizeof arquivo, parametro("PastaConfiguracao"), "contasemail.xml");
    char *anteriores = ler_arquivo(arquivo);
    FILE *f = fopen(arquivo, "w");
    if (!f) {
        free(anteriores);
        return falhar("Não foi possível gravar a conta de e-mail em '%s': %s", arquivo, strerror(errno));
    }
    snprintf(marca, sizeof marca, "<email>%s</email>", email);
    for (char *p = anteriores, *fim; p && *p; p = fim + 1) {
        fim = strchr(p, '\n');
        if (!fim) { fim = p + strlen(p) - 1; }
        snprintf(linha, sizeof linha, "%.*s", (int)(fim - p + (*fim != '\n')), p);
        if (*linha && !strstr(linha, marca)) { fprintf(f, "%s\n", linha); }
    }
    free(anteriores);
    escrever_xml(f, "apelido", *parametro("NomeRemetente") ? parametro("NomeRemetente") : email);
    fprintf(f, "<autenticarSMTP>%d</autenticarSMTP>", atoi(parametro("SmtpAutenticar")));
    escrever_xml(f, "conta", parametro("SmtpConta"));
    escrever_xml(f, "email", email);
    escrever_xml(f, "enderecoResposta", parametro("SmtpEnderecoResposta"));
    escrever_xml(f, "nome", parametro("NomeRemetente"));
    fprintf(f, "<portaSMTP>%d</portaSMTP>", atoi(parametro("SmtpPorta")));
    escrever_xml(f, "servidorSMTP", parametro("SmtpServidor"));
    fputc('\n', f);
    fclose(f);
    return 0;
}

static char *contas_email(void)
{
    char arquivo[4096];
    caminho(arquivo, sizeof arquivo, parametro("PastaConfiguracao"), "contasemail.xml");
    char *linhas = ler_arquivo(arquivo);
    size_t tamanho = (linhas ? strlen(linhas) : 0) + 64, n = 0;
    int id = 0;
    for (char *p = linhas; p && *p; p++) { tamanho += *p == '\n' ? 96 : 0; }
    char *xml = malloc(tamanho);
    n += sprintf(xml + n, "<contasEmail>");
    for (char *p = linhas, *fim; p && *p; p = fim + 1) {
        if (!(fim = strchr(p, '\n'))) { break; }
        *fim = 0;
        id++;
        n += sprintf(xml + n, "<contaEmail id=\"%d\"><padrao>%s</padrao>%s</contaEmail>", id, id == 1 ? "Sim" : "Não", p);
    }
    sprintf(xml + n, "</contasEmail>");
    free(linhas);
    return xml;
}

static int avisar(const char *texto)
{
    printf("UniDANFe (substituto): %s (pasta %s).\n", texto, parametro("PastaConfiguracao"));
    fflush(stdout);
    return 0;
}

void DFEINITB(const uint16_t *acao)
{
    limpar();
    char *texto = utf16_para_utf8(acao);
    snprintf(acaoAtual, sizeof acaoAtual, "%s", texto);
    free(texto);
}

void DFESETPARAMETROB(const uint16_t *nome, const uint16_t *valor)
{
    char *n = utf16_para_utf8(nome), *v = utf16_para_utf8(valor);
    for (int i = 0; i < totalParametros; i++) {
        if (strcasecmp(nomes[i], n) == 0) { free(n); free(valores[i]); valores[i] = v; return; }
    }
    if (totalParametros == MAX_PARAMETROS) { free(n); free(v); return; }
    nomes[totalParametros] = n;
    valores[totalParametros++] = v;
}

uint16_t *DFEGETPARAMETROB(const uint16_t *nome)
{
    char *n = utf16_para_utf8(nome);
    uint16_t *retorno;
    if (strcasecmp(n, "contasemail") == 0) {
        char *xml = contas_email();
        retorno = utf8_para_bstr(xml);
        free(xml);
    } else {
        retorno = utf8_para_bstr(parametro(n));
    }
    free(n);
    return retorno;
}

int DFEEXECUTA(void)
{
    erro[0] = 0;
    if (strcasecmp(acaoAtual, "DFE") == 0) { return executar_dfe(); }
    if (strcasecmp(acaoAtual, "EMAIL_EXT") == 0) { return executar_email_ext(); }
    if (strcasecmp(acaoAtual, "CONTAEMAIL") == 0) { return executar_conta_email(); }
    if (strcasecmp(acaoAtual, "INFO") == 0) { return 0; }
    if (strcasecmp(acaoAtual, "CONFIGURAR") == 0) { return avisar("abriria a janela de configuração"); }
    if (strcasecmp(acaoAtual, "EMAILS") == 0) { return avisar("abriria a caixa de e-mails (a enviar, enviados, com erro)"); }
    if (strcasecmp(acaoAtual, "LICENCAS") == 0) { return avisar("abriria a janela de licenças"); }
    if (strcasecmp(acaoAtual, "ENVIAEMAIL") == 0) { return avisar("enviaria os e-mails pendentes pelo serviço de e-mail"); }
    return falhar("Ação '%s' desconhecida.%s", acaoAtual, "");
}

const char *DFEGETERRO(void)
{
    return erro;
}

void DFEKILL(void)
{
    limpar();
    free(ultimoRetorno);
    ultimoRetorno = NULL;
}
