/* Stand-in for Windows' user32.dll under Mono: the two calls the forms make to grey out and
 * enable the Close item of their system menu. There is no system menu here; each window's menu
 * is a small table of item states, every item enabled at first, and EnableMenuItem returns an
 * item's previous state as Windows does (-1 for a menu that does not exist). */
#include <stdint.h>

#define MAX_MENUS 64
#define MAX_ITEMS 16

struct menu { intptr_t window; int count; int items[MAX_ITEMS]; int states[MAX_ITEMS]; };
static struct menu menus[MAX_MENUS];
static int menu_count;

intptr_t GetSystemMenu(intptr_t window, int revert)
{
    int i;
    for (i = 0; i < menu_count; i++)
        if (menus[i].window == window)
            break;
    if (i == menu_count) {
        if (menu_count == MAX_MENUS)
            return 0;
        menus[menu_count++].window = window;
    }
    if (revert) {
        menus[i].count = 0;
        return 0;
    }
    return (intptr_t)(i + 1);
}

int EnableMenuItem(intptr_t menu, int item, int state)
{
    struct menu *m;
    int i, previous;
    if (menu < 1 || menu > menu_count)
        return -1;
    m = &menus[menu - 1];
    for (i = 0; i < m->count; i++)
        if (m->items[i] == item)
            break;
    if (i == m->count) {
        if (m->count == MAX_ITEMS)
            return -1;
        m->items[m->count] = item;
        m->states[m->count++] = 0;
    }
    previous = m->states[i];
    m->states[i] = state;
    return previous;
}
