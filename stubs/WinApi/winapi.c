/*
 * A plain stand-in for the Windows sign-in and path calls that the library makes through
 * advapi32.dll (LogonUser, DuplicateToken), kernel32 (CloseHandle) and shlwapi.dll
 * (PathIsNetworkPath), which Linux does not have. The build compiles this file into
 * libadvapi32.so, libkernel32.so and libshlwapi.so beside the library, where Mono finds them.
 *
 * LogonUser looks the user name up among the local accounts and gives that account's uid as the
 * token, which Mono's WindowsIdentity takes as the user to switch to. It checks no password.
 */
#include <errno.h>
#include <pwd.h>
#include <stddef.h>
#include <stdint.h>

#define ERROR_LOGON_FAILURE 1326

int LogonUser(const char *user, const char *domain, const char *password, int logonType,
              int logonProvider, intptr_t *token)
{
    struct passwd *account = getpwnam(user);
    if (account == NULL) {
        errno = ERROR_LOGON_FAILURE;
        return 0;
    }
    *token = (intptr_t)account->pw_uid;
    return 1;
}

int DuplicateToken(intptr_t token, int impersonationLevel, intptr_t *newToken)
{
    *newToken = token;
    return 1;
}

int CloseHandle(intptr_t handle)
{
    return 1;
}

int PathIsNetworkPath(const char *path)
{
    return path[0] == '\\' && path[1] == '\\';
}
