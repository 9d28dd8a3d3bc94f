/* Stand-in for the Windows functions that privatekeyextractor.aspx.cs calls: CertOpenStore and
 * CertCloseStore (CRYPT32.DLL) and CryptUIWizImport (CryptUI.dll). A store handle names one of
 * Mono's certificate stores; the import hands the PFX file to Mono's certmgr. Built as
 * libCryptUI.so, and also found under the name libCRYPT32.DLL.so. */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <unistd.h>

#define CERT_SYSTEM_STORE_LOCAL_MACHINE 0x20000

typedef struct {
    int machine;
    char name[64];
} STORE;

typedef struct {
    int dwSize;
    int dwSubjectChoice;
    const uint16_t *pwszFileName;
    int dwFlags;
    const uint16_t *pwszPassword;
} CRYPTUI_WIZ_IMPORT_SRC_INFO;

void *CertOpenStore(int storeProvider, int encodingType, void *hCryptProv, int flags, const char *pvPara)
{
    STORE *store = calloc(1, sizeof(STORE));
    store->machine = (flags & CERT_SYSTEM_STORE_LOCAL_MACHINE) != 0;
    /* Mono calls the ROOT system store Trust and the personal one My. */
    if (strcasecmp(pvPara, "ROOT") == 0)
        strcpy(store->name, "Trust");
    else if (strcasecmp(pvPara, "MY") == 0)
        strcpy(store->name, "My");
    else
        strncpy(store->name, pvPara, sizeof(store->name) - 1);
    return store;
}

int CertCloseStore(STORE *hCertStore, int dwFlags)
{
    free(hCertStore);
    return 1;
}

/* UTF-16 to UTF-8, for characters of the Basic Multilingual Plane. */
static char *utf8(const uint16_t *s)
{
    size_t n = 0, i, j = 0;
    char *out;
    while (s[n]) n++;
    out = malloc(3 * n + 1);
    for (i = 0; i < n; i++) {
        uint16_t c = s[i];
        if (c < 0x80) out[j++] = (char)c;
        else if (c < 0x800) { out[j++] = 0xC0 | (c >> 6); out[j++] = 0x80 | (c & 0x3F); }
        else { out[j++] = 0xE0 | (c >> 12); out[j++] = 0x80 | ((c >> 6) & 0x3F); out[j++] = 0x80 | (c & 0x3F); }
    }
    out[j] = 0;
    return out;
}

static int certmgr(const char *verb, int machine, const char *password, const char *store, const char *file)
{
    int status;
    pid_t pid = fork();
    if (pid == 0) {
        if (machine)
            execlp("certmgr", "certmgr", verb, "-c", "-m", "-p", password, store, file, (char *)NULL);
        else
            execlp("certmgr", "certmgr", verb, "-c", "-p", password, store, file, (char *)NULL);
        _exit(127);
    }
    return pid > 0 && waitpid(pid, &status, 0) == pid && WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

int CryptUIWizImport(int dwFlags, void *hwndParent, void *pwszWizardTitle,
                     CRYPTUI_WIZ_IMPORT_SRC_INFO *pImportSrc, STORE *hDestCertStore)
{
    char *file = utf8(pImportSrc->pwszFileName);
    char *password = utf8(pImportSrc->pwszPassword);
    int ok = access(file, R_OK) == 0;
    if (ok) {
        ok = certmgr("-add", hDestCertStore->machine, password, hDestCertStore->name, file)
            && certmgr("-importKey", hDestCertStore->machine, password, hDestCertStore->name, file);
        if (!ok)
            errno = EINVAL;
    }
    free(file);
    free(password);
    return ok;
}
