/*
 * Stand-in for Apple's MobileDevice library (iTunesMobileDevice.dll) and the few CoreFoundation
 * calls (CoreFoundation.dll) that IPhoneConnector's AppleMobileDeviceAPI declares. Mono loads it
 * under both names through IPhoneConnector.dll.config. Only the declared functions are here.
 *
 * The "plugged-in devices" are the subfolders of the folder named by the environment variable
 * IPHONE_STUB_DEVICES (read when a notification subscription starts); each subfolder is one device,
 * named by its serial number. The notification thread polls the folder: one arrival per device
 * folder, one removal when a folder goes.
 *
 * Files of a device folder used by this stub (other stand-ins keep other names in the same folder):
 *   locked                        present: pairing is refused (the device waits for its passcode)
 *   chunk                         optional: a number, the most bytes one receive hands back (>= 4),
 *                                 so that replies arrive in pieces
 *   drop                          optional: a number N, the device is unplugged on the caller's Nth message
 *                                 to a service: it hands back the first half of its reply, then every send
 *                                 and receive fails (0: unplugged before the first message)
 *   apps.plist                    installation_proxy: XML plist whose root is an array of app dicts
 *                                 (CFBundleIdentifier, ApplicationType "User"/"System", DisplayName, ...)
 *   relay/<Source>                file_relay: the bytes sent for the source named <Source>
 *   sync/<dataclass>/<id>.plist   mobilesync: one record per file, an XML plist whose root is the
 *                                 record dict; the file name (without .plist) is the record id
 *
 * Services (messages: 4-byte big-endian length, then an XML plist):
 *   com.apple.mobile.installation_proxy  {Command:Browse} -> {CurrentList:[apps], Status:BrowsingApplications},
 *                                        then {Status:Complete}
 *   com.apple.mobile.file_relay          {Sources:[names]} -> {Status:Acknowledged} followed by the bytes of the
 *                                        sources, then end of stream; {Error:InvalidSource} for an unknown source
 *   com.apple.mobilesync                 on start the device sends [DLMessageVersionExchange,300,100]; then
 *     [DLMessageVersionExchange,DLVersionsOk,v]    -> [DLMessageDeviceReady]
 *     [SDMessageSyncDataClassWithDevice,class,...] -> [SDMessageSyncDataClassWithComputer,class,deviceAnchor,computerAnchor]
 *     [SDMessageGetAllRecordsFromDevice,class] and
 *     [SDMessageGetChangesFromDevice,class]        -> [SDMessageProcessChanges,class,{id:record},false,actions]
 *     [SDMessageAcknowledgeChangesFromDevice,class] -> nothing (all records went in one batch)
 *     [DLMessagePing,...]                          -> [SDMessageDeviceReadyToReceiveChanges]
 *     [SDMessageProcessChanges,class,{id:record},more,actions] -> each record dict is written to its file,
 *                                                    a non-dict value (e.g. ___EmptyParameterString___) deletes
 *                                                    the record -> [SDMessageRemapRecordIdentifiers,class,{newId:newId}]
 *     [SDMessageFinishSessionOnDevice,class]       -> [SDMessageDeviceFinishedSession,class]
 *     [SDMessageDeviceFinishedSession,...], [DLMessageDisconnect,...] -> nothing
 *
 * Every handle given to the caller (device, notification, string, service connection) is a small
 * integer (a table index + 1), never a pointer. A receive with nothing pending returns 0.
 */
#include <dirent.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define MAX_DEVICES 64
#define MAX_OBJECTS 1024
#define MAX_SUBSCRIPTIONS 8
#define POLL_MICROSECONDS 100000

#define ERR_GENERIC ((int)0xe8000001)
#define ERR_PASSWORD_PROTECTED ((int)0xe800001a)
#define ERR_DISCONNECTED ((int)0xe800002d)
#define ERR_INVALID_SERVICE ((int)0xe8000022)
#define ERR_NOT_CONNECTED ((int)0xe8000006)

#define ADNCI_MSG_CONNECTED 1
#define ADNCI_MSG_DISCONNECTED 2

typedef struct
{
    char *data;
    size_t len;
    size_t cap;
} buf_t;

typedef struct
{
    int used;
    char path[4400];
    char serial[256];
    int connected;
    int session;
} device_t;

enum { OBJ_FREE = 0, OBJ_STRING, OBJ_CONNECTION };
enum { SVC_INSTALLATION_PROXY = 1, SVC_FILE_RELAY, SVC_MOBILESYNC };

typedef struct
{
    int type;
    char *str;
    int device;
    int service;
    int open;
    size_t chunk;
    long drop;
    long messages;
    long cut;
    buf_t in;
    buf_t out;
    size_t outPos;
} object_t;

struct am_device_notification_callback_info
{
    void *dev;
    unsigned int msg;
    void *subscription;
};

typedef void (*am_device_notification_callback)(struct am_device_notification_callback_info *, void *);

typedef struct
{
    int used;
    volatile int stop;
    char root[4096];
    am_device_notification_callback callback;
    void *cookie;
    char present[MAX_DEVICES];
    pthread_t thread;
} subscription_t;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static device_t g_devices[MAX_DEVICES];
static object_t g_objects[MAX_OBJECTS];
static subscription_t g_subscriptions[MAX_SUBSCRIPTIONS];

/* ---------- small helpers ---------- */

static void buf_add(buf_t *b, const void *data, size_t n)
{
    if (b->len + n + 1 > b->cap)
    {
        size_t cap = b->cap ? b->cap : 256;
        while (cap < b->len + n + 1)
        {
            cap *= 2;
        }
        b->data = realloc(b->data, cap);
        b->cap = cap;
    }
    memcpy(b->data + b->len, data, n);
    b->len += n;
    b->data[b->len] = 0;
}

static void buf_str(buf_t *b, const char *s)
{
    buf_add(b, s, strlen(s));
}

static void buf_free(buf_t *b)
{
    free(b->data);
    b->data = NULL;
    b->len = b->cap = 0;
}

static void buf_escaped(buf_t *b, const char *s)
{
    for (; *s; s++)
    {
        if (*s == '&')
            buf_str(b, "&amp;");
        else if (*s == '<')
            buf_str(b, "&lt;");
        else if (*s == '>')
            buf_str(b, "&gt;");
        else
            buf_add(b, s, 1);
    }
}

static void buf_string_elem(buf_t *b, const char *tag, const char *s)
{
    buf_str(b, "<");
    buf_str(b, tag);
    buf_str(b, ">");
    buf_escaped(b, s);
    buf_str(b, "</");
    buf_str(b, tag);
    buf_str(b, ">");
}

static int read_file(const char *path, buf_t *b)
{
    FILE *f = fopen(path, "rb");
    char tmp[8192];
    size_t n;
    if (!f)
    {
        return -1;
    }
    while ((n = fread(tmp, 1, sizeof tmp, f)) > 0)
    {
        buf_add(b, tmp, n);
    }
    fclose(f);
    if (!b->data)
    {
        buf_add(b, "", 0);
    }
    return 0;
}

static int is_file(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISREG(st.st_mode);
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

/* A name usable as one path component. */
static int safe_name(const char *s)
{
    return s[0] && strcmp(s, ".") && strcmp(s, "..") && !strchr(s, '/') && !strchr(s, '\\');
}

/* ---------- a minimal reader for the XML plists the services send ---------- */

static const char *skip_ws(const char *p)
{
    while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n')
        p++;
    return p;
}

/* p points at '<' of an element; returns the position just past its end tag, or NULL. */
static const char *elem_end(const char *p)
{
    int depth = 0;
    while (p && *p)
    {
        const char *gt;
        if (*p != '<')
        {
            p = strchr(p, '<');
            continue;
        }
        if (!strncmp(p, "<!--", 4))
        {
            gt = strstr(p, "-->");
            p = gt ? gt + 3 : NULL;
            continue;
        }
        gt = strchr(p, '>');
        if (!gt)
            return NULL;
        if (p[1] == '/')
            depth--;
        else if (gt[-1] != '/')
            depth++;
        p = gt + 1;
        if (depth == 0)
            return p;
    }
    return NULL;
}

static int tag_is(const char *p, const char *name)
{
    size_t n = strlen(name);
    return p && p[0] == '<' && !strncmp(p + 1, name, n) && (p[n + 1] == '>' || p[n + 1] == '/' || p[n + 1] == ' ');
}

/* The root element inside <plist>. */
static const char *plist_root(const char *doc)
{
    const char *p = strstr(doc, "<plist");
    if (!p)
        return NULL;
    p = strchr(p, '>');
    if (!p || p[-1] == '/')
        return NULL;
    p = skip_ws(p + 1);
    return *p == '<' && p[1] != '/' ? p : NULL;
}

static const char *first_child(const char *p)
{
    const char *gt = strchr(p, '>');
    if (!gt || gt[-1] == '/')
        return NULL;
    p = skip_ws(gt + 1);
    return (*p == '<' && p[1] != '/') ? p : NULL;
}

static const char *next_sibling(const char *p)
{
    p = elem_end(p);
    if (!p)
        return NULL;
    p = skip_ws(p);
    return (*p == '<' && p[1] != '/') ? p : NULL;
}

/* Text of a <string>/<key> element, unescaped; the caller frees it. */
static char *elem_text(const char *p)
{
    const char *s = strchr(p, '>');
    const char *e;
    char *out, *o;
    if (!s || s[-1] == '/')
        return strdup("");
    s++;
    e = strchr(s, '<');
    if (!e)
        return strdup("");
    out = o = malloc(e - s + 1);
    while (s < e)
    {
        if (!strncmp(s, "&amp;", 5)) { *o++ = '&'; s += 5; }
        else if (!strncmp(s, "&lt;", 4)) { *o++ = '<'; s += 4; }
        else if (!strncmp(s, "&gt;", 4)) { *o++ = '>'; s += 4; }
        else if (!strncmp(s, "&quot;", 6)) { *o++ = '"'; s += 6; }
        else if (!strncmp(s, "&apos;", 6)) { *o++ = '\''; s += 6; }
        else *o++ = *s++;
    }
    *o = 0;
    return out;
}

static const char *dict_get(const char *dict, const char *key)
{
    const char *k;
    if (!tag_is(dict, "dict"))
        return NULL;
    for (k = first_child(dict); k; )
    {
        const char *v = next_sibling(k);
        char *name;
        int match;
        if (!v)
            return NULL;
        name = elem_text(k);
        match = !strcmp(name, key);
        free(name);
        if (match)
            return v;
        k = next_sibling(v);
    }
    return NULL;
}

static const char *array_item(const char *array, int index)
{
    const char *c;
    if (!tag_is(array, "array"))
        return NULL;
    for (c = first_child(array); c && index > 0; index--)
        c = next_sibling(c);
    return c;
}

static char *array_string(const char *array, int index)
{
    const char *c = array_item(array, index);
    return tag_is(c, "string") ? elem_text(c) : strdup("");
}

/* ---------- handles ---------- */

static device_t *device_get(void *handle)
{
    intptr_t i = (intptr_t)handle - 1;
    return (i >= 0 && i < MAX_DEVICES && g_devices[i].used) ? &g_devices[i] : NULL;
}

static object_t *object_get(void *handle, int type)
{
    intptr_t i = (intptr_t)handle - 1;
    return (i >= 0 && i < MAX_OBJECTS && g_objects[i].type == type) ? &g_objects[i] : NULL;
}

static intptr_t object_new(int type)
{
    int i;
    for (i = 0; i < MAX_OBJECTS; i++)
    {
        if (g_objects[i].type == OBJ_FREE)
        {
            memset(&g_objects[i], 0, sizeof g_objects[i]);
            g_objects[i].type = type;
            return i + 1;
        }
    }
    return 0;
}

static int device_present(device_t *d)
{
    return d && is_dir(d->path);
}

static void device_file(device_t *d, const char *name, char *out, size_t size)
{
    snprintf(out, size, "%s/%s", d->path, name);
}

static int device_locked(device_t *d)
{
    char path[4600];
    device_file(d, "locked", path, sizeof path);
    return is_file(path);
}

/* ---------- replies ---------- */

/* The number in a device file, -1 when there is none. */
static long device_number(device_t *d, const char *name)
{
    char path[4600];
    FILE *f;
    long n = -1;
    device_file(d, name, path, sizeof path);
    if ((f = fopen(path, "r")) != NULL)
    {
        if (fscanf(f, "%ld", &n) != 1)
            n = -1;
        fclose(f);
    }
    return n;
}

/* A connection whose device was unplugged (see "drop") once all it handed back before that is read. */
static int unplugged(object_t *c)
{
    return c->cut >= 0 && c->outPos >= (size_t)c->cut;
}

static void queue_plist(object_t *c, const buf_t *body)
{
    static const char head[] = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
        "<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">\n"
        "<plist version=\"1.0\">\n";
    static const char tail[] = "\n</plist>\n";
    uint32_t n = (uint32_t)(strlen(head) + body->len + strlen(tail));
    unsigned char len[4] = { (unsigned char)(n >> 24), (unsigned char)(n >> 16), (unsigned char)(n >> 8), (unsigned char)n };
    buf_add(&c->out, len, 4);
    buf_str(&c->out, head);
    buf_add(&c->out, body->data, body->len);
    buf_str(&c->out, tail);
}

static void queue_list(object_t *c, const char *command, const char *dataClass)
{
    buf_t b = { 0 };
    buf_str(&b, "<array>");
    buf_string_elem(&b, "string", command);
    if (dataClass)
        buf_string_elem(&b, "string", dataClass);
    buf_str(&b, "</array>");
    queue_plist(c, &b);
    buf_free(&b);
}

/* ---------- installation_proxy ---------- */

static void installation_proxy_message(object_t *c, device_t *d, const char *root)
{
    buf_t b = { 0 }, apps = { 0 };
    char path[4600], count[32];
    const char *command = dict_get(root, "Command");
    char *name = command ? elem_text(command) : strdup("");
    if (strcmp(name, "Browse"))
    {
        buf_str(&b, "<dict><key>Error</key><string>UnknownCommand</string></dict>");
        queue_plist(c, &b);
    }
    else
    {
        const char *list = NULL, *item;
        int n = 0;
        device_file(d, "apps.plist", path, sizeof path);
        if (read_file(path, &apps) == 0)
            list = plist_root(apps.data);
        if (!tag_is(list, "array"))
            list = NULL;
        for (item = list ? first_child(list) : NULL; item; item = next_sibling(item))
            n++;
        snprintf(count, sizeof count, "<integer>%d</integer>", n);
        buf_str(&b, "<dict><key>CurrentAmount</key>");
        buf_str(&b, count);
        buf_str(&b, "<key>CurrentIndex</key><integer>0</integer><key>CurrentList</key>");
        if (list)
            buf_add(&b, list, elem_end(list) - list);
        else
            buf_str(&b, "<array/>");
        buf_str(&b, "<key>Status</key><string>BrowsingApplications</string><key>Total</key>");
        buf_str(&b, count);
        buf_str(&b, "</dict>");
        queue_plist(c, &b);
        b.len = 0;
        buf_str(&b, "<dict><key>Status</key><string>Complete</string></dict>");
        queue_plist(c, &b);
    }
    free(name);
    buf_free(&b);
    buf_free(&apps);
}

/* ---------- file_relay ---------- */

static void file_relay_message(object_t *c, device_t *d, const char *root)
{
    buf_t b = { 0 }, data = { 0 };
    const char *sources = dict_get(root, "Sources"), *s;
    char path[4600];
    int ok = tag_is(sources, "array") && first_child(sources) != NULL;
    for (s = ok ? first_child(sources) : NULL; s && ok; s = next_sibling(s))
    {
        char *name = elem_text(s);
        snprintf(path, sizeof path, "%s/relay/%s", d->path, name);
        ok = tag_is(s, "string") && safe_name(name) && is_file(path);
        free(name);
    }
    if (!ok)
    {
        buf_str(&b, "<dict><key>Error</key><string>InvalidSource</string></dict>");
        queue_plist(c, &b);
        buf_free(&b);
        return;
    }
    buf_str(&b, "<dict><key>Status</key><string>Acknowledged</string></dict>");
    queue_plist(c, &b);
    for (s = first_child(sources); s; s = next_sibling(s))
    {
        char *name = elem_text(s);
        snprintf(path, sizeof path, "%s/relay/%s", d->path, name);
        data.len = 0;
        if (read_file(path, &data) == 0)
            buf_add(&c->out, data.data, data.len);
        free(name);
    }
    buf_free(&b);
    buf_free(&data);
}

/* ---------- mobilesync ---------- */

static void sync_class_dir(device_t *d, const char *dataClass, char *out, size_t size)
{
    snprintf(out, size, "%s/sync/%s", d->path, dataClass);
}

static void sync_records(object_t *c, device_t *d, const char *dataClass)
{
    buf_t b = { 0 }, rec = { 0 };
    char dir[8800], path[9400];
    DIR *dh;
    struct dirent *e;
    buf_str(&b, "<array><string>SDMessageProcessChanges</string>");
    buf_string_elem(&b, "string", dataClass);
    buf_str(&b, "<dict>");
    sync_class_dir(d, dataClass, dir, sizeof dir);
    dh = safe_name(dataClass) ? opendir(dir) : NULL;
    while (dh && (e = readdir(dh)) != NULL)
    {
        size_t n = strlen(e->d_name);
        const char *record;
        if (n <= 6 || strcmp(e->d_name + n - 6, ".plist"))
            continue;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        rec.len = 0;
        if (read_file(path, &rec) != 0 || !(record = plist_root(rec.data)) || !tag_is(record, "dict"))
            continue;
        e->d_name[n - 6] = 0;
        buf_string_elem(&b, "key", e->d_name);
        buf_add(&b, record, elem_end(record) - record);
    }
    if (dh)
        closedir(dh);
    buf_str(&b, "</dict><false/><dict><key>SyncDeviceLinkEntityNamesKey</key><array>");
    buf_string_elem(&b, "string", dataClass);
    buf_str(&b, "</array><key>SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey</key><true/></dict></array>");
    queue_plist(c, &b);
    buf_free(&b);
    buf_free(&rec);
}

static void sync_process_changes(object_t *c, device_t *d, const char *dataClass, const char *records)
{
    buf_t b = { 0 };
    char dir[8800], path[9400];
    const char *k;
    sync_class_dir(d, dataClass, dir, sizeof dir);
    if (safe_name(dataClass))
    {
        snprintf(path, sizeof path, "%s/sync", d->path);
        mkdir(path, 0777);
        mkdir(dir, 0777);
    }
    buf_str(&b, "<array><string>SDMessageRemapRecordIdentifiers</string>");
    buf_string_elem(&b, "string", dataClass);
    buf_str(&b, "<dict>");
    for (k = tag_is(records, "dict") ? first_child(records) : NULL; k; )
    {
        const char *v = next_sibling(k);
        char *id;
        if (!v)
            break;
        id = elem_text(k);
        snprintf(path, sizeof path, "%s/%s.plist", dir, id);
        if (safe_name(id) && safe_name(dataClass))
        {
            if (tag_is(v, "dict"))
            {
                int isNew = !is_file(path);
                FILE *f = fopen(path, "wb");
                if (f)
                {
                    fputs("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
                          "<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">\n"
                          "<plist version=\"1.0\">\n", f);
                    fwrite(v, 1, elem_end(v) - v, f);
                    fputs("\n</plist>\n", f);
                    fclose(f);
                    if (isNew)
                    {
                        buf_string_elem(&b, "key", id);
                        buf_string_elem(&b, "string", id);
                    }
                }
            }
            else
            {
                unlink(path);
            }
        }
        free(id);
        k = next_sibling(v);
    }
    buf_str(&b, "</dict></array>");
    queue_plist(c, &b);
    buf_free(&b);
}

static void mobilesync_message(object_t *c, device_t *d, const char *root)
{
    char *command = array_string(root, 0);
    char *dataClass = array_string(root, 1);
    if (!strcmp(command, "DLMessageVersionExchange"))
    {
        queue_list(c, "DLMessageDeviceReady", NULL);
    }
    else if (!strcmp(command, "SDMessageSyncDataClassWithDevice"))
    {
        buf_t b = { 0 };
        char *computerAnchor = array_string(root, 3);
        char *deviceAnchor = array_string(root, 2);
        buf_str(&b, "<array><string>SDMessageSyncDataClassWithComputer</string>");
        buf_string_elem(&b, "string", dataClass);
        buf_string_elem(&b, "string", deviceAnchor);
        buf_string_elem(&b, "string", computerAnchor);
        buf_str(&b, "</array>");
        queue_plist(c, &b);
        buf_free(&b);
        free(computerAnchor);
        free(deviceAnchor);
    }
    else if (!strcmp(command, "SDMessageGetAllRecordsFromDevice") || !strcmp(command, "SDMessageGetChangesFromDevice"))
    {
        sync_records(c, d, dataClass);
    }
    else if (!strcmp(command, "DLMessagePing"))
    {
        queue_list(c, "SDMessageDeviceReadyToReceiveChanges", NULL);
    }
    else if (!strcmp(command, "SDMessageProcessChanges"))
    {
        sync_process_changes(c, d, dataClass, array_item(root, 2));
    }
    else if (!strcmp(command, "SDMessageFinishSessionOnDevice"))
    {
        queue_list(c, "SDMessageDeviceFinishedSession", dataClass);
    }
    free(command);
    free(dataClass);
}

/* One whole message from the caller. */
static void connection_message(object_t *c, const char *xml)
{
    device_t *d = device_get((void *)(intptr_t)c->device);
    const char *root = plist_root(xml);
    if (!d || !root)
        return;
    if (c->service == SVC_INSTALLATION_PROXY)
        installation_proxy_message(c, d, root);
    else if (c->service == SVC_FILE_RELAY)
        file_relay_message(c, d, root);
    else if (c->service == SVC_MOBILESYNC)
        mobilesync_message(c, d, root);
}

/* ---------- MobileDevice: devices ---------- */

int AMDeviceConnect(void *device)
{
    int r;
    pthread_mutex_lock(&g_lock);
    device_t *d = device_get(device);
    r = device_present(d) ? 0 : ERR_DISCONNECTED;
    if (r == 0)
        d->connected = 1;
    pthread_mutex_unlock(&g_lock);
    return r;
}

int AMDeviceDisconnect(void *device)
{
    pthread_mutex_lock(&g_lock);
    device_t *d = device_get(device);
    if (d)
        d->connected = 0;
    pthread_mutex_unlock(&g_lock);
    return d ? 0 : ERR_GENERIC;
}

int AMDeviceIsPaired(void *device)
{
    int r;
    pthread_mutex_lock(&g_lock);
    device_t *d = device_get(device);
    r = device_present(d) && !device_locked(d) ? 1 : 0;
    pthread_mutex_unlock(&g_lock);
    return r;
}

static int pairing(void *device)
{
    int r;
    pthread_mutex_lock(&g_lock);
    device_t *d = device_get(device);
    if (!d || !d->connected || !device_present(d))
        r = ERR_NOT_CONNECTED;
    else
        r = device_locked(d) ? ERR_PASSWORD_PROTECTED : 0;
    pthread_mutex_unlock(&g_lock);
    return r;
}

int AMDevicePair(void *device)
{
    return pairing(device);
}

int AMDeviceValidatePairing(void *device)
{
    return pairing(device);
}

int AMDeviceStartSession(void *device)
{
    int r = pairing(device);
    if (r == 0)
    {
        pthread_mutex_lock(&g_lock);
        device_get(device)->session = 1;
        pthread_mutex_unlock(&g_lock);
    }
    return r;
}

int AMDeviceStopSession(void *device)
{
    pthread_mutex_lock(&g_lock);
    device_t *d = device_get(device);
    if (d)
        d->session = 0;
    pthread_mutex_unlock(&g_lock);
    return d ? 0 : ERR_GENERIC;
}

void *AMDeviceCopyDeviceIdentifier(void *device)
{
    intptr_t h = 0;
    pthread_mutex_lock(&g_lock);
    device_t *d = device_get(device);
    if (d && (h = object_new(OBJ_STRING)) != 0)
        g_objects[h - 1].str = strdup(d->serial);
    pthread_mutex_unlock(&g_lock);
    return (void *)h;
}

/* ---------- MobileDevice: services ---------- */

static int start_service(void *device, void *name, intptr_t *out)
{
    int r = 0, service = 0;
    intptr_t h = 0;
    pthread_mutex_lock(&g_lock);
    device_t *d = device_get(device);
    object_t *s = object_get(name, OBJ_STRING);
    if (!d || !d->connected || !d->session || !device_present(d))
        r = ERR_NOT_CONNECTED;
    else if (s && !strcmp(s->str, "com.apple.mobile.installation_proxy"))
        service = SVC_INSTALLATION_PROXY;
    else if (s && !strcmp(s->str, "com.apple.mobile.file_relay"))
        service = SVC_FILE_RELAY;
    else if (s && !strcmp(s->str, "com.apple.mobilesync"))
        service = SVC_MOBILESYNC;
    else
        r = ERR_INVALID_SERVICE;
    if (r == 0 && (h = object_new(OBJ_CONNECTION)) == 0)
        r = ERR_GENERIC;
    if (r == 0)
    {
        object_t *c = &g_objects[h - 1];
        long chunk = device_number(d, "chunk");
        c->device = (int)(d - g_devices) + 1;
        c->service = service;
        c->open = 1;
        c->chunk = chunk >= 4 ? (size_t)chunk : 0;
        c->drop = device_number(d, "drop");
        c->cut = c->drop == 0 ? 0 : -1;
        if (service == SVC_MOBILESYNC)
        {
            buf_t b = { 0 };
            buf_str(&b, "<array><string>DLMessageVersionExchange</string><integer>300</integer><integer>100</integer></array>");
            queue_plist(c, &b);
            buf_free(&b);
        }
        *out = h;
    }
    pthread_mutex_unlock(&g_lock);
    return r;
}

int AMDeviceStartService(void *device, void *serviceName, intptr_t *service, void *unknown)
{
    (void)unknown;
    return start_service(device, serviceName, service);
}

int AMDeviceSecureStartService(void *device, void *serviceName, void *options, intptr_t *connection)
{
    (void)options;
    return start_service(device, serviceName, connection);
}

/* The started service and its connection are one object here. */
intptr_t AMDServiceConnectionCreate(intptr_t service, void *unknown0, void *unknown1)
{
    object_t *c;
    (void)unknown0;
    (void)unknown1;
    pthread_mutex_lock(&g_lock);
    c = object_get((void *)service, OBJ_CONNECTION);
    pthread_mutex_unlock(&g_lock);
    return c && c->open ? service : 0;
}

int AMDServiceConnectionGetSocket(void *connection)
{
    object_t *c;
    pthread_mutex_lock(&g_lock);
    c = object_get(connection, OBJ_CONNECTION);
    pthread_mutex_unlock(&g_lock);
    return c && c->open ? (int)(intptr_t)connection : -1;
}

/* No service here runs over SSL. */
void *AMDServiceConnectionGetSecureIOContext(void *connection)
{
    (void)connection;
    return NULL;
}

int AMDServiceConnectionInvalidate(void *connection)
{
    object_t *c;
    pthread_mutex_lock(&g_lock);
    c = object_get(connection, OBJ_CONNECTION);
    if (c)
    {
        c->open = 0;
        buf_free(&c->in);
        buf_free(&c->out);
        c->outPos = 0;
    }
    pthread_mutex_unlock(&g_lock);
    return c ? 0 : ERR_GENERIC;
}

intptr_t AMDServiceConnectionSend(void *connection, const void *buffer, size_t length)
{
    object_t *c;
    intptr_t r = -1;
    pthread_mutex_lock(&g_lock);
    c = object_get(connection, OBJ_CONNECTION);
    if (c && c->open && !unplugged(c))
    {
        buf_add(&c->in, buffer, length);
        while (c->in.len >= 4)
        {
            const unsigned char *p = (const unsigned char *)c->in.data;
            size_t n = ((size_t)p[0] << 24) | ((size_t)p[1] << 16) | ((size_t)p[2] << 8) | p[3], before;
            char *xml;
            if (c->in.len < 4 + n)
                break;
            xml = malloc(n + 1);
            memcpy(xml, p + 4, n);
            xml[n] = 0;
            memmove(c->in.data, c->in.data + 4 + n, c->in.len - 4 - n);
            c->in.len -= 4 + n;
            before = c->out.len;
            connection_message(c, xml);
            if (++c->messages == c->drop)
                c->cut = (long)(before + (c->out.len - before) / 2);
            free(xml);
        }
        r = (intptr_t)length;
    }
    pthread_mutex_unlock(&g_lock);
    return r;
}

intptr_t AMDServiceConnectionReceive(void *connection, void *buffer, size_t length)
{
    object_t *c;
    intptr_t r = -1;
    pthread_mutex_lock(&g_lock);
    c = object_get(connection, OBJ_CONNECTION);
    if (c && c->open && !unplugged(c))
    {
        size_t n = (c->cut >= 0 ? (size_t)c->cut : c->out.len) - c->outPos;
        if (n > length)
            n = length;
        if (c->chunk && n > c->chunk)
            n = c->chunk;
        if (n)
            memcpy(buffer, c->out.data + c->outPos, n);
        c->outPos += n;
        if (c->outPos == c->out.len && c->cut < 0)
            c->out.len = c->outPos = 0;
        r = (intptr_t)n;
    }
    pthread_mutex_unlock(&g_lock);
    return r;
}

/* ---------- MobileDevice: notifications ---------- */

static void notify(subscription_t *s, int index, unsigned int msg)
{
    struct am_device_notification_callback_info info;
    info.dev = (void *)(intptr_t)(index + 1);
    info.msg = msg;
    info.subscription = (void *)(intptr_t)(s - g_subscriptions + 1);
    s->callback(&info, s->cookie);
}

static void poll_devices(subscription_t *s)
{
    char seen[MAX_DEVICES] = { 0 };
    int arrived[MAX_DEVICES], arrivedCount = 0, i;
    DIR *dh = opendir(s->root);
    struct dirent *e;
    pthread_mutex_lock(&g_lock);
    while (dh && (e = readdir(dh)) != NULL)
    {
        char path[4400];
        int freeSlot = -1, found = -1;
        if (!safe_name(e->d_name) || strlen(e->d_name) >= sizeof g_devices[0].serial)
            continue;
        snprintf(path, sizeof path, "%s/%s", s->root, e->d_name);
        if (!is_dir(path))
            continue;
        for (i = 0; i < MAX_DEVICES; i++)
        {
            if (g_devices[i].used && !strcmp(g_devices[i].path, path))
                found = i;
            else if (!g_devices[i].used && freeSlot < 0)
                freeSlot = i;
        }
        if (found < 0 && freeSlot >= 0)
        {
            found = freeSlot;
            memset(&g_devices[found], 0, sizeof g_devices[found]);
            g_devices[found].used = 1;
            strcpy(g_devices[found].path, path);
            strcpy(g_devices[found].serial, e->d_name);
        }
        if (found >= 0)
            seen[found] = 1;
    }
    if (dh)
        closedir(dh);
    for (i = 0; i < MAX_DEVICES; i++)
    {
        if (seen[i] && !s->present[i])
            arrived[arrivedCount++] = i;
    }
    pthread_mutex_unlock(&g_lock);
    for (i = 0; i < MAX_DEVICES; i++)
    {
        if (s->present[i] && !seen[i])
        {
            s->present[i] = 0;
            notify(s, i, ADNCI_MSG_DISCONNECTED);
        }
    }
    for (i = 0; i < arrivedCount; i++)
    {
        s->present[arrived[i]] = 1;
        notify(s, arrived[i], ADNCI_MSG_CONNECTED);
    }
}

static void *notification_thread(void *arg)
{
    subscription_t *s = arg;
    while (!s->stop)
    {
        poll_devices(s);
        usleep(POLL_MICROSECONDS);
    }
    return NULL;
}

int AMDeviceNotificationSubscribe(am_device_notification_callback callback, unsigned int unused0, unsigned int unused1,
                                  unsigned int cookie, intptr_t *notification)
{
    const char *root = getenv("IPHONE_STUB_DEVICES");
    int i, r = ERR_GENERIC;
    (void)unused0;
    (void)unused1;
    if (!callback || !root || !*root || strlen(root) >= sizeof g_subscriptions[0].root || !is_dir(root))
        return ERR_GENERIC;
    pthread_mutex_lock(&g_lock);
    for (i = 0; i < MAX_SUBSCRIPTIONS; i++)
    {
        subscription_t *s = &g_subscriptions[i];
        if (s->used)
            continue;
        memset(s, 0, sizeof *s);
        s->used = 1;
        strcpy(s->root, root);
        s->callback = callback;
        s->cookie = (void *)(intptr_t)cookie;
        if (pthread_create(&s->thread, NULL, notification_thread, s) != 0)
        {
            s->used = 0;
            break;
        }
        *notification = i + 1;
        r = 0;
        break;
    }
    pthread_mutex_unlock(&g_lock);
    return r;
}

int AMDeviceNotificationUnsubscribe(intptr_t notification)
{
    subscription_t *s;
    if (notification < 1 || notification > MAX_SUBSCRIPTIONS || !g_subscriptions[notification - 1].used)
        return ERR_GENERIC;
    s = &g_subscriptions[notification - 1];
    s->stop = 1;
    if (pthread_equal(s->thread, pthread_self()))
        pthread_detach(s->thread);
    else
        pthread_join(s->thread, NULL);
    pthread_mutex_lock(&g_lock);
    s->used = 0;
    pthread_mutex_unlock(&g_lock);
    return 0;
}

/* ---------- CoreFoundation ---------- */

void *CFStringCreateWithCString(void *allocator, const char *cStr, unsigned int encoding)
{
    intptr_t h;
    (void)allocator;
    (void)encoding;
    pthread_mutex_lock(&g_lock);
    if ((h = object_new(OBJ_STRING)) != 0)
        g_objects[h - 1].str = strdup(cStr ? cStr : "");
    pthread_mutex_unlock(&g_lock);
    return (void *)h;
}

unsigned char CFStringGetCString(void *string, char *buffer, intptr_t bufferSize, unsigned int encoding)
{
    object_t *s;
    unsigned char ok = 0;
    (void)encoding;
    pthread_mutex_lock(&g_lock);
    s = object_get(string, OBJ_STRING);
    if (s && bufferSize > 0 && (intptr_t)strlen(s->str) < bufferSize)
    {
        strcpy(buffer, s->str);
        ok = 1;
    }
    pthread_mutex_unlock(&g_lock);
    return ok;
}

void CFRelease(void *object)
{
    intptr_t i = (intptr_t)object - 1;
    pthread_mutex_lock(&g_lock);
    if (i >= 0 && i < MAX_OBJECTS && g_objects[i].type != OBJ_FREE)
    {
        free(g_objects[i].str);
        buf_free(&g_objects[i].in);
        buf_free(&g_objects[i].out);
        g_objects[i].type = OBJ_FREE;
    }
    pthread_mutex_unlock(&g_lock);
}
