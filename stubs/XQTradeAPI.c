/* Stand-in for the native trade library XQTradeAPI.dll that XQTradeApiMgr calls through DllInvok.
 * It keeps the DAS, the logins, the settings and the orders in this process, answers each
 * {"Action":...,"Param":{...}} request with a JSON reply of string values, and sends the order
 * events from a thread of its own, as ../shared/trade-library.md describes. No server is reached.
 * stubs/run builds it as XQTradeAPI.dll (a shared object). */
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef uint16_t *BSTR;
typedef char *(*callback_t)(BSTR);

struct buf { char *s; size_t n, cap; };
struct param { char *key, *value; };
struct request { char *action; struct param *params; int count; };
struct user { char *uid, *accounts[2]; };
struct order { char *account, *order_no, *product, *bs, *qty, *price; };

static pthread_mutex_t callback_lock = PTHREAD_MUTEX_INITIALIZER;
static callback_t callback;

static int initialized, order_counter;
static char *trade_das, *cid, *dj_portal, *dj_portal_for_trade;
static char *lot_size_data, *exec_order_type, *cmd_type, *echo_type;
static struct user *users;
static int user_count;
static struct order *orders;
static int order_count;

static const char *stock_symbols = "2330,2317,2454,0050";
static const char *futopt_symbols = "TXF,MXF,TXO";

/* ---- text ---- */

static void buf_addn(struct buf *b, const char *s, size_t n)
{
    if (b->n + n + 1 > b->cap) {
        b->cap = (b->n + n + 1) * 2;
        b->s = realloc(b->s, b->cap);
    }
    memcpy(b->s + b->n, s, n);
    b->n += n;
    b->s[b->n] = '\0';
}

static void buf_add(struct buf *b, const char *s)
{
    buf_addn(b, s, strlen(s));
}

static void buf_addf(struct buf *b, const char *format, ...)
{
    char text[64];
    va_list args;

    va_start(args, format);
    vsnprintf(text, sizeof text, format, args);
    va_end(args);
    buf_add(b, text);
}

static void put_utf8(struct buf *b, unsigned int cp)
{
    char out[4];
    size_t n;

    if (cp < 0x80) {
        out[0] = (char)cp;
        n = 1;
    } else if (cp < 0x800) {
        out[0] = (char)(0xC0 | cp >> 6);
        out[1] = (char)(0x80 | (cp & 0x3F));
        n = 2;
    } else if (cp < 0x10000) {
        out[0] = (char)(0xE0 | cp >> 12);
        out[1] = (char)(0x80 | (cp >> 6 & 0x3F));
        out[2] = (char)(0x80 | (cp & 0x3F));
        n = 3;
    } else {
        out[0] = (char)(0xF0 | cp >> 18);
        out[1] = (char)(0x80 | (cp >> 12 & 0x3F));
        out[2] = (char)(0x80 | (cp >> 6 & 0x3F));
        out[3] = (char)(0x80 | (cp & 0x3F));
        n = 4;
    }
    buf_addn(b, out, n);
}

/* A JSON string, quoted and escaped. */
static void put_json_string(struct buf *b, const char *s)
{
    buf_add(b, "\"");
    for (; *s; s++) {
        if (*s == '"' || *s == '\\') {
            buf_add(b, "\\");
            buf_addn(b, s, 1);
        } else if ((unsigned char)*s < 0x20) {
            buf_addf(b, "\\u%04x", (unsigned char)*s);
        } else {
            buf_addn(b, s, 1);
        }
    }
    buf_add(b, "\"");
}

/* UTF-8 text as a new BSTR: its length in bytes stands in the four bytes before it. */
static BSTR to_bstr(const char *text)
{
    const unsigned char *s = (const unsigned char *)text;
    char *mem = malloc(4 + 2 * (strlen(text) + 1));
    uint16_t *w = (uint16_t *)(mem + 4);
    uint32_t len = 0, bytes;

    while (*s) {
        unsigned int cp = *s++, extra = 0;

        if (cp >= 0xF8 || (cp >= 0x80 && cp < 0xC0))
            cp = 0xFFFD;
        else if (cp >= 0xF0)
            cp &= 0x07, extra = 3;
        else if (cp >= 0xE0)
            cp &= 0x0F, extra = 2;
        else if (cp >= 0xC0)
            cp &= 0x1F, extra = 1;
        for (; extra && (*s & 0xC0) == 0x80; extra--)
            cp = cp << 6 | (*s++ & 0x3F);
        if (extra || cp > 0x10FFFF)
            cp = 0xFFFD;
        if (cp >= 0x10000) {
            w[len++] = (uint16_t)(0xD800 + ((cp - 0x10000) >> 10));
            w[len++] = (uint16_t)(0xDC00 + ((cp - 0x10000) & 0x3FF));
        } else {
            w[len++] = (uint16_t)cp;
        }
    }
    w[len] = 0;
    bytes = len * 2;
    memcpy(mem, &bytes, 4);
    return w;
}

static void set(char **slot, const char *value)
{
    free(*slot);
    *slot = value ? strdup(value) : NULL;
}

static const char *text_or_none(const char *s)
{
    return s ? s : "(none)";
}

static int is_number(const char *s)
{
    if (*s == '-')
        s++;
    if (*s == '\0')
        return 0;
    for (; *s; s++)
        if (*s < '0' || *s > '9')
            return 0;
    return 1;
}

/* ---- the request ---- */

static const char *skip(const char *p)
{
    while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n')
        p++;
    return p;
}

static int hex4(const char *p, unsigned int *value)
{
    int i;

    *value = 0;
    for (i = 0; i < 4; i++) {
        char c = p[i];
        int digit = c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10
                  : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;
        if (digit < 0)
            return 0;
        *value = *value << 4 | (unsigned int)digit;
    }
    return 1;
}

/* Reads a JSON string at p into *out (UTF-8); returns the text after it, or NULL. */
static const char *parse_string(const char *p, char **out)
{
    struct buf b = { 0 };
    unsigned int cp, low;

    *out = NULL;
    if (*p != '"')
        return NULL;
    buf_add(&b, "");
    for (p++; *p != '"'; p++) {
        if (*p == '\0')
            goto bad;
        if (*p != '\\') {
            buf_addn(&b, p, 1);
            continue;
        }
        switch (*++p) {
        case '"': case '\\': case '/': buf_addn(&b, p, 1); break;
        case 'b': buf_add(&b, "\b"); break;
        case 'f': buf_add(&b, "\f"); break;
        case 'n': buf_add(&b, "\n"); break;
        case 'r': buf_add(&b, "\r"); break;
        case 't': buf_add(&b, "\t"); break;
        case 'u':
            if (!hex4(p + 1, &cp))
                goto bad;
            p += 4;
            if (cp >= 0xD800 && cp < 0xDC00 && p[1] == '\\' && p[2] == 'u'
                && hex4(p + 3, &low) && low >= 0xDC00 && low < 0xE000) {
                cp = 0x10000 + ((cp - 0xD800) << 10) + (low - 0xDC00);
                p += 6;
            }
            put_utf8(&b, cp);
            break;
        default:
            goto bad;
        }
    }
    *out = b.s;
    return p + 1;
bad:
    free(b.s);
    return NULL;
}

static void add_param(struct request *r, char *key, char *value)
{
    r->params = realloc(r->params, sizeof *r->params * (r->count + 1));
    r->params[r->count].key = key;
    r->params[r->count++].value = value;
}

/* Reads the members of an object from just after its '{': at the top, Action and the Param
 * object; inside Param, its string values. */
static const char *parse_members(const char *p, struct request *r, int top)
{
    p = skip(p);
    if (*p == '}')
        return p + 1;
    for (;;) {
        char *key, *value = NULL;

        p = parse_string(skip(p), &key);
        if (!p)
            return NULL;
        p = skip(p);
        if (*p++ != ':') {
            free(key);
            return NULL;
        }
        p = skip(p);
        if (top && strcmp(key, "Param") == 0 && *p == '{') {
            free(key);
            p = parse_members(p + 1, r, 0);
        } else {
            p = parse_string(p, &value);
            if (p && top && strcmp(key, "Action") == 0) {
                set(&r->action, value);
                free(key);
                free(value);
            } else if (p && !top) {
                add_param(r, key, value);
            } else {
                free(key);
                free(value);
            }
        }
        if (!p)
            return NULL;
        p = skip(p);
        if (*p == '}')
            return p + 1;
        if (*p++ != ',')
            return NULL;
    }
}

static int parse_request(const char *text, struct request *r)
{
    const char *p = skip(text);

    memset(r, 0, sizeof *r);
    if (*p != '{')
        return 0;
    return parse_members(p + 1, r, 1) != NULL && r->action != NULL;
}

static void free_request(struct request *r)
{
    int i;

    for (i = 0; i < r->count; i++) {
        free(r->params[i].key);
        free(r->params[i].value);
    }
    free(r->params);
    free(r->action);
}

/* A parameter's value, or "" when the request lacks it. */
static const char *get(const struct request *r, const char *key)
{
    int i;

    for (i = 0; i < r->count; i++)
        if (strcmp(r->params[i].key, key) == 0)
            return r->params[i].value;
    return "";
}

/* ---- replies ---- */

static void fail(struct buf *out, int code, const char *message, const char *subject)
{
    struct buf msg = { 0 };

    buf_add(&msg, subject);
    buf_add(&msg, message);
    buf_addf(out, "{\"ResultOK\":\"0\",\"ErrCode\":\"%d\",\"ErrorMsg\":", code);
    put_json_string(out, msg.s);
    buf_add(out, "}");
    free(msg.s);
}

static void field(struct buf *out, const char *key, const char *value)
{
    buf_add(out, out->n == 0 ? "{\"ResultOK\":\"1\"" : "");
    if (key) {
        buf_add(out, ",");
        put_json_string(out, key);
        buf_add(out, ":");
        put_json_string(out, value);
    }
}

/* Closes a success reply, which holds at least ResultOK. */
static void end_ok(struct buf *out)
{
    field(out, NULL, NULL);
    buf_add(out, "}");
}

#define FAIL(code, message, subject) do { fail(out, code, message, subject); return; } while (0)
#define REQUIRE(key) do { if (*get(r, key) == '\0') FAIL(2, " is empty", key); } while (0)
#define REQUIRE_NUMBER(key) do { if (!is_number(get(r, key))) FAIL(4, " is not a number", key); } while (0)

/* ---- state ---- */

static struct user *find_user(const char *uid)
{
    int i;

    for (i = 0; i < user_count; i++)
        if (strcmp(users[i].uid, uid) == 0)
            return &users[i];
    return NULL;
}

static int is_logged_in_account(const char *account)
{
    int i;

    for (i = 0; i < user_count; i++)
        if (strcmp(users[i].accounts[0], account) == 0 || strcmp(users[i].accounts[1], account) == 0)
            return 1;
    return 0;
}

static void remove_user(const char *uid)
{
    struct user *u = find_user(uid);

    if (!u)
        return;
    free(u->uid);
    free(u->accounts[0]);
    free(u->accounts[1]);
    *u = users[--user_count];
}

static void forget_all(void)
{
    initialized = 0;
    set(&trade_das, NULL);
    set(&cid, NULL);
    set(&dj_portal, NULL);
    set(&dj_portal_for_trade, NULL);
    set(&lot_size_data, NULL);
    set(&exec_order_type, NULL);
    set(&cmd_type, NULL);
    set(&echo_type, NULL);
    while (user_count > 0)
        remove_user(users[0].uid);
    for (; order_count > 0; order_count--) {
        struct order *o = &orders[order_count - 1];
        free(o->account);
        free(o->order_no);
        free(o->product);
        free(o->bs);
        free(o->qty);
        free(o->price);
    }
}

static const char *das_in_use(void)
{
    return dj_portal_for_trade ? dj_portal_for_trade : trade_das;
}

/* ---- events ---- */

static void *send_events(void *arg)
{
    char **events = arg;
    int i;

    for (i = 0; i < 2; i++) {
        callback_t cb;

        pthread_mutex_lock(&callback_lock);
        cb = callback;
        pthread_mutex_unlock(&callback_lock);
        if (cb) {
            BSTR text = to_bstr(events[i]);
            free(cb(text));
            free((char *)text - 4);
        }
        free(events[i]);
    }
    free(events);
    return NULL;
}

/* The keys of an event's Data, in the order of the values that send_order_events passes:
 * Type, ActionType, account number, time, book number, OrderNo, ProductID, BS, Qty, Price,
 * PriceType. The confirmation (EventID 1) and the order return (EventID 2) name them apart. */
static const char *const event_keys[2][11] = {
    { "Type", "ActionType", "F0", "OrderTime", "F9", "F15", "F5", "F4", "F18", "F7", "F6" },
    { "Type", "ActionType", "F0", "OrderTime", "F3", "F2", "F5", "F7", "F18", "F12", "F11" },
};

/* {"EventID":...,"Data":"<Key=Value|...>"}; a key whose value is empty is left out. */
static char *event_json(int event, const char *values[11])
{
    struct buf data = { 0 }, json = { 0 };
    int i;

    buf_add(&data, "<");
    for (i = 0; i < 11; i++) {
        if (*values[i] == '\0')
            continue;
        buf_add(&data, data.n > 1 ? "|" : "");
        buf_add(&data, event_keys[event][i]);
        buf_add(&data, "=");
        buf_add(&data, values[i]);
    }
    buf_add(&data, ">");
    buf_addf(&json, "{\"EventID\":\"%d\",\"Data\":", event + 1);
    put_json_string(&json, data.s);
    buf_add(&json, "}");
    free(data.s);
    return json.s;
}

/* Sends the confirmation and the order return of an accepted order from a new thread. */
static void send_order_events(const struct request *r, const char *order_no, const char *book_no)
{
    char now[16], type[2] = "1";
    time_t t = time(NULL);
    struct tm tm;
    const char *values[11] = { type, "0", strchr(get(r, "AccountID"), '|') + 1, now, book_no, order_no,
                               get(r, "ProductID"), get(r, "BS"), get(r, "Qty"), get(r, "Price"), get(r, "PriceType") };
    char **events = malloc(2 * sizeof *events);
    pthread_t thread;

    localtime_r(&t, &tm);
    strftime(now, sizeof now, "%H:%M:%S", &tm);
    events[0] = event_json(0, values);
    type[0] = '2';
    events[1] = event_json(1, values);
    pthread_create(&thread, NULL, send_events, events);
    pthread_detach(thread);
}

/* ---- actions ---- */

static void new_order(const struct request *r, struct buf *out, const char *kind)
{
    const char *account = get(r, "AccountID");
    char order_no[16], book_no[16];
    struct order *o;

    if (strncmp(account, kind, 2) != 0 || !is_logged_in_account(account))
        FAIL(3, " is not a logged-in account for this order", account);
    REQUIRE("ProductID");
    if (!is_number(get(r, "Qty")) || atol(get(r, "Qty")) <= 0)
        FAIL(4, " must be a number above 0", "Qty");

    order_counter++;
    snprintf(order_no, sizeof order_no, "%06d", order_counter);
    snprintf(book_no, sizeof book_no, "B%05d", order_counter);
    orders = realloc(orders, sizeof *orders * (order_count + 1));
    o = &orders[order_count++];
    o->account = strdup(account);
    o->order_no = strdup(order_no);
    o->product = strdup(get(r, "ProductID"));
    o->bs = strdup(get(r, "BS"));
    o->qty = strdup(get(r, "Qty"));
    o->price = strdup(get(r, "Price"));

    field(out, "OrderNo", order_no);
    end_ok(out);
    send_order_events(r, order_no, book_no);
}

static void query_order(const struct request *r, struct buf *out)
{
    const char *account = get(r, "AccountID"), *product = get(r, "ProductID");
    struct buf list = { 0 };
    int i;

    if (!is_logged_in_account(account))
        FAIL(3, " is not logged in", account);
    buf_add(&list, "");
    for (i = 0; i < order_count; i++) {
        struct order *o = &orders[i];
        if (strcmp(o->account, account) != 0 || (*product && strcmp(o->product, product) != 0))
            continue;
        buf_add(&list, list.n > 0 ? ";" : "");
        buf_add(&list, o->order_no);
        buf_add(&list, ":");
        buf_add(&list, o->product);
        buf_add(&list, ":");
        buf_add(&list, o->bs);
        buf_add(&list, ":");
        buf_add(&list, o->qty);
        buf_add(&list, ":");
        buf_add(&list, o->price);
    }
    field(out, "Orders", list.s);
    end_ok(out);
    free(list.s);
}

/* A value of the UID and today's date (FNV-1a, 64 bits), in hex. */
static void ca_sign(const char *uid, char *sign, size_t size)
{
    char date[16];
    time_t t = time(NULL);
    struct tm tm;
    uint64_t hash = 14695981039346656037ULL;
    const char *parts[2];
    int i;

    localtime_r(&t, &tm);
    strftime(date, sizeof date, "|%Y%m%d", &tm);
    parts[0] = uid;
    parts[1] = date;
    for (i = 0; i < 2; i++) {
        const unsigned char *s;
        for (s = (const unsigned char *)parts[i]; *s; s++)
            hash = (hash ^ *s) * 1099511628211ULL;
    }
    snprintf(sign, size, "%016llX", (unsigned long long)hash);
}

static void handle(const struct request *r, struct buf *out)
{
    const char *action = r->action;
    struct user *u = find_user(get(r, "UID"));

    if (strcmp(action, "Init") == 0) {
        REQUIRE("TradeDas");
        set(&trade_das, get(r, "TradeDas"));
        set(&cid, get(r, "CID"));
        initialized = 1;
    } else if (strcmp(action, "Fini") == 0) {
        forget_all();
    } else if (strcmp(action, "SetDJPortalDas") == 0) {
        set(&dj_portal, get(r, "DJPortal"));
        set(&dj_portal_for_trade, get(r, "DJPortalForTrade"));
    } else if (strcmp(action, "GetDasIP") == 0) {
        if (!initialized)
            FAIL(1, "Init has not run", "");
        field(out, "DasIP", das_in_use());
    } else if (strcmp(action, "Login") == 0) {
        if (!initialized)
            FAIL(1, "Init has not run", "");
        REQUIRE("BrokerID");
        REQUIRE("UID");
        REQUIRE("Pwd");
        remove_user(get(r, "UID"));
        users = realloc(users, sizeof *users * (user_count + 1));
        u = &users[user_count++];
        u->uid = strdup(get(r, "UID"));
        u->accounts[0] = malloc(strlen(get(r, "BrokerID")) + strlen(u->uid) + 4);
        sprintf(u->accounts[0], "S|%s-%s", get(r, "BrokerID"), u->uid);
        u->accounts[1] = strdup(u->accounts[0]);
        u->accounts[1][0] = 'F';
    } else if (strcmp(action, "Logout") == 0) {
        remove_user(get(r, "UID"));
    } else if (strcmp(action, "GetAccountCount") == 0) {
        buf_add(out, u ? "2" : "0");
        return;
    } else if (strcmp(action, "GetAccount") == 0) {
        const char *index = get(r, "Index");
        if (!u || (strcmp(index, "0") != 0 && strcmp(index, "1") != 0))
            FAIL(5, " names no account of this UID", index);
        field(out, "Account", u->accounts[index[0] - '0']);
    } else if (strcmp(action, "GetAccountList") == 0) {
        struct buf list = { 0 };
        if (!u)
            FAIL(3, " is not logged in", get(r, "UID"));
        buf_add(&list, u->accounts[0]);
        buf_add(&list, ",");
        buf_add(&list, u->accounts[1]);
        field(out, "AccountList", list.s);
        free(list.s);
    } else if (strcmp(action, "SetLotSizeData") == 0) {
        REQUIRE("LotSizeData");
        set(&lot_size_data, get(r, "LotSizeData"));
    } else if (strcmp(action, "SetExecOrderType") == 0) {
        REQUIRE_NUMBER("ExecOrderType");
        set(&exec_order_type, get(r, "ExecOrderType"));
    } else if (strcmp(action, "SetEchoType") == 0) {
        REQUIRE_NUMBER("CmdType");
        REQUIRE_NUMBER("EchoType");
        set(&cmd_type, get(r, "CmdType"));
        set(&echo_type, get(r, "EchoType"));
    } else if (strcmp(action, "CASignCheck") == 0) {
        char sign[32];
        if (!u)
            FAIL(3, " is not logged in", get(r, "UID"));
        ca_sign(u->uid, sign, sizeof sign);
        field(out, "UID", u->uid);
        field(out, "CASign", sign);
    } else if (strcmp(action, "GetSymbolTblStockID") == 0) {
        const char *type = get(r, "Type");
        if (strcmp(type, "0") != 0 && strcmp(type, "1") != 0)
            FAIL(4, " must be 0 (stocks) or 1 (futures and options)", "Type");
        field(out, "SymbolTblID", type[0] == '0' ? stock_symbols : futopt_symbols);
    } else if (strcmp(action, "Stock_NewOrder") == 0) {
        new_order(r, out, "S|");
        return;
    } else if (strcmp(action, "FutOptNewOrder") == 0) {
        new_order(r, out, "F|");
        return;
    } else if (strcmp(action, "QueryOrder") == 0) {
        query_order(r, out);
        return;
    } else {
        FAIL(6, ": unknown action", action);
    }
    end_ok(out);
}

/* The reply to the bare word "test": what this stand-in holds now. */
static void describe(struct buf *out)
{
    buf_add(out, "XQTradeAPI stand-in (stubs/XQTradeAPI.c)\r\nInit: ");
    buf_add(out, initialized ? "done" : "not run");
    buf_add(out, "\r\nDAS: ");
    buf_add(out, text_or_none(initialized ? das_in_use() : NULL));
    buf_add(out, "\r\nLotSizeData: ");
    buf_add(out, text_or_none(lot_size_data));
    buf_add(out, "\r\nExecOrderType: ");
    buf_add(out, text_or_none(exec_order_type));
    buf_add(out, "\r\nCmdType: ");
    buf_add(out, text_or_none(cmd_type));
    buf_add(out, "\r\nEchoType: ");
    buf_add(out, text_or_none(echo_type));
}

int SetCSharpCallbackFunction(callback_t function)
{
    pthread_mutex_lock(&callback_lock);
    callback = function;
    pthread_mutex_unlock(&callback_lock);
    return 1;
}

int XQTradeAPICallFunction(const char *param, BSTR *result)
{
    struct buf out = { 0 };
    struct request r;

    if (strcmp(param, "test") == 0) {
        describe(&out);
    } else {
        if (parse_request(param, &r))
            handle(&r, &out);
        else
            fail(&out, 7, "the request is not {\"Action\":...,\"Param\":{...}} with string values", "");
        free_request(&r);
    }
    *result = to_bstr(out.s);
    free(out.s);
    return 1;
}
