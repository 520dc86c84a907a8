/* Stands in for the Win32 DLLs the programs call (kernel32, user32, dwmapi, uxtheme) when they run
 * under Mono on Linux: build/mono.config maps those DLL names to this library. The kernel32
 * process-memory calls work on a real Linux process through /proc/PID/mem; the window calls do
 * nothing. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

/* The arena the game stand-in (game.c) reserves; its first bytes hold this header. */
#define ARENA_ADDR 0x70000000u
struct arena { char magic[8]; uint32_t next, size; };

/* A handle is (pid << 8) | 0x57: never NULL, fits 32 bits. */
static pid_t pid_of(void *h)
{
	uintptr_t v = (uintptr_t)h;
	return (v & 0xFF) == 0x57 ? (pid_t)(v >> 8) : 0;
}

/* Reads (wr == 0) or writes size bytes at addr in the process; returns the count moved. */
static size_t transfer(void *h, uintptr_t addr, void *buf, size_t size, int wr)
{
	char path[32];
	size_t done = 0;
	pid_t pid = pid_of(h);
	if (!pid)
		return 0;
	snprintf(path, sizeof path, "/proc/%d/mem", (int)pid);
	int fd = open(path, wr ? O_RDWR : O_RDONLY);
	if (fd < 0)
		return 0;
	while (done < size) {
		ssize_t n = wr ? pwrite(fd, (char *)buf + done, size - done, (off_t)(addr + done))
			       : pread(fd, (char *)buf + done, size - done, (off_t)(addr + done));
		if (n <= 0)
			break;
		done += (size_t)n;
	}
	close(fd);
	return done;
}

void *OpenProcess(uint32_t access, int inherit, uint32_t pid)
{
	(void)access; (void)inherit;
	if (pid == 0 || pid > 0x7FFFFF || (kill((pid_t)pid, 0) != 0 && errno != EPERM))
		return NULL;
	return (void *)(((uintptr_t)pid << 8) | 0x57);
}

int CloseHandle(void *h)
{
	return pid_of(h) != 0;
}

int ReadProcessMemory(void *h, void *addr, void *buf, size_t size, size_t *read)
{
	size_t n = transfer(h, (uintptr_t)addr, buf, size, 0);
	if (read)
		*read = n;
	return n == size;
}

int WriteProcessMemory(void *h, void *addr, const void *buf, size_t size, size_t *written)
{
	size_t n = transfer(h, (uintptr_t)addr, (void *)buf, size, 1);
	if (written)
		*written = n;
	return n == size;
}

/* Hands out 16-byte aligned blocks from the game stand-in's arena; addr, type and protect are
 * ignored (the arena is RWX). */
void *VirtualAllocEx(void *h, void *addr, size_t size, uint32_t type, uint32_t protect)
{
	struct arena a;
	(void)addr; (void)type; (void)protect;
	if (size == 0 || transfer(h, ARENA_ADDR, &a, sizeof a, 0) != sizeof a ||
	    memcmp(a.magic, "W32ARENA", 8) != 0)
		return NULL;
	uint32_t off = (a.next + 15) & ~15u;
	if (off < sizeof a || off > a.size || size > a.size - off)
		return NULL;
	a.next = off + (uint32_t)size;
	if (transfer(h, ARENA_ADDR + 8, &a.next, 4, 1) != 4)
		return NULL;
	return (void *)(uintptr_t)(ARENA_ADDR + off);
}

/* Writes go through /proc/PID/mem whatever the protection, so nothing is changed; the old
 * protection reported is what /proc/PID/maps says of the region holding addr, and an address
 * outside every region fails, as on Windows. */
int VirtualProtectEx(void *h, void *addr, size_t size, uint32_t protect, uint32_t *old)
{
	char path[32], line[512], perms[5];
	unsigned long start, end;
	int found = 0;
	(void)size; (void)protect;
	if (!pid_of(h))
		return 0;
	snprintf(path, sizeof path, "/proc/%d/maps", (int)pid_of(h));
	FILE *maps = fopen(path, "r");
	if (!maps)
		return 0;
	while (!found && fgets(line, sizeof line, maps))
		found = sscanf(line, "%lx-%lx %4s", &start, &end, perms) == 3 &&
			(uintptr_t)addr >= start && (uintptr_t)addr < end;
	fclose(maps);
	if (found && old)
		/* PAGE_EXECUTE_READWRITE, PAGE_EXECUTE_READ, PAGE_READWRITE, PAGE_READONLY */
		*old = perms[2] == 'x' ? (perms[1] == 'w' ? 0x40 : 0x20) : (perms[1] == 'w' ? 0x04 : 0x02);
	return found;
}

int FlushInstructionCache(void *h, const void *addr, size_t size)
{
	(void)addr; (void)size;
	return pid_of(h) != 0;
}

/* user32: only WM_SETREDRAW is sent; no effect. */
intptr_t SendMessage(void *hwnd, int msg, intptr_t w, intptr_t l)
{
	(void)hwnd; (void)msg; (void)w; (void)l;
	return 0;
}

/* dwmapi and uxtheme: no effect, S_OK. */
int DwmSetWindowAttribute(void *hwnd, int attr, int *value, int size)
{
	(void)hwnd; (void)attr; (void)value; (void)size;
	return 0;
}

int SetWindowTheme(void *hwnd, const uint16_t *sub_app, const uint16_t *id_list)
{
	(void)hwnd; (void)sub_app; (void)id_list;
	return 0;
}
