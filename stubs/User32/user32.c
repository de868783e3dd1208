/*
 * Stand-in for the Windows user32.dll functions the program calls (MessageDialog.cs, ClipboardHelper.cs).
 * Built with gcc on a non-Windows build and copied beside the program under the name user32.dll.
 *  - MessageBoxW: writes the caption and the text (UTF-8) to standard error and answers what Enter on
 *    that box would, its first button: IDOK for OK and OK/Cancel, IDYES for Yes/No and Yes/No/Cancel;
 *  - SetClipboardData (CF_UNICODETEXT): the text goes to the X clipboard through xclip;
 *  - OpenClipboard, EmptyClipboard, CloseClipboard: succeed; GetClipboardData: none (0).
 */
#include <stdio.h>
#include <stdint.h>

/* Writes a NUL-terminated UTF-16 string to f as UTF-8. */
static void put_utf8(FILE *f, const uint16_t *s)
{
    for (; s && *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) fputc(c, f);
        else if (c < 0x800) fprintf(f, "%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else if (c < 0x10000) fprintf(f, "%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
        else fprintf(f, "%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 0x3F), 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
}

int MessageBoxW(void *hwnd, const uint16_t *text, const uint16_t *caption, unsigned type)
{
    (void)hwnd;
    fputs("[MessageBox] ", stderr);
    put_utf8(stderr, caption);
    fputs("\n", stderr);
    put_utf8(stderr, text);
    fputs("\n", stderr);
    fflush(stderr);
    unsigned buttons = type & 0xF;
    return buttons == 3 || buttons == 4 ? 6 /* IDYES */ : 1 /* IDOK */;
}

int OpenClipboard(void *owner) { (void)owner; return 1; }
int EmptyClipboard(void) { return 1; }
int CloseClipboard(void) { return 1; }
void *GetClipboardData(unsigned format) { (void)format; return 0; }

void *SetClipboardData(unsigned format, void *data)
{
    if (format != 13 /* CF_UNICODETEXT */ || !data) return 0;
    FILE *xclip = popen("xclip -selection clipboard -i", "w");
    if (!xclip) return 0;
    put_utf8(xclip, data);
    return pclose(xclip) == 0 ? data : 0;
}
