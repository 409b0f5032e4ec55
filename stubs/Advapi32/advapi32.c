/*
 * STAND-IN for the Windows service control manager (Advapi32.dll), which these machines lack.
 * Mono loads it for SCManager's DllImport("Advapi32.dll"). It holds only the six functions that
 * SCManager calls. The installed services are the names listed, comma-separated, in the
 * environment variable ADVAPI32_STUB_SERVICES; OpenServiceA fails for any other name.
 * Its handles are, as on Windows, pointers: the addresses of entries in its table.
 * ChangeServiceConfig2A changes nothing: it writes the failure actions it received as one
 * line to standard error.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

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
struct handle { enum kind kind; char name[256]; };
static struct handle handles[MAX_HANDLES];
static struct handle *locked;

static struct handle *new_handle(enum kind kind, const char *name)
{
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (handles[i].kind == FREE) {
            handles[i].kind = kind;
            snprintf(handles[i].name, sizeof handles[i].name, "%s", name ? name : "");
            return &handles[i];
        }
    }
    return NULL;
}

static int is(const struct handle *handle, enum kind kind)
{
    uintptr_t offset = (uintptr_t)handle - (uintptr_t)handles;
    return offset < sizeof handles && offset % sizeof *handle == 0 && handle->kind == kind;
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

struct handle *OpenSCManagerA(const char *machine, const char *database, int access)
{
    return new_handle(MANAGER, machine);
}

struct handle *LockServiceDatabase(struct handle *manager)
{
    if (!is(manager, MANAGER) || locked)
        return NULL;
    locked = new_handle(LOCK, NULL);
    return locked;
}

int UnlockServiceDatabase(struct handle *lock)
{
    if (!is(lock, LOCK))
        return 0;
    lock->kind = FREE;
    locked = NULL;
    return 1;
}

struct handle *OpenServiceA(struct handle *manager, const char *name, int access)
{
    if (!is(manager, MANAGER) || name == NULL || !installed(name))
        return NULL;
    return new_handle(SERVICE, name);
}

int CloseServiceHandle(struct handle *handle)
{
    if (!is(handle, MANAGER) && !is(handle, SERVICE))
        return 0;
    handle->kind = FREE;
    return 1;
}

int ChangeServiceConfig2A(struct handle *service, int level, const SERVICE_FAILURE_ACTIONS *info)
{
    static const char *types[] = { "None", "Restart", "Reboot", "RunCommand" };
    if (!is(service, SERVICE) || level != SERVICE_CONFIG_FAILURE_ACTIONS || info == NULL)
        return 0;
    fprintf(stderr, "Advapi32 stand-in: failure actions of %s: reset period %d, command '%s'",
        service->name, info->dwResetPeriod, info->lpCommand ? info->lpCommand : "");
    for (int i = 0; i < info->cActions; i++) {
        int type = info->lpsaActions[i].Type;
        fprintf(stderr, ", %s after %d ms", type >= 0 && type <= 3 ? types[type] : "?", info->lpsaActions[i].Delay);
    }
    fprintf(stderr, "\n");
    return 1;
}
