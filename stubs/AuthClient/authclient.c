/* Stand-in for the studio's native sign-in library "authclient" (AuthClientPlugin's [DllImport("authclient")]).
   It signs this device in to its own account, kept in the folder that the auth URL passed to authclient_Init names
   (a file: URL or a path): "device" holds the id of the device's account, "accounts/<id>" the account's valid token,
   "session" the device's saved session ("id,token"). Any other URL is a sign-in service this device cannot reach: a
   sign-in there fails once its connect time-out has passed (CONNECT_TIMEOUT seconds, on a thread of its own).
   It answers as a Unity native plug-in does, by UnitySendMessage to the plug-in's GameObject:
   OnLogin "token,userGameId,username,loginType,isBindable,userChanged,isNewAccount", OnError "code,message",
   OnOverlayLogout, OnShowComplete and OnOverlayFinished (the end of every overlay request). */
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

extern void UnitySendMessage(const char *obj, const char *method, const char *msg);

enum { AC_ERROR_CONTACTING_AUTH = 2, AC_ERROR_SILENT_LOGIN_FAILED = 5, AC_ERROR_INVALID_ACTION = 6 };
enum { CONNECT_TIMEOUT = 3 };

static int initialized;
static char object_name[256], auth_url[1024], folder[1024];

static void copy(char *to, size_t size, const char *from) { snprintf(to, size, "%s", from ? from : ""); }

static void send(const char *method, const char *msg) { UnitySendMessage(object_name, method, msg); }

static void fail(int code, const char *message)
{
    char buf[1200];
    snprintf(buf, sizeof buf, "%d,%s", code, message);
    send("OnError", buf);
    send("OnOverlayFinished", "");
}

static void *time_out(void *message)
{
    sleep(CONNECT_TIMEOUT);
    fail(AC_ERROR_CONTACTING_AUTH, message);
    free(message);
    return NULL;
}

/* The service at the auth URL does not answer: the attempt fails at its connect time-out. */
static void unreachable(void)
{
    char *message = malloc(1100);
    pthread_t thread;
    snprintf(message, 1100, "Cannot reach the sign-in service at %s", auth_url);
    if (pthread_create(&thread, NULL, time_out, message) == 0) pthread_detach(thread);
    else free(message);
}

static void path(char *to, size_t size, const char *name) { snprintf(to, size, "%s/%s", folder, name); }

static int read_file(const char *name, char *to, size_t size)
{
    char p[1200];
    path(p, sizeof p, name);
    FILE *f = fopen(p, "r");
    if (!f) return 0;
    size_t n = fread(to, 1, size - 1, f);
    fclose(f);
    to[n] = 0;
    return n > 0;
}

static int write_file(const char *name, const char *text)
{
    char p[1200];
    path(p, sizeof p, name);
    FILE *f = fopen(p, "w");
    if (!f) return 0;
    int ok = fputs(text, f) >= 0;
    return fclose(f) == 0 && ok;
}

static int exists(const char *name)
{
    char p[1200];
    struct stat st;
    path(p, sizeof p, name);
    return stat(p, &st) == 0;
}

static void remove_file(const char *name)
{
    char p[1200];
    path(p, sizeof p, name);
    remove(p);
}

static int make_folders(void)
{
    char p[1200];
    snprintf(p, sizeof p, "%s/accounts", folder);
    for (char *s = p + 1; *s; s++)
    {
        if (*s != '/') continue;
        *s = 0;
        if (mkdir(p, 0700) != 0 && errno != EEXIST) return 0;
        *s = '/';
    }
    return mkdir(p, 0700) == 0 || errno == EEXIST;
}

static int random_hex(char *to, int length)
{
    unsigned char bytes[32];
    FILE *f = fopen("/dev/urandom", "rb");
    if (!f) return 0;
    int ok = fread(bytes, 1, length / 2, f) == (size_t)(length / 2);
    fclose(f);
    for (int i = 0; i < length / 2; i++) sprintf(to + 2 * i, "%02x", bytes[i]);
    return ok;
}

/* The saved session: its id and token, when both are there. */
static int read_session(char *id, size_t id_size, char *token, size_t token_size)
{
    char text[256];
    if (!read_file("session", text, sizeof text)) return 0;
    char *comma = strchr(text, ',');
    if (!comma) return 0;
    *comma = 0;
    copy(id, id_size, text);
    copy(token, token_size, comma + 1);
    return id[0] && token[0];
}

/* The account's valid token: a session counts only if the account holds the same token. */
static int session_valid(const char *id, const char *token)
{
    char name[64], valid[128];
    snprintf(name, sizeof name, "accounts/%s", id);
    return read_file(name, valid, sizeof valid) && strcmp(valid, token) == 0;
}

static void logged_in(const char *token, const char *id, int user_changed, int new_account)
{
    char msg[512];
    snprintf(msg, sizeof msg, "%s,%s,,device,true,%s,%s", token, id, user_changed ? "true" : "false", new_account ? "true" : "false");
    send("OnLogin", msg);
    send("OnOverlayFinished", "");
}

void authclient_Init(const char *accountData, const char *url, const char *authUrl, const char *gameId, const char *gameObjectName)
{
    copy(object_name, sizeof object_name, gameObjectName);
    copy(auth_url, sizeof auth_url, authUrl);
    folder[0] = 0;
    if (authUrl && strncmp(authUrl, "file://", 7) == 0) copy(folder, sizeof folder, authUrl + 7);
    else if (authUrl && authUrl[0] == '/') copy(folder, sizeof folder, authUrl);
    size_t n = strlen(folder);
    while (n > 1 && folder[n - 1] == '/') folder[--n] = 0;
    initialized = 1;
}

/* Signs the device in to its account, creating the account on its first sign-in, with a new token. */
int authclient_Login(void)
{
    if (!initialized) return 0;
    if (!folder[0])
    {
        unreachable();
        return 1;
    }
    char id[64] = "", token[65], name[64], old_id[64] = "", old_token[128], session[200];
    int had_session = read_session(old_id, sizeof old_id, old_token, sizeof old_token);
    read_file("device", id, sizeof id);
    snprintf(name, sizeof name, "accounts/%s", id);
    int new_account = !id[0] || !exists(name);
    if (new_account && random_hex(id, 16)) snprintf(name, sizeof name, "accounts/%s", id);
    snprintf(session, sizeof session, "%s,", id);
    if (!make_folders() || !random_hex(token, 64) || !write_file(name, token) || !write_file("device", id)
        || !write_file("session", strcat(session, token)))
    {
        fail(AC_ERROR_CONTACTING_AUTH, "The sign-in service could not keep the account");
        return 1;
    }
    logged_in(token, id, had_session && strcmp(old_id, id) != 0, new_account);
    return 1;
}

/* Signs in again with the saved session; without one (or with one the service did not issue) it fails. */
int authclient_SilentLogin(void)
{
    if (!initialized) return 0;
    char id[64], token[128];
    if (!folder[0]) unreachable();
    else if (!read_session(id, sizeof id, token, sizeof token)) fail(AC_ERROR_SILENT_LOGIN_FAILED, "No saved session");
    else if (!session_valid(id, token)) fail(AC_ERROR_SILENT_LOGIN_FAILED, "The saved session is no longer valid");
    else logged_in(token, id, 0, 0);
    return 1;
}

/* The account overlay and the support page: this device has no web view, so they open and finish at once. */
int authclient_Show(void)
{
    if (!initialized) return 0;
    send("OnShowComplete", "");
    send("OnOverlayFinished", "");
    return 1;
}

int authclient_GetSupport(void) { return authclient_Show(); }

/* Binding the account to a platform account: this device has no platform account service. */
int authclient_Bind(void)
{
    if (!initialized) return 0;
    fail(AC_ERROR_INVALID_ACTION, "No platform account to bind to on this device");
    return 1;
}

/* Ends the session: the token is no longer valid and the saved session is gone. */
int authclient_Logout(void)
{
    char id[64], token[128], name[64];
    if (!initialized || !folder[0] || !read_session(id, sizeof id, token, sizeof token)) return 0;
    snprintf(name, sizeof name, "accounts/%s", id);
    if (session_valid(id, token)) write_file(name, "");
    remove_file("session");
    send("OnOverlayLogout", "");
    return 1;
}

int authclient_HasSaveData(void)
{
    char id[64], token[128];
    return initialized && folder[0] && read_session(id, sizeof id, token, sizeof token);
}

int authclient_IsLoggedOut(void) { return !authclient_HasSaveData(); }

void authclient_ClearSaveData(void) { if (initialized && folder[0]) remove_file("session"); }

void authclient_Update(void) { }

/* The game data, FAQ address, sub-platform and support files are shown or sent by the overlay's support page,
   which this device does not have. */
void authclient_SetUserGameDatas(const char *userGameDataJson) { }

void authclient_SetFaqUrl(const char *url) { }

void authclient_SetSubPlatform(const char *subPlatform) { }

void authclient_ClearCSRFiles(void) { }

void authclient_AddCSRFile(const char *path, const char *contents) { }
