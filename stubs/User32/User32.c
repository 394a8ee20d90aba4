/* A stand-in for Windows' User32 on Linux, holding the one function the add-in imports:
   GetGuiResources answers the number of handles this process holds open, the entries of
   /proc/self/fd (the directory's own handle included). */
#include <dirent.h>
#include <stddef.h>

int GetGuiResources(void *process, int flags)
{
    int count = 0;
    DIR *dir = opendir("/proc/self/fd");
    if (dir == NULL) return 0;
    for (struct dirent *entry = readdir(dir); entry != NULL; entry = readdir(dir))
        if (entry->d_name[0] != '.') count++;
    closedir(dir);
    return count;
}
