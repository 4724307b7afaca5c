/*
 * STAND-IN for advapi32.dll, part of Windows, which this machine lacks. gcc builds it into a shared
 * library under that name beside the program. Only the entry points TokenAdjuster calls, answering
 * as Windows does for a process that is allowed to shut the computer down: its token holds
 * SeShutdownPrivilege (disabled until adjusted), and LookupPrivilegeValue fails for other names.
 */
#include <stdint.h>
#include <strings.h>

#define SE_SHUTDOWN_PRIVILEGE 19

typedef struct { uint32_t LowPart; int32_t HighPart; } LUID;
typedef struct { LUID Luid; uint32_t Attributes; } LUID_AND_ATTRIBUTES;
typedef struct { uint32_t PrivilegeCount; LUID_AND_ATTRIBUTES Privileges[1]; } TOKEN_PRIVILEGES;

static uint32_t shutdown_attributes;

int OpenProcessToken(void *process, uint32_t access, void **token)
{
    *token = &shutdown_attributes;
    return 1;
}

int LookupPrivilegeValueA(const char *system, const char *name, LUID *luid)
{
    if (name == 0 || strcasecmp(name, "SeShutdownPrivilege") != 0)
        return 0;
    luid->LowPart = SE_SHUTDOWN_PRIVILEGE;
    luid->HighPart = 0;
    return 1;
}

int AdjustTokenPrivileges(void *token, int disable_all, TOKEN_PRIVILEGES *state, uint32_t length,
                          TOKEN_PRIVILEGES *previous, uint32_t *return_length)
{
    uint32_t i;
    if (token != &shutdown_attributes)
        return 0;
    for (i = 0; !disable_all && i < state->PrivilegeCount; i++)
        if (state->Privileges[i].Luid.LowPart == SE_SHUTDOWN_PRIVILEGE && state->Privileges[i].Luid.HighPart == 0)
            shutdown_attributes = state->Privileges[i].Attributes;
    if (disable_all)
        shutdown_attributes = 0;
    return 1;
}
