/*
 * Stand-in for SGUtils.dll, the native library whose SGIsCorrectCert checks the signature of a
 * downloaded update before the updater starts it. There is no signature to check here, so it
 * checks what can be: the file exists, is not empty, and starts as an installer or an archive
 * does: a Windows executable ("MZ"), a Windows Installer package (OLE compound file) or a zip
 * patch ("PK\3\4"). The updater passes a Windows path; backslashes are read as '/'.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int SGIsCorrectCert(const char *fileName)
{
    static const unsigned char msi[8] = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
    unsigned char head[8];
    size_t n;
    char *path, *c;
    FILE *f;

    if (fileName == NULL || *fileName == '\0')
        return 0;
    path = strdup(fileName);
    for (c = path; *c; ++c)
        if (*c == '\\')
            *c = '/';
    f = fopen(path, "rb");
    free(path);
    if (f == NULL)
        return 0;
    n = fread(head, 1, sizeof(head), f);
    fclose(f);

    if (n >= 2 && head[0] == 'M' && head[1] == 'Z')
        return 1;
    if (n == 8 && memcmp(head, msi, 8) == 0)
        return 1;
    if (n >= 4 && memcmp(head, "PK\3\4", 4) == 0)
        return 1;
    return 0;
}
