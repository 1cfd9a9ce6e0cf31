/* Stand-in for the Windows user32 functions RegisterHotKey and UnregisterHotKey, which Linux
 * lacks. It keeps the registrations as (window, id, modifiers, key) entries and, as Windows does,
 * refuses a combination that is already registered; no key press ever reaches it, so no WM_HOTKEY
 * is sent. Built by the tests project as libuser32.so for DllImport("user32"). */
#include <stdlib.h>

#define MOD_NOREPEAT 0x4000

typedef struct { void *hwnd; int id; unsigned mods; unsigned vk; } hotkey;

static hotkey *table;
static int count, capacity;

int RegisterHotKey(void *hwnd, int id, unsigned mods, unsigned vk)
{
    mods &= ~MOD_NOREPEAT;
    for (int i = 0; i < count; i++)
        if (table[i].mods == mods && table[i].vk == vk)
            return 0;
    if (count == capacity) {
        hotkey *grown = realloc(table, sizeof(hotkey) * (capacity ? capacity * 2 : 16));
        if (!grown)
            return 0;
        table = grown;
        capacity = capacity ? capacity * 2 : 16;
    }
    table[count++] = (hotkey){ hwnd, id, mods, vk };
    return 1;
}

int UnregisterHotKey(void *hwnd, int id)
{
    for (int i = 0; i < count; i++)
        if (table[i].hwnd == hwnd && table[i].id == id) {
            table[i] = table[--count];
            return 1;
        }
    return 0;
}
