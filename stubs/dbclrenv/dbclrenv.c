/*
 * Stand-in for the database server's native glue library of the CLR external environment.
 * It plays the server: SAClrGlue_Start connects through the callbacks it is handed, then reads
 * requests from standard input, one a line: a method signature, then its argument values, each
 * after a '|'. For each request it creates a loader, sets its thread, executes the method and
 * prints what came back: "out N: value" for out and ref arguments, "return: value", a
 * "columns:" line and "row:" lines for each result set, the method's console text, and
 * "error: message" when the method failed.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;
typedef intptr_t handle;

typedef struct {
    int32_t type;
    int16_t len;
    uint8_t nullable;
    char *name;
} ColDesc;

typedef struct {
    handle (*Init)(wchar16 **sqlstate);
    int (*Fini)(handle conn, wchar16 **sqlstate);
    int (*Connect)(handle conn, const wchar16 *eng, const wchar16 *dbn, const wchar16 *uid,
                   const wchar16 *pwd, const wchar16 *name, wchar16 **sqlstate);
    int (*ExecuteImmediate)(handle conn, const wchar16 *text, wchar16 **sqlstate);
    int (*ExecuteImmediateUsingResultSet)(handle conn, const wchar16 *text, handle rs, wchar16 **sqlstate);
    int (*AllocateDescriptor)(handle conn, handle *parms, int32_t num, int32_t used, wchar16 **sqlstate);
    int (*FreeDescriptor)(handle conn, handle parms, wchar16 **sqlstate);
    int (*DescribeParameter)(handle conn, handle parms, int32_t index, int32_t dir, int32_t type, wchar16 **sqlstate);
    int (*DescribeNextResultSet)(handle conn, int32_t *numCols, ColDesc **types, handle *rs, wchar16 **sqlstate);
    handle (*StmtInit)(handle conn, const wchar16 *text, handle parms, int32_t num, wchar16 **sqlstate);
    int (*StmtFini)(handle stmt, wchar16 **sqlstate);
    int (*Execute)(handle stmt, wchar16 **sqlstate);
    int (*ExecuteIntoInt)(handle stmt, int32_t *val, wchar16 **sqlstate);
    int (*ExecuteQuery)(handle stmt, wchar16 **sqlstate);
    int (*FetchRow)(handle stmt, wchar16 **sqlstate);
    int (*CloseCursor)(handle stmt, wchar16 **sqlstate);
    int (*Drop)(handle stmt, wchar16 **sqlstate);
    int (*SetInt)(handle stmt, int32_t pos, int32_t val, wchar16 **sqlstate);
    int (*GetInt)(handle stmt, int32_t pos, int32_t *val, wchar16 **sqlstate);
    int (*SetString)(handle stmt, int32_t pos, const wchar16 *val, wchar16 **sqlstate);
    int (*GetString)(handle stmt, int32_t pos, wchar16 **val, wchar16 **sqlstate);
} Callbacks;

enum { INPUT = 0, OUTPUT = 1 };
enum { ARG_IN, ARG_OUT, ARG_REF, ARG_RESULTS };

/* one request: the method's signature and its argument values */
typedef struct {
    handle conn;
    char *args[64];
    int kinds[64];
    int numKinds;
    int numArgs;
    int hasReturn;
    int hasResults;
    handle out;
    char *error;
} Request;

static Callbacks cb;

/* UTF-16 <-> UTF-8, within the Basic Multilingual Plane */
static wchar16 *to16(const char *s)
{
    wchar16 *w, *p;
    if (s == NULL)
        return NULL;
    w = p = malloc((strlen(s) + 1) * sizeof(wchar16));
    while (*s) {
        unsigned char c = (unsigned char)*s++;
        if (c < 0x80)
            *p++ = c;
        else if (c < 0xE0 && *s) {
            *p++ = (wchar16)(((c & 0x1F) << 6) | (*s++ & 0x3F));
        } else if (s[0] && s[1]) {
            *p++ = (wchar16)(((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F));
            s += 2;
        }
    }
    *p = 0;
    return w;
}

static char *from16(const wchar16 *w)
{
    size_t n = 0;
    char *s, *p;
    if (w == NULL)
        return NULL;
    while (w[n])
        n++;
    s = p = malloc(n * 3 + 1);
    for (; *w; w++) {
        if (*w < 0x80)
            *p++ = (char)*w;
        else if (*w < 0x800) {
            *p++ = (char)(0xC0 | (*w >> 6));
            *p++ = (char)(0x80 | (*w & 0x3F));
        } else {
            *p++ = (char)(0xE0 | (*w >> 12));
            *p++ = (char)(0x80 | ((*w >> 6) & 0x3F));
            *p++ = (char)(0x80 | (*w & 0x3F));
        }
    }
    *p = 0;
    return s;
}

/* calls a statement callback with a UTF-8 text */
static handle stmt_init(handle conn, const char *text, handle parms, int num)
{
    wchar16 *sqlstate = NULL, *t = to16(text);
    handle stmt = cb.StmtInit(conn, t, parms, num, &sqlstate);
    free(t);
    return stmt;
}

static int exec_immediate(handle conn, const char *text, handle rs, char **sqlstate)
{
    wchar16 *state = NULL, *t = to16(text);
    int rc = rs < 0 ? cb.ExecuteImmediate(conn, t, &state) : cb.ExecuteImmediateUsingResultSet(conn, t, rs, &state);
    free(t);
    *sqlstate = from16(state);
    return rc;
}

static void print_value(const char *label, handle stmt, int pos)
{
    wchar16 *val = NULL, *sqlstate = NULL;
    char *s;
    cb.GetString(stmt, pos, &val, &sqlstate);
    s = from16(val);
    printf("%s%s", label, s ? s : "NULL");
    free(s);
}

/* the server's column type for a result set column */
static const char *sql_type(int type)
{
    static const char *types[] = { "text", "bigint", "boolean", "timestamp", "numeric", "double precision",
        "real", "integer", "bytea", "text", "smallint", "smallint", "uuid", "numeric", "bigint", "integer" };
    return type > 0 && type < (int)(sizeof(types) / sizeof(types[0])) ? types[type] : "text";
}

/* reads each result set the method returned into a table, then prints the table's rows */
static void print_result_sets(handle conn)
{
    for (;;) {
        int32_t numCols = 0, i;
        ColDesc *types = NULL;
        handle rs = -1, parms, stmt;
        wchar16 *state = NULL;
        char sql[4096], *sqlstate = NULL;

        if (cb.DescribeNextResultSet(conn, &numCols, &types, &rs, &state) < 0 || rs == -1)
            return;
        printf("columns:");
        strcpy(sql, "CREATE TEMP TABLE clr_result_set (");
        for (i = 0; i < numCols; i++) {
            printf(" %s", types[i].name);
            sprintf(sql + strlen(sql), "%sc%d %s", i ? ", " : "", i, sql_type(types[i].type));
        }
        printf("\n");
        strcat(sql, ")");
        exec_immediate(conn, sql, -1, &sqlstate);
        strcpy(sql, "INSERT INTO clr_result_set VALUES (");
        for (i = 0; i < numCols; i++)
            strcat(sql, i ? ", ?" : "?");
        strcat(sql, ")");
        if (exec_immediate(conn, sql, rs, &sqlstate) < 0) {
            printf("error: result set: SQLSTATE %s\n", sqlstate);
            exec_immediate(conn, "DROP TABLE clr_result_set", -1, &sqlstate);
            return;
        }
        cb.AllocateDescriptor(conn, &parms, numCols, numCols, &state);
        for (i = 0; i < numCols; i++)
            cb.DescribeParameter(conn, parms, i, OUTPUT, types[i].type, &state);
        stmt = stmt_init(conn, "SELECT * FROM clr_result_set", parms, numCols);
        cb.ExecuteQuery(stmt, &state);
        while (cb.FetchRow(stmt, &state) == 0) {
            printf("row:");
            for (i = 0; i < numCols; i++)
                print_value(" ", stmt, i);
            printf("\n");
        }
        cb.Drop(stmt, &state);
        cb.FreeDescriptor(conn, parms, &state);
        exec_immediate(conn, "DROP TABLE clr_result_set", -1, &sqlstate);
    }
}

/* splits "...(out int, string, IDataReader[])int" into the kinds of its arguments */
static void parse_signature(Request *req, const char *sig)
{
    const char *open = strchr(sig, '('), *close = strrchr(sig, ')'), *p;
    req->numKinds = 0;
    req->hasReturn = close != NULL && close[1] != 0;
    if (open == NULL || close == NULL)
        return;
    for (p = open + 1; p < close && req->numKinds < 64;) {
        while (*p == ' ')
            p++;
        if (p == close)
            break;
        req->kinds[req->numKinds++] = !strncmp(p, "out ", 4) ? ARG_OUT : !strncmp(p, "ref ", 4) ? ARG_REF
            : !strncmp(p, "IDataReader[]", 13) ? ARG_RESULTS : ARG_IN;
        if (req->kinds[req->numKinds - 1] == ARG_RESULTS)
            req->hasResults = 1;
        while (p < close && *p != ',')
            p++;
        if (*p == ',')
            p++;
    }
}


handle SAClrGlue_InitLoader(handle sdkHandle)
{
    return sdkHandle;
}

void SAClrGlue_FiniLoader(handle parent)
{
}

handle SAClrGlue_GetConnection(handle parent)
{
    return ((Request *)parent)->conn;
}

unsigned char *SAClrGlue_GetAssembly(handle loader, const wchar16 *assemblyName, int *assemblySize)
{
    /* the loader reads assemblies from their files */
    *assemblySize = 0;
    return NULL;
}

int SAClrGlue_FreeAssembly(handle loader)
{
    return -1;
}

/* puts the request's argument values into a new descriptor */
int SAClrGlue_GetParameters(handle parent, int32_t *argTypes, int numArgs, int32_t returnType, handle *parmArray)
{
    Request *req = (Request *)parent;
    wchar16 *state = NULL;
    handle stmt;
    int i;

    req->numArgs = numArgs;
    cb.AllocateDescriptor(req->conn, parmArray, numArgs, numArgs, &state);
    for (i = 0; i < numArgs; i++)
        cb.DescribeParameter(req->conn, *parmArray, i, INPUT, argTypes[i], &state);
    stmt = stmt_init(req->conn, "", *parmArray, numArgs);
    for (i = 0; i < numArgs; i++) {
        if (req->kinds[i] != ARG_OUT && req->args[i] != NULL) {
            wchar16 *val = to16(req->args[i]);
            int rc = cb.SetString(stmt, i, val, &state);
            free(val);
            if (rc < 0) {
                char *s = from16(state);
                printf("error: argument %d: SQLSTATE %s\n", i + 1, s);
                free(s);
                cb.Drop(stmt, &state);
                return -1;
            }
        }
    }
    cb.Drop(stmt, &state);
    return 0;
}

int SAClrGlue_GetOutputDescriptor(handle parent, handle *parms)
{
    Request *req = (Request *)parent;
    wchar16 *state = NULL;
    req->out = 0;
    cb.AllocateDescriptor(req->conn, &req->out, req->numArgs + 2, req->numArgs, &state);
    *parms = req->out;
    return 0;
}

/* reads the out and ref values and the return value back through a statement */
int SAClrGlue_SetOutputDescriptor(handle parent)
{
    Request *req = (Request *)parent;
    wchar16 *state = NULL;
    handle stmt = stmt_init(req->conn, "", req->out, req->numArgs + 2);
    int i;
    char label[32];

    for (i = 0; i < req->numArgs; i++) {
        if (req->kinds[i] == ARG_OUT || req->kinds[i] == ARG_REF) {
            sprintf(label, "out %d: ", i + 1);
            print_value(label, stmt, i);
            printf("\n");
        }
    }
    if (req->hasReturn) {
        print_value("return: ", stmt, req->numArgs + req->hasResults);
        printf("\n");
    }
    cb.Drop(stmt, &state);
    cb.FreeDescriptor(req->conn, req->out, &state);
    return 0;
}

int SAClrGlue_SetError(handle parent, const wchar16 *error)
{
    Request *req = (Request *)parent;
    free(req->error);
    req->error = from16(error);
    return 0;
}

void SAClrGlue_WriteConsole(handle parent, const wchar16 *text)
{
    char *s = from16(text);
    fputs(s, stdout);
    free(s);
}

int SAClrGlue_Start(const wchar16 *eng, const wchar16 *dbn, const wchar16 *uid, const wchar16 *pwd,
                    handle (*create)(handle), int (*freeLoader)(handle), int (*exec)(handle, const char *),
                    int (*interrupt)(handle), int (*setThread)(handle, handle), Callbacks *callbacks)
{
    static char line[65536];
    wchar16 *state = NULL, *name = to16("clrenv");
    handle conn;

    setvbuf(stdout, NULL, _IOLBF, 0);
    cb = *callbacks;
    conn = cb.Init(&state);
    if (cb.Connect(conn, eng, dbn, uid, pwd, name, &state) < 0) {
        char *s = from16(state);
        printf("error: cannot connect: SQLSTATE %s\n", s);
        return 1;
    }
    while (fgets(line, sizeof(line), stdin) != NULL) {
        Request req;
        handle loader;
        char *p;
        int n = 0;

        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == 0)
            continue;
        memset(&req, 0, sizeof(req));
        req.conn = conn;
        for (p = strchr(line, '|'); p != NULL && n < 64; p = strchr(p + 1, '|')) {
            *p = 0;
            req.args[n++] = p + 1;
        }
        parse_signature(&req, line);
        loader = create((handle)&req);
        setThread(loader, 0);
        if (exec(loader, line) < 0)
            printf("error: %s\n", req.error ? req.error : "the method failed");
        else
            print_result_sets(conn);
        freeLoader(loader);
        free(req.error);
        fflush(stdout);
    }
    cb.Fini(conn, &state);
    return 0;
}
