/*
 * Stand-in for the J-Link driver library and the probe and chip behind it, which this machine
 * lacks. It is not the real driver: it exports only the calls that Program.cs makes, keeps the
 * chip's memory in the file named by JLINK_STUB_TARGET (an address is an offset in that file) and
 * writes one line per call to standard error.
 */
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <unistd.h>

static int target = -1;
static int halted = 0;

int JLINKARM_Open(void)
{
    const char *path = getenv("JLINK_STUB_TARGET");
    fprintf(stderr, "JLINKARM_Open\n");
    if (path != NULL)
        target = open(path, O_RDWR | O_CREAT, 0644);
    return target >= 0 ? 0 : -1;
}

int JLINKARM_IsOpen(void)
{
    fprintf(stderr, "JLINKARM_IsOpen\n");
    return target >= 0;
}

int JLINKARM_TIF_Select(int interfaceType)
{
    fprintf(stderr, "JLINKARM_TIF_Select %d\n", interfaceType);
    return 0;
}

void JLINKARM_ExecCommand(const char *cmd, int v1, int v2, int v3)
{
    fprintf(stderr, "JLINKARM_ExecCommand %s\n", cmd);
}

int JLINKARM_SetSpeed(int speed)
{
    fprintf(stderr, "JLINKARM_SetSpeed %d\n", speed);
    return 0;
}

int JLINKARM_IsHalted(void)
{
    fprintf(stderr, "JLINKARM_IsHalted\n");
    return halted;
}

int JLINKARM_Halt(void)
{
    fprintf(stderr, "JLINKARM_Halt\n");
    halted = 1;
    return 0;
}

void JLINKARM_BeginDownload(unsigned int flag)
{
    fprintf(stderr, "JLINKARM_BeginDownload %u\n", flag);
}

void JLINKARM_WriteMem(unsigned int addr, unsigned int size, const unsigned char *buf)
{
    fprintf(stderr, "JLINKARM_WriteMem 0x%08X %u\n", addr, size);
    if (pwrite(target, buf, size, (off_t)addr) != (ssize_t)size)
        perror("JLINKARM_WriteMem");
}

void JLINKARM_EndDownload(void)
{
    fprintf(stderr, "JLINKARM_EndDownload\n");
}

int JLINKARM_Reset(void)
{
    fprintf(stderr, "JLINKARM_Reset\n");
    return 0;
}

int JLINKARM_Go(void)
{
    fprintf(stderr, "JLINKARM_Go\n");
    halted = 0;
    return 0;
}

int JLINKARM_Close(void)
{
    fprintf(stderr, "JLINKARM_Close\n");
    if (target >= 0)
        close(target);
    target = -1;
    return 0;
}
