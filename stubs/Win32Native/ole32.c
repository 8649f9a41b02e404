/*
 * Stand-in for ole32.dll's CoRegisterMessageFilter, which setup.exe calls (MessageFilter.cs,
 * Toolbox2008Utility.cs) around its COM calls into Visual Studio 2008. Linux has no COM message
 * loop to filter, so the filter is accepted and no earlier filter is handed back.
 */
#include <stddef.h>

int CoRegisterMessageFilter(void *new_filter, void **old_filter)
{
    if (old_filter)
        *old_filter = NULL;
    return 0; /* S_OK */
}
