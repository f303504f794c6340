/* A stand-in for the Windows desktop: the user32/kernel32 window, process-memory, atom, hotkey and input
   functions the code calls, over the text file that MITA_DESKTOP names (see desktop.h). Handles and
   "addresses" are small numbers that fit in 32 bits. Changes made through the API (text typed, focus, moves)
   are written back into the file, so every process sees one desktop. */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include "desktop.h"

#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_PARTIAL_COPY 299
#define ERROR_INVALID_WINDOW_HANDLE 1400
#define ERROR_HOTKEY_ALREADY_REGISTERED 1409
#define ERROR_HOTKEY_NOT_REGISTERED 1419
#define SCREEN_W 1920   /* the stand-in screen */
#define SCREEN_H 1080

static pthread_mutex_t mu = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;
static win_t *wins;
static int nwins, capwins, generation;
static struct stat seen;
static char seen_path[4096];
static int dirty[64], ndirty;
static __thread int last_error;

#define LOCK pthread_mutex_lock(&mu); desktop_refresh()
#define UNLOCK pthread_mutex_unlock(&mu)

const char *desktop_path(void)
{
	const char *p = getenv("MITA_DESKTOP");
	return p && *p ? p : NULL;
}

static void parse_line(char *p)
{
	win_t w;
	char id[64], flags[128], *text, *f, *save;
	int n = 0;
	while (*p == ' ' || *p == '\t')
		p++;
	if (*p < '0' || *p > '9')
		return;   /* blank, '#' comment, or another part's line */
	memset(&w, 0, sizeof w);
	if (sscanf(p, "%i %i %i %63s %127s %i %i %i %i %127s%n", &w.hwnd, &w.parent, &w.pid, id, w.cls,
			&w.l, &w.t, &w.r, &w.b, flags, &n) < 10)
		return;
	strcpy(w.id, strcmp(id, "-") ? id : "");
	for (f = strtok_r(flags, ",", &save); f; f = strtok_r(NULL, ",", &save))
	{
		w.focus |= !strcmp(f, "focus");
		w.hidden |= !strcmp(f, "hidden");
		w.disabled |= !strcmp(f, "disabled");
		w.password |= !strcmp(f, "password");
	}
	text = p + n;
	if (*text == ' ' || *text == '\t')
		text++;
	text[strcspn(text, "\r\n")] = 0;
	snprintf(w.text, sizeof w.text, "%s", text);
	if (nwins == capwins)
		wins = realloc(wins, (capwins = capwins * 2 + 16) * sizeof(win_t));
	wins[nwins++] = w;
}

/* Reads the file again when it or the MITA_DESKTOP path changed. */
void desktop_refresh(void)
{
	const char *path = desktop_path();
	struct stat st;
	char line[2048];
	FILE *fp;
	pthread_mutex_lock(&mu);
	if (!path || stat(path, &st))
		memset(&st, 0, sizeof st);
	if (st.st_mtim.tv_sec != seen.st_mtim.tv_sec || st.st_mtim.tv_nsec != seen.st_mtim.tv_nsec
		|| st.st_size != seen.st_size || st.st_ino != seen.st_ino || strcmp(path ? path : "", seen_path) || !generation)
	{
		seen = st;
		snprintf(seen_path, sizeof seen_path, "%s", path ? path : "");
		nwins = 0;
		generation++;
		if (path && (fp = fopen(path, "r")))
		{
			while (fgets(line, sizeof line, fp))
				parse_line(line);
			fclose(fp);
		}
	}
	pthread_mutex_unlock(&mu);
}

int desktop_count(void) { return nwins; }
win_t *desktop_at(int i) { return i >= 0 && i < nwins ? &wins[i] : NULL; }

win_t *desktop_find(int hwnd)
{
	int i;
	for (i = 0; hwnd && i < nwins; i++)
		if (wins[i].hwnd == hwnd)
			return &wins[i];
	return NULL;
}

int desktop_focused(void)
{
	int i;
	for (i = 0; i < nwins; i++)
		if (wins[i].focus)
			return wins[i].hwnd;
	return 0;
}

static int format_line(win_t *w, char *out, int size)
{
	char flags[64] = "";
	if (w->focus) strcat(flags, ",focus");
	if (w->hidden) strcat(flags, ",hidden");
	if (w->disabled) strcat(flags, ",disabled");
	if (w->password) strcat(flags, ",password");
	return snprintf(out, size, "%d %d %d %s %s %d %d %d %d %s %s\n", w->hwnd, w->parent, w->pid, *w->id ? w->id : "-",
		w->cls, w->l, w->t, w->r, w->b, *flags ? flags + 1 : "-", w->text);
}

/* Rewrites the lines of the changed (dirty) windows in the file, through a temporary file and rename. */
static void write_back(void)
{
	const char *path = desktop_path();
	char line[2048], tmp[4096], out[1400];
	FILE *in, *fp;
	int i, hwnd;
	if (!path || !(in = fopen(path, "r")))
		return;
	snprintf(tmp, sizeof tmp, "%s.%d.tmp", path, (int)getpid());
	if (!(fp = fopen(tmp, "w")))
	{
		fclose(in);
		return;
	}
	while (fgets(line, sizeof line, in))
	{
		char *p = line + strspn(line, " \t");
		win_t *w = NULL;
		if (*p >= '0' && *p <= '9' && sscanf(p, "%i", &hwnd) == 1)
			for (i = 0; i < ndirty; i++)
				if (dirty[i] == hwnd)
					w = desktop_find(hwnd);
		if (w)
		{
			format_line(w, out, sizeof out);
			fputs(out, fp);
		}
		else
			fputs(line, fp);
	}
	fclose(in);
	fclose(fp);
	rename(tmp, path);
	ndirty = 0;
	stat(path, &seen);
	generation++;
}

static void mark(int hwnd)
{
	int i;
	for (i = 0; i < ndirty; i++)
		if (dirty[i] == hwnd)
			return;
	if (ndirty < 64)
		dirty[ndirty++] = hwnd;
}

void desktop_set_focus(int hwnd)
{
	int i;
	LOCK;
	for (i = 0; i < nwins; i++)
		if (wins[i].focus != (wins[i].hwnd == hwnd))
		{
			wins[i].focus = wins[i].hwnd == hwnd;
			mark(wins[i].hwnd);
		}
	if (ndirty)
		write_back();
	UNLOCK;
}

void desktop_set_text(int hwnd, const char *utf8)
{
	win_t *w;
	LOCK;
	if ((w = desktop_find(hwnd)) && strcmp(w->text, utf8))
	{
		snprintf(w->text, sizeof w->text, "%s", utf8);
		mark(hwnd);
		write_back();
	}
	UNLOCK;
}

/* For the UI Automation stand-in: the whole desktop as lines of tab-separated fields
   (handle parent pid id class l t r b flag-bits text); returns the length needed, or -1 when the desktop is
   still the one numbered known. */
int mita_dump(char *buf, int size, int known, int *stamp)
{
	int i, len = 0, n;
	char line[1400];
	LOCK;
	*stamp = generation;
	if (known == generation)
	{
		UNLOCK;
		return -1;
	}
	for (i = 0; i < nwins; i++)
	{
		win_t *w = &wins[i];
		n = snprintf(line, sizeof line, "%d\t%d\t%d\t%s\t%s\t%d\t%d\t%d\t%d\t%d\t%s\n", w->hwnd, w->parent, w->pid, w->id,
			w->cls, w->l, w->t, w->r, w->b, w->focus | w->hidden << 1 | w->disabled << 2 | w->password << 3, w->text);
		if (len + n <= size)
			memcpy(buf + len, line, n);
		len += n;
	}
	UNLOCK;
	return len;
}

/* ---- windows ---- */

static win_t *window(int hwnd)
{
	win_t *w = desktop_find(hwnd);
	if (!w)
		last_error = ERROR_INVALID_WINDOW_HANDLE;
	return w;
}

static win_t *root_of(win_t *w)
{
	int depth;
	for (depth = 0; w && w->parent && desktop_find(w->parent) && depth < 64; depth++)
		w = desktop_find(w->parent);
	return w;
}

/* The deepest visible (and, if asked, enabled) window below parent that holds the point; earlier lines lie on top. */
static int deepest(int parent, int x, int y, int enabled, int depth)
{
	int i, c;
	for (i = 0; i < nwins && depth < 64; i++)
	{
		win_t *w = &wins[i];
		if (w->parent == parent && w->hwnd != parent && !w->hidden && !(enabled && w->disabled)
			&& x >= w->l && x < w->r && y >= w->t && y < w->b)
			return (c = deepest(w->hwnd, x, y, enabled, depth + 1)) ? c : w->hwnd;
	}
	return 0;
}

typedef struct { int x, y; } POINT;

/* Hidden and disabled windows are passed over, as Windows does. */
int WindowFromPoint(POINT p)
{
	int r;
	LOCK;
	r = deepest(0, p.x, p.y, 1, 0);
	UNLOCK;
	return r;
}

/* For the UI Automation stand-in: the element under the point, disabled ones included. */
int mita_from_point(int x, int y)
{
	int r;
	LOCK;
	r = deepest(0, x, y, 0, 0);
	UNLOCK;
	return r;
}

int GetAncestor(int hwnd, unsigned flags)
{
	win_t *w;
	int r = 0;
	LOCK;
	if ((w = window(hwnd)))
		r = root_of(w)->hwnd;   /* GA_ROOT, the flag the code passes */
	UNLOCK;
	return r;
}

int GetParent(int hwnd)
{
	win_t *w;
	int r;
	LOCK;
	r = (w = window(hwnd)) ? w->parent : 0;
	UNLOCK;
	return r;
}

/* ANSI (UTF-8) copy of at most n-1 bytes, not cutting a character. */
static int copy_utf8(char *buf, int n, const char *s)
{
	int len = strlen(s);
	if (n <= 0)
		return 0;
	if (len > n - 1)
		for (len = n - 1; len > 0 && (s[len] & 0xC0) == 0x80; len--)
			;
	memcpy(buf, s, len);
	buf[len] = 0;
	return len;
}

/* UTF-16 copy of at most n-1 units (BMP and surrogate pairs). */
static int copy_utf16(unsigned short *buf, int n, const char *s)
{
	const unsigned char *p = (const unsigned char *)s;
	int len = 0;
	while (*p && len < n - 1)
	{
		unsigned c = *p++;
		if (c >= 0xC0)
		{
			int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : 1;
			c &= 0x3F >> more;
			while (more-- && (*p & 0xC0) == 0x80)
				c = c << 6 | (*p++ & 0x3F);
		}
		if (c >= 0x10000)
		{
			if (len + 2 > n - 1)
				break;
			buf[len++] = 0xD800 | (c - 0x10000) >> 10;
			c = 0xDC00 | (c & 0x3FF);
		}
		buf[len++] = c;
	}
	if (n > 0)
		buf[len] = 0;
	return len;
}

int GetWindowText(int hwnd, char *buf, int n)
{
	win_t *w;
	int r;
	LOCK;
	r = (w = window(hwnd)) ? copy_utf8(buf, n, w->text) : 0;
	UNLOCK;
	return r;
}

int GetClassName(int hwnd, char *buf, int n)
{
	win_t *w;
	int r;
	LOCK;
	r = (w = window(hwnd)) ? copy_utf8(buf, n, w->cls) : 0;
	UNLOCK;
	return r;
}

int GetWindowRect(int hwnd, int *rect)
{
	win_t *w;
	int r;
	LOCK;
	if ((r = (w = window(hwnd)) != NULL))
	{
		rect[0] = w->l;
		rect[1] = w->t;
		rect[2] = w->r;
		rect[3] = w->b;
	}
	UNLOCK;
	return r;
}

int MoveWindow(int hwnd, int x, int y, int width, int height, int repaint)
{
	win_t *w;
	int r;
	LOCK;
	if ((r = (w = window(hwnd)) != NULL))
	{
		w->l = x;
		w->t = y;
		w->r = x + width;
		w->b = y + height;
		mark(hwnd);
		write_back();
	}
	UNLOCK;
	return r;
}

/* The thread id of a window is its process's main thread, whose id is the pid. */
int GetWindowThreadProcessId(int hwnd, int *pid)
{
	win_t *w;
	int r = 0;
	LOCK;
	if ((w = window(hwnd)))
	{
		r = w->pid;
		if (pid)
			*pid = w->pid;
	}
	UNLOCK;
	return r;
}

int GetCurrentThreadId(void)
{
	return (int)gettid();
}

/* GWL_ID, the index the code passes: the numeric control id (a Windows Forms name gives 0). */
int GetWindowLong(int hwnd, int index)
{
	win_t *w;
	int r = 0;
	LOCK;
	if ((w = window(hwnd)))
		r = (int)strtol(w->id, NULL, 0);
	UNLOCK;
	return r;
}

/* ---- messages, processes and their memory ---- */

unsigned RegisterWindowMessage(const char *name)
{
	unsigned h = 2166136261u;
	while (*name)
		h = (h ^ (unsigned char)*name++) * 16777619u;
	return 0xC000 + h % 0x3FFF;   /* the same number in every process */
}

static struct { int pid; } procs[64];
static struct { int pid, size; char *data; } bufs[256];
#define PROC_BASE 0x1000
#define BUF_BASE 0x10000

static int proc_pid(int handle)
{
	int i = (handle - PROC_BASE) / 4;
	if (handle < PROC_BASE || (handle - PROC_BASE) % 4 || i >= 64 || !procs[i].pid)
	{
		last_error = ERROR_INVALID_HANDLE;
		return 0;
	}
	return procs[i].pid;
}

/* The buffer slot holding address addr of process pid, or -1. */
static int buf_at(int pid, int addr)
{
	int i = (addr - BUF_BASE) / BUF_BASE;
	if (addr < BUF_BASE || i >= 256 || !bufs[i].data || bufs[i].pid != pid || addr - BUF_BASE * (i + 1) >= bufs[i].size)
		return -1;
	return i;
}

int OpenProcess(int access, int inherit, int pid)
{
	int i, r = 0;
	if (pid <= 0 || (kill(pid, 0) && errno == ESRCH))
	{
		last_error = ERROR_INVALID_PARAMETER;
		return 0;
	}
	pthread_mutex_lock(&mu);
	for (i = 0; i < 64 && !r; i++)
		if (!procs[i].pid)
		{
			procs[i].pid = pid;
			r = PROC_BASE + 4 * i;
		}
	pthread_mutex_unlock(&mu);
	if (!r)
		last_error = ERROR_INVALID_PARAMETER;
	return r;
}

int CloseHandle(int handle)
{
	int r;
	pthread_mutex_lock(&mu);
	if ((r = proc_pid(handle) != 0))
		procs[(handle - PROC_BASE) / 4].pid = 0;
	pthread_mutex_unlock(&mu);
	return r;
}

int VirtualAllocEx(int process, int address, int size, int type, int protect)
{
	int i, r = 0, pid;
	pthread_mutex_lock(&mu);
	if ((pid = proc_pid(process)))
	{
		for (i = 0; i < 256 && !r && size > 0 && size < BUF_BASE; i++)
			if (!bufs[i].data)
			{
				bufs[i].data = calloc(1, size);
				bufs[i].pid = pid;
				bufs[i].size = size;
				r = BUF_BASE * (i + 1);
			}
		if (!r)
			last_error = ERROR_INVALID_PARAMETER;
	}
	pthread_mutex_unlock(&mu);
	return r;
}

int VirtualFreeEx(int process, int address, int size, int type)
{
	int i = -1, pid;
	pthread_mutex_lock(&mu);
	if ((pid = proc_pid(process)) && (i = buf_at(pid, address)) >= 0)
	{
		free(bufs[i].data);
		bufs[i].data = NULL;
	}
	else if (pid)
		last_error = ERROR_INVALID_PARAMETER;
	pthread_mutex_unlock(&mu);
	return i >= 0;
}

int ReadProcessMemory(int process, int address, void *out, int size, int *read)
{
	int i = -1, pid, off, n = 0;
	pthread_mutex_lock(&mu);
	if ((pid = proc_pid(process)) && (i = buf_at(pid, address)) >= 0)
	{
		off = address - BUF_BASE * (i + 1);
		n = size < bufs[i].size - off ? size : bufs[i].size - off;
		memcpy(out, bufs[i].data + off, n);
		if (n < size)
			last_error = ERROR_PARTIAL_COPY;
	}
	else if (pid)
		last_error = ERROR_PARTIAL_COPY;
	pthread_mutex_unlock(&mu);
	if (read)
		*read = n;
	return n > 0 && n == size;
}

/* The registered "WM_GETCONTROLNAME" message: a Windows Forms window writes its control's name (UTF-16,
   at most wparam bytes with the terminating 0) into the buffer at lparam in its own process. */
int SendMessage(int hwnd, int msg, int wparam, int lparam)
{
	win_t *w;
	int i, r = 0;
	LOCK;
	if ((w = window(hwnd)) && msg == (int)RegisterWindowMessage("WM_GETCONTROLNAME")
		&& !strncmp(w->cls, "WindowsForms10.", 15) && (i = buf_at(w->pid, lparam)) >= 0)
	{
		int room = bufs[i].size - (lparam - BUF_BASE * (i + 1));
		unsigned short name[64];
		int len = copy_utf16(name, 64, w->id);
		if (room > wparam)
			room = wparam;
		if (room >= 2)
		{
			r = len * 2 + 2 <= room ? len : room / 2 - 1;
			name[r] = 0;
			memcpy(bufs[i].data + (lparam - BUF_BASE * (i + 1)), name, r * 2 + 2);
		}
	}
	UNLOCK;
	return r;
}

int GetLastError(void)
{
	return last_error;
}

/* ---- atoms and hotkeys (kept; there is no key source that fires them) ---- */

static struct { unsigned short name[256]; int refs; } atoms[256];
static struct { intptr_t hwnd; int id, used; unsigned mod, vk; } hotkeys[64];

static int same_name(const unsigned short *a, const unsigned short *b)
{
	for (; *a && *b; a++, b++)
		if ((*a < 128 ? tolower(*a) : *a) != (*b < 128 ? tolower(*b) : *b))
			return 0;
	return *a == *b;
}

unsigned short GlobalAddAtomW(const unsigned short *name)
{
	int i, free_slot = -1, len;
	unsigned short r = 0;
	pthread_mutex_lock(&mu);
	for (i = 0; i < 256 && !r; i++)
		if (atoms[i].refs && same_name(atoms[i].name, name))
		{
			atoms[i].refs++;
			r = 0xC000 + i;
		}
		else if (!atoms[i].refs && free_slot < 0)
			free_slot = i;
	if (!r && free_slot >= 0)
	{
		for (len = 0; name[len] && len < 255; len++)
			atoms[free_slot].name[len] = name[len];
		atoms[free_slot].name[len] = 0;
		atoms[free_slot].refs = 1;
		r = 0xC000 + free_slot;
	}
	pthread_mutex_unlock(&mu);
	if (!r)
		last_error = ERROR_INVALID_PARAMETER;
	return r;
}

/* Returns 0 on success, the atom otherwise (as Windows does). */
unsigned short GlobalDeleteAtom(unsigned short atom)
{
	int i = atom - 0xC000;
	if (atom < 0xC000 || i >= 256 || !atoms[i].refs)
	{
		last_error = ERROR_INVALID_HANDLE;
		return atom;
	}
	pthread_mutex_lock(&mu);
	atoms[i].refs--;
	pthread_mutex_unlock(&mu);
	return 0;
}

int RegisterHotKey(intptr_t hwnd, int id, unsigned mod, unsigned vk)
{
	int i, slot = -1;
	pthread_mutex_lock(&mu);
	for (i = 0; i < 64; i++)
		if (hotkeys[i].used && hotkeys[i].mod == mod && hotkeys[i].vk == vk)
		{
			pthread_mutex_unlock(&mu);
			last_error = ERROR_HOTKEY_ALREADY_REGISTERED;
			return 0;
		}
		else if (hotkeys[i].used ? hotkeys[i].hwnd == hwnd && hotkeys[i].id == id : slot < 0)
			slot = i;
	if (slot >= 0)
	{
		hotkeys[slot].used = 1;
		hotkeys[slot].hwnd = hwnd;
		hotkeys[slot].id = id;
		hotkeys[slot].mod = mod;
		hotkeys[slot].vk = vk;
	}
	pthread_mutex_unlock(&mu);
	return slot >= 0;
}

int UnregisterHotKey(intptr_t hwnd, int id)
{
	int i, r = 0;
	pthread_mutex_lock(&mu);
	for (i = 0; i < 64; i++)
		if (hotkeys[i].used && hotkeys[i].hwnd == hwnd && hotkeys[i].id == id)
			hotkeys[i].used = 0, r = 1;
	pthread_mutex_unlock(&mu);
	if (!r)
		last_error = ERROR_HOTKEY_NOT_REGISTERED;
	return r;
}

/* ---- input ---- */

typedef struct { int dx, dy; unsigned data, flags, time; uintptr_t extra; } MOUSEINPUT;
typedef struct { unsigned short vk, scan; unsigned flags, time; uintptr_t extra; } KEYBDINPUT;
typedef struct { unsigned type; union { MOUSEINPUT mi; KEYBDINPUT ki; } u; } INPUT;

static unsigned char keys[256];   /* 0x80 down, 0x01 toggled */
static int cursor_x, cursor_y;
static unsigned short high_surrogate;

short GetKeyState(int vk)
{
	return (short)((keys[vk & 0xFF] & 0x80 ? 0x8000 : 0) | (keys[vk & 0xFF] & 1));
}

int GetSystemMetrics(int index)
{
	return index == 0 ? SCREEN_W : index == 1 ? SCREEN_H : 0;   /* SM_CXSCREEN, SM_CYSCREEN */
}

/* The character a letter, digit or space key types on the US layout, or 0 (the code sends other characters as
   themselves). */
static unsigned vk_char(int vk)
{
	static const char digits_shift[] = ")!@#$%^&*(";
	int shift = (keys[0x10] & 0x80) != 0, caps = keys[0x14] & 1;
	if (keys[0x11] & 0x80 || keys[0x12] & 0x80)
		return 0;
	if (vk >= 'A' && vk <= 'Z')
		return shift != caps ? vk : vk + 32;
	if (vk >= '0' && vk <= '9')
		return shift ? digits_shift[vk - '0'] : vk;
	return vk == 0x20 ? ' ' : 0;
}

static void key_event(KEYBDINPUT *k)
{
	int up = (k->flags & 2) != 0, unicode = (k->flags & 4) != 0, vk = unicode ? 0 : k->vk & 0xFF;
	unsigned c;
	win_t *w;
	char text[1100];
	int len;
	if (vk)
	{
		if (!up && !(keys[vk] & 0x80))
			keys[vk] ^= 1;
		keys[vk] = (keys[vk] & 1) | (up ? 0 : 0x80);
	}
	if (ime_key_hook && ime_key_hook(desktop_focused(), vk, unicode ? k->scan : 0, up))
		return;
	if (up || !(w = desktop_find(desktop_focused())) || w->disabled)
		return;
	c = unicode ? k->scan : vk == 8 ? 8 : vk_char(vk);
	if (c >= 0xD800 && c < 0xDC00)
	{
		high_surrogate = c;
		return;
	}
	if (c >= 0xDC00 && c < 0xE000)
		c = high_surrogate ? 0x10000 + ((high_surrogate - 0xD800) << 10) + (c - 0xDC00) : 0;
	high_surrogate = 0;
	strcpy(text, w->text);
	len = strlen(text);
	if (c == 8)
	{
		while (len > 0 && (text[--len] & 0xC0) == 0x80)
			;
		text[len] = 0;
	}
	else if (c >= 0x20 && c != 0x7F && len + 4 < (int)sizeof w->text)
	{
		if (c < 0x80)
			text[len++] = c;
		else if (c < 0x800)
			text[len++] = 0xC0 | c >> 6, text[len++] = 0x80 | (c & 0x3F);
		else if (c < 0x10000)
			text[len++] = 0xE0 | c >> 12, text[len++] = 0x80 | (c >> 6 & 0x3F), text[len++] = 0x80 | (c & 0x3F);
		else
			text[len++] = 0xF0 | c >> 18, text[len++] = 0x80 | (c >> 12 & 0x3F), text[len++] = 0x80 | (c >> 6 & 0x3F),
			text[len++] = 0x80 | (c & 0x3F);
		text[len] = 0;
	}
	else
		return;   /* Return, Tab and other keys type nothing into a single-line window */
	desktop_set_text(w->hwnd, text);
}

static void mouse_event(MOUSEINPUT *m)
{
	int hwnd;
	if (m->flags & 1)   /* a move, absolute as the code sends it */
	{
		cursor_x = (int)(((long long)m->dx * (SCREEN_W - 1) + 32767) / 65535);
		cursor_y = (int)(((long long)m->dy * (SCREEN_H - 1) + 32767) / 65535);
	}
	if (!(m->flags & 2) || (ime_click_hook && ime_click_hook(cursor_x, cursor_y)))
		return;
	if ((hwnd = deepest(0, cursor_x, cursor_y, 0, 0)) && !desktop_find(hwnd)->disabled)
		desktop_set_focus(hwnd);
}

unsigned SendInput(unsigned count, INPUT *inputs, int size)
{
	unsigned i;
	if (size != (int)sizeof(INPUT))
	{
		last_error = ERROR_INVALID_PARAMETER;
		return 0;
	}
	LOCK;
	for (i = 0; i < count; i++)
		if (inputs[i].type == 1)
			key_event(&inputs[i].u.ki);
		else if (inputs[i].type == 0)
			mouse_event(&inputs[i].u.mi);
	UNLOCK;
	return count;
}
