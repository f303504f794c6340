/* A stand-in for the Windows desktop: the windows listed in the text file that MITA_DESKTOP names
   (one window a line: handle parent pid id class left top right bottom flags text; earlier lines lie on top of
   later ones). desktop.c reads it, ime.c (the IME host) adds its own line kinds to the same file. */
#ifndef DESKTOP_H
#define DESKTOP_H

typedef struct win { int hwnd, parent, pid; char id[64]; char cls[128]; int l,t,r,b; int focus,hidden,disabled,password; char text[1024]; } win_t;

void desktop_refresh(void);            /* re-read MITA_DESKTOP if its mtime/size changed */
const char *desktop_path(void);        /* the MITA_DESKTOP path or NULL */
int desktop_count(void); win_t *desktop_at(int i);   /* after refresh */
win_t *desktop_find(int hwnd);
int desktop_focused(void);             /* hwnd with focus or 0 */
void desktop_set_focus(int hwnd);
void desktop_set_text(int hwnd, const char *utf8);   /* persists: rewrites that window's line in the file */

/* Hooks of the IME host (ime.c); nonzero = consumed. */
int ime_key_hook(int hwnd, unsigned short vk, unsigned short unicode, int keyup) __attribute__((weak));
int ime_click_hook(int x, int y) __attribute__((weak));

#endif
