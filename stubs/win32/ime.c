/*
 * A stand-in for the IME host: the input method editor, the text services framework, keyboard
 * layouts and profiles, the language bar, and the native IME automation helpers (ImeAutoNs.dll's
 * Isi* and ImeAuto.dll's Ia* functions), plus the few Win32 functions around them
 * (GetPrivateProfileStringW, SHLoadIndirectString, LoadKeyboardLayoutW, UnloadKeyboardLayout).
 * It is built into the same libwin32.so as desktop.c and reads its configuration from lines of
 * the MITA_DESKTOP file that the desktop part skips:
 *   profile <langid> <hkl> <layout> <clsid|-> <profile guid|-> <enabled 0|1> <description>
 *   dict <reading> <display>                  the IME's system dictionary
 *   langbar <guid> <x> <y> <w> <h> <visible 0|1> <name>|<button text>|<menu item>|...
 *       a language bar item; x y are relative to the language bar window (class CiceroUIWndFrame)
 * State (IME on/off, modes, active profile, composition) is kept per window in this process.
 * Typing with the IME on composes Japanese kana from romaji; converting splits the reading into
 * clauses the dictionaries know and offers candidates: learned choices, system dictionary, user
 * dictionary, then the reading itself. Committing appends the text to the window's text.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <sys/stat.h>
#include "desktop.h"

typedef unsigned short wchar;
typedef int BOOL;
typedef struct { int left, top, right, bottom; } RECT;

#define MAXS 512
#define MAXW 64
#define MAXCL 32
#define MAXCAND 32

enum { ATTR_INPUT = 0, ATTR_TARGET_CONVERTED = 1, ATTR_CONVERTED = 2 };   /* ISI_ATTR_*; Ia* is one more */

typedef struct { short langid; int tsf, hkl, layout, enabled; unsigned char clsid[16], guid[16]; wchar desc[128]; } prof_t;
typedef struct { wchar r[MAXW], d[MAXW]; } entry_t;
typedef struct { unsigned char clsid[16]; entry_t e; int pos; wchar comment[128]; } uword_t;
typedef struct { unsigned char guid[16]; int x, y, w, h, visible, nmenu; wchar name[32], text[MAXW], menu[8][MAXW]; } lbitem_t;
typedef struct { int r0, r1, sel; wchar d[MAXW]; } clause_t;
typedef struct
{
	int hwnd, init, on, conv, sent, prof, npend, nrd, ncl, converted;
	long long client;
	wchar rd[MAXS];
	clause_t cl[MAXCL];
	entry_t last;                   /* the last commit, for reconversion */
} ws_t;

static char cur_path[1024];
static prof_t prof[32];
static int nprof;
static entry_t dict[256];
static int ndict;
static entry_t learn[64];
static int nlearn;
static uword_t uw[128];
static int nuw;
static lbitem_t lbi[16];
static int nlbi;
static int lbflags = 1;             /* TF_SFT_SHOWNORMAL */
static int menu_item = -1;          /* the language bar item whose menu is open */
static int cand_hwnd;               /* the window whose candidate window is open */
static ws_t wins[32];
static int nwins;

/* ---- strings ---- */

static int wlen(const wchar *s)
{
	int n = 0;
	while (s[n])
		n++;
	return n;
}

static void wcpyn(wchar *d, const wchar *s, int n, int max)
{
	if (n > max - 1)
		n = max - 1;
	memcpy(d, s, n * 2);
	d[n] = 0;
}

static int weq(const wchar *a, const wchar *b, int n) { return wlen(a) == n && !memcmp(a, b, n * 2); }

static int u8tow(const char *s, wchar *d, int max)
{
	const unsigned char *p = (const unsigned char *)s;
	int n = 0;
	while (*p && n < max - 2)
	{
		unsigned c = *p++;
		if (c >= 0xf0)
		{
			c = (c & 7) << 18;
			c |= (*p++ & 0x3f) << 12;
			c |= (*p++ & 0x3f) << 6;
			c |= *p++ & 0x3f;
		}
		else if (c >= 0xe0)
		{
			c = (c & 15) << 12;
			c |= (*p++ & 0x3f) << 6;
			c |= *p++ & 0x3f;
		}
		else if (c >= 0xc0)
		{
			c = (c & 31) << 6;
			c |= *p++ & 0x3f;
		}
		if (c >= 0x10000)
		{
			c -= 0x10000;
			d[n++] = 0xd800 + (c >> 10);
			c = 0xdc00 + (c & 0x3ff);
		}
		d[n++] = c;
	}
	d[n] = 0;
	return n;
}

static int wtou8(const wchar *s, int n, char *d, int max)
{
	int o = 0, i;
	for (i = 0; i < n && o < max - 5; i++)
	{
		unsigned c = s[i];
		if (c >= 0xd800 && c < 0xdc00 && i + 1 < n)
			c = 0x10000 + ((c - 0xd800) << 10) + (s[++i] - 0xdc00);
		if (c < 0x80)
			d[o++] = c;
		else if (c < 0x800)
		{
			d[o++] = 0xc0 | c >> 6;
			d[o++] = 0x80 | (c & 0x3f);
		}
		else if (c < 0x10000)
		{
			d[o++] = 0xe0 | c >> 12;
			d[o++] = 0x80 | ((c >> 6) & 0x3f);
			d[o++] = 0x80 | (c & 0x3f);
		}
		else
		{
			d[o++] = 0xf0 | c >> 18;
			d[o++] = 0x80 | ((c >> 12) & 0x3f);
			d[o++] = 0x80 | ((c >> 6) & 0x3f);
			d[o++] = 0x80 | (c & 0x3f);
		}
	}
	d[o] = 0;
	return o;
}

static int parse_guid(const char *s, unsigned char *g)
{
	unsigned a, b, c, x[8];
	int i;
	memset(g, 0, 16);
	if (sscanf(s, "{%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x}", &a, &b, &c, &x[0], &x[1], &x[2], &x[3], &x[4], &x[5], &x[6], &x[7]) != 11)
		return 0;
	memcpy(g, &a, 4);
	g[4] = b;
	g[5] = b >> 8;
	g[6] = c;
	g[7] = c >> 8;
	for (i = 0; i < 8; i++)
		g[8 + i] = x[i];
	return 1;
}

/* ---- configuration from the desktop file ---- */

static int ime_line(const char *s) { return !strncmp(s, "profile ", 8) || !strncmp(s, "dict ", 5) || !strncmp(s, "langbar ", 8); }

/* Reads the IME lines again, and starts afresh, when the file is another one or its IME lines changed. */
static void sync(void)
{
	static struct timespec mtime;
	static off_t size;
	static unsigned long hash;
	struct stat st;
	char line[2048], a[256], b[256], rest[1024], *c;
	const char *p;
	int same;
	FILE *f;
	unsigned long h = 5381;
	desktop_refresh();
	p = desktop_path();
	if (!p)
		p = "";
	same = !strcmp(p, cur_path);
	if (stat(p, &st))
		memset(&st, 0, sizeof st);
	if (same && st.st_mtim.tv_sec == mtime.tv_sec && st.st_mtim.tv_nsec == mtime.tv_nsec && st.st_size == size)
		return;
	mtime = st.st_mtim;
	size = st.st_size;
	f = fopen(p, "r");
	while (f && fgets(line, sizeof line, f))
		for (c = line; ime_line(line) && *c; c++)
			h = h * 33 + (unsigned char)*c;
	if (same && h == hash)
	{
		if (f)
			fclose(f);
		return;
	}
	hash = h;
	if (f)
		rewind(f);
	snprintf(cur_path, sizeof cur_path, "%s", p);
	nprof = ndict = nlearn = nuw = nlbi = nwins = 0;
	lbflags = 1;
	menu_item = -1;
	cand_hwnd = 0;
	while (f && fgets(line, sizeof line, f))
	{
		int n = 0;
		line[strcspn(line, "\r\n")] = 0;
		if (!strncmp(line, "profile ", 8) && nprof < 32)
		{
			prof_t *q = &prof[nprof];
			unsigned lang, hkl, layout;
			if (sscanf(line + 8, "%x %x %x %255s %255s %d %n", &lang, &hkl, &layout, a, b, &q->enabled, &n) < 6 || !n)
				continue;
			q->langid = lang;
			q->hkl = hkl;
			q->layout = layout;
			q->tsf = parse_guid(a, q->clsid) & parse_guid(b, q->guid);
			u8tow(line + 8 + n, q->desc, 128);
			nprof++;
		}
		else if (!strncmp(line, "dict ", 5) && ndict < 256 && sscanf(line + 5, "%255s %255s", a, b) == 2)
		{
			u8tow(a, dict[ndict].r, MAXW);
			u8tow(b, dict[ndict].d, MAXW);
			ndict++;
		}
		else if (!strncmp(line, "langbar ", 8) && nlbi < 16)
		{
			lbitem_t *q = &lbi[nlbi];
			char *part;
			int i;
			memset(q, 0, sizeof *q);
			if (sscanf(line + 8, "%255s %d %d %d %d %d %1023[^\n]", a, &q->x, &q->y, &q->w, &q->h, &q->visible, rest) != 7)
				continue;
			parse_guid(a, q->guid);
			part = strtok(rest, "|");
			for (i = 0; part; i++, part = strtok(NULL, "|"))
			{
				if (i == 0)
					u8tow(part, q->name, 32);
				else if (i == 1)
					u8tow(part, q->text, MAXW);
				else if (q->nmenu < 8)
					u8tow(part, q->menu[q->nmenu++], MAXW);
			}
			nlbi++;
		}
	}
	if (f)
		fclose(f);
}

static int first_enabled(void)
{
	int i;
	for (i = 0; i < nprof; i++)
		if (prof[i].enabled)
			return i;
	return -1;
}

/* The state of a window; NULL when the desktop has no such window. */
static ws_t *W(void *h)
{
	int hwnd = (int)(intptr_t)h, i;
	ws_t *w;
	sync();
	if (!hwnd || !desktop_find(hwnd))
		return NULL;
	for (i = 0; i < nwins; i++)
		if (wins[i].hwnd == hwnd)
			return &wins[i];
	if (nwins == 32)
		return NULL;
	w = &wins[nwins++];
	memset(w, 0, sizeof *w);
	w->hwnd = hwnd;
	w->conv = 0x19;
	w->sent = 0x08;
	w->client = 1;
	w->prof = first_enabled();
	return w;
}

static prof_t *P(ws_t *w)
{
	if (w->prof < 0 || !prof[w->prof].enabled)
		w->prof = first_enabled();
	return w->prof < 0 ? NULL : &prof[w->prof];
}

static int is_ime(prof_t *p) { return p && (p->tsf || (p->hkl & 0xf0000000u) == 0xe0000000u); }

/* ---- dictionaries and candidates ---- */

/* All entries in candidate order: learned choices, the system dictionary, the user dictionary. */
static entry_t *entry_at(int i)
{
	if (i < nlearn)
		return &learn[i];
	if ((i -= nlearn) < ndict)
		return &dict[i];
	if ((i -= ndict) < nuw)
		return &uw[i].e;
	return NULL;
}

static int cands(const wchar *r, int n, wchar out[][MAXW])
{
	int c = 0, i, j, dup;
	entry_t *e;
	wchar self[MAXW];
	wcpyn(self, r, n, MAXW);
	for (i = 0; (e = entry_at(i)) && c < MAXCAND - 1; i++)
	{
		if (!weq(e->r, r, n))
			continue;
		dup = 0;
		for (j = 0; j < c; j++)
			dup |= !memcmp(out[j], e->d, (wlen(e->d) + 1) * 2);
		if (!dup)
			memcpy(out[c++], e->d, sizeof e->d);
	}
	dup = 0;
	for (j = 0; j < c; j++)
		dup |= !memcmp(out[j], self, (wlen(self) + 1) * 2);
	if (!dup)
		memcpy(out[c++], self, sizeof self);
	return c;
}

/* The longest reading a dictionary holds that starts r[0..n). */
static int match_len(const wchar *r, int n)
{
	int best = 0, i, l;
	entry_t *e;
	for (i = 0; (e = entry_at(i)); i++)
	{
		l = wlen(e->r);
		if (l > best && l <= n && !memcmp(e->r, r, l * 2))
			best = l;
	}
	return best;
}

/* ---- composition ---- */

static void close_cands(ws_t *w)
{
	if (cand_hwnd == w->hwnd)
		cand_hwnd = 0;
}

/* One clause being input: the reading as typed. */
static void comp_input(ws_t *w)
{
	w->converted = 0;
	w->ncl = w->nrd ? 1 : 0;
	w->cl[0].r0 = 0;
	w->cl[0].r1 = w->nrd;
	w->cl[0].sel = 0;
	wcpyn(w->cl[0].d, w->rd, w->nrd, MAXW);
	close_cands(w);
}

static void comp_clear(ws_t *w)
{
	w->nrd = w->npend = 0;
	comp_input(w);
}

static void set_sel(ws_t *w, clause_t *c, int sel)
{
	wchar list[MAXCAND][MAXW];
	int n = cands(w->rd + c->r0, c->r1 - c->r0, list);
	c->sel = sel < n ? sel : 0;
	memcpy(c->d, list[c->sel], sizeof c->d);
}

static void flush_pending(ws_t *w)
{
	if (w->npend == 1 && w->rd[w->nrd - 1] == 'n')
		w->rd[w->nrd - 1] = 0x3093;   /* a final n is ん */
	w->npend = 0;
}

/* The first convert splits the reading into clauses; the first clause is the target. A further
   convert moves the target to its next candidate. */
static void comp_convert(ws_t *w)
{
	int p, l;
	clause_t *c;
	if (!w->nrd)
		return;
	if (w->converted)
	{
		wchar list[MAXCAND][MAXW];
		int n = cands(w->rd + w->cl[0].r0, w->cl[0].r1 - w->cl[0].r0, list);
		set_sel(w, &w->cl[0], (w->cl[0].sel + 1) % n);
		cand_hwnd = w->hwnd;
		return;
	}
	flush_pending(w);
	w->ncl = 0;
	for (p = 0; p < w->nrd && w->ncl < MAXCL; p += l)
	{
		l = match_len(w->rd + p, w->nrd - p);
		if (!l)
			while (p + l < w->nrd && !match_len(w->rd + p + l, w->nrd - p - l))
				l++;
		if (w->ncl == MAXCL - 1)
			l = w->nrd - p;
		c = &w->cl[w->ncl++];
		c->r0 = p;
		c->r1 = p + l;
		set_sel(w, c, 0);
	}
	w->converted = 1;
	cand_hwnd = w->hwnd;
}

static int comp_text(ws_t *w, wchar *t)
{
	int n = 0, i, l;
	for (i = 0; i < w->ncl; i++)
	{
		l = wlen(w->cl[i].d);
		if (n + l < MAXS)
		{
			memcpy(t + n, w->cl[i].d, l * 2);
			n += l;
		}
	}
	t[n] = 0;
	return n;
}

static void append_text(int hwnd, const char *u)
{
	win_t *win = desktop_find(hwnd);
	char buf[sizeof win->text];
	size_t l = win ? strlen(win->text) : 0, n = strlen(u);
	if (l + n >= sizeof buf)
		n = sizeof buf - 1 - l;
	memcpy(buf, win ? win->text : "", l);
	memcpy(buf + l, u, n);
	buf[l + n] = 0;
	desktop_set_text(hwnd, buf);
}

static void learn_choice(const wchar *r, int n, const wchar *d)
{
	entry_t e;
	int i;
	wcpyn(e.r, r, n, MAXW);
	memcpy(e.d, d, sizeof e.d);
	for (i = 0; i < nlearn; i++)
		if (!memcmp(&learn[i], &e, sizeof e))
		{
			memmove(&learn[i], &learn[i + 1], (--nlearn - i) * sizeof e);
			break;
		}
	if (nlearn == 64)
		nlearn--;
	memmove(&learn[1], &learn[0], nlearn++ * sizeof e);
	learn[0] = e;
}

/* Commits the composition into the window's text. */
static void comp_commit(ws_t *w)
{
	wchar t[MAXS];
	char u[MAXS * 4];
	int n, i;
	flush_pending(w);
	if (!w->converted)
		comp_input(w);
	n = comp_text(w, t);
	if (n)
	{
		for (i = 0; i < w->ncl && w->converted; i++)
			if (w->cl[i].sel)
				learn_choice(w->rd + w->cl[i].r0, w->cl[i].r1 - w->cl[i].r0, w->cl[i].d);
		wtou8(t, n, u, sizeof u);
		append_text(w->hwnd, u);
		wcpyn(w->last.r, w->rd, w->nrd, MAXW);
		wcpyn(w->last.d, t, n, MAXW);
	}
	comp_clear(w);
}

/* Takes the last commit back out of the window's text into a converted composition. */
static int reconvert(ws_t *w)
{
	char u[MAXS * 4];
	win_t *win = desktop_find(w->hwnd);
	int l = wtou8(w->last.d, wlen(w->last.d), u, sizeof u), tl = strlen(win->text), n, i;
	char buf[sizeof win->text];
	wchar list[MAXCAND][MAXW];
	if (!l || tl < l || strcmp(win->text + tl - l, u))
		return 0;
	snprintf(buf, sizeof buf, "%.*s", tl - l, win->text);
	desktop_set_text(w->hwnd, buf);
	w->nrd = wlen(w->last.r);
	memcpy(w->rd, w->last.r, sizeof w->last.r);
	w->npend = 0;
	comp_convert(w);
	n = cands(w->rd, w->nrd, list);
	for (i = 0; w->ncl == 1 && i < n; i++)
		if (!memcmp(list[i], w->last.d, sizeof list[i]))
			set_sel(w, &w->cl[0], i);
	return 1;
}

static const char *romaji[][2] = {
	{"a","あ"},{"i","い"},{"u","う"},{"e","え"},{"o","お"},{"ka","か"},{"ki","き"},{"ku","く"},{"ke","け"},{"ko","こ"},
	{"sa","さ"},{"si","し"},{"shi","し"},{"su","す"},{"se","せ"},{"so","そ"},{"ta","た"},{"ti","ち"},{"chi","ち"},{"tu","つ"},
	{"tsu","つ"},{"te","て"},{"to","と"},{"na","な"},{"ni","に"},{"nu","ぬ"},{"ne","ね"},{"no","の"},{"ha","は"},{"hi","ひ"},
	{"hu","ふ"},{"fu","ふ"},{"he","へ"},{"ho","ほ"},{"ma","ま"},{"mi","み"},{"mu","む"},{"me","め"},{"mo","も"},{"ya","や"},
	{"yu","ゆ"},{"yo","よ"},{"ra","ら"},{"ri","り"},{"ru","る"},{"re","れ"},{"ro","ろ"},{"wa","わ"},{"wo","を"},{"nn","ん"},
	{"ga","が"},{"gi","ぎ"},{"gu","ぐ"},{"ge","げ"},{"go","ご"},{"za","ざ"},{"zi","じ"},{"ji","じ"},{"zu","ず"},{"ze","ぜ"},
	{"zo","ぞ"},{"da","だ"},{"di","ぢ"},{"du","づ"},{"de","で"},{"do","ど"},{"ba","ば"},{"bi","び"},{"bu","ぶ"},{"be","べ"},
	{"bo","ぼ"},{"pa","ぱ"},{"pi","ぴ"},{"pu","ぷ"},{"pe","ぺ"},{"po","ぽ"},{"kya","きゃ"},{"kyu","きゅ"},{"kyo","きょ"},
	{"sha","しゃ"},{"shu","しゅ"},{"sho","しょ"},{"cha","ちゃ"},{"chu","ちゅ"},{"cho","ちょ"},{"nya","にゃ"},{"nyu","にゅ"},
	{"nyo","にょ"},{"hya","ひゃ"},{"hyu","ひゅ"},{"hyo","ひょ"},{"mya","みゃ"},{"myu","みゅ"},{"myo","みょ"},{"rya","りゃ"},
	{"ryu","りゅ"},{"ryo","りょ"},{"gya","ぎゃ"},{"gyu","ぎゅ"},{"gyo","ぎょ"},{"ja","じゃ"},{"ju","じゅ"},{"jo","じょ"},
	{"bya","びゃ"},{"byu","びゅ"},{"byo","びょ"},{"pya","ぴゃ"},{"pyu","ぴゅ"},{"pyo","ぴょ"},{"-","ー"},
};
#define NROMAJI (int)(sizeof romaji / sizeof romaji[0])

/* Replaces the first k pending letters at the end of the reading with kana s. */
static void emit(ws_t *w, int k, const wchar *s, int kata)
{
	int n = wlen(s), start = w->nrd - w->npend, nrest = w->npend - k, i;
	wchar rest[8];
	memcpy(rest, w->rd + start + k, nrest * 2);
	if (start + n + nrest >= MAXS)
		return;
	for (i = 0; i < n; i++)
		w->rd[start + i] = kata && s[i] >= 0x3041 && s[i] <= 0x3096 ? s[i] + 0x60 : s[i];
	memcpy(w->rd + start + n, rest, nrest * 2);
	w->nrd = start + n + nrest;
	w->npend = nrest;
}

static void type_char(ws_t *w, wchar c)
{
	int kana, kata, i;
	if (w->converted)
		comp_commit(w);
	if (w->nrd >= MAXS - 8)
		return;
	kana = (w->conv & 0x11) == 0x11;
	kata = w->conv & 2;
	if (kana && c >= 'A' && c <= 'Z')
		c += 32;
	w->rd[w->nrd++] = c;
	if (kana && ((c >= 'a' && c <= 'z') || c == '-') && w->npend < 4)
	{
		w->npend++;
		while (w->npend)
		{
			char p[8];
			wchar k[8];
			int n = w->npend, prefix = 0;
			for (i = 0; i < n; i++)
				p[i] = w->rd[w->nrd - n + i];
			p[n] = 0;
			for (i = 0; i < NROMAJI; i++)
			{
				if (!strcmp(romaji[i][0], p))
				{
					u8tow(romaji[i][1], k, 8);
					emit(w, n, k, kata);
					n = 0;
					break;
				}
				prefix |= !strncmp(romaji[i][0], p, n);
			}
			if (!n)
				break;
			if (n >= 2 && p[0] == 'n' && !strchr("aiueoyn", p[1]))
			{
				k[0] = 0x3093;
				k[1] = 0;
				emit(w, 1, k, kata);
			}
			else if (n >= 2 && p[0] == p[1] && !strchr("aiueon", p[0]))
			{
				k[0] = 0x3063;
				k[1] = 0;
				emit(w, 1, k, kata);
			}
			else if (!prefix)
				w->npend--;   /* a letter no romaji starts with stays a letter */
			else
				break;
		}
	}
	else
		w->npend = 0;
	comp_input(w);
}

static void backspace(ws_t *w)
{
	if (w->converted)
	{
		w->converted = 0;
		w->npend = 0;
	}
	if (w->nrd)
		w->nrd--;
	if (w->npend)
		w->npend--;
	comp_input(w);
}

/* One key, from SendInput through the desktop or from IsiSendKeys. Nonzero: the IME took it. */
static int ime_key(ws_t *w, unsigned short vk, unsigned short uc)
{
	prof_t *p = P(w);
	if (!is_ime(p))
		return 0;
	if (vk == 0x19 || vk == 0xf3 || vk == 0xf4)   /* VK_KANJI, hankaku/zenkaku */
	{
		if (w->on)
			comp_commit(w);
		w->on = !w->on;
		return 1;
	}
	if (!w->on)
		return 0;
	if (!uc && vk >= 'A' && vk <= 'Z')
		uc = vk + 32;
	if (!uc && vk >= '0' && vk <= '9')
		uc = vk;
	if (w->nrd)
	{
		switch (vk ? vk : uc)
		{
		case 0x08:
			backspace(w);
			return 1;
		case 0x0d:
			comp_commit(w);
			return 1;
		case 0x1b:
			comp_clear(w);
			return 1;
		case 0x20:
		case 0x1c:
			comp_convert(w);
			return 1;
		}
	}
	else if (vk == 0x1c)
		return reconvert(w);
	if (uc < 0x21 || uc == 0x7f)
		return 0;
	type_char(w, uc);
	return 1;
}

int ime_key_hook(int hwnd, unsigned short vk, unsigned short unicode, int keyup)
{
	ws_t *w = W((void *)(intptr_t)hwnd);
	return w && !keyup ? ime_key(w, vk, unicode) : 0;
}

/* ---- geometry ---- */

static int text_chars(const char *s)
{
	int n = 0;
	for (; *s; s++)
		n += (*s & 0xc0) != 0x80;
	return n;
}

/* The composition is drawn after the window's text, 16 pixels a character. */
static RECT span_rect(ws_t *w, int ich, int cch)
{
	win_t *win = desktop_find(w->hwnd);
	RECT r = { 0, 0, 0, 0 };
	if (!win)
		return r;
	r.left = win->l + 4 + 8 * text_chars(win->text) + 16 * ich;
	r.top = win->t;
	r.right = r.left + 16 * cch;
	r.bottom = win->b;
	return r;
}

static ws_t *cand_owner(void)
{
	int i;
	sync();
	for (i = 0; i < nwins; i++)
		if (cand_hwnd && wins[i].hwnd == cand_hwnd && desktop_find(cand_hwnd))
			return &wins[i];
	return NULL;
}

static RECT cand_item_rect(ws_t *w, int i)
{
	RECT r = span_rect(w, 0, 0);
	r.top = r.bottom + 2 + 20 * i;
	r.bottom = r.top + 20;
	r.right = r.left + 160;
	return r;
}

static int cand_list(wchar list[][MAXW], ws_t **pw)
{
	ws_t *w = cand_owner();
	if (pw)
		*pw = w;
	return w ? cands(w->rd + w->cl[0].r0, w->cl[0].r1 - w->cl[0].r0, list) : 0;
}

static win_t *langbar_win(void)
{
	int i;
	sync();
	for (i = 0; i < desktop_count(); i++)
		if (!strcmp(desktop_at(i)->cls, "CiceroUIWndFrame"))
			return desktop_at(i);
	return NULL;
}

static RECT lb_item_rect(int i)
{
	RECT r = { 0, 0, 0, 0 };
	win_t *bar = langbar_win();
	if (bar && !bar->hidden && !(lbflags & 8) && lbi[i].visible)
	{
		r.left = bar->l + lbi[i].x;
		r.top = bar->t + lbi[i].y;
		r.right = r.left + lbi[i].w;
		r.bottom = r.top + lbi[i].h;
	}
	return r;
}

/* Item i of the open menu; -1: the whole menu. */
static RECT lb_menu_rect(int i)
{
	RECT r = lb_item_rect(menu_item);
	int n = i < 0 ? lbi[menu_item].nmenu : 1;
	r.top = r.bottom + 20 * (i < 0 ? 0 : i);
	r.bottom = r.top + 20 * n;
	r.right = r.left + 150;
	return r;
}

static int in_rect(RECT r, int x, int y) { return x >= r.left && x < r.right && y >= r.top && y < r.bottom; }

/* A left click: selects a candidate, opens an item's menu or picks from it. */
int ime_click_hook(int x, int y)
{
	ws_t *w;
	wchar list[MAXCAND][MAXW];
	int n = cand_list(list, &w), i;
	for (i = 0; i < n; i++)
		if (in_rect(cand_item_rect(w, i), x, y))
		{
			set_sel(w, &w->cl[0], i);
			return 1;
		}
	if (menu_item >= 0)
	{
		int hit = in_rect(lb_menu_rect(-1), x, y);
		menu_item = -1;
		if (hit)
			return 1;
	}
	for (i = 0; i < nlbi; i++)
		if (in_rect(lb_item_rect(i), x, y))
		{
			if (lbi[i].nmenu)
				menu_item = i;
			return 1;
		}
	return 0;
}

/* ---- the Ia* functions (ImeAuto.dll) ---- */

typedef struct { short langid; int fTextService; intptr_t hkl, hklSubstitute; unsigned char clsid[16], guidProfile[16]; wchar szDescription[128]; } IA_KEYBOARDPROFILE;
typedef struct { wchar szText[MAXS]; int cchText; wchar szReadingText[MAXS]; int cchReadingText, cClauses, aClausesData[128 * 9], ichCaretCharIndex; RECT rcTextExt; } IA_COMPOSITION;
typedef struct { wchar szText[MAXS]; int cchText; wchar szReadingText[MAXS]; int cchReadingText, cClauses, aClausesData[128 * 5], ichCaretCharIndex; } ISI_COMPOSITION;
typedef struct { unsigned char clsid[16]; wchar szFilePath[260]; } IA_DICTIONARYINFO;
typedef struct { wchar szReading[64], szDisplay[64]; int lPartOfSpeech; wchar szComment[128]; } IA_DICTIONARYWORD;
typedef struct { unsigned char clsidService[16], guidItem[16]; int dwStyle, ulSort; wchar szDescription[32]; } TF_LANGBARITEMINFO;

#define WIN(h) ws_t *w = W(h); if (!w) return 0

BOOL IaWaitForInputIdle(void *h)
{
	WIN(h);
	return 1;
}

void *IaGetFocusedHwnd(void)
{
	sync();
	return (void *)(intptr_t)desktop_focused();
}

BOOL IaGetImeOnOff(void *h, int *on)
{
	WIN(h);
	*on = is_ime(P(w)) && w->on;
	return 1;
}

BOOL IaSetImeOnOff(void *h, int on)
{
	WIN(h);
	if (!is_ime(P(w)))
		return 0;
	if (!on)
		comp_commit(w);
	w->on = !!on;
	return 1;
}

BOOL IaGetImeConversionMode(void *h, int *m)
{
	WIN(h);
	*m = w->conv;
	return 1;
}

BOOL IaSetImeConversionMode(void *h, int m)
{
	WIN(h);
	w->conv = m;
	return 1;
}

BOOL IaGetImeSentenceMode(void *h, int *m)
{
	WIN(h);
	*m = w->sent;
	return 1;
}

BOOL IaSetImeSentenceMode(void *h, int m)
{
	WIN(h);
	w->sent = m;
	return 1;
}

BOOL IaIsTsfInput(void *h, int *f)
{
	prof_t *p;
	WIN(h);
	p = P(w);
	*f = p && p->tsf;
	return 1;
}

BOOL IaIsTsfNativeInput(void *h, int *f)
{
	prof_t *p;
	WIN(h);
	p = P(w);
	*f = p && p->tsf && w->client == 1;
	return 1;
}

BOOL IaIsCurrentKeyboardTsfTextService(void *h, int *f) { return IaIsTsfInput(h, f); }

void *IaGetKeyboardLayout(void *h)
{
	ws_t *w = W(h);
	prof_t *p = w ? P(w) : NULL;
	return (void *)(intptr_t)(p ? p->hkl : 0);
}

static void to_profile(prof_t *p, IA_KEYBOARDPROFILE *k)
{
	memset(k, 0, sizeof *k);
	k->langid = p->langid;
	k->fTextService = p->tsf;
	k->hkl = p->hkl;
	k->hklSubstitute = p->layout;
	memcpy(k->clsid, p->clsid, 16);
	memcpy(k->guidProfile, p->guid, 16);
	memcpy(k->szDescription, p->desc, sizeof p->desc);
}

BOOL IaGetCurrentKeyboardProfile(void *h, IA_KEYBOARDPROFILE *k)
{
	prof_t *p;
	WIN(h);
	p = P(w);
	if (!p)
		return 0;
	to_profile(p, k);
	return 1;
}

static BOOL list_profiles(short langid, IA_KEYBOARDPROFILE *k, int size, int *fetched, int enabled_only)
{
	int i;
	sync();
	*fetched = 0;
	for (i = 0; i < nprof && *fetched < size; i++)
		if ((!langid || prof[i].langid == langid) && (prof[i].enabled || !enabled_only))
			to_profile(&prof[i], &k[(*fetched)++]);
	return 1;
}

BOOL IaGetEnabledKeyboardProfiles(short langid, IA_KEYBOARDPROFILE *k, int size, int *fetched) { return list_profiles(langid, k, size, fetched, 1); }
BOOL IaGetInstalledKeyboardProfiles(short langid, IA_KEYBOARDPROFILE *k, int size, int *fetched) { return list_profiles(langid, k, size, fetched, 0); }

static void activate(ws_t *w, int i)
{
	if (w->prof != i)
		comp_clear(w);
	w->prof = i;
}

BOOL IaActivateKeyboardProfile(void *h, IA_KEYBOARDPROFILE *k, int wait)
{
	int i;
	WIN(h);
	for (i = 0; i < nprof; i++)
		if (prof[i].enabled && prof[i].tsf == !!k->fTextService
			&& (k->fTextService ? !memcmp(prof[i].clsid, k->clsid, 16) && !memcmp(prof[i].guid, k->guidProfile, 16)
				: prof[i].hkl == (int)k->hkl))
		{
			activate(w, i);
			return 1;
		}
	return 0;
}

BOOL IaActivateKeyboardLayout(void *h, void *hkl)
{
	int i;
	WIN(h);
	for (i = 0; i < nprof; i++)
		if (prof[i].enabled && prof[i].hkl == (int)(intptr_t)hkl)
		{
			activate(w, i);
			return 1;
		}
	return 0;
}

/* A TSF profile by language, CLSID and profile GUID, or a keyboard layout by language and layout. */
static prof_t *find_profile(short langid, int layout, const unsigned char *clsid, const unsigned char *guid)
{
	int i;
	sync();
	for (i = 0; i < nprof; i++)
		if (prof[i].langid == langid && (clsid ? prof[i].tsf && guid && !memcmp(prof[i].clsid, clsid, 16) && !memcmp(prof[i].guid, guid, 16)
			: !prof[i].tsf && prof[i].layout == layout))
			return &prof[i];
	return NULL;
}

BOOL IaIsEnabledKeyboardProfile(short langid, int layout, const unsigned char *clsid, const unsigned char *guid)
{
	prof_t *p = find_profile(langid, layout, clsid, guid);
	return p && p->enabled;
}

BOOL IaEnableKeyboardProfile(int enable, short langid, int layout, const unsigned char *clsid, const unsigned char *guid, int fDefault)
{
	prof_t *p = find_profile(langid, layout, clsid, guid);
	if (!p)
		return 0;
	p->enabled = !!enable;
	return 1;
}

void *LoadKeyboardLayoutW(const wchar *klid, unsigned flags)
{
	char s[32];
	int layout, i;
	sync();
	wtou8(klid, wlen(klid), s, sizeof s);
	layout = (int)strtoul(s, NULL, 16);
	for (i = 0; i < nprof; i++)
		if (prof[i].layout == layout)
		{
			prof[i].enabled = 1;
			return (void *)(intptr_t)prof[i].hkl;
		}
	return NULL;
}

BOOL UnloadKeyboardLayout(void *hkl)
{
	int i;
	sync();
	for (i = 0; i < nprof; i++)
		if (prof[i].enabled && prof[i].hkl == (int)(intptr_t)hkl)
		{
			prof[i].enabled = 0;
			return 1;
		}
	return 0;
}

/* Composition status; attr_base is 0 for the Isi codes and 1 for the Ia ones. */
static void fill_comp(ws_t *w, wchar *text, int *cch, wchar *reading, int *cchr, int *ncl, int *data, int stride, int *caret, int attr_base)
{
	int ich = 0, i, l;
	RECT r;
	*cch = comp_text(w, text);
	wcpyn(reading, w->rd, w->nrd, MAXS);
	*cchr = w->nrd;
	*ncl = w->ncl;
	for (i = 0; i < w->ncl; i++, data += stride)
	{
		l = wlen(w->cl[i].d);
		data[0] = ich;
		data[1] = l;
		data[2] = w->cl[i].r0;
		data[3] = w->cl[i].r1 - w->cl[i].r0;
		data[4] = attr_base + (!w->converted ? ATTR_INPUT : i == 0 ? ATTR_TARGET_CONVERTED : ATTR_CONVERTED);
		if (stride == 9)
		{
			r = span_rect(w, ich, l);
			memcpy(data + 5, &r, sizeof r);
		}
		ich += l;
	}
	*caret = *cch;
}

BOOL IaGetCompositionStatus(void *h, IA_COMPOSITION *c)
{
	WIN(h);
	memset(c, 0, sizeof *c);
	fill_comp(w, c->szText, &c->cchText, c->szReadingText, &c->cchReadingText, &c->cClauses, c->aClausesData, 9, &c->ichCaretCharIndex, 1);
	c->rcTextExt = span_rect(w, 0, c->cchText);
	return 1;
}

BOOL IaTerminateComposition(void *h)
{
	WIN(h);
	comp_commit(w);
	return 1;
}

BOOL IaStartCorrection(void *h)
{
	WIN(h);
	if (!w->nrd)
		return reconvert(w);
	comp_convert(w);
	return 1;
}

BOOL IaStartImmReconversion(void *h)
{
	WIN(h);
	return !w->nrd && reconvert(w);
}

BOOL IaIsCandidateWindowVisible(void) { return cand_owner() != NULL; }

int IaGetCandidateItemsCount(void)
{
	wchar list[MAXCAND][MAXW];
	return cand_owner() ? cand_list(list, NULL) : -1;
}

int IaGetCandidateItemsSelectedIndex(void)
{
	ws_t *w = cand_owner();
	return w ? w->cl[0].sel + 1 : -1;
}

BOOL IaSetCandidateItemsSelectedIndex(int i)
{
	ws_t *w;
	wchar list[MAXCAND][MAXW];
	int n = cand_list(list, &w);
	if (i < 0 || i >= n)
		return 0;
	set_sel(w, &w->cl[0], i);
	return 1;
}

BOOL IaGetCandidateItemText(int i, wchar *buf, int size)
{
	wchar list[MAXCAND][MAXW];
	int n = cand_list(list, NULL);
	if (i < 0 || i >= n)
		return 0;
	wcpyn(buf, list[i], wlen(list[i]), size);
	return 1;
}

BOOL IaGetCandidateItemRect(int i, RECT *r)
{
	ws_t *w;
	wchar list[MAXCAND][MAXW];
	int n = cand_list(list, &w);
	if (i < 0 || i >= n)
		return 0;
	*r = cand_item_rect(w, i);
	return 1;
}

BOOL IaGetCandidateWindowRect(RECT *r)
{
	ws_t *w;
	wchar list[MAXCAND][MAXW];
	int n = cand_list(list, &w);
	if (!w)
		return 0;
	*r = cand_item_rect(w, 0);
	r->bottom = cand_item_rect(w, n - 1).bottom;
	return 1;
}

/* User dictionary words, per IME CLSID. */
static int find_word(const IA_DICTIONARYINFO *d, const IA_DICTIONARYWORD *x)
{
	int i;
	for (i = 0; i < nuw; i++)
		if (!memcmp(uw[i].clsid, d->clsid, 16) && weq(uw[i].e.r, x->szReading, wlen(x->szReading))
			&& weq(uw[i].e.d, x->szDisplay, wlen(x->szDisplay)) && uw[i].pos == x->lPartOfSpeech)
			return i;
	return -1;
}

BOOL IaGetImeDictionaryWordCount(const IA_DICTIONARYINFO *d, int *count)
{
	int i;
	sync();
	*count = 0;
	for (i = 0; i < nuw; i++)
		*count += !memcmp(uw[i].clsid, d->clsid, 16);
	return 1;
}

BOOL IaGetImeDictionaryWords(const IA_DICTIONARYINFO *d, IA_DICTIONARYWORD *words, int size, int *fetched)
{
	IA_DICTIONARYWORD *x;
	int i;
	sync();
	*fetched = 0;
	for (i = 0; i < nuw && *fetched < size; i++)
	{
		if (memcmp(uw[i].clsid, d->clsid, 16))
			continue;
		x = &words[(*fetched)++];
		memset(x, 0, sizeof *x);
		memcpy(x->szReading, uw[i].e.r, sizeof x->szReading);
		memcpy(x->szDisplay, uw[i].e.d, sizeof x->szDisplay);
		x->lPartOfSpeech = uw[i].pos;
		memcpy(x->szComment, uw[i].comment, sizeof x->szComment);
	}
	return 1;
}

BOOL IaRegisterImeDictionaryWord(const IA_DICTIONARYINFO *d, const IA_DICTIONARYWORD *x)
{
	uword_t *u;
	sync();
	if (!x->szReading[0] || !x->szDisplay[0] || find_word(d, x) >= 0 || nuw == 128)
		return 0;
	u = &uw[nuw++];
	memcpy(u->clsid, d->clsid, 16);
	memcpy(u->e.r, x->szReading, sizeof u->e.r);
	memcpy(u->e.d, x->szDisplay, sizeof u->e.d);
	u->pos = x->lPartOfSpeech;
	memcpy(u->comment, x->szComment, sizeof u->comment);
	return 1;
}

BOOL IaUnregisterImeDictionaryWord(const IA_DICTIONARYINFO *d, const IA_DICTIONARYWORD *x)
{
	int i;
	sync();
	i = find_word(d, x);
	if (i < 0)
		return 0;
	memmove(&uw[i], &uw[i + 1], (--nuw - i) * sizeof uw[0]);
	return 1;
}

/* The language bar. */
void *IaFindLangbarWnd(void)
{
	win_t *b = langbar_win();
	return (void *)(intptr_t)(b ? b->hwnd : 0);
}

BOOL IaGetLangBarShowFlags(void *h, int *flags)
{
	if (!langbar_win())
		return 0;
	*flags = lbflags;
	return 1;
}

BOOL IaSetLangBarShowFlags(void *h, int flags)
{
	if (!langbar_win())
		return 0;
	lbflags = flags;
	if (flags & 8)
		menu_item = -1;
	return 1;
}

BOOL IaGetLangBarItemsInfo(void *h, TF_LANGBARITEMINFO *info, int *status, int size, int *fetched)
{
	int i;
	if (!langbar_win())
		return 0;
	for (*fetched = 0; *fetched < nlbi && *fetched < size; (*fetched)++)
	{
		i = *fetched;
		memset(&info[i], 0, sizeof info[i]);
		memcpy(info[i].guidItem, lbi[i].guid, 16);
		info[i].ulSort = i;
		memcpy(info[i].szDescription, lbi[i].name, sizeof lbi[i].name);
		status[i] = lbi[i].visible ? 0 : 1;        /* TF_LBI_STATUS_HIDDEN */
	}
	return 1;
}

BOOL IaGetLangBarItemBoundingRectangle2(void *h, int i, RECT *r)
{
	if (!langbar_win() || i < 0 || i >= nlbi)
		return 0;
	*r = lb_item_rect(i);
	return 1;
}

BOOL IaIsLangBarItemVisible(void *h, int i, int *visible)
{
	if (!langbar_win() || i < 0 || i >= nlbi)
		return 0;
	*visible = lbi[i].visible;
	return 1;
}

BOOL IaShowLangBarItem(void *h, int i, int show)
{
	if (!langbar_win() || i < 0 || i >= nlbi)
		return 0;
	lbi[i].visible = !!show;
	return 1;
}

BOOL IaGetLangBarItemButtonText(void *h, int i, wchar *buf, int size)
{
	if (!langbar_win() || i < 0 || i >= nlbi)
		return 0;
	wcpyn(buf, lbi[i].text, wlen(lbi[i].text), size);
	return 1;
}

BOOL IaIsLangBarMenuVisible(void)
{
	sync();
	return menu_item >= 0 && langbar_win();
}

BOOL IaGetLangBarMenuRect(RECT *r)
{
	if (!IaIsLangBarMenuVisible())
		return 0;
	*r = lb_menu_rect(-1);
	return 1;
}

BOOL IaGetLangBarMenuItemCount(int *count)
{
	if (!IaIsLangBarMenuVisible())
		return 0;
	*count = lbi[menu_item].nmenu;
	return 1;
}

BOOL IaGetLangBarMenuItemText(int i, wchar *buf, int size)
{
	if (!IaIsLangBarMenuVisible() || i < 0 || i >= lbi[menu_item].nmenu)
		return 0;
	wcpyn(buf, lbi[menu_item].menu[i], wlen(lbi[menu_item].menu[i]), size);
	return 1;
}

BOOL IaGetLangBarMenuItemRect(int i, RECT *r)
{
	if (!IaIsLangBarMenuVisible() || i < 0 || i >= lbi[menu_item].nmenu)
		return 0;
	*r = lb_menu_rect(i);
	return 1;
}

/* ---- the Isi* functions (ImeAutoNs.dll): the same IME, for windows IsiInitialize attached ---- */

#define ISI(h) ws_t *w = W(h); if (!w || !w->init) return 0

BOOL IsiInitialize(void *h, int uilang)
{
	static const short lang[] = { 0, 0x0804, 0x0404, 0x0412, 0x0411, 0x0804, 0x0404, 0x0412, 0x0411 };
	int i;
	WIN(h);
	if (uilang < 1 || uilang > 8)
		return 0;
	for (i = 0; i < nprof; i++)
		if (prof[i].enabled && prof[i].tsf && prof[i].langid == lang[uilang])
		{
			activate(w, i);
			w->init = 1;
			return 1;
		}
	return 0;
}

BOOL IsiUninitialize(void *h)
{
	ISI(h);
	w->init = 0;
	return 1;
}

BOOL IsiGetImeOnOff(void *h, int *on)
{
	ISI(h);
	return IaGetImeOnOff(h, on);
}

BOOL IsiSetImeOnOff(void *h, int on)
{
	ISI(h);
	return IaSetImeOnOff(h, on);
}

BOOL IsiGetImeConversionMode(void *h, int *m)
{
	ISI(h);
	return IaGetImeConversionMode(h, m);
}

BOOL IsiSetImeConversionMode(void *h, int m)
{
	ISI(h);
	return IaSetImeConversionMode(h, m);
}

BOOL IsiGetImeSentenceMode(void *h, int *m)
{
	ISI(h);
	return IaGetImeSentenceMode(h, m);
}

BOOL IsiSetImeSentenceMode(void *h, int m)
{
	ISI(h);
	return IaSetImeSentenceMode(h, m);
}

BOOL IsiGetImeClientType(void *h, long long *t)
{
	ISI(h);
	*t = w->client;
	return 1;
}

BOOL IsiSetImeClientType(void *h, long long t)
{
	ISI(h);
	if (t < 0 || t > 4)
		return 0;
	w->client = t;
	return 1;
}

/* Types the text; what the IME does not take goes into the window's text as it is. */
BOOL IsiSendKeys(void *h, const wchar *text)
{
	char u[8];
	ISI(h);
	for (; *text; text++)
		if (!ime_key(w, 0, *text))
		{
			wtou8(text, 1, u, sizeof u);
			append_text(w->hwnd, u);
		}
	return 1;
}

BOOL IsiGetCompositionStatus(void *h, ISI_COMPOSITION *c)
{
	ISI(h);
	memset(c, 0, sizeof *c);
	fill_comp(w, c->szText, &c->cchText, c->szReadingText, &c->cchReadingText, &c->cClauses, c->aClausesData, 5, &c->ichCaretCharIndex, 0);
	return 1;
}

BOOL IsiConvert(void *h)
{
	ISI(h);
	if (!w->nrd)
		return 0;
	comp_convert(w);
	return 1;
}

BOOL IsiFinalizeComposition(void *h)
{
	ISI(h);
	comp_commit(w);
	return 1;
}

BOOL IsiIsCandidateWindowVisible(void) { return IaIsCandidateWindowVisible(); }
int IsiGetCandidateItemsCount(void) { return IaGetCandidateItemsCount(); }
int IsiGetCandidateItemsSelectedIndex(void) { return IaGetCandidateItemsSelectedIndex(); }
BOOL IsiSetCandidateItemsSelectedIndex(int i) { return IaSetCandidateItemsSelectedIndex(i); }
BOOL IsiGetCandidateItemText(int i, wchar *buf, int size) { return IaGetCandidateItemText(i, buf, size); }

BOOL IsiClearImeLearning(void *h)
{
	ISI(h);
	nlearn = 0;
	return 1;
}

BOOL IsiResetImePropertySetting(void *h)
{
	ISI(h);
	w->conv = 0x19;
	w->sent = 0x08;
	w->client = 1;
	return 1;
}

/* ---- Win32 functions around the IME ---- */

/* Reads a real INI file; Windows path separators are taken as '/'. */
int GetPrivateProfileStringW(const wchar *section, const wchar *key, const wchar *def, wchar *buf, int size, const wchar *file)
{
	static const wchar none[1];
	char sec[256], k[256], path[1024], line[2048], *p;
	int in = 0, n = -1;
	FILE *f;
	wtou8(section, wlen(section), sec, sizeof sec);
	wtou8(key, wlen(key), k, sizeof k);
	wtou8(file, wlen(file), path, sizeof path);
	for (p = path; *p; p++)
		if (*p == '\\')
			*p = '/';
	f = fopen(path, "r");
	while (f && n < 0 && fgets(line, sizeof line, f))
	{
		char *s = line + strspn(line, " \t"), *e = s + strcspn(s, "\r\n"), *eq, *ke, *v;
		wchar t[2048];
		*e = 0;
		if (*s == '[')
		{
			char *c = strchr(s, ']');
			in = c && (int)(c - s - 1) == (int)strlen(sec) && !strncasecmp(s + 1, sec, strlen(sec));
			continue;
		}
		eq = strchr(s, '=');
		if (!in || !eq || *s == ';')
			continue;
		ke = eq;
		while (ke > s && (ke[-1] == ' ' || ke[-1] == '\t'))
			ke--;
		if ((int)(ke - s) != (int)strlen(k) || strncasecmp(s, k, ke - s))
			continue;
		v = eq + 1 + strspn(eq + 1, " \t");
		while (e > v && (e[-1] == ' ' || e[-1] == '\t'))
			*--e = 0;
		if (e - v >= 2 && (*v == '"' || *v == '\'') && e[-1] == *v)
		{
			*--e = 0;
			v++;
		}
		n = u8tow(v, t, 2048);
		wcpyn(buf, t, n, size);
	}
	if (f)
		fclose(f);
	if (n < 0)
		wcpyn(buf, def ? def : none, def ? wlen(def) : 0, size);
	return wlen(buf);
}

/* A string that is not an indirect one ("@file,-id") comes back unchanged; indirect ones have no
   resources here to resolve from. */
int SHLoadIndirectString(const wchar *src, wchar *out, unsigned size, void *reserved)
{
	if (!src || src[0] == '@')
		return (int)0x80004005;   /* E_FAIL */
	wcpyn(out, src, wlen(src), size);
	return 0;
}
