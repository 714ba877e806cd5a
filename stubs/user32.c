/*
 * Stand-in for the Winamp player and for the two user32 calls that reach it, FindWindow and
 * SendMessage: not the real player, which is a host program. Its playlist is the text file named
 * by the environment variable WINAMP_PLAYLIST, one song a line; without one, no player window is
 * found. Built as libuser32.so, which Mono loads for DllImport("user32.dll") when its folder is
 * on LD_LIBRARY_PATH.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define WM_GETTEXT 0x000D
#define WM_COMMAND 0x0111
#define WM_USER 0x0400
#define PLAYER_WINDOW 0x1000

static int status, current;

/* Copies song number `index` (from 0) of the playlist into `song`; returns the number of songs. */
static int read_playlist(int index, char *song, size_t size)
{
    const char *path = getenv("WINAMP_PLAYLIST");
    FILE *file = path ? fopen(path, "r") : NULL;
    char line[512];
    int count = 0;

    if (!file)
        return 0;
    while (fgets(line, sizeof line, file)) {
        line[strcspn(line, "\r\n")] = '\0';
        if (count == index)
            snprintf(song, size, "%s", line);
        count++;
    }
    fclose(file);
    return count;
}

int FindWindow(const char *className, const char *windowName)
{
    (void)windowName;
    if (className && strcmp(className, "Winamp v1.x") == 0 && read_playlist(-1, NULL, 0) > 0)
        return PLAYER_WINDOW;
    return 0;
}

int SendMessage(int hWnd, int msg, int wParam, intptr_t lParam)
{
    int count = read_playlist(-1, NULL, 0);
    char song[512] = "";

    if (hWnd != PLAYER_WINDOW || count == 0)
        return 0;
    current %= count;
    if (msg == WM_COMMAND) {
        switch (wParam) {
        case 40045: status = 1; break;
        case 40046: status = 3; break;
        case 40047: status = 0; break;
        case 40044: current = (current + count - 1) % count; break;
        case 40048: current = (current + 1) % count; break;
        }
    } else if (msg == WM_USER && (int)lParam == 104) {
        return status;
    } else if (msg == WM_GETTEXT && wParam > 0) {
        read_playlist(current, song, sizeof song);
        snprintf((char *)lParam, (size_t)wParam, "%d. %s - Winamp", current + 1, song);
        return (int)strlen((char *)lParam);
    }
    return 0;
}
