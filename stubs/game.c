/* Stands in for the running Windows game (the trainers' target process) on Linux. It runs no game
 * code: it holds a memory image at the game's addresses, filled from a plain-text description, and
 * waits until killed (SIGTERM exits 0). Run it under the process name a trainer looks for; Mono
 * takes that name from the executable's path (/proc/PID/exe), so use a copy or a hard link, not a
 * symlink:  cp build/game /tmp/anstoss2 && /tmp/anstoss2 desc.txt &
 *
 * The main module (file-backed, so Mono's MainModule sees it) sits at 0x400000, up to 0x8BD000
 * bytes: the linker puts the ELF header at 0x400000 and the array `image` right after it; the header
 * page is cleared at start. An arena for the stand-in VirtualAllocEx (win32.c) is reserved at
 * 0x70000000 (1 MiB, RWX); its first 16 bytes are "W32ARENA", next-free offset (u32), size (u32).
 *
 * Description format, one item per line; numbers and addresses in hex (0x..) or decimal;
 * "#" starts a comment (outside a string); all multi-byte values little-endian:
 *   image SIZE               main module is 0x400000..+SIZE (default 0x8BD000); only before
 *                            any other item
 *   map ADDR SIZE            extra zeroed RW region (below 0x20000000; pages already there stay)
 *   ADDR bytes 4D 5A 90 00   raw bytes (hex, 0x optional)
 *   ADDR u8|u16|u32|i16|i32 V...   one or more numbers in a row
 *   ADDR str "text"          UTF-8 in the file, stored as Latin-1 plus NUL; the text runs to the
 *                            last " on the line, which ends the line (no comment after it)
 *   ADDR fill SIZE BYTE      SIZE bytes of BYTE
 * A bad line, or a write outside mapped memory, exits 1 with the line number. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/mman.h>
#include <unistd.h>

#define IMAGE_BASE 0x400000UL
#define IMAGE_MAX 0x8BD000UL
#define LOW_LIMIT 0x20000000UL /* this program's own code starts here (-Ttext-segment) */
#define ARENA_ADDR 0x70000000UL /* past the 1 GiB the kernel may randomise the brk heap over */
#define ARENA_SIZE 0x100000UL
#define PAGE 0x1000UL

__attribute__((section(".image"), aligned(4096), used))
unsigned char image[IMAGE_MAX - PAGE];

static int memfd;

static int num(const char *s, long long *v)
{
	char *end;
	if (!s)
		return 0;
	int hex = !strncasecmp(s, "0x", 2) || !strncasecmp(s, "-0x", 3);
	*v = strtoll(s, &end, hex ? 16 : 10);
	return end != s && *end == 0;
}

static int put(unsigned long addr, const void *p, size_t n)
{
	return pwrite(memfd, p, n, (off_t)addr) == (ssize_t)n;
}

/* UTF-8 to Latin-1 plus NUL, in place; returns the length with NUL, or -1. */
static long latin1(unsigned char *s, size_t n)
{
	size_t j = 0;
	for (size_t i = 0; i < n; i++) {
		unsigned c = s[i];
		if (c >= 0x80) {
			if ((c != 0xC2 && c != 0xC3) || i + 1 >= n || (s[i + 1] & 0xC0) != 0x80)
				return -1;
			c = ((c & 3) << 6) | (s[++i] & 0x3F);
		}
		s[j++] = (unsigned char)c;
	}
	s[j++] = 0;
	return (long)j;
}

static int map_region(long long addr, long long size)
{
	if (addr < 0x10000 || size <= 0 || addr + size > (long long)LOW_LIMIT)
		return 0;
	for (unsigned long pg = addr & ~(PAGE - 1); pg < (unsigned long)(addr + size); pg += PAGE) {
		void *p = mmap((void *)pg, PAGE, PROT_READ | PROT_WRITE,
			       MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
		if (p != (void *)pg && !(p == MAP_FAILED && errno == EEXIST))
			return 0;
	}
	return 1;
}

static int line_ok(char *line, int first)
{
	char *save, *quote = strchr(line, '"'), *hash = strchr(line, '#');
	if (hash && (!quote || hash < quote))
		*hash = 0;
	char *a = strtok_r(line, " \t\r\n", &save), *kind = strtok_r(NULL, " \t\r\n", &save);
	long long addr, v, w;
	if (!a)
		return 1;
	if (!strcmp(a, "image")) {
		if (!first || !num(kind, &v) || v < (long long)PAGE || v > (long long)IMAGE_MAX)
			return 0;
		v = (v + PAGE - 1) & ~(PAGE - 1);
		return v == (long long)IMAGE_MAX || !munmap((void *)(IMAGE_BASE + v), IMAGE_MAX - v);
	}
	if (!strcmp(a, "map"))
		return num(kind, &addr) && num(strtok_r(NULL, " \t\r\n", &save), &v) &&
		       !strtok_r(NULL, " \t\r\n", &save) && map_region(addr, v);
	if (!num(a, &addr) || addr < 0 || !kind)
		return 0;
	if (!strcmp(kind, "str")) {
		char *end = quote ? strrchr(quote, '"') : NULL; /* strtok cut the line before quote */
		if (!end || end == quote || end[1 + strspn(end + 1, " \t\r\n")])
			return 0;
		long n = latin1((unsigned char *)quote + 1, (size_t)(end - quote - 1));
		return n > 0 && put(addr, quote + 1, (size_t)n);
	}
	if (!strcmp(kind, "fill")) {
		if (!num(strtok_r(NULL, " \t\r\n", &save), &v) || v < 0 || v > (long long)LOW_LIMIT ||
		    !num(strtok_r(NULL, " \t\r\n", &save), &w) || w < -128 || w > 255 ||
		    strtok_r(NULL, " \t\r\n", &save))
			return 0;
		char *buf = malloc(v ? v : 1);
		memset(buf, (int)w, v);
		int ok = put(addr, buf, v);
		free(buf);
		return ok;
	}
	int bits = !strcmp(kind, "u8") || !strcmp(kind, "bytes") ? 8 : !strcmp(kind, "u16") ||
		   !strcmp(kind, "i16") ? 16 : !strcmp(kind, "u32") || !strcmp(kind, "i32") ? 32 : 0;
	char *s = strtok_r(NULL, " \t\r\n", &save);
	if (!bits || !s)
		return 0;
	for (; s; s = strtok_r(NULL, " \t\r\n", &save), addr += bits / 8) {
		if (*kind == 'b') {
			char *end;
			v = strtol(s, &end, 16);
			if (end == s || *end || v < 0 || v > 255)
				return 0;
		} else if (!num(s, &v) || v < -(1LL << (bits - 1)) || v >= (1LL << bits))
			return 0;
		uint32_t le = (uint32_t)v; /* x86_64 and Arm Linux are little-endian */
		if (!put(addr, &le, bits / 8))
			return 0;
	}
	return 1;
}

static void on_term(int sig)
{
	(void)sig;
	_exit(0);
}

int main(int argc, char **argv)
{
	if (argc != 2) {
		fprintf(stderr, "usage: %s DESCRIPTION.txt\n", argv[0]);
		return 2;
	}
	FILE *f = fopen(argv[1], "r");
	memfd = open("/proc/self/mem", O_RDWR);
	if (!f || memfd < 0) {
		perror(argv[1]);
		return 1;
	}
	signal(SIGTERM, on_term);
	memset((void *)IMAGE_BASE, 0, PAGE); /* the ELF header; image[] is zero already */
	unsigned char *arena = mmap((void *)ARENA_ADDR, ARENA_SIZE, PROT_READ | PROT_WRITE | PROT_EXEC,
				    MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
	if (arena != (void *)ARENA_ADDR) {
		perror("arena");
		return 1;
	}
	uint32_t head[2] = { 16, ARENA_SIZE };
	memcpy(arena, "W32ARENA", 8);
	memcpy(arena + 8, head, 8);

	char *line = NULL;
	size_t cap = 0;
	int no = 0, first = 1;
	while (getline(&line, &cap, f) > 0) {
		no++;
		char *t = line + strspn(line, " \t\r\n");
		int blank = !*t || *t == '#';
		if (!line_ok(line, first)) {
			fprintf(stderr, "%s:%d: bad line\n", argv[1], no);
			return 1;
		}
		first &= blank;
	}
	fclose(f);
	free(line);
	fprintf(stderr, "game: ready\n");
	for (;;)
		pause();
}
