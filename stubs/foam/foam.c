/*
 * Stand-in for the native foam data-unit library ("foam" / "foam64"; Linux loads libfoam64.so).
 * The real library cannot be had. This small replacement implements only the entry points that
 * foam_cswrapper calls, with its own plain text format for units, used as is for
 * "file/<path>" connections and behind a length line for "tcp/<port>/<host>" connections.
 *
 * Text format of a unit ("#" starts a comment up to the end of the line):
 *   (
 *       LONG Count: 1 2 [5] 7 ;          values in index order, "[n]" where indices are skipped
 *       STRING Name: "a \"b\"\n" ;       STRING, STRINGCRYPT and CHAR quoted, with C escapes
 *       BINARY Data: <00ff10> ;          FILE, BINARY and BINCRYPT as hex
 *       STRUCT Box: ( ... ) ( ... ) ;
 *   )
 * Over TCP a message is "<bytes>\n<unit text>"; "BREAK\n" is sent by FoamClientBreak.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <sys/socket.h>

/* FOAM_DATA_TYPE */
enum { T_INVALID, T_BOOL, T_CHAR, T_UCHAR, T_SHORT, T_USHORT, T_LONG, T_ULONG, T_LONGLONG, T_ULONGLONG,
	T_FLOAT, T_DOUBLE, T_STRING, T_FILE, T_STRUCT, T_DATAUNIT, T_BIN, T_STRINGCRYPT, T_BINCRYPT, T_MAX };
static const char *type_names[T_MAX] = { "INVALID", "BOOL", "CHAR", "UCHAR", "SHORT", "USHORT", "LONG",
	"ULONG", "LONGLONG", "ULONGLONG", "FLOAT", "DOUBLE", "STRING", "FILE", "STRUCT", "DATAUNIT", "BINARY",
	"STRINGCRYPT", "BINCRYPT" };

/* CsFec.FecErr codes used here */
enum { FecSuccess = 0, FecSnfsErr = 4, FecFileNotFound = 0x100C, FecFoamInvConnType = 0x3000,
	FecFoamInvConnHandle = 0x3001, FecFoamConnClosed = 0x3002, FecFoamInvArg = 0x3007, FecFoamInvType = 0x3009,
	FecFoamWriteStream = 0x300A, FecFoamSyntaxErr = 0x300B, FecFoamEof = 0x300C, FecFoamBreakRequested = 0x300E,
	FecFoamConnBroken = 0x300F, FecFoamTimeout = 0x3012, FecCfgEntryNotFound = 0x320F, FecInitAgain = 0x3800 };
static const struct { int32_t code; const char *text; } err_texts[] = {
	{ FecSuccess, "success" }, { FecSnfsErr, "SNFS error" }, { FecFileNotFound, "file not found" },
	{ FecFoamInvConnType, "invalid connection type" }, { FecFoamInvConnHandle, "invalid connection handle" },
	{ FecFoamConnClosed, "connection closed" }, { FecFoamInvArg, "invalid argument" },
	{ FecFoamInvType, "invalid data type" }, { FecFoamWriteStream, "cannot write stream" },
	{ FecFoamSyntaxErr, "syntax error" }, { FecFoamEof, "end of file" },
	{ FecFoamBreakRequested, "break requested" }, { FecFoamConnBroken, "connection broken" },
	{ FecFoamTimeout, "timeout" }, { FecCfgEntryNotFound, "entry not found" },
	{ FecInitAgain, "already initialized" } };

/* the code and, for FecAnsiErr, FecWinErr and FecSnfsErr, the lower-level error number */
typedef struct { int32_t code; union { int32_t ansi; uint32_t win; int32_t snfs; } details; } FecErrInf;
static __thread FecErrInf last_err;
static __thread char last_msg[512];

static int fail(int32_t code, const char *fmt, ...)
{
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(last_msg, sizeof last_msg, fmt, ap);
	va_end(ap);
	last_err.code = code;
	last_err.details.win = 0;
	return 0;
}

static const char *err_text(int32_t code)
{
	static __thread char unknown[32];
	for (size_t i = 0; i < sizeof err_texts / sizeof err_texts[0]; i++)
		if (err_texts[i].code == code)
			return err_texts[i].text;
	snprintf(unknown, sizeof unknown, "error 0x%04X", (unsigned)code);
	return unknown;
}

FecErrInf FecGetErr(void) { return last_err; }
const char *FecGetErrText(FecErrInf err)
{
	static __thread char text[64];
	if (err.code != FecSnfsErr)
		return err_text(err.code);
	snprintf(text, sizeof text, "%s %d", err_text(err.code), err.details.snfs);
	return text;
}
const char *FecGetErrMsg(void) { return last_msg[0] ? last_msg : err_text(last_err.code); }

/* ---- data units: members in insertion order, each with its values sorted by index ---- */
typedef struct unit unit;
typedef struct slot {
	struct slot *next;
	int32_t idx, len;	/* len: bytes in s */
	union { int64_t i; uint64_t u; double d; unit *sub; } v;
	char *s;		/* CHAR, STRING, STRINGCRYPT, FILE, BINARY, BINCRYPT; always NUL-terminated */
} slot;
typedef struct member { struct member *next; char *name; int type; slot *slots; } member;
struct unit { member *first; };

static int is_sub(int t) { return t == T_STRUCT || t == T_DATAUNIT; }
static int same_type(int a, int b) { return a == b || (is_sub(a) && is_sub(b)); }

void FoamFreeDataUnit(void *h);

static void free_slot(slot *s, int type)
{
	if (is_sub(type))
		FoamFreeDataUnit(s->v.sub);
	free(s->s);
	free(s);
}

static void free_member(member *m)
{
	while (m->slots) {
		slot *s = m->slots;
		m->slots = s->next;
		free_slot(s, m->type);
	}
	free(m->name);
	free(m);
}

void FoamFreeDataUnit(void *h)
{
	unit *u = h;
	while (u && u->first) {
		member *m = u->first;
		u->first = m->next;
		free_member(m);
	}
	free(u);
}

void *FoamCreateDataUnit(void) { return calloc(1, sizeof(unit)); }

void *FoamDupDataUnit(void *h)
{
	unit *u = h, *d;
	member **mt;
	if (!u)
		return NULL;
	d = FoamCreateDataUnit();
	mt = &d->first;
	for (member *m = u->first; m; m = m->next, mt = &(*mt)->next) {
		slot **st;
		*mt = calloc(1, sizeof(member));
		(*mt)->name = strdup(m->name);
		(*mt)->type = m->type;
		st = &(*mt)->slots;
		for (slot *s = m->slots; s; s = s->next, st = &(*st)->next) {
			*st = malloc(sizeof(slot));
			**st = *s;
			(*st)->next = NULL;
			if (s->s)
				(*st)->s = memcpy(malloc(s->len + 1), s->s, s->len + 1);
			if (is_sub(m->type))
				(*st)->v.sub = FoamDupDataUnit(s->v.sub);
		}
	}
	return d;
}

static member *find_member(unit *u, const char *name, size_t len, member ***link)
{
	member **pp = &u->first;
	while (*pp && !(strlen((*pp)->name) == len && !strncmp((*pp)->name, name, len)))
		pp = &(*pp)->next;
	if (link)
		*link = pp;
	return *pp;
}

static slot *find_slot(member *m, int32_t idx, slot ***link)
{
	slot **pp = &m->slots;
	while (*pp && (*pp)->idx < idx)
		pp = &(*pp)->next;
	if (link)
		*link = pp;
	return (*pp && (*pp)->idx == idx) ? *pp : NULL;
}

/* the slot at idx of member name, made if missing; its old value is dropped */
static slot *put_in(unit *u, const char *name, size_t len, int32_t idx, int type)
{
	member *m = find_member(u, name, len, NULL);
	slot **pp, *s;
	if (!m) {
		member **tail = &u->first;
		while (*tail)
			tail = &(*tail)->next;
		*tail = m = calloc(1, sizeof(member));
		m->name = strndup(name, len);
		m->type = type;
	} else if (!same_type(m->type, type)) {
		fail(FecFoamInvType, "%.*s is %s, not %s", (int)len, name, type_names[m->type], type_names[type]);
		return NULL;
	}
	if (!(s = find_slot(m, idx, &pp))) {
		s = calloc(1, sizeof(slot));
		s->idx = idx;
		s->next = *pp;
		*pp = s;
	}
	if (is_sub(m->type))
		FoamFreeDataUnit(s->v.sub);
	free(s->s);
	s->s = NULL;
	s->len = 0;
	memset(&s->v, 0, sizeof s->v);
	return s;
}

/* walks a dotted path ("Box.DChannel") to the unit holding its last segment, through index 0 of
   each struct on the way; with create, missing structs are made */
static unit *walk(unit *u, const char **name, int create)
{
	const char *dot;
	while (u && (dot = strchr(*name, '.')) != NULL) {
		member *m = find_member(u, *name, dot - *name, NULL);
		slot *s = (m && is_sub(m->type)) ? find_slot(m, 0, NULL) : NULL;
		if (!s && create && (!m || is_sub(m->type)) && (s = put_in(u, *name, dot - *name, 0, T_STRUCT)) != NULL)
			s->v.sub = FoamCreateDataUnit();
		if (!s) {
			fail(FecCfgEntryNotFound, "no structure %.*s", (int)(dot - *name), *name);
			return NULL;
		}
		u = s->v.sub;
		*name = dot + 1;
	}
	return u;
}

static slot *put(void *h, const char *name, int32_t idx, int type)
{
	unit *u = h;
	if (!u || !name || !*name || idx < 0) {
		fail(FecFoamInvArg, "invalid argument");
		return NULL;
	}
	if (!(u = walk(u, &name, 1)))
		return NULL;
	return put_in(u, name, strlen(name), idx, type);
}

/* the value at name[idx] in the first of the NULL-terminated units that holds it */
static slot *get(void **units, const char *name, int32_t idx, int type)
{
	for (; units && *units && name; units++) {
		const char *n = name;
		unit *u = walk(*units, &n, 0);
		member *m = u ? find_member(u, n, strlen(n), NULL) : NULL;
		slot *s = m ? find_slot(m, idx, NULL) : NULL;
		if (s && !same_type(m->type, type)) {
			fail(FecFoamInvType, "%s is %s, not %s", name, type_names[m->type], type_names[type]);
			return NULL;
		}
		if (s)
			return s;
	}
	fail(FecCfgEntryNotFound, "%s[%d] not found", name ? name : "(null)", idx);
	return NULL;
}

static member *lookup(void *h, const char *name, member ***link)
{
	unit *u = (h && name) ? walk(h, &name, 0) : NULL;
	member *m = u ? find_member(u, name, strlen(name), link) : NULL;
	if (!m)
		fail(FecCfgEntryNotFound, "%s not found", name ? name : "(null)");
	return m;
}

#define NUMBER(Name, ctype, T, field) \
int32_t FoamSet##Name(ctype v, const char *name, int32_t idx, void *h) \
{ slot *s = put(h, name, idx, T); if (s) s->v.field = v; return s != NULL; } \
int32_t FoamArraySelect##Name(ctype *d, const char *name, int32_t idx, void **units) \
{ slot *s = get(units, name, idx, T); if (s) *d = (ctype)s->v.field; return s != NULL; }
NUMBER(Bool, int32_t, T_BOOL, i)
NUMBER(UChar, uint8_t, T_UCHAR, u)
NUMBER(Short, int16_t, T_SHORT, i)
NUMBER(UShort, uint16_t, T_USHORT, u)
NUMBER(Long, int32_t, T_LONG, i)
NUMBER(ULong, uint32_t, T_ULONG, u)
NUMBER(LongLong, int64_t, T_LONGLONG, i)
NUMBER(ULongLong, uint64_t, T_ULONGLONG, u)
NUMBER(Float, float, T_FLOAT, d)
NUMBER(Double, double, T_DOUBLE, d)

static int set_bytes(const void *src, int32_t len, const char *name, int32_t idx, void *h, int type)
{
	slot *s;
	if (!src || len < 0)
		return fail(FecFoamInvArg, "invalid argument");
	if (!(s = put(h, name, idx, type)))
		return 0;
	s->s = malloc(len + 1);
	memcpy(s->s, src, len);
	s->s[len] = 0;
	s->len = len;
	return 1;
}

static int select_text(const char **d, const char *name, int32_t idx, void **units, int type)
{
	slot *s = get(units, name, idx, type);
	if (s)
		*d = s->s;
	return s != NULL;
}

int32_t FoamSetChar(char c, const char *name, int32_t idx, void *h) { return set_bytes(&c, 1, name, idx, h, T_CHAR); }
int32_t FoamSetString(const char *v, const char *name, int32_t idx, void *h) { return set_bytes(v, v ? strlen(v) : 0, name, idx, h, T_STRING); }
int32_t FoamSetStringCrypt(const char *v, const char *name, int32_t idx, void *h) { return set_bytes(v, v ? strlen(v) : 0, name, idx, h, T_STRINGCRYPT); }
int32_t FoamSetBin(const uint8_t *v, int32_t len, const char *name, int32_t idx, void *h) { return set_bytes(v, len, name, idx, h, T_BIN); }
int32_t FoamSetBinCrypt(const uint8_t *v, int32_t len, const char *name, int32_t idx, void *h) { return set_bytes(v, len, name, idx, h, T_BINCRYPT); }
int32_t FoamArraySelectChar(const char **d, const char *name, int32_t idx, void **units) { return select_text(d, name, idx, units, T_CHAR); }
int32_t FoamArraySelectString(const char **d, const char *name, int32_t idx, void **units) { return select_text(d, name, idx, units, T_STRING); }
int32_t FoamArraySelectStringCrypt(const char **d, const char *name, int32_t idx, void **units) { return select_text(d, name, idx, units, T_STRINGCRYPT); }

static char *read_file(const char *path, size_t *len)
{
	FILE *f = fopen(path, "rb");
	char *p = NULL;
	size_t n = 0, r;
	if (!f) {
		fail(FecFileNotFound, "cannot open %s: %s", path, strerror(errno));
		return NULL;
	}
	do {
		p = realloc(p, n + 65536 + 1);
		r = fread(p + n, 1, 65536, f);
		n += r;
	} while (r > 0);
	fclose(f);
	p[n] = 0;
	*len = n;
	return p;
}

static int write_file(const char *path, const char *p, size_t len)
{
	FILE *f = fopen(path, "wb");
	int ok = f && fwrite(p, 1, len, f) == len;
	if (f && fclose(f) != 0)
		ok = 0;
	return ok ? 1 : fail(FecFoamWriteStream, "cannot write %s: %s", path, strerror(errno));
}

int32_t FoamSetFileByName(const char *path, const char *name, int32_t idx, void *h)
{
	size_t len;
	char *p = path ? read_file(path, &len) : NULL;
	int ok = p && set_bytes(p, (int32_t)len, name, idx, h, T_FILE);
	free(p);
	return ok;
}

int32_t FoamArraySelectFileByName(const char *path, const char *name, int32_t idx, void **units)
{
	slot *s = get(units, name, idx, T_FILE);
	return s && path && write_file(path, s->s, s->len);
}

void *FoamArraySelectSubUnit(const char *name, int32_t idx, void **units)
{
	slot *s = get(units, name, idx, T_STRUCT);
	return s ? s->v.sub : NULL;
}

/* returns the sub-unit already at name[idx], else a new empty one */
void *FoamCreateSubUnit(const char *name, int32_t idx, void *h)
{
	member *m = lookup(h, name, NULL);
	slot *s = (m && is_sub(m->type)) ? find_slot(m, idx, NULL) : NULL;
	if (!s && (s = put(h, name, idx, T_STRUCT)) != NULL)
		s->v.sub = FoamCreateDataUnit();
	return s ? s->v.sub : NULL;
}

/* stores a copy of hAdd at name[idx] of hDest and returns the copy; hAdd stays the caller's */
void *FoamInsertAsSubUnit(const char *name, int32_t idx, void *hDest, void *hAdd)
{
	unit *copy = FoamDupDataUnit(hAdd);
	slot *s = copy ? put(hDest, name, idx, T_STRUCT) : NULL;
	if (!s) {
		FoamFreeDataUnit(copy);
		return NULL;
	}
	return s->v.sub = copy;
}

/* index -1 removes the whole member; a member without values is removed too */
int32_t FoamRemove(const char *name, int32_t idx, void *h)
{
	member **mp, *m = lookup(h, name, &mp);
	slot **sp, *s;
	if (!m)
		return 0;
	if (idx >= 0) {
		if (!(s = find_slot(m, idx, &sp)))
			return fail(FecCfgEntryNotFound, "%s[%d] not found", name, idx);
		*sp = s->next;
		free_slot(s, m->type);
		if (m->slots)
			return 1;
	}
	*mp = m->next;
	free_member(m);
	return 1;
}

/* renumbers the values of a member 0..n-1 in place and returns n */
int32_t FoamPackArray(void *h, const char *name)
{
	member *m = lookup(h, name, NULL);
	int32_t n = 0;
	for (slot *s = m ? m->slots : NULL; s; s = s->next)
		s->idx = n++;
	return n;
}

int32_t FoamGetElementType(void *h, const char *name)
{
	member *m = lookup(h, name, NULL);
	return m ? m->type : T_INVALID;
}

/* cursors point into the unit itself (member, value), so they need no freeing */
static int32_t element(member *m, const char **name, void **cursor)
{
	*cursor = m;
	*name = m ? m->name : NULL;
	return m ? m->type : T_INVALID;
}
int32_t FoamGetFirstElement(void *h, const char **name, void **cursor) { return element(h ? ((unit *)h)->first : NULL, name, cursor); }
int32_t FoamGetNextElement(const char **name, void **cursor) { return element(*cursor ? ((member *)*cursor)->next : NULL, name, cursor); }

static int32_t index_at(slot *s, void **cursor)
{
	*cursor = s;
	return s ? s->idx : -1;
}
int32_t FoamGetFirstIndex(void *h, const char *name, void **cursor)
{
	member *m = lookup(h, name, NULL);
	return index_at(m ? m->slots : NULL, cursor);
}
int32_t FoamGetNextIndex(void **cursor) { return index_at(*cursor ? ((slot *)*cursor)->next : NULL, cursor); }

/* ---- text format ---- */
typedef struct { char *p; size_t n, cap; } buf;

static void add(buf *b, const char *s, size_t n)
{
	if (b->n + n + 1 > b->cap) {
		b->cap = (b->n + n + 1) * 2;
		b->p = realloc(b->p, b->cap);
	}
	memcpy(b->p + b->n, s, n);
	b->n += n;
	b->p[b->n] = 0;
}

static void addf(buf *b, const char *fmt, ...)
{
	char tmp[64];
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(tmp, sizeof tmp, fmt, ap);
	va_end(ap);
	add(b, tmp, strlen(tmp));
}

/* the shortest text that reads back as the same float or double */
static void add_real(buf *b, double v, int is_float)
{
	char tmp[40];
	for (int p = is_float ? 6 : 15; p <= 17; p++) {
		snprintf(tmp, sizeof tmp, "%.*g", p, v);
		if (is_float ? (float)strtod(tmp, NULL) == (float)v : strtod(tmp, NULL) == v)
			break;
	}
	add(b, tmp, strlen(tmp));
}

static void write_unit(buf *b, unit *u, int depth)
{
	add(b, "(\n", 2);
	for (member *m = u->first; m; m = m->next) {
		int32_t next = 0;
		for (int i = 0; i <= depth; i++)
			add(b, "    ", 4);
		addf(b, "%s ", type_names[m->type]);
		add(b, m->name, strlen(m->name));
		add(b, ":", 1);
		for (slot *s = m->slots; s; next = s->idx + 1, s = s->next) {
			if (s->idx != next)
				addf(b, " [%d]", s->idx);
			add(b, " ", 1);
			switch (m->type) {
			case T_BOOL: case T_SHORT: case T_LONG: case T_LONGLONG: addf(b, "%lld", (long long)s->v.i); break;
			case T_UCHAR: case T_USHORT: case T_ULONG: case T_ULONGLONG: addf(b, "%llu", (unsigned long long)s->v.u); break;
			case T_FLOAT: case T_DOUBLE: add_real(b, s->v.d, m->type == T_FLOAT); break;
			case T_STRUCT: case T_DATAUNIT: write_unit(b, s->v.sub, depth + 1); break;
			case T_FILE: case T_BIN: case T_BINCRYPT:
				add(b, "<", 1);
				for (int32_t i = 0; i < s->len; i++)
					addf(b, "%02x", (unsigned char)s->s[i]);
				add(b, ">", 1);
				break;
			default:	/* CHAR, STRING, STRINGCRYPT */
				add(b, "\"", 1);
				for (int32_t i = 0; i < s->len; i++) {
					unsigned char c = s->s[i];
					if (c == '"' || c == '\\')
						addf(b, "\\%c", c);
					else if (c == '\n')
						add(b, "\\n", 2);
					else if (c == '\r')
						add(b, "\\r", 2);
					else if (c == '\t')
						add(b, "\\t", 2);
					else if (c < 0x20)
						addf(b, "\\x%02x", c);
					else
						add(b, (char *)&c, 1);
				}
				add(b, "\"", 1);
			}
		}
		add(b, " ;\n", 3);
	}
	for (int i = 0; i < depth; i++)
		add(b, "    ", 4);
	add(b, ")", 1);
}

typedef struct { const char *p, *end; int line; } reader;

static int skip(reader *r)
{
	for (;;) {
		while (r->p < r->end && isspace((unsigned char)*r->p))
			r->line += *r->p++ == '\n';
		if (r->p < r->end && *r->p == '#')
			while (r->p < r->end && *r->p != '\n')
				r->p++;
		else
			return r->p < r->end ? *r->p : 0;
	}
}

static int syntax(reader *r, const char *what) { return fail(FecFoamSyntaxErr, "line %d: %s expected", r->line, what); }

static size_t word(reader *r, char *out, size_t cap)
{
	size_t n = 0;
	skip(r);
	while (r->p < r->end && !isspace((unsigned char)*r->p) && !strchr("()[]:;\"<#", *r->p)) {
		if (n + 1 < cap)
			out[n++] = *r->p;
		r->p++;
	}
	out[n] = 0;
	return n;
}

static int hexval(int c) { return isdigit(c) ? c - '0' : tolower(c) - 'a' + 10; }

/* a quoted string or a hex block into a new buffer */
static char *bytes(reader *r, int32_t *len)
{
	int open = skip(r);
	char close = open == '"' ? '"' : '>';
	buf b = { 0 };
	if (open != '"' && open != '<') {
		syntax(r, "string or hex block");
		return NULL;
	}
	add(&b, "", 0);
	for (r->p++; r->p < r->end && *r->p != close; r->p++) {
		char c = *r->p;
		if (close == '>') {
			if (r->p + 1 >= r->end || !isxdigit((unsigned char)c) || !isxdigit((unsigned char)r->p[1]))
				break;
			c = hexval(c) * 16 + hexval((unsigned char)r->p[1]);
			r->p++;
		} else if (c == '\\' && r->p + 1 < r->end) {
			c = *++r->p;
			if (c == 'n') c = '\n';
			else if (c == 'r') c = '\r';
			else if (c == 't') c = '\t';
			else if (c == 'x' && r->p + 2 < r->end && isxdigit((unsigned char)r->p[1]) && isxdigit((unsigned char)r->p[2])) {
				c = hexval((unsigned char)r->p[1]) * 16 + hexval((unsigned char)r->p[2]);
				r->p += 2;
			}
		} else if (c == '\n')
			r->line++;
		add(&b, &c, 1);
	}
	if (r->p >= r->end || *r->p != close) {
		free(b.p);
		syntax(r, close == '"' ? "closing quote" : "closing >");
		return NULL;
	}
	r->p++;
	*len = (int32_t)b.n;
	return b.p;
}

static int parse_unit(reader *r, unit *u, int depth)
{
	char type[32], name[256], val[64], *end;
	if (skip(r) != '(' || depth > 64)
		return syntax(r, "(");
	r->p++;
	while (skip(r) != ')') {
		int t = 0;
		int32_t idx = 0;
		word(r, type, sizeof type);
		while (++t < T_MAX && strcmp(type, type_names[t]))
			;
		if (t == T_MAX)
			return syntax(r, "type name");
		if (!word(r, name, sizeof name) || skip(r) != ':')
			return syntax(r, "member name and :");
		for (r->p++; skip(r) != ';'; idx++) {
			slot *s;
			if (*r->p == '[') {
				r->p++;
				word(r, val, sizeof val);
				idx = (int32_t)strtol(val, &end, 10);
				if (!*val || *end || idx < 0 || skip(r) != ']')
					return syntax(r, "[index]");
				r->p++;
			}
			if (!(s = put_in(u, name, strlen(name), idx, t)))
				return 0;
			if (is_sub(t)) {
				s->v.sub = FoamCreateDataUnit();
				if (!parse_unit(r, s->v.sub, depth + 1))
					return 0;
			} else if (t == T_CHAR || t == T_STRING || t == T_STRINGCRYPT || t == T_FILE || t == T_BIN || t == T_BINCRYPT) {
				if (t == T_CHAR && skip(r) != '"') {	/* a bare character, as Dump writes it */
					word(r, val, sizeof val);
					s->s = strndup(val, 1);
					s->len = (int32_t)strlen(s->s);
				} else if (!(s->s = bytes(r, &s->len)))
					return 0;
			} else {
				if (!word(r, val, sizeof val))
					return syntax(r, "value");
				if (t == T_FLOAT || t == T_DOUBLE)
					s->v.d = strtod(val, &end);
				else if (t == T_BOOL && (!strcasecmp(val, "true") || !strcasecmp(val, "false")))
					s->v.i = tolower(*val) == 't', end = val + strlen(val);
				else if (t == T_UCHAR || t == T_USHORT || t == T_ULONG || t == T_ULONGLONG)
					s->v.u = strtoull(val, &end, 10);
				else
					s->v.i = strtoll(val, &end, 10);
				if (*end)
					return syntax(r, "number");
			}
		}
		r->p++;
	}
	r->p++;
	return 1;
}

static unit *read_unit(const char *text, size_t len)
{
	reader r = { text, text + len, 1 };
	unit *u;
	if (!skip(&r)) {
		fail(FecFoamEof, "no data");
		return NULL;
	}
	u = FoamCreateDataUnit();
	if (!parse_unit(&r, u, 0) || skip(&r)) {
		if (last_err.code != FecFoamSyntaxErr)
			syntax(&r, "end of data");
		FoamFreeDataUnit(u);
		return NULL;
	}
	return u;
}

void *FoamReadBuffer(const char *text) { return text ? read_unit(text, strlen(text)) : NULL; }

/* ---- connections: "file/<path>", "tcp/<port>/<host>" (listen: "tcp/<port>[/<host>]") ---- */
enum { C_FILE = 1, C_TCP, C_LISTEN };
typedef int32_t (*FOAM_ON_CONNECT)(char **conn, void *hCon, void *arg);
typedef struct conn {
	int kind, fd;
	uint16_t port;
	char name[4096];	/* local address, or the path of a file connection */
	FOAM_ON_CONNECT cb;
	void *arg;
	pthread_t thread;
} conn;

static conn *new_conn(int kind, int fd)
{
	conn *c = calloc(1, sizeof(conn));
	struct sockaddr_storage sa;
	socklen_t sl = sizeof sa;
	c->kind = kind;
	c->fd = fd;
	if (fd >= 0 && getsockname(fd, (struct sockaddr *)&sa, &sl) == 0) {
		getnameinfo((struct sockaddr *)&sa, sl, c->name, sizeof c->name, NULL, 0, NI_NUMERICHOST);
		c->port = ntohs(sa.ss_family == AF_INET6 ? ((struct sockaddr_in6 *)&sa)->sin6_port : ((struct sockaddr_in *)&sa)->sin_port);
	}
	return c;
}

/* splits "tcp/<port>[/<host>]" */
static struct addrinfo *tcp_address(const char *addr, int passive)
{
	char port[16];
	const char *host, *slash = strchr(addr + 4, '/');
	struct addrinfo hints = { 0 }, *ai = NULL;
	size_t n = slash ? (size_t)(slash - addr - 4) : strlen(addr + 4);
	int rc;
	if (n == 0 || n >= sizeof port) {
		fail(FecFoamInvArg, "no port in %s", addr);
		return NULL;
	}
	memcpy(port, addr + 4, n);
	port[n] = 0;
	host = (slash && slash[1]) ? slash + 1 : (passive ? NULL : "localhost");
	hints.ai_socktype = SOCK_STREAM;
	hints.ai_flags = passive ? AI_PASSIVE : 0;
	if ((rc = getaddrinfo(host, port, &hints, &ai)) != 0)
		fail(FecFoamInvArg, "%s: %s", addr, gai_strerror(rc));
	return ai;
}

static int connect_to(int fd, struct addrinfo *a, uint32_t to_msec)
{
	struct pollfd p = { fd, POLLOUT, 0 };
	int err = 0;
	socklen_t el = sizeof err;
	if (!to_msec)
		return connect(fd, a->ai_addr, a->ai_addrlen) == 0;
	fcntl(fd, F_SETFL, O_NONBLOCK);
	if (connect(fd, a->ai_addr, a->ai_addrlen) < 0) {
		if (errno != EINPROGRESS)
			return 0;
		if (poll(&p, 1, to_msec) != 1) {
			errno = ETIMEDOUT;
			return 0;
		}
		getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &el);
		if ((errno = err) != 0)
			return 0;
	}
	fcntl(fd, F_SETFL, 0);
	return 1;
}

static conn *open_conn(const char *dest, uint32_t to_msec)
{
	struct addrinfo *ai, *a;
	int fd = -1;
	if (!dest)
		return fail(FecFoamInvArg, "no destination"), NULL;
	if (!strncmp(dest, "file/", 5) && dest[5]) {
		conn *c = new_conn(C_FILE, -1);
		snprintf(c->name, sizeof c->name, "%s", dest + 5);
		return c;
	}
	if (strncmp(dest, "tcp/", 4))
		return fail(FecFoamInvConnType, "unknown connection type: %s", dest), NULL;
	if (!(ai = tcp_address(dest, 0)))
		return NULL;
	for (a = ai; a && fd < 0; a = a->ai_next) {
		if ((fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol)) >= 0 && !connect_to(fd, a, to_msec))
			close(fd), fd = -1;
	}
	freeaddrinfo(ai);
	if (fd < 0)
		return fail(FecFoamConnBroken, "cannot connect to %s: %s", dest, strerror(errno)), NULL;
	return new_conn(C_TCP, fd);
}

void *FoamConnect(const char *dest) { return open_conn(dest, 0); }
void *FoamConnectTcpTimeout(const char *dest, uint32_t to_msec) { return open_conn(dest, to_msec); }

/* runs the listener's callback for one accepted client; the callback owns the new handle */
static void *client_thread(void *p)
{
	conn *c = p;
	char peer[300] = "tcp/", host[256] = "", *s = peer;
	char serv[16] = "";
	struct sockaddr_storage sa;
	socklen_t sl = sizeof sa;
	if (getpeername(c->fd, (struct sockaddr *)&sa, &sl) == 0)
		getnameinfo((struct sockaddr *)&sa, sl, host, sizeof host, serv, sizeof serv, NI_NUMERICHOST | NI_NUMERICSERV);
	snprintf(peer, sizeof peer, "tcp/%s/%s", serv, host);
	c->cb(&s, c, c->arg);
	return NULL;
}

static void *accept_loop(void *p)
{
	conn *l = p;
	for (;;) {
		pthread_t t;
		conn *c;
		int fd = accept(l->fd, NULL, NULL);
		if (fd < 0 && (errno == EINTR || errno == ECONNABORTED))
			continue;
		if (fd < 0)
			return NULL;
		c = new_conn(C_TCP, fd);
		c->cb = l->cb;
		c->arg = l->arg;
		if (pthread_create(&t, NULL, client_thread, c) == 0)
			pthread_detach(t);
	}
}

/* lFlags are not used by the stand-in */
void *FoamListen(const char *iface, FOAM_ON_CONNECT cb, void *arg, int32_t flags)
{
	struct addrinfo *ai, *a;
	int fd = -1, on = 1;
	conn *l;
	if (!iface || strncmp(iface, "tcp/", 4) || !cb)
		return fail(iface && cb ? FecFoamInvConnType : FecFoamInvArg, "cannot listen on %s", iface ? iface : "(null)"), NULL;
	if (!(ai = tcp_address(iface, 1)))
		return NULL;
	for (a = ai; a && fd < 0; a = a->ai_next) {
		if ((fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol)) < 0)
			continue;
		setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &on, sizeof on);
		if (bind(fd, a->ai_addr, a->ai_addrlen) < 0 || listen(fd, 16) < 0)
			close(fd), fd = -1;
	}
	freeaddrinfo(ai);
	if (fd < 0)
		return fail(FecFoamConnBroken, "cannot listen on %s: %s", iface, strerror(errno)), NULL;
	l = new_conn(C_LISTEN, fd);
	l->cb = cb;
	l->arg = arg;
	if (pthread_create(&l->thread, NULL, accept_loop, l) != 0) {
		close(fd);
		free(l);
		return fail(FecFoamConnBroken, "no listener thread"), NULL;
	}
	return l;
}

int32_t FoamDisconnect(void *h)
{
	conn *c = h;
	if (!c)
		return fail(FecFoamInvConnHandle, "no connection");
	if (c->kind == C_LISTEN) {
		shutdown(c->fd, SHUT_RDWR);	/* wakes the accept loop */
		pthread_join(c->thread, NULL);
	}
	if (c->fd >= 0)
		close(c->fd);
	free(c);
	return 1;
}

uint16_t FoamGetLocalPort(void *h) { return h ? ((conn *)h)->port : 0; }
const char *FoamGetLocalName(void *h) { return h ? ((conn *)h)->name : NULL; }

static int send_all(conn *c, const char *p, size_t n)
{
	while (n > 0) {
		ssize_t w = send(c->fd, p, n, MSG_NOSIGNAL);
		if (w < 0 && errno == EINTR)
			continue;
		if (w <= 0)
			return fail(FecFoamConnBroken, "send: %s", strerror(errno));
		p += w;
		n -= w;
	}
	return 1;
}

static int recv_all(conn *c, char *p, size_t n)
{
	while (n > 0) {
		ssize_t r = recv(c->fd, p, n, 0);
		if (r < 0 && errno == EINTR)
			continue;
		if (r == 0)
			return fail(FecFoamConnClosed, "connection closed by peer");
		if (r < 0)
			return fail(FecFoamConnBroken, "recv: %s", strerror(errno));
		p += r;
		n -= r;
	}
	return 1;
}

int32_t FoamClientBreak(void *h)
{
	conn *c = h;
	if (!c || c->kind != C_TCP)
		return fail(FecFoamInvConnHandle, "not a TCP connection");
	return send_all(c, "BREAK\n", 6);
}

/* sends the unit; it stays the caller's */
int32_t FoamSend(void *h, void *data)
{
	conn *c = h;
	buf b = { 0 };
	char head[32];
	int ok;
	if (!c || c->kind == C_LISTEN || !data)
		return fail(c ? FecFoamInvArg : FecFoamInvConnHandle, "cannot send");
	write_unit(&b, data, 0);
	add(&b, "\n", 1);
	if (c->kind == C_FILE)
		ok = write_file(c->name, b.p, b.n);
	else {
		snprintf(head, sizeof head, "%zu\n", b.n);
		ok = send_all(c, head, strlen(head)) && send_all(c, b.p, b.n);
	}
	free(b.p);
	return ok;
}

static void *receive(conn *c, int timeout_ms)
{
	char head[32], *text;
	size_t n = 0, len;
	unit *u;
	if (!c || c->kind == C_LISTEN)
		return fail(FecFoamInvConnHandle, "cannot receive"), NULL;
	if (c->kind == C_FILE) {
		if (!(text = read_file(c->name, &len)))
			return NULL;
	} else {
		struct pollfd p = { c->fd, POLLIN, 0 };
		if (timeout_ms >= 0 && poll(&p, 1, timeout_ms) == 0)
			return fail(FecFoamTimeout, "no data within %d ms", timeout_ms), NULL;
		do {
			if (!recv_all(c, head + n, 1))
				return NULL;
		} while (head[n] != '\n' && ++n < sizeof head - 1);
		head[n] = 0;
		if (!strcmp(head, "BREAK"))
			return fail(FecFoamBreakRequested, "break requested by peer"), NULL;
		len = strtoul(head, NULL, 10);
		text = malloc(len + 1);
		if (!recv_all(c, text, len))
			return free(text), NULL;
		text[len] = 0;
	}
	u = read_unit(text, len);
	free(text);
	return u;
}

void *FoamReceive(void *h) { return receive(h, -1); }
void *FoamReceiveTimeout(void *h, uint32_t secs) { return receive(h, (int)(secs > 2000000 ? 2000000000 : secs * 1000)); }

/* opens /dev/snfs, the SNFS device of the box */
int32_t FoamUseSnfs(const char **err, void *lib)
{
	static int fd = -1;
	int32_t code = FecSuccess;
	if (fd >= 0)
		code = FecInitAgain;
	else if ((fd = open("/dev/snfs", O_RDWR)) < 0) {
		int e = errno;
		code = FecSnfsErr, fail(code, "cannot open /dev/snfs: %s", strerror(e));
		last_err.details.snfs = e;
	}
	if (err)
		*err = code == FecSnfsErr ? last_msg : err_text(code);
	return code;
}
