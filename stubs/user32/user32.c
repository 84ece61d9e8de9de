/* Stand-in for Windows' user32: RegisterWindowMessageA and SendMessageA, as Sample.cs declares them.
   SendMessageA plays the Messenger Plus! side of its broadcast window messages and prints what it gets.
   Built by stubs/MessengerHost into libuser32.so, which Mono finds for DllImport("user32"). */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

typedef struct
{
    const uint16_t *sTitle;
    const uint16_t *sMessage;
    const uint16_t *sProgram;
    const uint16_t *sSoundFile;
    int nReserved;
} MPL_TOAST_INFO;

static char m_asNames[64][256];
static int m_nNames;

/* Each name gets a number of its own from 0xC000, the same one again for the same name; 0 when full. */
unsigned int RegisterWindowMessageA(const char *sName)
{
    int i;
    for (i = 0; i < m_nNames; i++)
    {
        if (strcasecmp(m_asNames[i], sName) == 0)
            return 0xC000 + i;
    }
    if (m_nNames == 64)
        return 0;
    snprintf(m_asNames[m_nNames], sizeof m_asNames[0], "%s", sName);
    return 0xC000 + m_nNames++;
}

/* Prints a UTF-16 text as UTF-8. */
static void PrintText(const uint16_t *sText)
{
    unsigned int c;
    if (sText == NULL)
    {
        fputs("(none)", stdout);
        return;
    }
    for (; *sText; sText++)
    {
        c = *sText;
        if (c >= 0xD800 && c < 0xDC00 && sText[1] >= 0xDC00 && sText[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++sText - 0xDC00);
        if (c < 0x80)
            putchar(c);
        else if (c < 0x800)
            printf("%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            printf("%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
        else
            printf("%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 0x3F), 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
}

int SendMessageA(int hWnd, int nMsg, const void *wParam, int lParam)
{
    const MPL_TOAST_INFO *pInfo = wParam;
    if (nMsg == (int)RegisterWindowMessageA("MessengerPlus_DisplayToast"))
    {
        fputs("Toast: ", stdout);
        PrintText(pInfo->sTitle);
        fputs(" - ", stdout);
        PrintText(pInfo->sMessage);
        fputs(" (program: ", stdout);
        PrintText(pInfo->sProgram);
        puts(pInfo->sSoundFile == NULL ? ", no sound)" : ", with sound)");
        fflush(stdout);
        return 1;
    }
    if (nMsg == (int)RegisterWindowMessageA("MessengerPlus_SetName"))
    {
        fputs("Display name: ", stdout);
        PrintText(wParam);
        putchar('\n');
        fflush(stdout);
        return 1;
    }
    return 0;
}
