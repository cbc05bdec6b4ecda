/*
 * Stand-in for the one Windows API that DesktopBridgeHelper imports from kernel32. Outside Windows
 * a process never has package identity, so the call always answers APPMODEL_ERROR_NO_PACKAGE.
 */
#include <stdint.h>

int32_t GetCurrentPackageFullName(int32_t *packageFullNameLength, uint16_t *packageFullName)
{
    (void)packageFullName;
    *packageFullNameLength = 0;
    return 15700;
}
