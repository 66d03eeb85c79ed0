/* Stand-in for Windows' user32.dll, MessageBox alone: it writes the caption and the text
   (UTF-16, as CharSet.Unicode passes them) to standard error as UTF-8 and answers IDOK. */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>

static void WriteLine(const uint16_t *text)
{
    size_t left = 0;
    while (text[left]) left++;
    left *= 2;
    char *in = (char *)text, buffer[256];
    iconv_t converter = iconv_open("UTF-8", "UTF-16LE");
    while (left > 0) {
        char *out = buffer;
        size_t room = sizeof buffer;
        if (iconv(converter, &in, &left, &out, &room) == (size_t)-1 && out == buffer) break;
        fwrite(buffer, 1, out - buffer, stderr);
    }
    iconv_close(converter);
    fputc('\n', stderr);
}

int MessageBox(void *windowHandle, const uint16_t *text, const uint16_t *caption, unsigned type)
{
    WriteLine(caption);
    WriteLine(text);
    return 1;
}
