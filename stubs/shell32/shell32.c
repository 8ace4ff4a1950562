/*
 * Stand-in for the one shell32.dll call the game makes (Win32Helper.GetSavedGamesPath):
 * SHGetKnownFolderPath(FOLDERID_SavedGames, flags, token, out path).
 * It returns a "Saved Games" folder under SAVED_GAMES_ROOT (an environment variable), or under
 * ~/.local/share/saved-games-stand-in when that is unset, as a UTF-16 string allocated with
 * malloc (Marshal.FreeCoTaskMem frees it with free() off Windows). Other folder ids fail.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <sys/stat.h>
#include <errno.h>

typedef struct { uint32_t d1; uint16_t d2; uint16_t d3; uint8_t d4[8]; } guid_t;

static const guid_t saved_games = { 0x4C5C32FF, 0xBB9D, 0x43B0, { 0xB5, 0xB4, 0x2D, 0x72, 0xE5, 0x4E, 0xAA, 0xA4 } };

#define KF_FLAG_CREATE 0x00008000u
#define E_FAIL 0x80004005u

static int make_dirs(char *path)
{
    for (char *p = path + 1; *p; ++p) {
        if (*p == '/') {
            *p = 0;
            if (mkdir(path, 0755) != 0 && errno != EEXIST) { *p = '/'; return -1; }
            *p = '/';
        }
    }
    return (mkdir(path, 0755) != 0 && errno != EEXIST) ? -1 : 0;
}

uint32_t SHGetKnownFolderPath(const guid_t *rfid, uint32_t flags, void *token, uint16_t **path)
{
    (void)token;
    *path = NULL;
    if (rfid == NULL || memcmp(rfid, &saved_games, sizeof(guid_t)) != 0) {
        return E_FAIL;
    }
    char dir[4096];
    const char *root = getenv("SAVED_GAMES_ROOT");
    if (root != NULL && root[0] != 0) {
        snprintf(dir, sizeof dir, "%s/Saved Games", root);
    } else {
        const char *home = getenv("HOME");
        snprintf(dir, sizeof dir, "%s/.local/share/saved-games-stand-in/Saved Games", home ? home : "/tmp");
    }
    if ((flags & KF_FLAG_CREATE) && make_dirs(dir) != 0) {
        return E_FAIL;
    }
    size_t n = strlen(dir), w = 0;
    uint16_t *wide = malloc((n + 1) * sizeof(uint16_t));
    if (wide == NULL) {
        return E_FAIL;
    }
    for (size_t i = 0; i < n; ) {   /* UTF-8 to UTF-16 */
        unsigned char c = (unsigned char)dir[i];
        uint32_t cp = c;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra) { cp = c & (0x3F >> extra); }
        for (int k = 1; k <= extra && i + k < n; ++k) { cp = (cp << 6) | ((unsigned char)dir[i + k] & 0x3F); }
        i += 1 + extra;
        if (cp >= 0x10000) { cp -= 0x10000; wide[w++] = (uint16_t)(0xD800 + (cp >> 10)); wide[w++] = (uint16_t)(0xDC00 + (cp & 0x3FF)); }
        else { wide[w++] = (uint16_t)cp; }
    }
    wide[w] = 0;
    *path = wide;
    return 0;
}
