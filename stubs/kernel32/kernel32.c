/*
 * Stand-in for kernel32.dll's GetVolumeInformation, for running HdwIDUtils off Windows.
 * Every drive root stands for this machine's root filesystem: the volume serial number is the
 * low 32 bits of statvfs("/").f_fsid. Returns nonzero, or 0 when statvfs fails.
 * Built into libkernel32.so by kernel32.targets; Mono finds it through ComRiseCryptography.dll.config.
 */
#include <stdint.h>
#include <sys/statvfs.h>

long GetVolumeInformation(const char *rootPathName,
                          char *volumeNameBuffer, uint32_t volumeNameSize,
                          uint32_t *volumeSerialNumber, uint32_t *maximumComponentLength,
                          uint32_t *fileSystemFlags, char *fileSystemNameBuffer,
                          uint32_t fileSystemNameSize)
{
    struct statvfs st;

    (void)rootPathName;
    if (statvfs("/", &st) != 0)
        return 0;

    if (volumeNameBuffer && volumeNameSize > 0)
        volumeNameBuffer[0] = '\0';
    if (fileSystemNameBuffer && fileSystemNameSize > 0)
        fileSystemNameBuffer[0] = '\0';
    *volumeSerialNumber = (uint32_t)st.f_fsid;
    *maximumComponentLength = (uint32_t)st.f_namemax;
    *fileSystemFlags = 0;
    return 1;
}
