/* Stand-in for Windows' winmm.dll (PlaySound) for WindAlarm under Mono on Linux.
 * No sound device is driven: it prints to stderr what it would play and returns 1
 * (TRUE). With SND_MEMORY, pszSound points to a WAV image ("RIFF" <size> "WAVE" ...)
 * whose total length is the little-endian size at bytes 4..7 plus 8; otherwise it
 * is a UTF-8 file name (or alias). */
#include <stdio.h>
#include <string.h>

#define SND_MEMORY 0x4

int PlaySound(const void *pszSound, int hmod, int flags)
{
    (void)hmod;
    if (flags & SND_MEMORY) {
        const unsigned char *p = pszSound;
        unsigned long n = 0;
        if (p && memcmp(p, "RIFF", 4) == 0)
            n = ((unsigned long)p[4] | (unsigned long)p[5] << 8 |
                 (unsigned long)p[6] << 16 | (unsigned long)p[7] << 24) + 8;
        fprintf(stderr, "PlaySound: %lu bytes of WAV from memory, flags 0x%x\n",
                n, (unsigned)flags);
    } else {
        fprintf(stderr, "PlaySound: %s, flags 0x%x\n",
                pszSound ? (const char *)pszSound : "(null)", (unsigned)flags);
    }
    return 1;
}
