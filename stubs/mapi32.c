/* Stand-in for Windows' mapi32.dll (Simple MAPI MAPISendMail) for WindAlarm under Mono
 * on Linux. Instead of handing the message to a mail client, each message is written
 * as one new text file into an outbox folder: $WINDALARM_OUTBOX, default
 * /tmp/windalarm-outbox (the last level is created if missing). File name:
 * mail-<time>-<pid>-<counter>.txt. Contents:
 *   To: name <address>      (one line per recipient; Cc:/Bcc: for classes 2/3)
 *   Subject: ...
 *   <empty line>
 *   body
 * A leading "SMTP:" is dropped from addresses. Returns 0 (SUCCESS_SUCCESS),
 * 14 (MAPI_E_UNKNOWN_RECIPIENT) without recipients, 2 (MAPI_E_FAILURE) when the
 * folder or file cannot be made or written. */
#define _POSIX_C_SOURCE 200809L
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define SUCCESS_SUCCESS 0
#define MAPI_E_FAILURE 2
#define MAPI_E_UNKNOWN_RECIPIENT 14

/* ULONG is 32-bit on Windows; strings and handles are pointers. */
typedef struct {
    uint32_t ulReserved;
    uint32_t ulRecipClass; /* 0 orig, 1 To, 2 Cc, 3 Bcc */
    char *lpszName;
    char *lpszAddress;
    uint32_t ulEIDSize;
    void *lpEntryID;
} MapiRecipDesc;

typedef struct {
    uint32_t ulReserved;
    char *lpszSubject;
    char *lpszNoteText;
    char *lpszMessageType;
    char *lpszDateReceived;
    char *lpszConversationID;
    uint32_t flFlags;
    void *lpOriginator;
    uint32_t nRecipCount;
    MapiRecipDesc *lpRecips;
    uint32_t nFileCount;
    void *lpFiles;
} MapiMessage;

static unsigned counter;

static void put_recip(FILE *f, const MapiRecipDesc *r)
{
    const char *name = r->lpszName, *addr = r->lpszAddress;
    const char *field = r->ulRecipClass == 2 ? "Cc" : r->ulRecipClass == 3 ? "Bcc" : "To";
    if (addr && strncasecmp(addr, "SMTP:", 5) == 0)
        addr += 5;
    if (name && *name && addr && *addr)
        fprintf(f, "%s: %s <%s>\n", field, name, addr);
    else
        fprintf(f, "%s: %s\n", field, addr && *addr ? addr : name ? name : "");
}

uint32_t MAPISendMail(uintptr_t session, uintptr_t uiParam, MapiMessage *msg,
                      uint32_t flags, uint32_t reserved)
{
    const char *dir = getenv("WINDALARM_OUTBOX");
    char path[4096];
    uint32_t i;
    FILE *f;

    (void)session; (void)uiParam; (void)flags; (void)reserved;
    if (!msg)
        return MAPI_E_FAILURE;
    if (msg->nRecipCount == 0 || !msg->lpRecips)
        return MAPI_E_UNKNOWN_RECIPIENT;
    if (!dir || !*dir)
        dir = "/tmp/windalarm-outbox";
    if (mkdir(dir, 0777) != 0 && errno != EEXIST)
        return MAPI_E_FAILURE;

    snprintf(path, sizeof path, "%s/mail-%ld-%ld-%u.txt", dir,
             (long)time(NULL), (long)getpid(), counter++);
    if (!(f = fopen(path, "w")))
        return MAPI_E_FAILURE;

    for (i = 0; i < msg->nRecipCount; i++)
        put_recip(f, &msg->lpRecips[i]);
    fprintf(f, "Subject: %s\n\n%s", msg->lpszSubject ? msg->lpszSubject : "",
            msg->lpszNoteText ? msg->lpszNoteText : "");
    i = ferror(f);
    if (fclose(f) != 0 || i) {
        unlink(path);
        return MAPI_E_FAILURE;
    }
    return SUCCESS_SUCCESS;
}
