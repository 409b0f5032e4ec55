/*
 * STAND-IN for the Windows service control manager (Advapi32.dll), which these machines lack.
 * Mono loads it for SCManager's DllImport("Advapi32.dll"). It holds only the six functions that
 * SCManager calls. The installed services are the names listed, comma-separated, in the
 * environment variable ADVAPI32_STUB_SERVICES; OpenServiceA fails for any other name.
 * ChangeServiceConfig2A changes nothing: it writes the failure actions it received as one
 * line to standard error.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SERVICE_CONFIG_FAILURE_ACTIONS 2
#define MAX_HANDLES 64

typedef struct { int Type; int Delay; } SC_ACTION;
typedef struct {
    int dwResetPeriod;
    const char *lpRebootMsg;
    const char *lpCommand;
    int cActions;
    const SC_ACTION *lpsaActions;
} SERVICE_FAILURE_ACTIONS;

enum kind { FREE, MANAGER, SERVICE, LOCK };
static struct { enum kind kind; char name[256]; } handles[MAX_HANDLES];
static int locked;

static int new_handle(enum kind kind, const char *name)
{
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (handles[i].kind == FREE) {
            handles[i].kind = kind;
            snprintf(handles[i].name, sizeof handles[i].name, "%s", name ? name : "");
            return i + 1;
        }
    }
    return 0;
}

static int is(int handle, enum kind kind)
{
    return handle > 0 && handle <= MAX_HANDLES && handles[handle - 1].kind == kind;
}

static int installed(const char *name)
{
    size_t len = strlen(name);
    for (const char *p = getenv("ADVAPI32_STUB_SERVICES"); p != NULL; p = strchr(p, ',')) {
        if (*p == ',')
            p++;
        if (len > 0 && strncmp(p, name, len) == 0 && (p[len] == ',' || p[len] == '\0'))
            return 1;
    }
    return 0;
}

int OpenSCManagerA(const char *machine, const char *database, int access)
{
    return new_handle(MANAGER, machine);
}

int LockServiceDatabase(int manager)
{
    if (!is(manager, MANAGER) || locked)
        return 0;
    locked = new_handle(LOCK, NULL);
    return locked;
}

int UnlockServiceDatabase(int lock)
{
    if (!is(lock, LOCK))
        return 0;
    handles[lock - 1].kind = FREE;
    locked = 0;
    return 1;
}

int OpenServiceA(int manager, const char *name, int access)
{
    if (!is(manager, MANAGER) || name == NULL || !installed(name))
        return 0;
    return new_handle(SERVICE, name);
}

int CloseServiceHandle(int handle)
{
    if (!is(handle, MANAGER) && !is(handle, SERVICE))
        return 0;
    handles[handle - 1].kind = FREE;
    return 1;
}

int ChangeServiceConfig2A(int service, int level, const SERVICE_FAILURE_ACTIONS *info)
{
    static const char *types[] = { "None", "Restart", "Reboot", "RunCommand" };
    if (!is(service, SERVICE) || level != SERVICE_CONFIG_FAILURE_ACTIONS || info == NULL)
        return 0;
    fprintf(stderr, "Advapi32 stand-in: failure actions of %s: reset period %d, command '%s'",
        handles[service - 1].name, info->dwResetPeriod, info->lpCommand ? info->lpCommand : "");
    for (int i = 0; i < info->cActions; i++) {
        int type = info->lpsaActions[i].Type;
        fprintf(stderr, ", %s after %d ms", type >= 0 && type <= 3 ? types[type] : "?", info->lpsaActions[i].Delay);
    }
    fprintf(stderr, "\n");
    return 1;
}
