/* Stand-in for the two kernel32 console calls LecTester makes (ECUtils.ConsoleInit and the
   colour calls), for Mono on Linux, reached through the dllmap in LecTester.exe.config.
   GetStdHandle gives the file descriptor of the standard handle asked for; SetConsoleTextAttribute
   turns the Windows attribute bits into ANSI colour escapes on that descriptor. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define STD_ERROR_HANDLE (-12)

void *GetStdHandle(int nStdHandle)
{
    return (void *)(intptr_t)(nStdHandle == STD_ERROR_HANDLE ? STDERR_FILENO : STDOUT_FILENO);
}

int SetConsoleTextAttribute(void *hConsoleOutput, unsigned short wAttributes)
{
    /* Windows: blue 1, green 2, red 4, intensity 8; ANSI: red 1, green 2, blue 4. */
    int iColour = ((wAttributes & 4) ? 1 : 0) | (wAttributes & 2) | ((wAttributes & 1) ? 4 : 0);
    char szEscape[16];
    int iLength = snprintf(szEscape, sizeof szEscape, "\033[%d;%dm", (wAttributes & 8) ? 1 : 0, 30 + iColour);
    return write((int)(intptr_t)hConsoleOutput, szEscape, iLength) == iLength;
}
