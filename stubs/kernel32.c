/* Stand-in for the Windows kernel32.dll (not available here): SetProcessWorkingSetSize, which
 * PDIAlgTool.ClearMemory calls, hands the heap's free memory back to the system through glibc. */
#include <malloc.h>

int SetProcessWorkingSetSize(void *process, int minSize, int maxSize)
{
    (void)process;
    (void)minSize;
    (void)maxSize;
    malloc_trim(0);
    return 1;
}
