/*
 * Native stand-in for Linux/Mono runs (not part of the product).
 *
 * Stands in for:
 *  - the kernel32 functions the console programs reach through CrashDump and DllLoader
 *    (SetUnhandledExceptionFilter, GetCurrentThreadId, LoadLibraryW, GetProcAddress, FreeLibrary);
 *    stubs/mono.config maps kernel32 to this library;
 *  - the settings-store DLL jalvibex_settings_{32,64}.dll (JbSettings_* exports): one plain file per
 *    setting, <root>/<scope>/<setting name>, holding the value as text;
 *  - the telemetry DLL jalvibex_telemetry_{32,64}.dll (JbTelemetry_* exports): each call appends one
 *    line "<function>\t<arguments>" to <root>/telemetry.log.
 * <root> is the folder named by the environment variable JALVIBEX_STUB_DATA, read at every call that
 * needs it. Results are CosmosErrorCode numbers (030_JalviBexApi/src/CosmosErrorCode.cs).
 * Strings are UTF-16 (CharSet.Unicode); strings handed out are freed with JbSettings_FreeString.
 *
 * Build: gcc -shared -fPIC -O2 -Wall -o stubs/bin/libjalvibex_native.so stubs/native/jalvibex_native.c -ldl -lpthread
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <inttypes.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

enum {
    Success = 0,
    GenericFailure = 1,
    InvalidParameters = 2,
    ServerUnreachable = 3,
    NotFound = 10,
    InvalidType = 11
};

#define SETTING_FLAG_CAN_MODIFY 2u
#define ERROR_MOD_NOT_FOUND 126
#define ERROR_PROC_NOT_FOUND 127

/* ---------- UTF-16 / UTF-8 ---------- */

static char *utf16_to_utf8(const uint16_t *s)
{
    if (!s)
        return NULL;
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *p = out;
    if (!out)
        return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *p++ = (char)c;
        } else if (c < 0x800) {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

static uint16_t *utf8_to_utf16(const char *s)
{
    size_t n = strlen(s);
    uint16_t *out = malloc((n + 1) * sizeof(uint16_t)), *p = out;
    if (!out)
        return NULL;
    const unsigned char *u = (const unsigned char *)s;
    while (*u) {
        uint32_t c = *u++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra)
            c &= 0x3F >> extra;
        while (extra-- > 0 && (*u & 0xC0) == 0x80)
            c = (c << 6) | (*u++ & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            *p++ = (uint16_t)(0xD800 + (c >> 10));
            *p++ = (uint16_t)(0xDC00 + (c & 0x3FF));
        } else {
            *p++ = (uint16_t)c;
        }
    }
    *p = 0;
    return out;
}

/* ---------- kernel32 ---------- */

static void *unhandled_exception_filter;

EXPORT void *SetUnhandledExceptionFilter(void *filter)
{
    /* Kept, never called: there are no structured exceptions here. */
    return __atomic_exchange_n(&unhandled_exception_filter, filter, __ATOMIC_SEQ_CST);
}

EXPORT uint32_t GetCurrentThreadId(void)
{
    return (uint32_t)syscall(SYS_gettid);
}

static int is_stood_in_dll(const char *name)
{
    static const char *names[] = {
        "jalvibex_settings_32.dll", "jalvibex_settings_64.dll",
        "jalvibex_telemetry_32.dll", "jalvibex_telemetry_64.dll"
    };
    const char *base = name;
    for (const char *p = name; *p; p++)
        if (*p == '/' || *p == '\\')
            base = p + 1;
    for (size_t i = 0; i < sizeof(names) / sizeof(names[0]); i++)
        if (strcasecmp(base, names[i]) == 0)
            return 1;
    return 0;
}

EXPORT void *LoadLibraryW(const uint16_t *name)
{
    char *n = utf16_to_utf8(name);
    void *h = NULL;
    if (n && is_stood_in_dll(n)) {
        Dl_info info;
        if (dladdr((void *)&LoadLibraryW, &info) && info.dli_fname)
            h = dlopen(info.dli_fname, RTLD_NOW);
    }
    free(n);
    if (!h)
        errno = ERROR_MOD_NOT_FOUND;
    return h;
}

EXPORT void *GetProcAddress(void *module, const char *name)
{
    void *f = module && name ? dlsym(module, name) : NULL;
    if (!f)
        errno = ERROR_PROC_NOT_FOUND;
    return f;
}

EXPORT int32_t FreeLibrary(void *module)
{
    return module && dlclose(module) == 0 ? 1 : 0;
}

/* ---------- files ---------- */

static const char *data_root(void)
{
    const char *root = getenv("JALVIBEX_STUB_DATA");
    return root && *root ? root : NULL;
}

static int make_dirs(const char *path)
{
    char *p = strdup(path);
    if (!p)
        return -1;
    for (char *s = p + 1; *s; s++) {
        if (*s == '/') {
            *s = 0;
            if (mkdir(p, 0777) != 0 && errno != EEXIST) {
                free(p);
                return -1;
            }
            *s = '/';
        }
    }
    int r = mkdir(p, 0777) != 0 && errno != EEXIST ? -1 : 0;
    free(p);
    return r;
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    size_t cap = 256, len = 0, got;
    char *buf = malloc(cap);
    while (buf && (got = fread(buf + len, 1, cap - len - 1, f)) > 0) {
        len += got;
        if (cap - len - 1 == 0) {
            char *bigger = realloc(buf, cap *= 2);
            if (!bigger)
                free(buf);
            buf = bigger;
        }
    }
    fclose(f);
    if (buf)
        buf[len] = 0;
    return buf;
}

static int write_file(const char *path, const char *text)
{
    size_t n = strlen(path) + 32;
    char *tmp = malloc(n);
    if (!tmp)
        return -1;
    snprintf(tmp, n, "%s.%ld.tmp", path, (long)syscall(SYS_gettid));
    FILE *f = fopen(tmp, "wb");
    int ok = f && fputs(text, f) >= 0;
    if (f && fclose(f) != 0)
        ok = 0;
    if (ok && rename(tmp, path) == 0) {
        free(tmp);
        return 0;
    }
    unlink(tmp);
    free(tmp);
    return -1;
}

/* ---------- settings store ---------- */

typedef struct {
    char *dir; /* <root>/<scope> */
} store_t;

typedef void (*change_cb)(const uint16_t *changed_name, void *ctx);

typedef struct subscription {
    uint32_t id;
    store_t *store;
    char *dir;
    char *name;
    change_cb cb;
    void *ctx;
    struct subscription *next;
} subscription_t;

static pthread_mutex_t subscriptions_lock = PTHREAD_MUTEX_INITIALIZER;
static subscription_t *subscriptions;
static uint32_t next_subscription_id = 1;

static int valid_name(const char *n)
{
    return n && *n && strchr(n, '/') == NULL && strcmp(n, ".") != 0 && strcmp(n, "..") != 0;
}

/* Path of a setting's file, or NULL (with *err set) when the handle or name is unusable. */
static char *setting_path(void *h, const uint16_t *name, char **name8, int *err)
{
    store_t *s = h;
    char *n = utf16_to_utf8(name);
    if (!s || !valid_name(n)) {
        free(n);
        *err = InvalidParameters;
        return NULL;
    }
    size_t len = strlen(s->dir) + strlen(n) + 2;
    char *path = malloc(len);
    if (path)
        snprintf(path, len, "%s/%s", s->dir, n);
    if (name8)
        *name8 = n;
    else
        free(n);
    *err = path ? Success : GenericFailure;
    return path;
}

EXPORT int32_t JbSettings_Open(const uint16_t *scope, const uint16_t *client, void **handle)
{
    (void)client;
    if (!handle)
        return InvalidParameters;
    *handle = NULL;
    const char *root = data_root();
    if (!root)
        return ServerUnreachable;
    char *sc = utf16_to_utf8(scope);
    if (!valid_name(sc)) {
        free(sc);
        return InvalidParameters;
    }
    size_t len = strlen(root) + strlen(sc) + 2;
    store_t *s = calloc(1, sizeof(*s));
    char *dir = malloc(len);
    if (!s || !dir) {
        free(s);
        free(dir);
        free(sc);
        return GenericFailure;
    }
    snprintf(dir, len, "%s/%s", root, sc);
    free(sc);
    if (make_dirs(dir) != 0) {
        free(dir);
        free(s);
        return ServerUnreachable;
    }
    s->dir = dir;
    *handle = s;
    return Success;
}

EXPORT int32_t JbSettings_Close(void *h)
{
    store_t *s = h;
    if (!s)
        return InvalidParameters;
    pthread_mutex_lock(&subscriptions_lock);
    for (subscription_t **p = &subscriptions; *p;) {
        subscription_t *sub = *p;
        if (sub->store == s) {
            *p = sub->next;
            free(sub->dir);
            free(sub->name);
            free(sub);
        } else {
            p = &sub->next;
        }
    }
    pthread_mutex_unlock(&subscriptions_lock);
    free(s->dir);
    free(s);
    return Success;
}

/* Reads a setting's text; Success, NotFound or an argument error. */
static int get_text(void *h, const uint16_t *name, char **text)
{
    int err;
    char *path = setting_path(h, name, NULL, &err);
    if (!path)
        return err;
    *text = read_file(path);
    free(path);
    return *text ? Success : NotFound;
}

/* Calls every live subscription of the store's scope whose name is the setting or a dotted prefix of it. */
static void notify(store_t *s, const char *name8, const uint16_t *name)
{
    size_t count = 0, n = strlen(name8);
    subscription_t *hits = NULL;
    pthread_mutex_lock(&subscriptions_lock);
    for (subscription_t *sub = subscriptions; sub; sub = sub->next) {
        size_t k = strlen(sub->name);
        if (strcmp(sub->dir, s->dir) == 0 && k <= n && strncmp(sub->name, name8, k) == 0 &&
            (name8[k] == 0 || name8[k] == '.')) {
            subscription_t *more = realloc(hits, (count + 1) * sizeof(*hits));
            if (!more)
                break;
            hits = more;
            hits[count++] = *sub;
        }
    }
    pthread_mutex_unlock(&subscriptions_lock);
    for (size_t i = 0; i < count; i++)
        hits[i].cb(name, hits[i].ctx);
    free(hits);
}

static int set_text(void *h, const uint16_t *name, const char *text)
{
    int err;
    char *name8 = NULL;
    char *path = setting_path(h, name, &name8, &err);
    if (!path)
        return err;
    int r = write_file(path, text) == 0 ? Success : GenericFailure;
    free(path);
    if (r == Success)
        notify(h, name8, name);
    free(name8);
    return r;
}

static char *trimmed(char *t)
{
    while (*t == ' ' || *t == '\t' || *t == '\r' || *t == '\n')
        t++;
    size_t n = strlen(t);
    while (n && (t[n - 1] == ' ' || t[n - 1] == '\t' || t[n - 1] == '\r' || t[n - 1] == '\n'))
        t[--n] = 0;
    return t;
}

static int parse_int64(char *text, int64_t min, int64_t max, int64_t *value)
{
    char *t = trimmed(text), *end;
    errno = 0;
    long long v = strtoll(t, &end, 10);
    if (!*t || *end || errno || v < min || v > max)
        return InvalidType;
    *value = v;
    return Success;
}

EXPORT int32_t JbSettings_GetBool(void *h, const uint16_t *name, int32_t *value)
{
    char *text;
    int r = value ? get_text(h, name, &text) : InvalidParameters;
    if (r != Success)
        return r;
    char *t = trimmed(text);
    if (strcmp(t, "true") == 0)
        *value = 1;
    else if (strcmp(t, "false") == 0)
        *value = 0;
    else
        r = InvalidType;
    free(text);
    return r;
}

EXPORT int32_t JbSettings_GetInt32(void *h, const uint16_t *name, int32_t *value)
{
    char *text;
    int64_t v;
    int r = value ? get_text(h, name, &text) : InvalidParameters;
    if (r != Success)
        return r;
    r = parse_int64(text, INT32_MIN, INT32_MAX, &v);
    if (r == Success)
        *value = (int32_t)v;
    free(text);
    return r;
}

EXPORT int32_t JbSettings_GetInt64(void *h, const uint16_t *name, int64_t *value)
{
    char *text;
    int r = value ? get_text(h, name, &text) : InvalidParameters;
    if (r != Success)
        return r;
    r = parse_int64(text, INT64_MIN, INT64_MAX, value);
    free(text);
    return r;
}

EXPORT int32_t JbSettings_GetDouble(void *h, const uint16_t *name, double *value)
{
    char *text;
    int r = value ? get_text(h, name, &text) : InvalidParameters;
    if (r != Success)
        return r;
    char *t = trimmed(text), *end;
    double v = strtod(t, &end);
    if (!*t || *end)
        r = InvalidType;
    else
        *value = v;
    free(text);
    return r;
}

static int get_string(void *h, const uint16_t *name, uint16_t **value)
{
    char *text;
    int r = value ? get_text(h, name, &text) : InvalidParameters;
    if (r != Success)
        return r;
    *value = utf8_to_utf16(text);
    free(text);
    return *value ? Success : GenericFailure;
}

EXPORT int32_t JbSettings_GetString(void *h, const uint16_t *name, uint16_t **value)
{
    return get_string(h, name, value);
}

EXPORT int32_t JbSettings_GetJson(void *h, const uint16_t *name, uint16_t **value)
{
    return get_string(h, name, value);
}

EXPORT void JbSettings_FreeString(uint16_t *s)
{
    free(s);
}

EXPORT int32_t JbSettings_SetBool(void *h, const uint16_t *name, int32_t value)
{
    return set_text(h, name, value ? "true" : "false");
}

EXPORT int32_t JbSettings_SetInt32(void *h, const uint16_t *name, int32_t value)
{
    char text[16];
    snprintf(text, sizeof(text), "%" PRId32, value);
    return set_text(h, name, text);
}

EXPORT int32_t JbSettings_SetInt64(void *h, const uint16_t *name, int64_t value)
{
    char text[24];
    snprintf(text, sizeof(text), "%" PRId64, value);
    return set_text(h, name, text);
}

EXPORT int32_t JbSettings_SetDouble(void *h, const uint16_t *name, double value)
{
    char text[32];
    snprintf(text, sizeof(text), "%.17g", value);
    return set_text(h, name, text);
}

static int set_string(void *h, const uint16_t *name, const uint16_t *value)
{
    char *text = utf16_to_utf8(value);
    int r = text ? set_text(h, name, text) : InvalidParameters;
    free(text);
    return r;
}

EXPORT int32_t JbSettings_SetString(void *h, const uint16_t *name, const uint16_t *value)
{
    return set_string(h, name, value);
}

EXPORT int32_t JbSettings_SetJson(void *h, const uint16_t *name, const uint16_t *value)
{
    return set_string(h, name, value);
}

static int setting_exists(void *h, const uint16_t *name)
{
    int err;
    struct stat st;
    char *path = setting_path(h, name, NULL, &err);
    if (!path)
        return err;
    err = stat(path, &st) == 0 && S_ISREG(st.st_mode) ? Success : NotFound;
    free(path);
    return err;
}

EXPORT int32_t JbSettings_GetFlags(void *h, const uint16_t *name, uint32_t *flags)
{
    int r = flags ? setting_exists(h, name) : InvalidParameters;
    if (r == Success)
        *flags = SETTING_FLAG_CAN_MODIFY;
    return r;
}

EXPORT int32_t JbSettings_GetConstraints(void *h, const uint16_t *name, uint32_t *constraints)
{
    int r = constraints ? setting_exists(h, name) : InvalidParameters;
    if (r == Success)
        *constraints = 0;
    return r;
}

EXPORT int32_t JbSettings_ListUsers(void *h, uint16_t **json)
{
    if (!h || !json)
        return InvalidParameters;
    const char *root = data_root();
    if (!root)
        return ServerUnreachable;
    size_t cap = 64, len = 0;
    char *out = malloc(cap);
    if (!out)
        return GenericFailure;
    out[len++] = '[';
    DIR *d = opendir(root);
    struct dirent *e;
    while (d && (e = readdir(d)) != NULL) {
        if (strncmp(e->d_name, "S-", 2) != 0)
            continue;
        size_t need = len + strlen(e->d_name) + 4;
        if (need >= cap) {
            char *bigger = realloc(out, cap = need * 2);
            if (!bigger)
                break;
            out = bigger;
        }
        len += (size_t)sprintf(out + len, "%s\"%s\"", len > 1 ? "," : "", e->d_name);
    }
    if (d)
        closedir(d);
    out[len++] = ']';
    out[len] = 0;
    *json = utf8_to_utf16(out);
    free(out);
    return *json ? Success : GenericFailure;
}

EXPORT int32_t JbSettings_Reset(void *h, const uint16_t *name)
{
    int err;
    char *path = setting_path(h, name, NULL, &err);
    if (!path)
        return err;
    err = unlink(path) == 0 || errno == ENOENT ? Success : GenericFailure;
    free(path);
    return err;
}

EXPORT int32_t JbSettings_Subscribe(void *h, const uint16_t *name, change_cb cb, void *ctx, uint32_t *id)
{
    store_t *s = h;
    char *n = utf16_to_utf8(name);
    if (!s || !n || !*n || !cb || !id) {
        free(n);
        return InvalidParameters;
    }
    subscription_t *sub = calloc(1, sizeof(*sub));
    char *dir = strdup(s->dir);
    if (!sub || !dir) {
        free(sub);
        free(dir);
        free(n);
        return GenericFailure;
    }
    sub->store = s;
    sub->dir = dir;
    sub->name = n;
    sub->cb = cb;
    sub->ctx = ctx;
    pthread_mutex_lock(&subscriptions_lock);
    sub->id = next_subscription_id++;
    sub->next = subscriptions;
    subscriptions = sub;
    pthread_mutex_unlock(&subscriptions_lock);
    *id = sub->id;
    return Success;
}

EXPORT int32_t JbSettings_Unsubscribe(void *h, uint32_t id)
{
    int r = NotFound;
    pthread_mutex_lock(&subscriptions_lock);
    for (subscription_t **p = &subscriptions; *p; p = &(*p)->next) {
        subscription_t *sub = *p;
        if (sub->id == id && sub->store == h) {
            *p = sub->next;
            free(sub->dir);
            free(sub->name);
            free(sub);
            r = Success;
            break;
        }
    }
    pthread_mutex_unlock(&subscriptions_lock);
    return r;
}

/* ---------- telemetry ---------- */

static pthread_mutex_t telemetry_lock = PTHREAD_MUTEX_INITIALIZER;

/* Appends "<function>\t<arg>\t<arg>..." to <root>/telemetry.log; NULL strings are written empty. */
static int telemetry_line(const char *function, const char *flags, int count, ...)
{
    const char *root = data_root();
    if (!root || make_dirs(root) != 0)
        return 1;
    size_t len = strlen(root) + sizeof("/telemetry.log");
    char *path = malloc(len);
    if (!path)
        return 1;
    snprintf(path, len, "%s/telemetry.log", root);
    pthread_mutex_lock(&telemetry_lock);
    FILE *f = fopen(path, "ab");
    free(path);
    if (!f) {
        pthread_mutex_unlock(&telemetry_lock);
        return 1;
    }
    fputs(function, f);
    va_list args;
    va_start(args, count);
    for (int i = 0; i < count; i++) {
        char *a = utf16_to_utf8(va_arg(args, const uint16_t *));
        fprintf(f, "\t%s", a ? a : "");
        free(a);
    }
    va_end(args);
    if (flags)
        fprintf(f, "\t%s", flags);
    fputc('\n', f);
    int r = fclose(f) == 0 ? 0 : 1;
    pthread_mutex_unlock(&telemetry_lock);
    return r;
}

EXPORT int32_t JbTelemetry_UserInteractionClick(const uint16_t *view_id, const uint16_t *element_id,
    const uint16_t *context, const uint16_t *error_json, uint32_t flags)
{
    char f[12];
    snprintf(f, sizeof(f), "%" PRIu32, flags);
    return telemetry_line("JbTelemetry_UserInteractionClick", f, 4, view_id, element_id, context, error_json);
}

EXPORT int32_t JbTelemetry_UserInteractionView(const uint16_t *view_id, const uint16_t *context,
    const uint16_t *error_json, uint32_t flags)
{
    char f[12];
    snprintf(f, sizeof(f), "%" PRIu32, flags);
    return telemetry_line("JbTelemetry_UserInteractionView", f, 3, view_id, context, error_json);
}

EXPORT int32_t JbTelemetry_ApplicationAction(const uint16_t *action_id, const uint16_t *context,
    const uint16_t *error_json, uint32_t flags)
{
    char f[12];
    snprintf(f, sizeof(f), "%" PRIu32, flags);
    return telemetry_line("JbTelemetry_ApplicationAction", f, 3, action_id, context, error_json);
}

EXPORT int32_t JbTelemetry_Telemetry(const uint16_t *type, const uint16_t *schema, const uint16_t *json)
{
    return telemetry_line("JbTelemetry_Telemetry", NULL, 3, type, schema, json);
}
